/*
 * Backs a room's editor. Every list is read fresh from Room.Children on each get. Each add or
 * remove command changes the room model, clears the matching selection and raises PropertyChanged
 * so that bound lists read again. Removing a display or a subregion also broadcasts a message
 * through the default Messenger carrying the display id or the subregion title, for other view
 * models to react to.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ServerGUI.ViewModel.Messages;
using TorviVan.ConfigComponents;
using TorviVan.ConfigComponents.Rooms;

namespace ServerGUI.ViewModel
{
    /// <summary>
    /// One room: its equipment controller, matrix inputs and displays with their subregions and
    /// controller inputs.
    /// </summary>
    public class RoomViewModel : ViewModelBase
    {
        private Display _currentDisplay;

        public RelayCommand AddDisplayCommand { get; private set; }
        public RelayCommand RemoveDisplayCommand { get; private set; }
        public RelayCommand AddSubregionCommand { get; private set; }
        public RelayCommand RemoveSubregionCommand { get; private set; }
        public RelayCommand AddMatrixInputCommand { get; private set; }
        public RelayCommand RemoveMatrixInputCommand { get; private set; }
        public RelayCommand AddControllerInputCommand { get; private set; }
        public RelayCommand RemoveControllerInputCommand { get; private set; }

        public Room Room
        {
            get { return (Room)Model; }
        }

        public List<ModelBase> ControllerParameters
        {
            // Flattens the parameters of every EquipmentController child into one list; with no
            // controller the list is empty.
            get { return Room.Children.OfType<EquipmentController>().SelectMany(c => c.Parameters).ToList(); }
        }

        public List<MatrixInput> MatrixInputs
        {
            get { return Room.Children.OfType<MatrixInput>().ToList(); }
        }

        public List<Display> Displays
        {
            get { return Room.Children.OfType<Display>().ToList(); }
        }

        public List<Subregion> Subregions
        {
            // The list is empty rather than null when no display is selected, so a bound list
            // simply clears.
            get { return CurrentDisplay == null ? new List<Subregion>() : CurrentDisplay.Subregions.Cast<Subregion>().ToList(); }
        }

        public MatrixInput CurrentMatrixInput { get; set; }
        public Subregion CurrentSubregion { get; set; }
        public ControllerInput CurrentControllerInput { get; set; }

        public Display CurrentDisplay
        {
            get { return _currentDisplay; }
            set
            {
                _currentDisplay = value;
                OnPropertyChanged("CurrentDisplay");
                // Subregions is derived from CurrentDisplay, so it is raised too; otherwise the
                // list would keep showing the previous display's subregions.
                OnPropertyChanged("Subregions");
            }
        }

        public RoomViewModel(ModelBase room) : base(room)
        {
            AddDisplayCommand = new RelayCommand(() =>
            {
                // The room model decides the new display's values; the command only refreshes
                // Displays.
                Room.AddNewDisplay();
                OnPropertyChanged("Displays");
            });

            RemoveDisplayCommand = new RelayCommand(() =>
            {
                // With no display selected, nothing is removed and no message is sent.
                if (CurrentDisplay == null) return;
                // The id is read before the display is removed and the selection cleared, so the
                // message can still carry it.
                var id = CurrentDisplay.Id;
                Room.RemoveDisplay(CurrentDisplay);
                // Going through the setter also raises Subregions, which empties the subregion
                // list.
                CurrentDisplay = null;
                OnPropertyChanged("Displays");
                // Users lose their permissions for the removed display.
                Messenger.Default.Send(new DisplayRemovedMessage(id));
            });

            AddSubregionCommand = new RelayCommand(() =>
            {
                // A subregion needs a display to belong to; with none selected the command does
                // nothing.
                if (CurrentDisplay == null) return;
                CurrentDisplay.AddNewSubregion();
                OnPropertyChanged("Subregions");
            });

            RemoveSubregionCommand = new RelayCommand(() =>
            {
                // Both a display and one of its subregions must be selected.
                if (CurrentDisplay == null || CurrentSubregion == null) return;
                // Permissions name a subregion by its title.
                var title = CurrentSubregion.Title;
                // The title was taken beforehand because the message is sent after the subregion
                // is gone.
                CurrentDisplay.RemoveSubregion(CurrentSubregion);
                CurrentSubregion = null;
                OnPropertyChanged("Subregions");
                Messenger.Default.Send(new SubregionRemovedMessage(title));
            });

            AddMatrixInputCommand = new RelayCommand(() =>
            {
                Room.CreateMatrixInput();
                OnPropertyChanged("MatrixInputs");
            });

            RemoveMatrixInputCommand = new RelayCommand(() =>
            {
                // With no matrix input selected the command does nothing.
                if (CurrentMatrixInput == null) return;
                Room.RemoveMatrixInput(CurrentMatrixInput);
                CurrentMatrixInput = null;
                OnPropertyChanged("MatrixInputs");
            });

            AddControllerInputCommand = new RelayCommand(() =>
            {
                // No list is raised here, because this view model exposes no list of controller
                // inputs.
                if (CurrentDisplay != null) CurrentDisplay.AddControllerInput();
            });

            RemoveControllerInputCommand = new RelayCommand(() =>
            {
                // Both a display and a controller input must be selected; otherwise nothing
                // happens.
                if (CurrentDisplay == null || CurrentControllerInput == null) return;
                CurrentDisplay.RemoveControllerInput(CurrentControllerInput);
                CurrentControllerInput = null;
            });
        }
    }
}
