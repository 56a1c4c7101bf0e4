/*
 * Holds the wizard's settings, loads them at start from Tools.ConfigurationService and writes them
 * back through SaveCommand. The constructor picks a server IPv4 address, reads the license,
 * visualizer options, cube layout and grid spacing into itself and the shared LayoutGridViewModel,
 * then starts a background task that polls a local endpoint for a hardware ID. The _isRunning flag
 * is shared between that task and the Done command. In design mode only a loopback address is set,
 * and the lists, layout grid and language info stay null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SystemInformation = System.Windows.Forms.SystemInformation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;

namespace ConfigurationWizard.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private string _license;
        private string _ipAddress;
        private bool _backgroundOption;
        private bool _startupOption;
        /// <summary>
        /// Set in the constructor and cleared by Done; the polling loop checks it before each
        /// attempt.
        /// </summary>
        private bool _isRunning;
        private string _selectedCubesLayout;

        public string HardwareId { get; set; }

        public string SelectedCubesLayout
        {
            get { return _selectedCubesLayout; }
            set
            {
                _selectedCubesLayout = value;
                RaisePropertyChanged(() => SelectedCubesLayout);
            }
        }

        /// <summary>
        /// Rebuilt on each read from ServerIpAddress, whose setter raises a change for this
        /// property too.
        /// </summary>
        public string FinalMessage
        {
            get
            {
                return string.Format(
                @"Press Finish to launch Visualizer. " + "{0}{0}" +
                @"Launch website ""http://{1}:8080/quavezo/designer"" in Firefox browser on any computer in the network.",
                Environment.NewLine, ServerIpAddress);
            }
        }

        public List<string> AvailableIpAddresses { get; private set; }

        public List<string> AvailableCubesLayouts { get; private set; }

        public LayoutGridViewModel LayoutGrid { get; private set; }

        public Tools.LanguageInfo LanguageInfo { get; private set; }

        public MainViewModel()
        {
            if (IsInDesignMode)
            {
                ServerIpAddress = "127.0.0.1";
                return;
            }
            // Resolved through the service locator, so the ViewModelLocator registrations must
            // already exist.
            LayoutGrid = ServiceLocator.Current.GetInstance<LayoutGridViewModel>();
            _isRunning = true;
            // This host's IPv4 addresses, sorted as text, with loopback appended last as a final
            // choice.
            AvailableIpAddresses =
                Dns.GetHostEntry(Dns.GetHostName())
                   .AddressList.Where(address => address.AddressFamily == AddressFamily.InterNetwork)
                   .Select(address => address.ToString()).ToList();
			AvailableIpAddresses.Sort();
			AvailableIpAddresses.Add("127.0.0.1");
            var savedServerIp = Tools.ConfigurationService.ReadServerIp();
            var selected = AvailableIpAddresses.FirstOrDefault(address => address == savedServerIp);
            if (selected == null || selected.Equals("127.0.0.1"))
            {
                selected = AvailableIpAddresses.FirstOrDefault(address => address.StartsWith("192")) ??
                           AvailableIpAddresses.FirstOrDefault(address => address.StartsWith("10"));
                // The list always holds at least loopback, so this never leaves the address null.
                selected = selected ?? AvailableIpAddresses.FirstOrDefault();
            }
            ServerIpAddress = selected;

            License = Tools.ConfigurationService.ReadLicense();
            BackgroundOption = Tools.ConfigurationService.ReadVisualizerBackgroundOption();
            StartupOption = Tools.ConfigurationService.ReadVisualizerStartupOption();
            // The layout is stored as columns x rows: "4x3" gives 4 columns and 3 rows. int.Parse
            // throws if a part is not a number.
            var layout = Tools.ConfigurationService.ReadCubesLayout().Split('x');
            LayoutGrid.ColumnsCount = int.Parse(layout[0]);
            LayoutGrid.RowsCount = int.Parse(layout[1]);
            // Set last: if nonzero, its setter rebuilds both line lists, replacing the empty ones
            // built while the subdivision count was still zero.
            LayoutGrid.FrequencyGridCount = int.Parse(Tools.ConfigurationService.ReadGridSpacing());
            LanguageInfo = Tools.ConfigurationService.GetLanguageInfo();

            // Runs on a thread-pool thread so the polling does not block the window.
            new Task(GetHardwareId).Start();
        }

        /// <summary>
        /// Polls the local hardwareId endpoint every 3 seconds, with a 10-second request timeout,
        /// until a non-blank body arrives or _isRunning is cleared. Errors and empty replies both
        /// wait and retry, and the change notification is raised from this background thread.
        /// </summary>
        private void GetHardwareId()
        {
            while (_isRunning)
            {
                try
                {
                    var http = (HttpWebRequest)WebRequest.Create("http://localhost:8080/quavezo/hardwareId");
                    http.Timeout = 10000;
                    using (var response = (HttpWebResponse) http.GetResponse())
                    {
                        var responseStream = response.GetResponseStream();
                        if (responseStream != null)
                        {
                            using (var reader = new StreamReader(responseStream))
                            {
                                var id = reader.ReadToEnd();
                                if (!string.IsNullOrWhiteSpace(id))
                                {
                                    HardwareId = id;
                                    RaisePropertyChanged(() => HardwareId);
                                    break;
                                }
                            }
                        }
                        // Reached only when the body was missing or blank; waits before the next
                        // attempt.
                        Thread.Sleep(3000);
                    }
                }
                catch (Exception)
                {
                    Thread.Sleep(3000);
                }
            }
        }

        public string License
        {
            get { return _license; }
            set
            {
                if (_license == value) return;
                _license = value;
                RaisePropertyChanged(() => License);
            }
        }

        public bool BackgroundOption
        {
            get { return _backgroundOption; }
            set
            {
                if (_backgroundOption == value) return;
                _backgroundOption = value;
                RaisePropertyChanged(() => BackgroundOption);
            }
        }


        public bool StartupOption
        {
            get { return _startupOption; }
            set
            {
                if (_startupOption == value) return;
                _startupOption = value;
                RaisePropertyChanged(() => StartupOption);
            }
        }

        public string ServerIpAddress
        {
            get { return _ipAddress; }
            set
            {
                if (_ipAddress == value) return;
                _ipAddress = value;
                RaisePropertyChanged(() => ServerIpAddress);
                RaisePropertyChanged(() => FinalMessage);
            }
        }

        /// <summary>
        /// Accepts any text IPAddress.TryParse can read, IPv4 or IPv6; null or empty input gives
        /// false.
        /// </summary>
        public static bool CorrectIpAddressValidate(string ip)
        {
            IPAddress ipAddress;
            return IPAddress.TryParse(ip, out ipAddress);
        }

        /// <summary>
        /// Each read builds a new RelayCommand around the same save steps.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        Tools.ConfigurationService.WriteLicense(License);
                        Tools.ConfigurationService.WriteVisualizerBackgroundOption(BackgroundOption);
                        Tools.ConfigurationService.WriteVisualizerStartupOption(StartupOption);
                        Tools.ConfigurationService.WriteServerIp(ServerIpAddress);
                        Tools.ConfigurationService.WriteVisualizerIp(ServerIpAddress);
                        // The combined bounds of all monitors, written as width x height.
                        Tools.ConfigurationService.WriteDisplaySize(SystemInformation.VirtualScreen.Width + "x" +
                                                                    SystemInformation.VirtualScreen.Height);
                        // Written in the same columns x rows form that the constructor splits on
                        // 'x'.
                        Tools.ConfigurationService.WriteCubesLayout(LayoutGrid.ColumnsCount + "x" +
                                                                    LayoutGrid.RowsCount);
                        Tools.ConfigurationService.WriteGridSpacing(LayoutGrid.FrequencyGridCount.ToString());
                        Tools.ConfigurationService.SaveLanguage(LanguageInfo);
                        // The visualizer restart runs on its own thread, while the server and
                        // worker restarts run in order on the caller's thread before the desktop
                        // shortcut is created.
                        new Thread(Tools.ConfigurationService.RestartVisualizer).Start();
                        Tools.ConfigurationService.RestartServer();
                        Tools.ConfigurationService.RestartWorker();
                        Tools.ConfigurationService.CreateVisualizerShortcutToDesktop();
                    });
            }
        }

        public ICommand Done
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        // Clearing the flag stops the polling loop at its next check, before the
                        // application shuts down.
                        _isRunning = false;
                        Application.Current.Shutdown();
                    });
            }
        }

        public ICommand CopyCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Does nothing until the polling task has delivered a hardware ID.
                    if (string.IsNullOrWhiteSpace(HardwareId)) return;
                    Clipboard.SetText(HardwareId);
                    MessageBox.Show("Harware ID is stored in clipboard");
                });
            }
        }
    }
}
