/*
 * Builds the room's view model once and makes it the DataContext when the view loads.
 */
using ServerGUI.ViewModel;
using TorviVan.ConfigComponents;

namespace ServerGUI.View
{
    public partial class RoomView
    {
        public RoomView(ModelBase room)
        {
            InitializeComponent();
            var viewModel = new RoomViewModel(room);
            Loaded += (s, e) => { DataContext = viewModel; };
        }
    }
}
