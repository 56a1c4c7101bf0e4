/*
 * Code-behind for the wizard window: Back and Next move the Wizard control's selected page within
 * its bounds, Finish checks the server address held by the bound MainViewModel before saving and
 * shutting down, and hyperlinks open in the system's default handler.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using ConfigurationWizard.ViewModel;

namespace ConfigurationWizard.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (Wizard.SelectedIndex > 0) Wizard.SelectedIndex--;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (Wizard.SelectedIndex < Wizard.Items.Count - 1) Wizard.SelectedIndex++;
        }

        /// <summary>
        /// Saves only a valid server address, then closes the wizard.
        /// </summary>
        private void Finish_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (MainViewModel)DataContext;
            // IPAddress.TryParse accepts both IPv4 and IPv6 text; a null or empty address fails
            // and nothing is saved.
            if (!MainViewModel.CorrectIpAddressValidate(viewModel.ServerIpAddress))
            {
                MessageBox.Show("Enter a valid server IP address");
                return;
            }
            viewModel.SaveCommand.Execute(null);
            // Save runs first because Done shuts the application down.
            viewModel.Done.Execute(null);
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                var hyperlink = (Hyperlink)sender;
                var navigateUri = hyperlink.NavigateUri.ToString();
                // Launches the URI through the shell; any failure is swallowed and leaves Handled
                // false.
                Process.Start(new ProcessStartInfo(navigateUri));
                e.Handled = true;
            }
            catch
            {

            }
        }
    }
}
