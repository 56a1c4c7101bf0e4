/*
 * Runs each shown source in a separate process and controls it over a WCF named-pipe channel.
 * ShowSource adds a Wrapper to _wrapperList before the protected _ShowSource starts the process,
 * connects to it and waits for its window, so later calls can find the wrapper by source id while
 * the show is still under way. The change, bring-on-top, preview and description calls look up the
 * wrapper and forward to its channel, and CloseSource removes the wrapper and ends the process. A
 * background watcher drops any source whose process goes away and raises SourceClosedEvent for it,
 * unless CloseSource removed it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Interfaces;
using NetTools;
using NLog;
using Persistence.XSD;
using Plugins.Exceptions;
using Plugins.ProcessCommunication;
using Visualization;

namespace Plugins.ImplImport
{
    /// <summary>
    /// Shows each source by starting the module's own plugin exe again with a GUID and driving it
    /// over PluginProcessContract. Modules that show sources some other way override the
    /// protected members. Calls on a shown source's channel take turns (lock on its wrapper):
    /// Mono's WCF hands concurrent replies on one channel to the wrong caller.
    /// </summary>
    public class VisualizatorModule : IVisualizatorModule
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every read and write of this list happens under a lock on the list itself, since watcher
        /// threads remove from it while callers add, find and remove.
        /// </summary>
        protected List<Wrapper> _wrapperList = new List<Wrapper>();

        /// <summary>
        /// Fallback creator, used by ShowSource only when the caller passes null.
        /// </summary>
        private ISourceCreator _sourceCreator;

        public event SourceClosedEventHandler SourceClosedEvent;
        public event SourceShownEventHandler SourceShownEvent;

        public virtual void Init()
        {
        }

        public virtual void Dispose()
        {
        }

        public virtual bool NeedCustomSourcePreview()
        {
            return false;
        }

        public virtual byte[] GetCustomSourcePreview(string id)
        {
            // An unknown id leaves wrapper null, so the lock below throws; that and any channel
            // fault end in the catch and return null.
            var wrapper = FindWrapper(id);
            try
            {
                lock (wrapper) return wrapper.communicateChannel != null ? wrapper.communicateChannel.GetPreviewImage() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual SourceDescription GetSourceDescription(string id)
        {
            // Same lookup and failure rules as GetCustomSourcePreview: an unknown id or a channel
            // fault returns null.
            var wrapper = FindWrapper(id);
            try
            {
                lock (wrapper) return wrapper.communicateChannel != null ? wrapper.communicateChannel.GetSourceDescription() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual int GetFormHandle(string id)
        {
            var wrapper = FindWrapper(id);
            // 0 means no handle, returned for an unknown id and for a source whose ShowSource has
            // not finished.
            if (wrapper == null || !wrapper.shown) return 0;
            try
            {
                // The channel is asked only while the cached value is 0, so after one nonzero
                // answer it is not called again; a failed call keeps 0 and is retried next time.
                if (wrapper.formHandle == 0 && wrapper.communicateChannel != null)
                    lock (wrapper) wrapper.formHandle = wrapper.communicateChannel.GetFormHandle();
            }
            catch (Exception)
            {
            }
            return wrapper.formHandle;
        }

        public void SetSourceCreator(ISourceCreator sourceCreator)
        {
            _sourceCreator = sourceCreator;
        }

        public void ShowSource(sourceType source, ISourceCreator sourceCreator)
        {
            // The wrapper is listed before the show starts so that SourceChange for this id can
            // find it and block on shownEvent until the show completes.
            var wrapper = new Wrapper { ID = source.id };
            lock (_wrapperList) _wrapperList.Add(wrapper);
            try
            {
                _ShowSource(source, sourceCreator ?? _sourceCreator, wrapper);
            }
            catch (Exception)
            {
                // A failed show must not leave a half-made source behind for later lookups by this
                // id.
                lock (_wrapperList) _wrapperList.Remove(wrapper);
                throw;
            }
            // Set here as well as in _ShowSource, so overrides of _ShowSource that do not set them
            // still release waiting SourceChange calls.
            wrapper.shown = true;
            wrapper.shownEvent.Set();
        }

        /// <summary>
        /// Only CloseSourceException leaves; SourceClosedEvent follows on another thread, with the
        /// id as its sender.
        /// </summary>
        public void CloseSource(string id)
        {
            Wrapper wrapper;
            lock (_wrapperList)
            {
                // The watcher removes under the same lock, so only one of them gets the wrapper
                // and SourceClosedEvent is raised once per source.
                wrapper = _wrapperList.Find(x => x.ID == id);
                if (wrapper != null) _wrapperList.Remove(wrapper);
            }
            if (wrapper == null) throw new CloseSourceException();
            try
            {
                _CloseSource(wrapper);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error closing source " + id, ex);
                throw new CloseSourceException();
            }
            finally
            {
                // Queued in finally, so listeners hear of the close even when _CloseSource failed
                // and CloseSourceException is thrown.
                ThreadPool.QueueUserWorkItem(state => RaiseSourceClosedEvent(id));
            }
        }

        /// <summary>
        /// Waits until the source is shown; only SourceChangeException leaves.
        /// </summary>
        public void SourceChange(sourceType source)
        {
            var wrapper = FindWrapper(source.id);
            if (wrapper == null) throw new SourceChangeException();
            try
            {
                // Blocks with no timeout until ShowSource signals the show; for a source already
                // shown it returns at once.
                wrapper.shownEvent.WaitOne();
                _SourceChange(source, wrapper);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error changing source " + source.id, ex);
                throw new SourceChangeException();
            }
        }

        public void BringSourceOnTop(string id)
        {
            var wrapper = FindWrapper(id);
            if (wrapper == null) throw new BringSourceOnTopException();
            try
            {
                _BringOnTop(wrapper);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error bringing source on top " + id, ex);
                throw new BringSourceOnTopException();
            }
        }

        /// <summary>
        /// Starts this module's exe with a new GUID, connects to the controller it hosts, hands it
        /// the source and waits until the window is shown.
        /// </summary>
        protected virtual void _ShowSource(sourceType source, ISourceCreator sourceCreator, Wrapper wrapper)
        {
            // The same GUID is the child's only argument and also names the pipe address below, so
            // each process gets a distinct endpoint.
            var guid = Guid.NewGuid().ToString();
            wrapper.process = Process.Start(new ProcessStartInfo
            {
                FileName = GetType().Assembly.Location,
                Arguments = guid,
                UseShellExecute = false
            });
            var address = new EndpointAddress(LocalEndpoint.Address("net.pipe://localhost/visualizer/plugin_" + guid));
            // The process needs time to start and open its endpoint: up to about 20 s.
            for (var counter = 0; wrapper.communicateChannel == null; counter++)
            {
                PluginProcessContract channel = null;
                try
                {
                    channel = ChannelFactory<PluginProcessContract>.CreateChannel(Program.CreateBinding(), address);
                    channel.Ping();
                    wrapper.communicateChannel = channel;
                }
                catch (Exception)
                {
                    // Each failed attempt aborts its half-opened channel before retrying; a child
                    // that has already exited ends the wait at once instead of running out the 200
                    // tries.
                    if (channel != null) ((ICommunicationObject)channel).Abort();
                    if (counter >= 200 || wrapper.process.HasExited)
                    {
                        KillProcess(wrapper.process);
                        throw new Exception("Plugin process of source " + source.id + " does not answer.");
                    }
                    Thread.Sleep(100);
                }
            }

            wrapper.communicateChannel.Init(source);
            // isShown is polled at most 39 times, 100 ms apart (about 3.9 s); the source is marked
            // shown afterwards whether or not the child ever answered true.
            var tries = 0;
            while (!wrapper.communicateChannel.isShown() && ++tries < 40)
            {
                Thread.Sleep(100);
            }
            wrapper.shown = true;
            wrapper.shownEvent.Set();
            // The handle is fetched after shown is set, and RaiseFormShownEvent passes it on as an
            // IntPtr.
            wrapper.formHandle = wrapper.communicateChannel.GetFormHandle();
            RaiseFormShownEvent(source.id, new IntPtr(wrapper.formHandle));

            // A background thread, so the watcher does not keep the host process alive when it
            // exits.
            new Thread(() => WatchProcess(wrapper, address)) { IsBackground = true }.Start();
        }

        protected virtual void _SourceChange(sourceType source, Wrapper wrapper)
        {
            // The lock keeps this call from overlapping any other call on the same channel; unlike
            // the getters, a fault here propagates to SourceChange.
            lock (wrapper) wrapper.communicateChannel.SourceChangeAsync(source);
        }

        /// <summary>
        /// Asks the process to close and kills it when it is still there after 5 s.
        /// </summary>
        protected virtual void _CloseSource(Wrapper wrapper)
        {
            try
            {
                // Errors from the close request are swallowed so the abort and the process wait
                // below still run.
                if (wrapper.communicateChannel != null) lock (wrapper) wrapper.communicateChannel.CloseSourceAsync();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Mono's Abort throws when the plugin has already closed the connection.
                try
                {
                    if (wrapper.communicateChannel != null) ((ICommunicationObject)wrapper.communicateChannel).Abort();
                }
                catch (Exception)
                {
                }
                // Runs even when no channel was made; a process still running after 5000 ms is
                // killed.
                if (wrapper.process != null && !wrapper.process.WaitForExit(5000)) KillProcess(wrapper.process);
            }
        }

        protected virtual void _BringOnTop(Wrapper wrapper)
        {
            lock (wrapper) wrapper.communicateChannel.BringSourceOnTopAsync();
        }

        protected void RaiseFormShownEvent(string id, IntPtr handle)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = SourceShownEvent;
            if (handler != null) handler(this, new SourceShownEventArgs { SourceId = id, WindowHandle = handle });
        }

        private void RaiseSourceClosedEvent(string id)
        {
            var handler = SourceClosedEvent;
            if (handler != null) handler(id, EventArgs.Empty);
        }

        private Wrapper FindWrapper(string id)
        {
            // Returns null for an unknown id, and the first match if ids repeat, since ShowSource
            // does not check for duplicates.
            lock (_wrapperList) return _wrapperList.Find(x => x.ID == id);
        }

        /// <summary>
        /// Pings the plugin process every 2 s on a channel of its own; when the process has gone
        /// without being closed, its source is dropped and reported closed.
        /// </summary>
        private void WatchProcess(Wrapper wrapper, EndpointAddress address)
        {
            try
            {
                var channel = ChannelFactory<PluginProcessContract>.CreateChannel(Program.CreateBinding(), address);
                // Any Ping failure also ends the loop, so a process that stops answering counts as
                // gone and is killed below even if it is still running.
                while (!wrapper.process.HasExited)
                {
                    channel.Ping();
                    Thread.Sleep(2000);
                }
            }
            catch (Exception)
            {
            }
            bool removed;
            // Remove returns false when CloseSource already took the wrapper, so a normal close is
            // not reported a second time here.
            lock (_wrapperList) removed = _wrapperList.Remove(wrapper);
            if (removed)
            {
                Logger.Error("Plugin process of source " + wrapper.ID + " ended.");
                KillProcess(wrapper.process);
                RaiseSourceClosedEvent(wrapper.ID);
            }
        }

        private static void KillProcess(Process process)
        {
            try
            {
                // HasExited and Kill can still throw, for example when the process exits between
                // the two calls; that is swallowed, since all that matters here is that the
                // process ends.
                if (!process.HasExited) process.Kill();
            }
            catch (Exception)
            {
            }
        }
    }
}
