/*
 * Wraps the rooms XML element, creating a Room for each room child. It raises PropertyChanged for
 * RoomItems when a room is added or UpdateRooms is called, so bound views re-read the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TorviVan.Annotations;
using TorviVan.Impl;

namespace TorviVan.ConfigComponents.Rooms
{
	public class Rooms : ModelBase, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Every child is cast to Room, so a child of another type throws when the sequence is
		/// enumerated.
		/// </summary>
		public IEnumerable<Room> RoomItems => Children.Cast<Room>();

		public Rooms(XElement roomsNode) : base(null)
		{
			_node = roomsNode;
			var rooms = _node.Elements("room").Select(t => new Room(t));
			Add(rooms);
		}

		public Room AddNewRoom()
		{
			// CreateRoomNode already returns a new element, and this constructor copies it once
			// more before it is wrapped and appended.
			var node = new XElement(CreateRoomNode());
			var room = new Room(node);
			Add(room);
			_node.Add(node);
			OnPropertyChanged("RoomItems");
			return room;
		}

		public static XElement CreateRoomNode()
		{
			// A new room starts with one default display and one default equipment controller, the
			// name "<new room>" and an empty id.
			return new XElement("room",
				new XAttribute("name", "<new room>"),
				new XAttribute("id", string.Empty),
				Room.CreateDisplayNode(),
				EquipmentController.CreateEquipmentControllerNode()
				);
		}

		public void UpdateRooms()
		{
			OnPropertyChanged("RoomItems");
		}

		#region NotifyPropertyChanged

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler into a local means a subscriber leaving between the null check
			// and the call cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
