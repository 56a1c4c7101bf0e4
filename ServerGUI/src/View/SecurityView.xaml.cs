/*
 * Links the security view's two data grids to a SecurityViewModel. On load it sets the data
 * context and clears both grid selections. Later, a selection change passes the selected User or
 * LdapParameterHelper to the view model, and a focused cell starts editing. The LDAP grid drops
 * its selection when it loses focus, and copy and cut commands are stopped before they run.
 */
using ServerGUI.ViewModel;
using TorviVan.ConfigComponents;
using System.Windows;
using System.Windows.Controls;
using TorviVan.ConfigComponents.Securitys;
using System.Windows.Input;

namespace ServerGUI.View
{
    public partial class SecurityView
    {
        private readonly SecurityViewModel _viewModel;


        public SecurityView(ModelBase securitys)
        {
            InitializeComponent();
            _viewModel = new SecurityViewModel( securitys);
            Loaded += (s, e) => { DataContext = _viewModel; };
            // Loaded handlers run in the order they were added, so the data context is set before
            // the selections are cleared.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataGridLdap != null)
            {
                DataGridLdap.SelectedItem = null;
            }
            if (DataGridSecurity != null)
            {
                DataGridSecurity.SelectedItem = null;
            }
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // The exact type check means only focus landing on a cell itself starts editing,
            // giving single-click edit.
            if (e.OriginalSource.GetType() == typeof (DataGridCell))
            {
                var grid = (DataGrid) sender;
                grid.BeginEdit(e);
            }
        }

        private void DataGridSecurity_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.CurrentUser = DataGridSecurity.SelectedItem as User;
        }

        private void DataGridLdap_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _viewModel.CurrentParameter = DataGridLdap.SelectedItem as LdapParameterHelper;
        }

        private void DataGridLdap_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises DataGridLdap_OnSelectionChanged, which sets
            // CurrentParameter to null.
            DataGridLdap.SelectedItem = null;
        }

        private void CommandManager_OnPreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Suppress cut and copy actions
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut)
            {
                e.Handled = true;
            }
        }
    }
}
