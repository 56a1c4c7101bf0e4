/*
 * Drives Matrox sources through a separate process reached over a WCF channel. When the videowall
 * plugin is enabled and the named library loads, the static constructor starts that process from
 * this same assembly with a fresh GUID. It then connects to an address built from that GUID and
 * starts a background thread that pings the process every two seconds. The show, change, close and
 * bring-to-top hooks forward each request through a private wrapper that holds ChannelLock; on any
 * failure the wrapper aborts the channel, builds a new one to the same address and retries once,
 * and a second failure propagates.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Visualization;
using Interfaces;
using Configuration;
using Persistence.XSD;
using Plugins.ImplImport;
using Matrox.UI;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Matrox.ProcessCommunication;
using System.Threading;
using System.Diagnostics;
using Persistence;
using NLog;

namespace Matrox.Visualization
{
    public class MatroxVisualizatorModule : VisualizatorModule
    {
        /// <summary>
        /// Used only to check whether the library loads; the handle is released right after.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Empty unless the static constructor launches the helper process; the constructor and the
        /// channel rebuild both append it to the same address, so a rebuilt channel reaches the
        /// same process.
        /// </summary>
        private static readonly string ProcessGuid;

        /// <summary>
        /// One proxy shared by every instance; it is replaced whenever a call fails, and stays null
        /// if the static constructor never created one.
        /// </summary>
        private static IMatroxProcessContract _communicateChannel;

        /// <summary>
        /// Every call on _communicateChannel, with its abort, rebuild and retry, takes turns on this
        /// lock: Mono's WCF hands concurrent replies on one channel to the wrong caller and refuses
        /// to open a channel twice at once.
        /// </summary>
        private static readonly object ChannelLock = new object();

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        static MatroxVisualizatorModule()
        {
            // Assigned first so the readonly field has a value even when the videowall branch is
            // skipped or throws.
            ProcessGuid = string.Empty;
            // Every startup failure is swallowed so loading the type never throws; the module is
            // then left without a working channel.
            try
            {
                if (ConfigurationManager.Instance.Configuration.Plugins.Videowall.Enabled)
                {
                    // A non-zero handle means the library loaded; it is freed at once and a
                    // failure to free it is ignored, since only the successful load matters.
                    IntPtr videowallModulePtr = LoadLibrary("mtxvwd.dll");
                    if (!videowallModulePtr.Equals(IntPtr.Zero))
                    {
                        try
                        {
                            FreeLibrary(videowallModulePtr);
                        }
                        catch { }
                        // The same GUID is the only argument of the started process and also ends
                        // the endpoint address below.
                        ProcessGuid = Guid.NewGuid().ToString();
                        ProcessStartInfo startInfo = new ProcessStartInfo()
                        {
                            Arguments = ProcessGuid,
                            FileName = typeof(MatroxVisualizatorModule).Assembly.Location
                        };
                        // The started executable is this plugin's own assembly file.
                        Process.Start(startInfo);
                        // Sve velicine koje dopustavaju da se salju `veliki upiti` lijepo namjestimo
                        NetTcpBinding pipeBinding = new NetTcpBinding(SecurityMode.None)
                        {
                            ReaderQuotas =
                            {
                                MaxBytesPerRead = 100000000,
                                MaxArrayLength = 100000000
                            }
                        };
                        // These limits match those in RecreateCommunicateChannelToMatroxProcess;
                        // changing one set without the other makes a rebuilt channel accept
                        // different message sizes.
                        pipeBinding.MaxReceivedMessageSize = 100000000;
                        pipeBinding.MaxBufferSize = 100000000;
                        pipeBinding.MaxBufferPoolSize = 100000000;
                        pipeBinding.ReaderQuotas.MaxStringContentLength = 300000;
                        bool connected = false;
                        // Pokusaj spajanja neka traje od najvise 10s
                        int counter = 0;
                        // Each failed attempt waits 100 ms; because counter++ is checked after the
                        // attempt, the loop makes at most 101 attempts (counter 0 to 99 continues,
                        // 100 stops). A channel created before a failed Ping stays assigned, so
                        // _communicateChannel can be non-null even when connected ends false.
                        do
                        {
                            try
                            {
                                _communicateChannel = ChannelFactory<IMatroxProcessContract>.CreateChannel(pipeBinding,
                                    new EndpointAddress(NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/plugin_" + ProcessGuid)));
                                _communicateChannel.Ping();
                                connected = true;
                            }
                            catch
                            {
                                Thread.Sleep(100);
                            }
                        } while (!connected && counter++ < 100);

                        // The ping thread starts only after a successful Ping, and as a background
                        // thread it does not keep the application alive at exit.
                        if (connected)
                        {
                            Thread pingingProcess = new Thread(PingingMatroxProcess);
                            pingingProcess.IsBackground = true;
                            pingingProcess.Start();
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        public override bool NeedCustomSourcePreview()
        {
            return true;
        }

        public override SourceDescription GetSourceDescription(string id)
        {
            // Unlike the show, change, close and bring-to-top paths, this call has no rebuild and
            // retry, so a broken channel throws straight to the caller.
            lock (ChannelLock) return _communicateChannel.GetSourceDescription(id);
        }

        /// <summary>
        /// Returns null for an id with no wrapper in _wrapperList, so only sources this module is
        /// showing are queried; the list lock is released before the cross-process call.
        /// </summary>
        public override byte[] GetCustomSourcePreview(string id)
        {
            Wrapper wrapper;
            lock (_wrapperList)
            {
                wrapper = _wrapperList.Find(x => x.ID == id);
            }
            if (wrapper == null) return null;
            lock (ChannelLock) return _communicateChannel.GetSourcePreview(wrapper.ID);
        }

        private static void PingingMatroxProcess()
        {
            try
            {
                // Loops until the application signals its end. An exception from PingMatroxProcess
                // escapes only when the Ping after a rebuild also fails; it ends the loop and the
                // thread, so pinging stops for good after logging.
                while (!ConfigurationManager.Instance.AppEnd)
                {
                    PingMatroxProcess();
                    Thread.Sleep(2000);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error pinging matrox process.", ex);
            }
        }

        /// <summary>
        /// A formHandle of 0 means not fetched yet: the handle is fetched from the process once the
        /// source is shown, then cached on the wrapper. Unknown ids and sources not yet shown both
        /// give 0.
        /// </summary>
        public override int GetFormHandle(string id)
        {
            Wrapper wrapper;
            lock (_wrapperList)
            {
                wrapper = _wrapperList.Find(x => x.ID == id);
            }
            if (wrapper != null)
            {
                if (wrapper.shown)
                {
                    if (wrapper.formHandle == 0)
                    {
                        lock (ChannelLock) wrapper.formHandle = _communicateChannel.GetFormHandle(id);
                    }
                    return wrapper.formHandle;
                }
                return 0;
            }
            return 0;
        }

        private static void RecreateCommunicateChannelToMatroxProcess(string errorMessage)
        {
            // Built fresh on every rebuild with the same quotas as the static constructor.
            NetTcpBinding pipeBinding = new NetTcpBinding(SecurityMode.None) { ReaderQuotas = { MaxStringContentLength = 300000, MaxBytesPerRead = 100000000, MaxArrayLength = 100000000 } };
            pipeBinding.MaxReceivedMessageSize = 100000000;
            pipeBinding.MaxBufferSize = 100000000;
            pipeBinding.MaxBufferPoolSize = 100000000;

            // Each call site holds ChannelLock while the field is replaced, so no other call uses
            // it mid-swap.
            _communicateChannel =
                ChannelFactory<IMatroxProcessContract>.CreateChannel(pipeBinding, new EndpointAddress(NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/plugin_" + ProcessGuid)));
            // Ping passes null so the periodic reconnects are not logged; failed commands pass
            // their exception message.
            if (errorMessage != null)
            {
                Logger.Error("Channel to Matrox process was recreated: " + errorMessage);
            }
        }

        private static void AbortCommunicateChannelToMatroxProcess()
        {
            // Abort rather than Close, since a failed channel cannot close cleanly; any exception
            // is dropped because the channel is about to be replaced.
            try
            {
                ((ICommunicationObject)_communicateChannel).Abort();
            }
            catch { }
        }

        private static void PingMatroxProcess()
        {
            lock (ChannelLock)
            {
                try
                {
                    _communicateChannel.Ping();
                }
                catch (Exception)
                {
                    // Abort, rebuild and the second Ping run inside the same lock, so no other
                    // call reaches the half-replaced channel; an exception from the second Ping
                    // leaves the lock and ends PingingMatroxProcess.
                    AbortCommunicateChannelToMatroxProcess();
                    RecreateCommunicateChannelToMatroxProcess(null);
                    _communicateChannel.Ping();
                }
            }
        }

        private void CreateAndInitSource(sourceType source)
        {
            lock (ChannelLock)
            {
                try
                {
                    _communicateChannel.CreateAndInitSource(source);
                }
                catch (Exception ex)
                {
                    // The exception message is passed on so the rebuild is logged with its cause.
                    AbortCommunicateChannelToMatroxProcess();
                    RecreateCommunicateChannelToMatroxProcess(ex.Message);
                    _communicateChannel.CreateAndInitSource(source);
                }
            }
        }

        /// <summary>
        /// Each poll in _ShowSource goes through here, so a failing channel is rebuilt at most once
        /// per poll.
        /// </summary>
        private bool isSourceShown(string id)
        {
            lock (ChannelLock)
            {
                try
                {
                    return _communicateChannel.IsShown(id);
                }
                catch (Exception ex)
                {
                    AbortCommunicateChannelToMatroxProcess();
                    RecreateCommunicateChannelToMatroxProcess(ex.Message);
                    return _communicateChannel.IsShown(id);
                }
            }
        }

        private void SourceChangeSync(sourceType source)
        {
            lock (ChannelLock)
            {
                try
                {
                    _communicateChannel.SourceChangeSync(source);
                }
                catch (Exception ex)
                {
                    AbortCommunicateChannelToMatroxProcess();
                    RecreateCommunicateChannelToMatroxProcess(ex.Message);
                    _communicateChannel.SourceChangeSync(source);
                }
            }
        }

        private void CloseSourceAsync(string id)
        {
            lock (ChannelLock)
            {
                try
                {
                    _communicateChannel.CloseSourceAsync(id);
                }
                catch (Exception ex)
                {
                    AbortCommunicateChannelToMatroxProcess();
                    RecreateCommunicateChannelToMatroxProcess(ex.Message);
                    _communicateChannel.CloseSourceAsync(id);
                }
            }
        }

        private void BringSourceOnTopSync(string id)
        {
            lock (ChannelLock)
            {
                try
                {
                    _communicateChannel.BringSourceOnTopSync(id);
                }
                catch (Exception ex)
                {
                    AbortCommunicateChannelToMatroxProcess();
                    RecreateCommunicateChannelToMatroxProcess(ex.Message);
                    _communicateChannel.BringSourceOnTopSync(id);
                }
            }
        }

        protected override void _ShowSource(sourceType source, ISourceCreator sourceCreator, Wrapper wrapper)
        {
            string id = source.id;
            CreateAndInitSource(source);

            // counter is pre-incremented, so the loop sleeps at most 39 times (counter 1 to 39),
            // about 3.9 s, before one last check below.
            int counter = 0;
            while (!isSourceShown(id) && ++counter < 40)
            {
                Thread.Sleep(100);
            }
            // A timeout is only logged: showing goes on, so waiters on shownEvent are released
            // even when the process never reports the source as shown.
            if (!isSourceShown(id))
            {
                Logger.Error("Error waiting for shown event in matrox plugin.");
            }
            wrapper.shownEvent.Set();
            wrapper.shown = true;
            // Fetching the handle and raising the shown event are best-effort; any failure is
            // swallowed so _ShowSource still completes. This handle is not stored on the wrapper,
            // so GetFormHandle fetches its own.
            try
            {
                int formHandle;
                lock (ChannelLock) formHandle = _communicateChannel.GetFormHandle(id);
                RaiseFormShownEvent(id, new IntPtr(formHandle));
            }
            catch (Exception) { }
        }

        protected override void _SourceChange(sourceType source, Wrapper wrapper)
        {
            // Skipped when there is no wrapper or the static constructor never created a channel.
            if (wrapper != null && _communicateChannel != null)
            {
                SourceChangeSync(source);
            }
        }

        protected override void _CloseSource(Wrapper wrapper)
        {
            // Same guard as _SourceChange; with no channel, closing does nothing.
            if (wrapper != null && _communicateChannel != null)
            {
                CloseSourceAsync(wrapper.ID);
            }
        }
        protected override void _BringOnTop(Wrapper wrapper)
        {
            // Same guard; bringing to top goes through the same retry-once wrapper.
            if (wrapper != null && _communicateChannel != null)
            {
                BringSourceOnTopSync(wrapper.ID);
            }
        }
    }
}
