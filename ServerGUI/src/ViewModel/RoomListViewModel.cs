/*
 * Edits the room list and keeps it in step with a separate Rooms model, linking each list item to
 * the Room with the same Id. Adding creates a list item and a new room and links them. Removing
 * takes the room out of Rooms and removes the item's linked room and the list item. It then
 * refreshes Rooms and clears the selection.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using TorviVan.ConfigComponents;
using TorviVan.ConfigComponents.RoomList;
using TorviVan.ConfigComponents.Rooms;

namespace ServerGUI.ViewModel
{
    public class RoomListViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by a cast in the constructor, which requires the rooms argument to be a Rooms model.
        /// </summary>
        private Rooms _rooms;
        public RelayCommand AddRoomCommand { get; private set; }
        public RelayCommand RemoveRoomCommand { get; private set; }

        private RoomList RoomList
        {
            get { return Model as RoomList; }
        }

        public RoomListItem CurrentRoom { get; set; }

        public IEnumerable<RoomListItem> RoomItems
        {
            // A lazy cast over the live children, which bindings enumerate again each time
            // RoomItems is raised.
            get { return RoomList.Children.Cast<RoomListItem>(); }
        }

        public RoomListViewModel(ModelBase roomlist, ref ModelBase rooms) : base(roomlist)
        {
            _rooms = (Rooms)rooms;
            // An item whose Id matches no Room gets null, which the ?. call in removal allows for.
            foreach (var roomListItem in RoomItems)
                roomListItem.Room = rooms.Children.Cast<Room>().Where(x => x.Id == roomListItem.Id).FirstOrDefault();

            AddRoomCommand = new RelayCommand(() =>
            {
                RoomList.CreateRoomListItem().Room = _rooms.AddNewRoom();
                OnPropertyChanged("RoomItems");
            });

            RemoveRoomCommand = new RelayCommand(() =>
            {
                if (CurrentRoom == null) return;
                _rooms.Children.Remove(_rooms.Children.Where(x => x.Id == CurrentRoom.Id).FirstOrDefault());
                CurrentRoom.Room?.Remove();
                RoomList.RemoveRoom(CurrentRoom);
                _rooms.UpdateRooms();
                // Cleared so that a second remove does nothing until another item is selected.
                CurrentRoom = null;
                OnPropertyChanged("RoomItems");
            });

        }
        public void UpdateRooms()
        {
            _rooms.UpdateRooms();
        }

        public bool LogEvents
        {
            get { return RoomList.LogEvents; }
            set
            {
                RoomList.LogEvents = value;
                OnPropertyChanged("LogEvents");
            }
        }

        public bool IsPro
        {
            get
            {
                return RoomList.IsPro;
            }
        }
    }
}
