/*
 * Wraps the given model in a LicenseViewModel and binds it as data context at once; that view
 * model needs a RoomList model.
 */
using ServerGUI.ViewModel;

namespace ServerGUI.View
{
    public partial class LicenseView
    {
        private readonly LicenseViewModel _viewModel;

        public LicenseView(TorviVan.ConfigComponents.ModelBase roomList)
        {
            InitializeComponent();
            _viewModel = new LicenseViewModel(roomList);
            DataContext = _viewModel;
        }


    }
}
