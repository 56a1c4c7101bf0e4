/*
 * Runs the visualizer's lifetime on the calling thread. It clears temporary files, opens the ping
 * service, launches two helper executables, creates the show agent and the long-poll service, and
 * then blocks until Stop is called from another thread. Stop closes the show agent and signals the
 * event. Run then stops the long-poll service, closes the client and aborts the ping host. The
 * ping service opens before the show agent is attached, so early lookups from other processes
 * return null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Configuration;
using Interfaces;
using LongPollClient;
using LongPollService;
using NLog;
using ShowAgent;
using Visualizer.MainProcessPing;

namespace Visualizer
{
    public class VisualizerHost
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private Configuration.Configuration _config;
        private ServiceHost _pingHost = null;
        private MainProcessPing.MainProcessPing _mainProcessPing;
        private LongPollService.LongPollService _longPollService = null;
        private ShowAgent.ShowAgent _showAgent = null;

        /// <summary>
        /// An AutoResetEvent stays signalled until one waiter passes, so a Stop that comes before
        /// Run reaches WaitOne still lets Run finish.
        /// </summary>
        private AutoResetEvent _closedAppEvent = new AutoResetEvent(false);

        private void CloseMainProcessPing()
        {
            if (_pingHost != null)
            {
                try
                {
                    // Abort tears the host down at once instead of waiting for calls in progress;
                    // failures are only logged.
                    _pingHost.Abort();
                }
                catch (Exception e)
                {
                    logger.ErrorException("Error aborting Main proces ping host.", e);
                }
            }
        }

        private void OpenMainProcessPing()
        {
            _mainProcessPing = new MainProcessPing.MainProcessPing();

            // Passing an instance matches the service's single-instance mode, so every client
            // shares this object and the show agent set on it.
            _pingHost = new ServiceHost(_mainProcessPing);

            NetTcpBinding pipeBinding = new NetTcpBinding(SecurityMode.None);
            // Raised to 100,000,000 so that large byte arrays, such as source images, stay within
            // the reader quotas.
            pipeBinding.ReaderQuotas.MaxArrayLength = 100000000;
            pipeBinding.ReaderQuotas.MaxBytesPerRead = 100000000;
            pipeBinding.MaxConnections = 255;
            ServiceThrottlingBehavior throttleBehavior = new ServiceThrottlingBehavior();
            throttleBehavior.MaxConcurrentCalls = 100;
            throttleBehavior.MaxConcurrentInstances = 100;
            throttleBehavior.MaxConcurrentSessions = 100;
            _pingHost.Description.Behaviors.Add(throttleBehavior);
            _pingHost.AddServiceEndpoint(typeof(IMainProcessPing), pipeBinding,
                NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping"));
            _pingHost.Open();
        }

        private void DeleteTempFiles()
        {
            string tempFolder = ConfigurationManager.Instance.GetPathToTempFolder();
            // Each cleanup step has its own try block, so a missing or locked temp folder does not
            // stop the inputs folder from being cleared.
            try
            {
                Directory.Delete(tempFolder, true);
            }
            catch (Exception e)
            {
            }

            // Delete files from videowall inputs folder (after launch of Video walll app layouts are restored)
            try
            {
                DirectoryInfo di = new DirectoryInfo(ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath);
                // Only top-level files are deleted; subfolders stay.
                foreach (var file in di.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (Exception e)
            {
            }
        }

        public void Run()
        {
            DeleteTempFiles();
            OpenMainProcessPing();

            // Start screen capture process.
            try
            {
                // If either helper fails to start, the error is logged and startup continues.
                Process.Start("ScreenCapture.exe");
            }
            catch (Exception e)
            {
                logger.ErrorException("Error starting screen capture process.", e);
            }

            // Start ajax screen control process.
            try
            {
                Process.Start("AjaxScreenControl.exe");
            }
            catch (Exception e)
            {
                logger.ErrorException("Error starting ajax screen control process.", e);
            }

            LongPollClient.LongPollClient longPollClient = LongPollClient.LongPollClient.Instance;           
            _showAgent = new ShowAgent.ShowAgent();
            _mainProcessPing.SetShowAgent(_showAgent);

            _longPollService = new LongPollService.LongPollService(_showAgent);
            _longPollService.Run();

            _closedAppEvent.WaitOne();

            _longPollService.Stop();

            ConfigurationManager.Instance.AppEnd = true;
            LongPollClient.LongPollClient.Instance.Close();
            CloseMainProcessPing();
        }

        public void Stop()
        {
            _showAgent.CloseShowAgent();
            _closedAppEvent.Set();
        }
    }
}
