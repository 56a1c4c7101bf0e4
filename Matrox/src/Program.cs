/*
 * Runs as a child process started with an id string as its first argument; with no arguments Main
 * returns at once. Main creates a hidden, minimized controller form and runs its message loop.
 * Meanwhile a second thread waits until the form is first shown, then hosts the communication
 * controller as a WCF service at the base Address plus the id and opens a ping channel to the main
 * process. A background thread pings every two seconds; when a ping or the first connection fails,
 * CloseApp moves shutdown onto the form's thread, and if that throws it kills its own process. A
 * faulted host is rebuilt with the same controller and address.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using Matrox.ProcessCommunication;
using NLog;
using Plugins.ProcessCommunication;

namespace Matrox
{
    public class MatroxProgram : Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Started by InitProc only after the service host is open and the first ping has been
        /// tried.
        /// </summary>
        private static Thread _pingThread;
        /// <summary>
        /// Set by CloseApp and read by PingProc on its own thread to end the ping loop.
        /// </summary>
        private static bool _isClosed;
        private static ServiceHost _matroxProcessCommunicateControllerHost;
        private static MatroxProcessCommunicationController _controller;
        private static string _guid;
        /// <summary>
        /// Signalled once by ControllerFormShown; InitProc is the only waiter, so the form's handle
        /// exists before anything can call Invoke on it.
        /// </summary>
        private static readonly AutoResetEvent _controllerFormShown = new AutoResetEvent(false);
        private static IMainProcessPing _mainProcessPing;
        private static Form _controllerForm;

        /// <summary>
        /// Stores the id for reuse by the fault handler, then opens a host around the given
        /// controller instance with message, buffer and array quotas of 100,000,000 bytes; Open
        /// must run before the main process can reach the contract.
        /// </summary>
        public static void CreateConnectPoint(MatroxProcessCommunicationController matroxProcessCommunicateController, string guid)
        {
            _guid = guid;
            _matroxProcessCommunicateControllerHost = new ServiceHost(matroxProcessCommunicateController);
            _matroxProcessCommunicateControllerHost.Faulted += MatroxProcessCommunicateControllerHostFaulted;
            var netNamedPipeBinding = new NetTcpBinding(SecurityMode.None)
            {
                ReaderQuotas = { MaxBytesPerRead = 100000000, MaxArrayLength = 100000000 },
                MaxReceivedMessageSize = 100000000,
                MaxBufferSize = 100000000,
                MaxBufferPoolSize = 100000000
            };
            _matroxProcessCommunicateControllerHost.AddServiceEndpoint(typeof(IMatroxProcessContract), netNamedPipeBinding, NetTools.LocalEndpoint.Address(Address + _guid));
            _matroxProcessCommunicateControllerHost.Open();
        }

        /// <summary>
        /// Rebuilds the host on the same pipe address after a fault, with the size quotas of
        /// CreateConnectPoint and MaxStringContentLength raised as well.
        /// </summary>
        private static void MatroxProcessCommunicateControllerHostFaulted(object sender, EventArgs e)
        {
            try
            {
                // Abort errors are ignored because the faulted host is discarded either way.
                _matroxProcessCommunicateControllerHost.Abort();
            }
            catch
            {
            }
            var netNamedPipeBinding = new NetTcpBinding(SecurityMode.None)
            {
                ReaderQuotas = { MaxStringContentLength = 300000, MaxBytesPerRead = 100000000, MaxArrayLength = 100000000 },
                MaxReceivedMessageSize = 100000000,
                MaxBufferSize = 100000000,
                MaxBufferPoolSize = 100000000
            };
            _matroxProcessCommunicateControllerHost = new ServiceHost(_controller);
            _matroxProcessCommunicateControllerHost.Faulted += MatroxProcessCommunicateControllerHostFaulted;
            _matroxProcessCommunicateControllerHost.AddServiceEndpoint(typeof(IMatroxProcessContract), netNamedPipeBinding, NetTools.LocalEndpoint.Address(Address + _guid));
            _matroxProcessCommunicateControllerHost.Open();
        }

        /// <summary>
        /// Any exception from Ping ends the loop and shuts this process down.
        /// </summary>
        private static void PingProc()
        {
            try
            {
                while (!_isClosed)
                {
                    _mainProcessPing.Ping();
                    Thread.Sleep(2000);
                }
            }
            catch (Exception)
            {
                CloseApp();
            }
        }

        private static void CloseControllerForm()
        {
            _controllerForm.Close();
            _controller.Close();
            _matroxProcessCommunicateControllerHost.Close();
        }
        private static void CloseApp()
        {
            try
            {
                // Set first so the ping loop stops even when the Invoke below fails.
                _isClosed = true;
                var method = new CloseControllerFormDelegate(CloseControllerForm);
                // Closing must run on the form's own thread; closing the form ends Application.Run
                // in Main.
                _controllerForm.Invoke(method);
            }
            catch(Exception e)
            {
                Logger.ErrorException("Error closing app in ping proc.", e);
                try
                {
                    // Last resort when the form cannot be closed normally; a failure to kill is
                    // ignored.
                    Process.GetCurrentProcess().Kill();
                }
                catch
                {
                }
            }
        }

        public static void Main(string[] args)
        {
            // Without the id argument there is no address to host on, so nothing starts.
            if (args.Length > 0)
            {
                try
                {
                    _controllerForm = new Form { WindowState = FormWindowState.Minimized };
                    _controllerForm.Shown += ControllerFormShown;
                    _controllerForm.Visible = false;
                    _controller = new MatroxProcessCommunicationController(_controllerForm);

                    // Runs InitProc with the id; it stays blocked on the shown event until
                    // Application.Run shows the form.
                    var initThread = new Thread(InitProc);
                    initThread.Start(args[0]);

                    Application.EnableVisualStyles();
                    // InitProc blocks until the form is shown, so the WCF host and ping start only
                    // after the form has a handle that CloseApp can Invoke on. The form is run in
                    // this one message loop, which ends when CloseApp closes it.
                    Application.Run(_controllerForm);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs whether the message loop ended normally or threw, since exceptions from
                    // the form are swallowed above.
                    _controller.Close();
                }
            }

        }

        private delegate void CloseControllerFormDelegate();

        /// <summary>
        /// Connects to a fixed local address of the main process; the immediate Ping checks that it
        /// is reachable. If the Ping or the channel creation throws, CloseApp sets _isClosed, so
        /// the ping thread started afterwards exits at once.
        /// </summary>
        private static void CreatePingToMainProcess()
        {
            var netNamedPipeBinding = new NetTcpBinding(SecurityMode.None) { ReaderQuotas = { MaxStringContentLength = 300000 } };
            _mainProcessPing = null;
            try
            {
                _mainProcessPing =
                    ChannelFactory<IMainProcessPing>.CreateChannel(netNamedPipeBinding,
                        new EndpointAddress(NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping")));
                _mainProcessPing.Ping();
            }
            catch (Exception)
            {
                CloseApp();
            }
        }

        private static void InitProc(object threadState)
        {
            // Waits for the form to be shown, so its handle exists for the Invoke in CloseApp.
            _controllerFormShown.WaitOne();
            string guid = (string)threadState;
            CreateConnectPoint(_controller, guid);

            CreatePingToMainProcess();

            _pingThread = new Thread(PingProc) { IsBackground = true, Name = "PingThread" };
            _pingThread.Start();
        }

        private static void ControllerFormShown(object sender, EventArgs e)
        {
            _controllerFormShown.Set();
            // Hides the form again right after Application.Run first shows it, so it stays
            // invisible while its message loop keeps running.
            _controllerForm.Visible = false;
        }
    }
}
