/*
 * Drives a Matrox video wall through the MatroxNetApiSdk.Matrox instance held in _matrox, which is
 * built from the system temp path and the configured preview width, height and timeout. Init
 * starts a background thread that keeps a folder of .vmfu description files, one per Matrox input,
 * in step with the device, and opens a WCF long poll client. Show, change and close requests each
 * run on a new thread: they rebuild a MatroxNetApiSourceMeta from the source XML and turn it into
 * window calls keyed by the source ID. The keep-aspect choice is stored on each window as a named
 * value so later changes can reuse it. When a shown input reports its real size, that size goes
 * back out as a SourceChange command through the long poll client.
 */
namespace MatroxNetApi.Visualization
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;

    using Configuration;

    using Interfaces;

    using MatroxNetApi.MatroxNetApiSdk;

    using Persistence.XSD.Command;

    using Plugins;
    using Plugins.ImplImport;
    using Plugins.SourceCreation;

    using Visualization;

    /// <summary>
    /// The matrox net api visualization.
    /// </summary>
    internal class MatroxNetApiVisualizatorModule : VisualizatorModule
    {
        /// <summary>
        /// The long poll client.
        /// </summary>
        private ILongPollClient _longPollClient;

        /// <summary>
        /// The _source creator.
        /// </summary>
        private readonly ISourceCreator _sourceCreator = new SourceCreation.MatroxNetApiSourceCreator();

        /// <summary>
        /// The _matrox.
        /// </summary>
        private readonly MatroxNetApiSdk.Matrox _matrox = new MatroxNetApiSdk.Matrox(Path.GetTempPath(), ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewWidth, ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewHeight, ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewTimeOut);

        /// <summary>
        /// The _refresh inputs.
        /// </summary>
        private volatile bool _refreshInputs = true;
        
        /// <summary>
        /// The _capture preview.
        /// </summary>
        private volatile bool _capturePreview = true;

        /// <summary>
        /// Initializes.
        /// </summary>
        public override void Init()
        {
            // Init returns at once. This thread retries RestartApi every second until it succeeds,
            // lists the inputs, and then polls them every 5 seconds; Dispose clearing
            // _refreshInputs ends the retries as well as the polling.
            new Thread(
                () =>
                    {
                        while (this._refreshInputs && !this._matrox.RestartApi())
                        {
                            Thread.Sleep(1000);
                        }

                        // The first listing passes clean as true, so every file already in
                        // InputsPath is deleted before the files are written again; later passes
                        // only update them.
                        if (this._refreshInputs) this.RefreshInputs(true);

                        while (this._refreshInputs)
                        {
                            this.RefreshInputs(false);
                            Thread.Sleep(5000);
                        }

                        // Reached only after Dispose has cleared _refreshInputs, whether the
                        // thread was still retrying the start or already polling.
                        this._matrox.StopApi();
                    }).Start();
            // Runs on the calling thread as soon as the worker has started, so the client exists
            // before any source is shown, whether or not the device is up yet.
            this.CreateLongPollClient();
        }

        /// <summary>
        /// Disposes.
        /// </summary>
        public override void Dispose()
        {
            this._capturePreview = false;
            // Clearing this flag is what lets the Init thread leave its retry and polling loops;
            // it checks the flag only between its sleeps.
            this._refreshInputs = false;

            this._matrox.Dispose();
        }

        /// <summary>
        /// Controls the need custom source preview.
        /// </summary>
        /// <returns>
        /// Result (bool).
        /// </returns>
        public override bool NeedCustomSourcePreview()
        {
            // Always true, so every preview for this plugin is served by GetCustomSourcePreview
            // below.
            return true;
        }

        /// <summary>
        /// Controls the get custom source preview.
        /// </summary>
        /// <param name="id">The id<see cref="string"/>.</param>
        /// <returns>
        /// Result (byte[]).
        /// </returns>
        public override byte[] GetCustomSourcePreview(string id)
        {
            // The bytes come straight from the Matrox SDK for that id, sized and timed by the
            // preview settings given when _matrox was built.
            return this._matrox.GetInputPreview(id);
        }

        /// <summary>
        /// Controls the get source description.
        /// </summary>
        /// <param name="id">The id<see cref="string"/>.</param>
        /// <returns>
        /// Result (SourceDescription).
        /// </returns>
        public override global::Visualization.SourceDescription GetSourceDescription(string id)
        {
            // Windows are looked up by the source ID; when none matches, null is passed on as the
            // description.
            var window = this._matrox.GetWindow(id);
            if (window != null)
            {
                return new global::Visualization.SourceDescription { Size = new Size(window.Width, window.Height), XYPosition = new Point(window.X, window.Y) };
            }
            return null;
        }

        /// <summary>
        /// Controls the get form handle.
        /// </summary>
        /// <param name="id">The id<see cref="string"/>.</param>
        /// <returns>
        /// Result (int).
        /// </returns>
        public override int GetFormHandle(string id)
        {
            // Returns 0 for every id, since these windows are drawn by the Matrox device and have
            // no form here.
            return 0;
        }

        /// <summary>
        /// Shows the source.
        /// </summary>
        /// <param name="source">Sets the source.</param>
        /// <param name="sourceCreator">Sets the sourceCreator.</param>
        /// <param name="wrapper">Sets the wrapper.</param>
        protected override void _ShowSource(Persistence.XSD.sourceType source, ISourceCreator sourceCreator, Wrapper wrapper)
        {
            // Done on a new thread so the caller returns at once; any exception inside, including
            // one from a missing long poll client, is swallowed and the window may simply not
            // appear.
            new Thread(
                () =>
                {
                    try
                    {
                        // The meta is built with this class's own _sourceCreator; the
                        // sourceCreator argument is not used.
                        var sourceMeta = (MatroxNetApiSourceMeta)this._sourceCreator.CreateSource(source);
                        // A window is only created when both position and size are present;
                        // otherwise nothing is shown.
                        if (sourceMeta.XYPosition != null && sourceMeta.Size != null)
                        {
                            // Any value other than "no" keeps the aspect ratio, and a missing
                            // value does not: "16:9" gives true, "no" gives false, null gives
                            // false.
                            var keepAspectRatio = sourceMeta.AspectRatio != null && !sourceMeta.AspectRatio.Equals("no");
                            // Missing Zindex becomes 0 and missing ShowHeader becomes false; the
                            // window is named by the source ID and fed from the input named by
                            // InputName.
                            this._matrox.AddWindow(sourceMeta.ID, sourceMeta.InputName, sourceMeta.XYPosition.Value.X, sourceMeta.XYPosition.Value.Y, sourceMeta.Size.Value.Width, sourceMeta.Size.Value.Height, keepAspectRatio, sourceMeta.Zindex ?? 0, sourceMeta.ShowHeader ?? false, sourceMeta.HeaderText);
                            // Stored as "True" or "False" so that _SourceChange can recover the
                            // choice when a later change carries no AspectRatio.
                            this._matrox.SetWindowValue(sourceMeta.ID, "aspect", keepAspectRatio.ToString());

                            // Re-applies the z order of every window, since the new window may
                            // have been placed among existing ones.
                            this.SetZIndex();

                            var input = this._matrox.GetInputSource(sourceMeta.InputName);
                            // Only when the device reports a real size, e.g. 1920 by 1080, is
                            // MediaSize filled in and sent back as a SourceChange command; a zero
                            // size sends nothing.
                            if (input != null && input.Width > 0 && input.Height > 0)
                            {
                                sourceMeta.MediaSize = new Size(input.Width, input.Height);
                                this.SendSourceChangeCommand(sourceMeta);
                            }
                        }
                    }
                    catch
                    {
                    }
                }).Start();
        }

        /// <summary>
        /// Called when [source change].
        /// </summary>
        /// <param name="source">Sets the source.</param>
        /// <param name="wrapper">Sets the wrapper.</param>
        protected override void _SourceChange(Persistence.XSD.sourceType source, Wrapper wrapper)
        {
            // Same pattern as _ShowSource: its own thread, with every exception swallowed.
            new Thread(
                () =>
                    {
                        try
                        {
                            var sourceMeta = (MatroxNetApiSourceMeta)this._sourceCreator.CreateSource(source);

                            // Geometry is only changed when both position and size are given; z
                            // index and header below are applied either way.
                            if (sourceMeta.XYPosition != null && sourceMeta.Size != null)
                            {
                                var keepAspectRatio = false;
                                // With no AspectRatio in the change, the value stored on the
                                // window is reused: "True" parses to true, while a missing or
                                // unreadable value leaves false.
                                if (sourceMeta.AspectRatio == null)
                                {
                                    var aspectRatio = this._matrox.GetWindowValue(sourceMeta.ID, "aspect");
                                    bool.TryParse(aspectRatio, out keepAspectRatio);
                                }
                                else
                                {
                                    // An explicit AspectRatio wins and is stored again for later
                                    // changes, with the same "no" rule as in _ShowSource.
                                    keepAspectRatio = !sourceMeta.AspectRatio.Equals("no");
                                    this._matrox.SetWindowValue(sourceMeta.ID, "aspect", keepAspectRatio.ToString());
                                }

                                this._matrox.SetWindow(sourceMeta.ID, sourceMeta.XYPosition.Value.X, sourceMeta.XYPosition.Value.Y, sourceMeta.Size.Value.Width, sourceMeta.Size.Value.Height, keepAspectRatio);
                            }

                            // Only this window's z index is set here, defaulting to 0; the other
                            // windows are not reordered as they are in _ShowSource.
                            this._matrox.SetWindowZindex(sourceMeta.ID, sourceMeta.Zindex ?? 0);
                            // The header is left alone unless ShowHeader is given in this change.
                            if (sourceMeta.ShowHeader != null) this._matrox.SetWindowText(sourceMeta.ID, sourceMeta.ShowHeader ?? false, sourceMeta.HeaderText);
                        }
                        catch
                        {
                        }
                    }).Start();
        }

        /// <summary>
        /// Called when [close source].
        /// </summary>
        /// <param name="wrapper">Sets the wrapper.</param>
        protected override void _CloseSource(Wrapper wrapper)
        {
            // Deleting runs on its own thread so the caller does not wait on the device.
            new Thread(()=>this._matrox.DeleteWindow(wrapper.ID)).Start();
        }

        /// <summary>
        /// Brings a window on top.
        /// </summary>
        /// <param name="wrapper">The wrapper<see cref="Wrapper"/>.</param>
        protected override void _BringOnTop(Wrapper wrapper)
        {
        }

        /// <summary>
        /// Creates the input.
        /// </summary>
        /// <param name="input">The input<see cref="Input"/>.</param>
        private void CreateInput(Input input)
        {
            var inputsPath = ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath;
            var inputsNames = ConfigurationManager.Instance.Configuration.Plugins.Videowall.Inputs;
            // The file name is "Input " plus the id unless the configured Inputs list has an entry
            // with that id: id 3 with no entry gives "Input 3.vmfu".
            string name = "Input " + input.InputId;
            if (inputsNames.Any(a => a.id == input.InputId))
            {
                var inputItem = inputsNames.FirstOrDefault(a => a.id == input.InputId);
                if (inputItem != null) name = inputItem.name;
            }
            var path = inputsPath + "/" + name + ".vmfu";
            try
            {
                var roomId = ConfigurationManager.Instance.Configuration.RoomID;
                var displayId = ConfigurationManager.Instance.Configuration.DisplayID.ToString();
                // The same template as in RefreshInputs: the resolved name is escaped and used for
                // both content-url and displayname, media-size is written as width x height such
                // as 1920x1080, and enabled is "True" or "False".
                var file = string.Format(@"<?xml version='1.0' encoding='utf-8'?>
                                    <meta-info type='videowall' content-url='{0}' displayname='{0}' file-content-size='0' file-content-modified-date='2012-05-21 16:19:03 UTC+4'>
                                    <parameter name='comment'></parameter>
                                    <parameter name='inputID'>{1}</parameter>
                                    <parameter name='displayID'>{2}</parameter>
                                    <parameter name='roomID'>{3}</parameter>
                                    <parameter name='icon'></parameter>
                                    <parameter name='preview'></parameter>
                                    <parameter name='media-size'>{4}x{5}</parameter>
                                    <parameter name='enabled'>{6}</parameter>
                                    <parameter name='inputName'>{7}</parameter>
                                    </meta-info>", SecurityElement.Escape(name), input.InputId, displayId, roomId, input.Width, input.Height, input.IsActive.ToString(), SecurityElement.Escape(input.Name));
                // Overwrites any existing file; write errors are ignored.
                File.WriteAllBytes(path, Encoding.UTF8.GetBytes(file));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refreshes the inputs.
        /// </summary>
        /// <param name="clean">The clean<see cref="bool"/>.</param>
        private void RefreshInputs(bool clean)
        {
            // Any exception ends this pass without a trace; the polling loop in Init tries again
            // five seconds later.
            try
            {
                var inputsPath = ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath;
                // Created on demand, so the folder need not exist before the first pass.
                if (!Directory.Exists(inputsPath)) Directory.CreateDirectory(inputsPath);

                // This removes every file in the folder, not only .vmfu files.
                if (clean)
                {
                    // clear all
                    foreach (var filepath in Directory.GetFiles(inputsPath))
                    {
                        File.Delete(filepath);
                    }
                }

                var inputsNames = ConfigurationManager.Instance.Configuration.Plugins.Videowall.Inputs;

                var inputs = this._matrox.GetInputs();
                foreach (var input in inputs)
                {
                    string name = "Input " + input.InputId;
                    // Same name rule as CreateInput; two inputs that resolve to the same name
                    // share one file.
                    if (inputsNames.Any(a => a.id == input.InputId))
                    {
                        var inputItem = inputsNames.FirstOrDefault(a => a.id == input.InputId);
                        if (inputItem != null) name = inputItem.name;
                    }

                    var path = inputsPath + "/" + name + ".vmfu";
                    // For an existing file only the enabled parameter is brought in line with the
                    // device; media-size and the other parameters keep the values from when the
                    // file was first written.
                    if (File.Exists(path))
                    {
                        var doc = System.Xml.Linq.XDocument.Load(path);
                        // When the file has no enabled parameter, enabled is null and the
                        // resulting exception ends this pass.
                        var enabled = doc.Root.Elements("parameter").Where(t => t.Attribute("name").Value.Equals("enabled")).FirstOrDefault();
                        // The file is saved only when the state has changed, so unchanged inputs
                        // are not rewritten every five seconds.
                        if (!enabled.Value.Equals(input.IsActive.ToString()))
                        {
                            enabled.Value = input.IsActive.ToString();
                            doc.Save(path);
                        }
                    }
                    else
                    {
                        var roomId = ConfigurationManager.Instance.Configuration.RoomID;
                        var displayId = ConfigurationManager.Instance.Configuration.DisplayID.ToString();
                        // A new input gets the full description, built exactly as in CreateInput.
                        var file = string.Format(@"<?xml version='1.0' encoding='utf-8'?>
                                    <meta-info type='videowall' content-url='{0}' displayname='{0}' file-content-size='0' file-content-modified-date='2012-05-21 16:19:03 UTC+4'>
                                    <parameter name='comment'></parameter>
                                    <parameter name='inputID'>{1}</parameter>
                                    <parameter name='displayID'>{2}</parameter>
                                    <parameter name='roomID'>{3}</parameter>
                                    <parameter name='icon'></parameter>
                                    <parameter name='preview'></parameter>
                                    <parameter name='media-size'>{4}x{5}</parameter>
                                    <parameter name='enabled'>{6}</parameter>
                                    <parameter name='inputName'>{7}</parameter>
                                    </meta-info>", SecurityElement.Escape(name), input.InputId, displayId, roomId, input.Width, input.Height, input.IsActive.ToString(), SecurityElement.Escape(input.Name));
                        File.WriteAllBytes(path, Encoding.UTF8.GetBytes(file));
                    }
                }
            }
            catch (Exception)
            {
            }
       }

        /// <summary>
        /// Creates the long poll client.
        /// </summary>
        private void CreateLongPollClient()
        {
            // Security is off and string content up to 300000 characters is allowed, so large
            // source XML fits in one command.
            var binding = new NetTcpBinding(SecurityMode.None) { ReaderQuotas = { MaxStringContentLength = 300000 } };
            ILongPollClient client = null;
            try
            {
                var channelFactory = new ChannelFactory<ILongPollClient>(binding, new EndpointAddress(NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/longpollclient")));
                client = channelFactory.CreateChannel();
                // Ping only checks reachability: when it throws, the channel made just before is
                // still kept; only a failure to create the factory or channel leaves the client
                // null.
                client.Ping();
            }
            catch
            {
            }

            this._longPollClient = client;
        }

        /// <summary>
        /// Sends the source change command.
        /// </summary>
        /// <param name="sourceMeta">The source meta<see cref="ISourceMeta"/>.</param>
        private void SendSourceChangeCommand(ISourceMeta sourceMeta)
        {
            // The meta, now carrying MediaSize, is turned back into source XML and sent as a
            // SourceChange command.
            var source = this._sourceCreator.CreateSourceType(sourceMeta);
            var command = new commandType { name = "SourceChange", source = source };
            this._longPollClient.SendChangeCommand(command);
        }

        /// <summary>
        /// Sets the z index.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void SetZIndex()
        {
            // The method is synchronized, so overlapping _ShowSource threads reorder one at a
            // time. Windows are fetched by index from 0 to count minus 1, and null entries are
            // skipped.
            var count = this._matrox.GetWindowsCount();
            var windows = new List<Window>();
            for (var i = 0; i < count; i++)
            {
                var window = this._matrox.GetWindow(i);
                if (window != null) windows.Add(window);
            }

            // Sorted by ascending ZIndex: with A at 2 and B at 1, B is handled first and then A.
            windows = windows.OrderBy(a => a.ZIndex).ToList();
            foreach (var window in windows)
            {
                // Each window is first dropped to 0 and then set back to its own value, in that
                // ascending order, using the caption as the window id.
                this._matrox.SetWindowZindex(window.Caption, 0);
                this._matrox.SetWindowZindex(window.Caption, window.ZIndex);
            }
        }        
    }
}
