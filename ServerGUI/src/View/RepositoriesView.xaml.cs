/*
 * Builds the repositories view model once and makes it the DataContext when the view loads.
 */
using ServerGUI.ViewModel;
using TorviVan.ConfigComponents;

namespace ServerGUI.View
{
    public partial class RepositoriesView
    {
        public RepositoriesView(ModelBase repositories)
        {
            InitializeComponent();
            var viewModel = new RepositoriesViewModel(repositories);
            Loaded += (s, e) => { DataContext = viewModel; };
        }
    }
}
