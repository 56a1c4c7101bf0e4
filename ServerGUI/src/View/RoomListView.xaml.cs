using ServerGUI.ViewModel;
using TorviVan.ConfigComponents;

namespace ServerGUI.View
{
    public partial class RoomListView
    {
        public RoomListView(ModelBase roomList, ModelBase rooms)
        {
            InitializeComponent();
            var viewModel = new RoomListViewModel(roomList, ref rooms);
            Loaded += (s, e) => { DataContext = viewModel; };
            // The rooms tree shows the names edited here once the list is left.
            Unloaded += (s, e) => viewModel.UpdateRooms();
        }
    }
}
