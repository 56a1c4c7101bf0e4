/*
 * Hosts the main window: it loads the configuration through VisualizerConfig, binds a
 * VisualizerViewModel over it to the embedded config view, and asks about saving when the window
 * closes. Save_Click and MainWindow_OnClosing share _ableToClose. Save_Click sets it only after a
 * successful save, and the closing handler reads it after the prompt to decide whether to cancel
 * the close.
 */
using System.Windows;

using TorviVan.Impl;
using VisualizerConfigurator.ViewModel;
using VisualizerConfigurator.View;
using System.ComponentModel;

namespace VisualizerConfigurator
{
    public partial class MainWindow : Window
    {
        private readonly VisualizerConfig _config;
        private bool _configLoaded = false;
        private bool _ableToClose;

        public MainWindow()
        {
            InitializeComponent();
            
            _config = new VisualizerConfig();
            // When Initialize returns false, the window closes while _configLoaded is still false,
            // so the closing handler lets it go without a prompt.
            if (!_config.Initialize())
            {
                var message = new CustomMessageBox("Error while loading configuration files. Program will be terminated.", MessageBoxButton.OK);
                message.ShowDialog();
                Close();
            }
            else
            {
                _configLoaded = true;
                var viewModel = new VisualizerViewModel(_config.Configuration);
                configView.DataContext = viewModel;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var result = false;
            // This is reset first, so a save started from the closing prompt that fails or is
            // rejected keeps the window open.
            _ableToClose = false;
            // Files are written only when the configuration and all its children pass validation.
            if (_config != null)
                if (_config.Configuration.IsValidAndChildrenValid)
                    result = _config.Save();
                else
                {
                    new CustomMessageBox("Save failed: some fields contain errors", MessageBoxButton.OK).ShowDialog();
                    return;
                }
            if (result)
            {
                new CustomMessageBox("Configuration saved. Please, restart Visualizer to apply it.", MessageBoxButton.OK).ShowDialog();
                _ableToClose = true;
            }
            else
                new CustomMessageBox("Save failed: unable to write configuration files", MessageBoxButton.OK).ShowDialog();
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (!_configLoaded)
                return;
            var message = new CustomMessageBox("Save changes?", MessageBoxButton.YesNoCancel);
            message.ShowDialog();
            switch (message.Result)
            {
                case MessageBoxResult.Yes:
                    // A save from here passes a null sender and null args, which Save_Click never
                    // reads; its outcome sets _ableToClose.
                    Save_Click(null, null);
                    break;
                case MessageBoxResult.No:
                    _ableToClose = true;
                    break;
                case MessageBoxResult.Cancel:
                    _ableToClose = false;
                    break;
            }
            // A result that matches no case, such as None from a box closed without a button,
            // leaves _ableToClose as it was last set.
            e.Cancel = !_ableToClose;
        }
    }
}
