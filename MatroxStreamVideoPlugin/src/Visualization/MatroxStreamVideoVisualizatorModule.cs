/*
 * Drives a Matrox video wall from show, change and close requests, turning each source into a
 * stream input and a window through the Matrox wrapper. Show, change and close each run on a new
 * background thread, so the calls return at once and can finish in any order. The _inputs map ties
 * each source ID to its generated input name, so that close and Dispose can delete the inputs.
 * Init retries the API restart on its own thread and opens a long-poll client for sending
 * SourceChange commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using MatroxNetApiSdk = MatroxNetApi.MatroxNetApiSdk;

namespace MatroxStreamVideoPlugin.Visualization
{
    /// <summary>
    /// stream-video plugin module
    /// </summary>
    public class MatroxStreamVideoVisualizatorModule
        : Plugins.ImplImport.VisualizatorModule
    {
        /// <summary>
        /// Builds MatroxStreamVideoSourceMeta from persisted sources, and source types from meta.
        /// </summary>
        private readonly Interfaces.ISourceCreator _sourceCreator
            = new SourceCreation.MatroxStreamVideoSourceCreator();

        /// <summary>
        /// Built with the system temp path and the videowall preview width, height and timeout, all
        /// read from configuration once when the module is constructed.
        /// </summary>
        private readonly MatroxNetApiSdk.Matrox _matrox
            = new MatroxNetApiSdk.Matrox(System.IO.Path.GetTempPath(),
                Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewWidth,
                Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewHeight,
                Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewTimeOut);

        /// <summary>
        /// Maps source ID to the Matrox input name. Every read and write happens under
        /// lock(_inputs) because background threads use it.
        /// </summary>
        private readonly Dictionary<string, string> _inputs = new Dictionary<string, string>();

        private Interfaces.ILongPollClient _longPollClient;

        public override void Init()
        {
            try
            {
                // RestartApi is retried once a second until it returns true. The separate thread
                // keeps Init from blocking, and any exception silently ends the retries.
                new Thread(() =>
                {
                    try
                    {
                        while (!_matrox.RestartApi())
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    catch { }
                }).Start();
                // This runs right after the thread starts, so the client may connect before the
                // API restart has succeeded.
                CreateLongPollClient();
            }
            catch
            {

            }
        }

        public override bool NeedCustomSourcePreview()
        {
            return true;
        }

        public override byte[] GetCustomSourcePreview(string id)
        {
            return _matrox.GetInputPreview(id);
        }

        public override global::Visualization.SourceDescription GetSourceDescription(string id)
        {
            // Returns null when the wrapper has no window for this ID; otherwise the position and
            // size come from the window.
            MatroxNetApiSdk.Window window = _matrox.GetWindow(id);
            if (window != null)
            {
                return new global::Visualization.SourceDescription
                {
                    Size = new Size(window.Width, window.Height),
                    XYPosition = new Point(window.X, window.Y)
                };
            }
            return null;
        }

        public override void Dispose()
        {
            try
            {
                List<string> inputs;
                // Names are copied under the lock so the DeleteSource calls run without holding
                // it. One failing delete skips the rest, because the loop shares one try.
                lock (_inputs)
                {
                    inputs = _inputs.Select(x => x.Value).ToList();
                }
                foreach (string input in inputs)
                {
                    _matrox.DeleteSource(input);
                }
            }
            catch { }
            // StopApi runs even if deleting inputs failed, and _matrox.Dispose runs even if
            // StopApi throws.
            try
            {
                _matrox.StopApi();
            }
            catch { }
            _matrox.Dispose();
        }

        public override int GetFormHandle(string id)
        {
            return 0;
        }

        protected override void _ShowSource(
            Persistence.XSD.sourceType source, Interfaces.ISourceCreator sourceCreator, Plugins.ImplImport.Wrapper wrapper)
        {
            new Thread((
                () =>
                {
                    try
                    {
                        // Uses the module's own creator. A missing position, size or URL returns
                        // without creating anything.
                        var metaData = (MatroxStreamVideoSourceMeta)_sourceCreator.CreateSource(source);
                        if (metaData.XYPosition == null
                            || metaData.Size == null
                            || string.IsNullOrEmpty(metaData.ContentURL))
                            return;
                        // Keeps the aspect ratio unless the setting is exactly "no"; a null
                        // setting gives false. Example: "16:9" gives true.
                        bool isKeepAspectRatio = metaData.AspectRatio != null && !metaData.AspectRatio.Equals("no");
                        // A dashless GUID gives a fresh 32-character input name on each show, so
                        // input names never collide.
                        var inputName = Guid.NewGuid().ToString().Replace("-", "");
                        if (_matrox.CreateStreamSource(inputName, metaData.ContentURL))
                        {
                            lock (_inputs)
                            {
                                // A second show for the same ID replaces the stored name.
                                _inputs[metaData.ID] = inputName;
                            }
                            // A missing Zindex becomes 0 and a missing ShowHeader becomes false.
                            _matrox.AddWindow(metaData.ID, inputName,
                                metaData.XYPosition.Value.X, metaData.XYPosition.Value.Y,
                                metaData.Size.Value.Width, metaData.Size.Value.Height,
                                isKeepAspectRatio, metaData.Zindex.HasValue ? metaData.Zindex.Value : 0, 
                                metaData.ShowHeader.HasValue?metaData.ShowHeader.Value:false, metaData.HeaderText
                                );
                            // Stores "True" or "False" on the window so that a later change
                            // without an AspectRatio can read it back.
                            _matrox.SetWindowValue(metaData.ID, "aspect", isKeepAspectRatio.ToString()); 
                        }
                    }
                    catch
                    {
                    }
                }
            )).Start();
        }

        protected override void _SourceChange(
            Persistence.XSD.sourceType source, Plugins.ImplImport.Wrapper wrapper)
        {
            new Thread((() =>
            {
                try
                {
                    var metaData = (MatroxStreamVideoSourceMeta)_sourceCreator.CreateSource(source);
                    // Geometry is updated only when both position and size are present; z-order
                    // and header are applied either way.
                    if (metaData.XYPosition != null && metaData.Size != null)
                    {
                        var isKeepAspectRatio = false;
                        if(metaData.AspectRatio==null)
                        {
                            // A missing or unparsable stored value leaves isKeepAspectRatio false.
                            var aspect = _matrox.GetWindowValue(metaData.ID, "aspect");
                            bool.TryParse(aspect, out isKeepAspectRatio);
                        }
                        else
                        {
                            isKeepAspectRatio = !metaData.AspectRatio.Equals("no");
                            // Stores the new choice so later changes without an AspectRatio reuse
                            // it.
                            _matrox.SetWindowValue(metaData.ID, "aspect", isKeepAspectRatio.ToString());
                        }
                        
                        _matrox.SetWindow(metaData.ID,
                            metaData.XYPosition.Value.X, metaData.XYPosition.Value.Y,
                            metaData.Size.Value.Width, metaData.Size.Value.Height,
                            isKeepAspectRatio);
                    }
                    // A missing Zindex resets the window to 0.
                    _matrox.SetWindowZindex(metaData.ID, metaData.Zindex.HasValue?metaData.Zindex.Value:0);
                    // Header text is changed only when the change carries ShowHeader.
                    if (metaData.ShowHeader.HasValue)
                        _matrox.SetWindowText(metaData.ID, 
                                    metaData.ShowHeader.HasValue?metaData.ShowHeader.Value:false, 
                                    metaData.HeaderText);
                }
                catch
                {
                }
            })).Start();
 

        }

        protected override void _CloseSource(Plugins.ImplImport.Wrapper wrapper)
        {
            new Thread((() =>
            {
                // The window is deleted before the input that feeds it.
                _matrox.DeleteWindow(wrapper.ID);
                string inputName=null;
                lock (_inputs)
                {
                    if (_inputs.ContainsKey(wrapper.ID))
                    {
                        inputName = _inputs[wrapper.ID];
                    }
                }
                // With no tracked input, for example when stream creation failed, only the window
                // is deleted.
                if (inputName != null)
                {
                    _matrox.DeleteSource(inputName);
                }
            })).Start();
        }

        protected override void _BringOnTop(Plugins.ImplImport.Wrapper wrapper)
        {

        }

        #region Service methods

        private void CreateLongPollClient()
        {
            // Security is off and string content may be up to 300000 characters.
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                ReaderQuotas = { MaxStringContentLength = 300000 }
            };
            Interfaces.ILongPollClient longPollClient = null;
            try
            {
                var pipeFactory = new ChannelFactory<Interfaces.ILongPollClient>(binding,
                    new EndpointAddress(NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/longpollclient")));
                longPollClient = pipeFactory.CreateChannel();
                // Ping checks the channel at once. On any failure _longPollClient is set to null,
                // because the assignment comes after the try.
                longPollClient.Ping();
            }
            catch
            {
            }
            _longPollClient = longPollClient;
        }

        private void SendSourceChangeCommand(Interfaces.ISourceMeta sourceMeta)
        {
            // Converts the meta back to a sourceType and sends it wrapped in a SourceChange
            // command.
            var source = _sourceCreator.CreateSourceType(sourceMeta);
            var command = new Persistence.XSD.Command.commandType
            {
                name = "SourceChange",
                source = source
            };
            _longPollClient.SendChangeCommand(command);
        }

        #endregion
    }
}
