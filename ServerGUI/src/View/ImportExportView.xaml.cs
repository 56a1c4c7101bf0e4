/*
 * Lets the user save configs to a .conf file and load them back, using two file dialogs and a view
 * model built from the configs given to the constructor. Export shows success or failure from the
 * view model's bool result, while import hands the loaded configs to ConfigsImported listeners.
 * Any exception from either path becomes a failure message in a modal box instead of leaving the
 * click handler.
 */
using System;
using TorviVan;
using Microsoft.Win32;
using ServerGUI.Events.ConfigsImported;
using ServerGUI.ViewModel;
using VisualizerConfigurator.View;

namespace ServerGUI.View
{
    public partial class ImportExportView
    {
        private ImportExportViewModel _viewModel;
        public event ConfigsImportedEventHandler ConfigsImported;
        /// <summary>
        /// Each dialog is created once and reused by every click on its button.
        /// </summary>
        private SaveFileDialog _saveFileDialog = new SaveFileDialog();
        private OpenFileDialog _openFileDialog = new OpenFileDialog();

        public ImportExportView(ConfigsContainer configs)
        {
            InitializeComponent();
            _viewModel = new ImportExportViewModel(configs);
            // Both dialogs start in the process working directory and list only .conf packages.
            _saveFileDialog.InitialDirectory = _openFileDialog.InitialDirectory = Environment.CurrentDirectory;
            _saveFileDialog.Filter = _openFileDialog.Filter = "Configuration package (*.conf)|*.conf";
        }

        private void ButtonExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var result = _saveFileDialog.ShowDialog();
            // A cancelled or dismissed dialog does nothing.
            if (!result.GetValueOrDefault() || !result.HasValue) return;
            var message = string.Empty;
            try
            {
                // A false result and a thrown exception both end in the same single message box
                // below.
                message = _viewModel.Export(_saveFileDialog.FileName) ? "Export succeded" : "Export failed";
            }
            catch (Exception exception)
            {
                message = "Export failed" + Environment.NewLine + exception.Message;
            }
            new CustomMessageBox(message, System.Windows.MessageBoxButton.OK).ShowDialog();
        }

        /// <summary>
        /// Gives the existing view model new configs without recreating the view or its dialogs.
        /// </summary>
        public void SetConfigs(ConfigsContainer configs)
        {
            _viewModel.SetConfigs(configs);
        }

        private void ButtonImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var result = _openFileDialog.ShowDialog();
            if (!result.GetValueOrDefault() || !result.HasValue) return;

            var message = string.Empty;
            try
            {
                // If Import throws, the event is skipped, so listeners keep their current configs.
                var configs = _viewModel.Import(_openFileDialog.FileName);
                // Raised only after Import returns. Listeners swap configs before the user sees
                // the message.
                if (ConfigsImported != null) ConfigsImported(new ConfigsImportedEventArgs { Configs = configs });
                message = "Import succeded";
            }
            catch (Exception exception)
            {
                message = "Import failed" + Environment.NewLine + exception.Message;
            }
            new CustomMessageBox(message, System.Windows.MessageBoxButton.OK).ShowDialog();
        }
    }
}
