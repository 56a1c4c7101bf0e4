/*
 * Hosts the server configuration editor. The view model loads the room, room list, repository and
 * security configs when the window is built, and a load failure shows an error and closes the
 * window without the save prompt. Selecting a tree node swaps the matching editor from ViewFactory
 * into GridOptions. Save validates all four configs, writes each one, tunes Tomcat and saves the
 * language settings. Closing asks whether to save and is cancelled unless _ableToClose ends up
 * true.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ServerGUI.Events.ConfigsImported;
using ServerGUI.View;
using ServerGUI.ViewModel;
using TorviVan;
using TorviVan.Impl;
using VisualizerConfigurator.View;

namespace ServerGUI
{
    public partial class MainWindow
    {
        /// <summary>
        /// Set true only by a fully successful save or by answering No on close; Window_Closing
        /// cancels the close while it is false.
        /// </summary>
        private bool _ableToClose;
        private MainViewModel _viewModel = new MainViewModel();
        /// <summary>
        /// Set when loading fails so that Window_Closing lets the window close without asking to
        /// save.
        /// </summary>
        private bool _forceClose = false;

        public MainWindow()
        {
            InitializeComponent();
            _viewModel = new MainViewModel();
            if (!_viewModel.Refresh())
            {
                new CustomMessageBox("Error while loading configuration files. Program will be terminated.", MessageBoxButton.OK).ShowDialog();
                _forceClose = true;
                Close();
            }

            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = _viewModel;
            var configsContainer = new ConfigsContainer(new AbstractConfig[] { _viewModel.ServerRoomsConfig, _viewModel.ServerRoomListConfig, _viewModel.ServerRepositoriesConfig, _viewModel.ServerSecuritysConfig });
            // Subscribing here routes a completed import to MainWindow_ConfigsImported.
            ViewFactory.GetImportExportView(configsContainer).ConfigsImported += MainWindow_ConfigsImported;
            RoomsTV.IsSelected = true;
        }

        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            // Reset first so that an invalid or failed save keeps the window open when this is
            // called from Window_Closing.
            _ableToClose = false;
            if (_viewModel.ServerRoomsConfig.RoomsRoot.IsAllChildrenValid && _viewModel.ServerRoomListConfig.RoomList.IsAllChildrenValid && _viewModel.ServerRepositoriesConfig.Repositories.IsAllChildrenValid && _viewModel.ServerSecuritysConfig.Securitys.IsAllChildrenValid)
            {
                // Each result is stored separately, so every save and the Tomcat tuning are
                // attempted even if an earlier one fails. A failed rooms save still lets the other
                // three files be written, but the success message is withheld.
                bool roomsSaved = _viewModel.ServerRoomsConfig.Save();
                bool roomListSaved = _viewModel.ServerRoomListConfig.Save();
                bool repositoriesSaved = _viewModel.ServerRepositoriesConfig.Save();
                bool securitySaved = _viewModel.ServerSecuritysConfig.Save();
                bool tomcatTuned = _viewModel.ServerSecuritysConfig.TuneTomcat();

                if (roomsSaved && roomListSaved && repositoriesSaved && securitySaved && tomcatTuned)
                {
                    new CustomMessageBox("Configuration saved. Please, restart Server to apply it.", MessageBoxButton.OK).ShowDialog();
                    _ableToClose = true;
                    _viewModel.OnPropertyChangedLicense();
                    // The language settings are written only after every configuration write has
                    // succeeded.
                    TorviVan.Language.LanguageInfo.Instance.Save();
                }
                else
                    new CustomMessageBox("Save failed: unable to write configuration files", MessageBoxButton.OK).ShowDialog();
            }
            else
                new CustomMessageBox("Save failed: some fields contain errors", MessageBoxButton.OK).ShowDialog();
        }

        private void TreeView1_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Cleared first so the previous editor is removed; a selection that matches neither
            // check leaves the panel empty.
            GridOptions.Children.Clear();

            if (e.NewValue is TorviVan.ConfigComponents.Rooms.Room)
                GridOptions.Children.Add(ViewFactory.GetRoomView(e.NewValue as TorviVan.ConfigComponents.Rooms.Room));

            if (e.NewValue is TreeViewItem)
            {
                var name = (e.NewValue as TreeViewItem).Name;
                // Nodes are told apart by their XAML element names.
                switch(name)
                {
                    case "RepositoriesTV":
                        GridOptions.Children.Add(ViewFactory.GetRepositoriesView(_viewModel.ServerRepositoriesConfig.Repositories));
                        break;
                    case "LicenseTV":
                        GridOptions.Children.Add(ViewFactory.GetLicenseView(_viewModel.ServerRoomListConfig.RoomList));
                        break;
                    case "RoomsTV":
                        GridOptions.Children.Add(ViewFactory.GetRoomListView(_viewModel.ServerRoomListConfig.RoomList, _viewModel.ServerRoomsConfig.RoomsRoot));
                        break;
                    case "ImportExportTV":
                        var configsContainer = new ConfigsContainer(new AbstractConfig[] { _viewModel.ServerRoomsConfig, _viewModel.ServerRoomListConfig, _viewModel.ServerRepositoriesConfig, _viewModel.ServerSecuritysConfig });
                        GridOptions.Children.Add(ViewFactory.GetImportExportView(configsContainer));
                        break;
                    case "SecurityTV":
                        GridOptions.Children.Add(ViewFactory.GetSecurityView(_viewModel.ServerSecuritysConfig.Securitys));
                        break;
                    case "LanguageTV":
                        GridOptions.Children.Add(ViewFactory.GetLanguageView(TorviVan.Language.LanguageInfo.Instance));
                        break;
                }
            }
        }

        /// <summary>
        /// Handles a completed import: ViewFactory is cleared, then the view model takes the
        /// imported configs.
        /// </summary>
        private void MainWindow_ConfigsImported(ConfigsImportedEventArgs e)
        {
            ViewFactory.Clear();
            _viewModel.SetConfigs(e.Configs);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_forceClose) return;
            var message = new CustomMessageBox("Save changes?", MessageBoxButton.YesNoCancel);
            message.ShowDialog();
            switch(message.Result)
            {
                case MessageBoxResult.Yes : 
                    // Yes saves through the button handler, which leaves _ableToClose false when
                    // validation or a write fails. The close is then cancelled and the window
                    // stays open with the error shown.
                    Save_OnClick(null, null);
                    break;
                case MessageBoxResult.No:
                    _ableToClose = true;
                    break;
                case MessageBoxResult.Cancel:
                    _ableToClose = false;
                    break;
            }

            // Any other result leaves _ableToClose at its last value.
            e.Cancel = !_ableToClose;
        }
    }
}
