/*
 * Drives the device's windows for the visualization host. Init clears the windows left on the
 * device, rewrites one input description file per device channel and connects a long-poll client.
 * Showing a source opens a window at the source's position and size, records which window belongs
 * to which source, applies aspect fitting and reports the detected input size back as a
 * SourceChange command. Changes switch the input and reshape the window, and closing a source
 * deletes its window. The source-to-window map is locked on every access, and every host-facing
 * method swallows all exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Configuration;
using Interfaces;
using Jupiter.JupiterSDK;
using Jupiter.SourceCreation;
using Jupiter.Properties;
using NetTools;
using Persistence.XSD;
using Persistence.XSD.Command;
using Plugins.ImplImport;
using Visualization;

namespace Jupiter.Visualization
{
    internal class JupiterVisualizatorModule: VisualizatorModule       
    {
        #region fields
        /// <summary>
        /// Maps a source id to its open device window. It is read and written only under a lock on
        /// itself.
        /// </summary>
        private readonly Dictionary<string, JupiterWindow> _sourceIdToWindow = new Dictionary<string, JupiterWindow>();
        private readonly ISourceCreator _sourceCreator = new JupiterSourceCreator();
        /// <summary>
        /// Constructing this connects to the device, so creating the module can block for up to
        /// five seconds.
        /// </summary>
        private readonly JupiterSDK.Jupiter _jupiter = new JupiterSDK.Jupiter();
        #endregion

        #region private
        private ILongPollClient _longPollClient;
        #endregion

        #region implementation

        public override void Init()
        {
            // Runs before the input files are written, and before the long-poll client that
            // SendSourceChangeCommand needs is created.
            DeleteAllWindows();
            RefreshInputs();
            CreateLongPollClient();
            // Also clears the device windows when the process exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => DeleteAllWindows();
        }
        
        public override void Dispose()
        {
            _jupiter.Dispose();
        }

        public override bool NeedCustomSourcePreview()
        {
            return false;
        }
        public override byte[] GetCustomSourcePreview(string id)
        {
            return null;
        }
        public override  SourceDescription GetSourceDescription( string id)
        {
            return null;
        }
        public override int GetFormHandle(string id)
        {
            return 0;
        }
        #endregion

        #region protected override

        protected override void _ShowSource(sourceType source, ISourceCreator sourceCreator, Wrapper wrapper)
        {
            try
            {
                // The cast expects the creator to return a JupiterSourceMeta, with InputId parsed
                // from the source's inputID parameter.
                var sourceMeta = (JupiterSourceMeta)_sourceCreator.CreateSource(source);
                // Nothing is opened unless the source has both a position and a size.
                if (sourceMeta.XYPosition != null && sourceMeta.Size != null)
                {
                    // OpenWindow places the raw box. The ChangeWindow call below refits it once
                    // the lock flag is known.
                    var windowId = _jupiter.OpenWindow(
                        sourceMeta.InputId,
                        sourceMeta.XYPosition.Value.X, 
                        sourceMeta.XYPosition.Value.Y, 
                        sourceMeta.Size.Value.Width,
                        sourceMeta.Size.Value.Height);
                    if (windowId != 0)
                    {
                        var windowInfo = new JupiterWindow {Id = windowId};
                        // Any AspectRatio value other than null or "no" locks the aspect ratio.
                        if (sourceMeta.AspectRatio != null && !sourceMeta.AspectRatio.Equals("no"))
                            windowInfo.LockAspectRatio = true;
                        lock (_sourceIdToWindow)
                        {
                            // Overwrites any earlier entry for the same source id.
                            _sourceIdToWindow[source.id] = windowInfo;
                        }
                        _jupiter.ChangeWindow(windowId, 
                            sourceMeta.XYPosition.Value.X, 
                            sourceMeta.XYPosition.Value.Y, 
                            sourceMeta.Size.Value.Width, 
                            sourceMeta.Size.Value.Height, 
                            windowInfo.LockAspectRatio);
                        int mediaWidth, mediaHeight;
                        // The detected size is reported only when the device gives positive
                        // dimensions.
                        if (_jupiter.GetInputSize(windowId, out mediaWidth, out mediaHeight))
                        {
                            if (mediaWidth > 0 && mediaHeight > 0)
                            {
                                sourceMeta.MediaSize = new Size(mediaWidth, mediaHeight);
                                // If the long-poll client could not be created, this call throws
                                // and the outer catch swallows it.
                                SendSourceChangeCommand(sourceMeta);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        protected override void _SourceChange(sourceType source, Wrapper wrapper)
        {
            try
            {
                var sourceMeta = (JupiterSourceMeta)_sourceCreator.CreateSource(source);
                JupiterWindow windowInfo = null;
                lock (_sourceIdToWindow)
                {
                    if (_sourceIdToWindow.ContainsKey(wrapper.ID))
                        windowInfo = _sourceIdToWindow[wrapper.ID];
                }
                // The input is switched only for a positive InputId.
                if (windowInfo != null && sourceMeta.InputId > 0)
                {
                    _jupiter.SetWindowInput(windowInfo.Id, sourceMeta.InputId);
                }
                if (windowInfo != null && sourceMeta.XYPosition != null && sourceMeta.Size != null)
                {
                    // A null AspectRatio keeps the window's previous lock setting. "no" unlocks
                    // it, and any other value locks it.
                    if (sourceMeta.AspectRatio != null)
                    {
                        windowInfo.LockAspectRatio = true;
                        if (sourceMeta.AspectRatio.Equals("no"))
                            windowInfo.LockAspectRatio = false;
                    }
                    _jupiter.ChangeWindow(windowInfo.Id,
                        sourceMeta.XYPosition.Value.X,
                        sourceMeta.XYPosition.Value.Y,
                        sourceMeta.Size.Value.Width,
                        sourceMeta.Size.Value.Height,
                        windowInfo.LockAspectRatio);
                }
            }
            catch
            {
            }
        }

        protected override void _CloseSource(Wrapper wrapper)
        {
            try
            {
                JupiterWindow windowInfo = null;
                // The entry is removed under the lock, but the device command is sent after the
                // lock is released.
                lock (_sourceIdToWindow)
                {
                    if (_sourceIdToWindow.ContainsKey(wrapper.ID))
                    {
                        windowInfo = _sourceIdToWindow[wrapper.ID];
                        _sourceIdToWindow.Remove(wrapper.ID);                    
                    }
                }
                if (windowInfo != null)
                    _jupiter.DeleteWindow(windowInfo.Id);
            }
            catch
            {
            }
        }

        protected override void _BringOnTop(Wrapper wrapper)
        {
        }

        #endregion

        #region private

        /// <summary>
        /// Deletes every file in the inputs folder, then writes one .vmfu file for each channel
        /// from 1 to the device's channel count. A file is named after the configured input with
        /// the same id, or "Input N" otherwise. For 3 channels with id 2 configured as "Camera",
        /// the files are Input 1.vmfu, Camera.vmfu and Input 3.vmfu. If the device reports 0
        /// channels, for example before login, the folder is just emptied.
        /// </summary>
        private void RefreshInputs()
        {
            try
            {
                var inputsPath = ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath;
                if (!Directory.Exists(inputsPath))
                    Directory.CreateDirectory(inputsPath);
                foreach (var file in Directory.GetFiles(inputsPath))
                    File.Delete(file);
                var cfgInputs = ConfigurationManager.Instance.Configuration.Plugins.Videowall.Inputs;
                var channelCnt = _jupiter.GetChannelCount();
                for (int i = 1; i <= channelCnt; i++)
                {
                    var name = "Input " + i;
                    if (cfgInputs.Any(a => a.id == i))
                    {
                        var info = cfgInputs.FirstOrDefault(a => a.id == i);
                        if (info != null)
                            name = info.name;
                    }
                    // The name is used in the file path as it stands. A name that cannot form a
                    // valid path makes the write throw, and only that channel's file is skipped.
                    var fileNamePath = inputsPath + "/" + name + ".vmfu";
                    try
                    {
                        var roomId = ConfigurationManager.Instance.Configuration.RoomID;
                        var displayId = ConfigurationManager.Instance.Configuration.DisplayID.ToString();
                        // media-size is written as a fixed 800x600. The detected size is sent
                        // later from _ShowSource. {0} fills both content-url and displayname,
                        // escaped for the XML attribute.
                        var content = string.Format(@"<?xml version='1.0' encoding='utf-8'?>
                                            <meta-info type='videowall' content-url='{0}' displayname='{0}' file-content-size='0' file-content-modified-date='2012-05-21 16:19:03 UTC+4'>
                                            <parameter name='comment'></parameter>
                                            <parameter name='inputID'>{1}</parameter>
                                            <parameter name='displayID'>{2}</parameter>
                                            <parameter name='roomID'>{3}</parameter>
                                            <parameter name='icon'></parameter>
                                            <parameter name='preview'></parameter>
                                            <parameter name='media-size'>{4}x{5}</parameter>
                                            </meta-info>", System.Security.SecurityElement.Escape(name), i, displayId, roomId, 800, 600);
                        File.WriteAllBytes(fileNamePath, Encoding.UTF8.GetBytes(content));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private void DeleteAllWindows()
        {
            _jupiter.DeleteAllWindows();
        }

        private void CreateLongPollClient()
        {
            // Uses a net.tcp binding with security off and a 300000-character limit on string
            // content.
            var binding = new NetTcpBinding(SecurityMode.None)
                              {
                                  ReaderQuotas =
                                      {
                                          MaxStringContentLength = 300000
                                      }
                              };
            ILongPollClient longPollClient = null;
            try
            {
                var factory = new ChannelFactory<ILongPollClient>(
                    binding,
                    new EndpointAddress(LocalEndpoint.Address("net.pipe://localhost/visualizer/longpollclient")));
                longPollClient = factory.CreateChannel();
                // The Ping checks that the channel works. If creating or pinging it fails,
                // _longPollClient stays null.
                longPollClient.Ping();
            }
            catch
            {
            }
            _longPollClient = longPollClient;
        }

        private void SendSourceChangeCommand(ISourceMeta sourceMeta)
        {
            // Converts the updated metadata back into a sourceType and sends it to the host as a
            // SourceChange command.
            var src = _sourceCreator.CreateSourceType(sourceMeta);
            var command = new commandType { name = "SourceChange", source = src };
            _longPollClient.SendChangeCommand(command);
        }

        #endregion
    }
}
