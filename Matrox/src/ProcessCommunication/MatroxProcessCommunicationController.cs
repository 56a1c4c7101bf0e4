/*
 * Runs as a single-instance service that owns the video-input windows, keeps one XML description
 * file per available input, and serves window bounds and preview images to callers. The
 * constructor opens the API, writes the input files once, and starts two background loops. One
 * loop polls the inputs every 500 ms and rewrites the files. The other repeatedly pulls frames for
 * every window that has a stream, encodes them as PNG, and publishes them as a whole new
 * dictionary. Window creation runs on a worker thread, while change, close and show are marshalled
 * onto the controller form's thread. `_idToFormDict` is the shared registry that ties these paths
 * together, and most accesses lock on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Configuration;
using Matrox.MatroxAPIInterop;
using Matrox.SourceCreation;
using Matrox.UI;
using NLog;
using Plugins.UI;
using Visualization;
using Point = System.Drawing.Point;

namespace Matrox.ProcessCommunication
{
    /// <summary>
    /// One service object handles every call and calls are processed one at a time; exception
    /// details are sent back inside faults.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class MatroxProcessCommunicationController : IMatroxProcessContract, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps a source id to its window; the preview loop, the creation threads and the UI thread
        /// all touch it, so reads and writes lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, Form> _idToFormDict = new Dictionary<string, Form>();

        private readonly MatroxSourceCreator _sourceCreator = new MatroxSourceCreator();
        private bool _running = true;
        private readonly Dictionary<string, FormWithInputIdWithStreamId> _idToFormAndInputIDandStreamId = new Dictionary<string, FormWithInputIdWithStreamId>();
        /// <summary>
        /// Holds the latest PNG bytes per source id; it stays null until the first preview pass
        /// finishes, and an entry can be null when that source's preview failed.
        /// </summary>
        private Dictionary<string, byte[]> _previewImages;
        private readonly object _previewImagesLock = new object();
        /// <summary>
        /// Holds pending matrix connections keyed by source id, guarded by locking on the
        /// dictionary; CloseSourceAsync closes and drops the one for an id.
        /// </summary>
        private readonly Dictionary<string, MatrixConnectionHelper> _waitingMatrixSources = new Dictionary<string, MatrixConnectionHelper>();

        /// <summary>
        /// `formController` is the target for every Invoke/BeginInvoke, so API and window work runs
        /// on its thread; the inputs are refreshed once synchronously so the files exist before
        /// either loop starts.
        /// </summary>
        public MatroxProcessCommunicationController(Form formController)
        {
            _formController = formController;
            _matroxApi = new MatroxApi(formController);
            _matroxApi.CallApiFunc();

            var inputs = _matroxApi.GetInputs();
            RefreshInputs(inputs);

            // Both threads are background threads, so they do not keep the process alive; they
            // stop once `_running` turns false.
            _inputGettingThread = new Thread(GettingInputInfoProcess) { IsBackground = true };
            _inputGettingThread.Start();

            _previewGettingThread = new Thread(GettingPreviewProcess) { IsBackground = true };
            _previewGettingThread.Start();
        }

        #region IDisposable Members

        /// <summary>
        /// Clearing `_running` ends both polling loops after their current wait; closing the
        /// windows and the API is done by Close, not here.
        /// </summary>
        public void Dispose()
        {
            _running = false;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private readonly Form _formController;
        private readonly IMatroxApi _matroxApi;

        private List<Input> _inputs;
        private bool _disposed;

        private readonly Thread _inputGettingThread;
        private readonly Thread _previewGettingThread;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Order matters: windows are closed first (each through a blocking Invoke), then the loops
        /// are told to stop, and only then is the API closed.
        /// </summary>
        public void Close()
        {
            CloseAllSources();
            _running = false;
            _matroxApi.Close();
        }

        /// <summary>
        /// Compares the lists as sets using Equals, ignoring order and repeats; for example, old
        /// [A,B] and new [B,A] match, but new [A] does not, because B is missing from it. With no
        /// previous list the result is false.
        /// </summary>
        private bool InputsNotChanged(List<Input> newInputs)
        {
            return _inputs != null && newInputs.All(n => _inputs.Any(i => i.Equals(n))) && _inputs.All(i => newInputs.Any(n => n.Equals(i)));
        }

        /// <summary>
        /// Writes a `.vmfu` file for each available input and deletes the file of each unavailable
        /// one, but does nothing when the set of inputs is unchanged. Errors at any step are
        /// swallowed so the polling loop never dies.
        /// </summary>
        private void RefreshInputs(List<Input> newInputs)
        {
            try
            {
                if (InputsNotChanged(newInputs)) return;

                // Path.Combine with one argument returns that path unchanged; the folder is
                // created on first use.
                var inputsPath = Path.Combine(ConfigurationManager.Instance.Configuration.Plugins.Videowall.InputsPath);
                if (!Directory.Exists(inputsPath)) Directory.CreateDirectory(inputsPath);

                var inputs = ConfigurationManager.Instance.Configuration.Plugins.Videowall.Inputs;

                foreach (var input in newInputs)
                {
                    // The default name uses a 1-based number; when exactly one configured input
                    // has `id - 1 == OrderID`, its configured name is used instead. For example,
                    // OrderID 0 with a configured entry id 1 named "Camera" gives `Camera.vmfu`.
                    string name = string.Format("Input {0}", input.OrderID + 1);
                    if (inputs.Count(a => a.id - 1 == input.OrderID) == 1)
                    {
                        var inputItem = inputs.FirstOrDefault(a => a.id - 1 == input.OrderID);
                        if (inputItem != null && inputs.Count(a => a.id - 1 == input.OrderID) == 1)
                            name = inputItem.name;
                    }
                    var filename = inputsPath + "/" + name + ".vmfu";

                    // A stale file is removed when its input goes away; a failed delete is ignored
                    // and retried on the next changed poll.
                    if (!input.Available && File.Exists(filename))
                    {
                        try
                        {
                            File.Delete(filename);
                        }
                        catch
                        {
                        }
                    }
                    if (input.Available)
                    {
                        try
                        {
                            // Placeholders: {0} is the escaped name, used as both URL and display
                            // name; {1} is the 1-based input number; {2} is the display id; {3} is
                            // the room id; {4}x{5} is the width and height.
                            var template =
                            @"<?xml version='1.0' encoding='utf-8'?>
                                            <meta-info type='videowall' content-url='{0}' displayname='{0}' file-content-size='0' file-content-modified-date='2012-05-21 16:19:03 UTC+4'>
                                            <parameter name='comment'></parameter>
                                            <parameter name='inputID'>{1}</parameter>
                                            <parameter name='displayID'>{2}</parameter>
                                            <parameter name='roomID'>{3}</parameter>
                                            <parameter name='icon'></parameter>
                                            <parameter name='preview'></parameter>
                                            <parameter name='media-size'>{4}x{5}</parameter>
                                            <parameter name='enabled'>true</parameter>
                                            </meta-info>";

                            // The file is rewritten on the first run, when this input differs from
                            // the previous entry at index OrderID, or when the file is missing. An
                            // index outside the previous list throws into the catch below, so that
                            // file is skipped this round.
                            if (_inputs == null || (_inputs != null && (!input.Equals(_inputs[input.OrderID]) || !File.Exists(filename))))
                            {
                                var roomID = ConfigurationManager.Instance.Configuration.RoomID;
                                var displayID = ConfigurationManager.Instance.Configuration.DisplayID.ToString();

                                // SecurityElement.Escape turns XML special characters such as
                                // quotes and ampersands into entities, so a configured name cannot
                                // break the single-quoted attributes.
                                var xml = string.Format(template, System.Security.SecurityElement.Escape(name), input.OrderID + 1, displayID, roomID, input.Width, input.Height);
                                File.WriteAllBytes(filename, Encoding.UTF8.GetBytes(xml));
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // Only reached when the loop completes, so an error thrown outside the per-file
                // catches leaves the old list and the next poll tries again.
                _inputs = newInputs;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Polls every 500 ms until `_running` is false. GetInputs runs on the controller's thread
        /// through a blocking Invoke, and any error is dropped so polling continues.
        /// </summary>
        private void GettingInputInfoProcess()
        {

            while (_running)
            {
                Thread.Sleep(500);
                try
                {
                    List<Input> inputs = null;
                    _formController.Invoke(new Action(() => inputs = _matroxApi.GetInputs()));

                    if (inputs != null)
                        RefreshInputs(inputs);
                }
                catch (Exception)
                {
                }
            }
        }

        private void GettingPreviewProcess()
        {
            // With previews disabled the loop never runs, `_previewImages` stays null, and
            // GetSourcePreview always returns null.
            if (!ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewEnabled) return;
            while (_running)
            {
                try
                {
                    uint[] ids;
                    List<MainForm> forms;
                    // The ids and windows are copied while holding the lock, so the slower API
                    // call and encoding run without blocking creation or closing.
                    lock (_idToFormDict)
                    {
                        ids = _idToFormDict.Values.Cast<MainForm>().Where(a => a.StreamId != 0).Select(a => a.StreamId).ToArray();
                        forms = _idToFormDict.Values.Cast<MainForm>().Where(a => a.StreamId != 0).ToList();
                    }
                    // Returns frames keyed by stream id; a window whose id is absent, or whose
                    // frame is null, is skipped with an error log and gets no entry this pass.
                    var streamPreviews = _matroxApi.GetPreviews(ids);
                    // Built from scratch each pass, so windows that closed since the last pass
                    // drop out of the published set.
                    var newPreviewImages = new Dictionary<string, byte[]>();
                    foreach (var form in forms)
                    {
                        try
                        {
                            var streamId = form.StreamId;
                            if (streamId == 0)
                            {
                                continue;
                            }

                            if (form == null)
                            {
                                Logger.Error("Form is null in videowall preview process.");
                                continue;
                            }

                            if (streamId == 0)
                            {
                                Logger.Error("StreamID == 0 in videowall preview process.");
                                continue;
                            }

                            Bitmap bmp;
                            if (streamPreviews.ContainsKey(streamId))
                            {
                                bmp = streamPreviews[streamId];
                            }
                            else
                            {
                                Logger.Error("Can't find Bitmap in newPreviewImages collection in videowall preview process.");
                                continue;
                            }

                            if (bmp == null)
                            {
                                Logger.Error("Bitmap is null in videowall preview process.");
                                continue;
                            }

                            if (form != null && streamId > 0 && bmp != null)
                            {
                                // The frame is encoded as-is when no aspect handling is requested
                                // ("no" in any case), or when a media dimension is zero, which
                                // also keeps the media aspect division below from dividing by
                                // zero.
                                if (form.AspectRatio == null || form.AspectRatio.ToLower().Equals("no") || form.MediaSize.Width == 0 || form.MediaSize.Height == 0)
                                {
                                    Logger.Debug("Videowall preview process: form aspect: no");
                                    var ms = new MemoryStream();
                                    bmp.Save(ms, ImageFormat.Png); //JPG is less time consuming, but bad quality. Png is more beautiful.
                                    newPreviewImages[form.ID] = ms.ToArray();
                                }
                                else
                                {
                                    Logger.Debug("Videowall preview process: form aspect: yes");

                                    var mediaSize = new Point(form.MediaSize.Width, form.MediaSize.Height);
                                    var xyPos = new Point(0, 0);
                                    // Width over height of the media, because `xyPos` is (0,0);
                                    // for example, 1920x1080 gives 1.78.
                                    double mediaAspect = ((double)mediaSize.X - xyPos.X) / (mediaSize.Y - xyPos.Y);
                                    double formAspect = (double)form.Width / form.Height;

                                    // The output keeps the frame's pixel size; it is filled black,
                                    // then the frame is drawn shrunk along one axis so the media's
                                    // proportions show inside the window's proportions.
                                    Bitmap dest = new Bitmap(bmp.Width, bmp.Height);

                                    using (var gfx = Graphics.FromImage(dest))
                                    {
                                        gfx.FillRectangle(Brushes.Black, new RectangleF(0, 0, (float)(dest.Width), (float)(dest.Height)));
                                        try
                                        {
                                            // The window is wider than the media, so black bars go
                                            // left and right. `scale` equals mediaAspect /
                                            // formAspect, which is below 1. For example, window
                                            // 1600x900 and media 1280x1024: 1280*900/1024 = 1125,
                                            // and 1125/1600 ≈ 0.703; a 320-px frame is drawn 225
                                            // px wide at x = 47.5.
                                            if (formAspect > mediaAspect)
                                            {
                                                var scale = (((Double)form.MediaSize.Width * form.Height / form.MediaSize.Height) / form.Width);
                                                var headerHeight = (int)(bmp.Height * form.HeaderHeight / form.Height);

                                                gfx.DrawImage(
                                                    image: bmp,
                                                    x: (float)(bmp.Width - bmp.Width * scale) / 2f,
                                                    y: 0f,
                                                    width: (float)(scale * bmp.Width),
                                                    height: (float)(bmp.Height));
                                            }
                                            else
                                            {
                                                // The window is narrower or equal, so bars go top
                                                // and bottom, with `scale` equal to formAspect /
                                                // mediaAspect. For example, window 800x800 and media
                                                // 1920x1080 give 1080*800/1920/800 = 0.5625; a
                                                // 240-px-tall frame is drawn 135 px tall at y =
                                                // 52.5.
                                                var scale = (((Double)form.MediaSize.Height * form.Width / form.MediaSize.Width) / form.Height);
                                                var headerHeight = (int)((bmp.Height * form.HeaderHeight / form.Height) * scale);

                                                gfx.DrawImage(
                                                    image: bmp,
                                                    x: 0f,
                                                    y: (float)(bmp.Height - bmp.Height * scale) / 2f,
                                                    width: (float)(bmp.Width),
                                                    height: (float)(scale * bmp.Height));
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Logger.ErrorException("Error clipping preview bitmap in videowall preview process.", e);
                                            // A drawing failure publishes null for this window
                                            // instead of a half-drawn image.
                                            dest = null;
                                        }
                                    }


                                    if (dest == null)
                                        newPreviewImages[form.ID] = null;
                                    else
                                    {
                                        var ms = new MemoryStream();
                                        dest.Save(ms, ImageFormat.Png); //JPG is less time consuming, but bad quality. Png is more beautiful.
                                        dest.Dispose();
                                        newPreviewImages[form.ID] = ms.ToArray();
                                    }
                                }
                            }
                            else
                            {
                                newPreviewImages[form.ID] = null;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.ErrorException("Error getting preview in videowall plugin.", e);
                            newPreviewImages[form.ID] = null;
                        }
                    }
                    // The API frames are disposed only after every window has been encoded,
                    // because several steps above read from them.
                    foreach (var bitmap in streamPreviews.Values.Where(a => a != null))
                        bitmap.Dispose();
                    // The reference is swapped as a whole under the lock, so GetSourcePreview sees
                    // either the previous pass or this one, never a partly built set.
                    lock (_previewImagesLock)
                    {
                        _previewImages = newPreviewImages;
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("", ex);
                }
                // The timeout is read from configuration on every pass, and the wait also follows
                // a failed pass, so errors do not cause a tight loop.
                Thread.Sleep(ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewTimeOut);
            }
        }

        private delegate void SourceChangeDelegate(Persistence.XSD.sourceType source);

        /// <summary>
        /// Must run on the controller's thread (see the Async/Sync wrappers); an unknown id is
        /// ignored. Only the properties present in the new description are applied, and each is
        /// written only when it differs, which avoids needless moves and resizes.
        /// </summary>
        private void SourceChange(Persistence.XSD.sourceType source)
        {
            BasePluginForm form = null;

            lock (_idToFormDict)
            {
                if (_idToFormDict.ContainsKey(source.id))
                {
                    form = _idToFormDict[source.id] as BasePluginForm;
                }
            }

            if (form == null)
                return;

            var newSource = _sourceCreator.CreateSource(source);

            if (newSource.XYPosition != null)
            {
                // Configured positions are relative to the virtual desktop's top-left, so the
                // VirtualScreen origin is added; for example, origin -1920 and X 100 give Left
                // -1820.
                if (form.Left != SystemInformation.VirtualScreen.X + newSource.XYPosition.Value.X)
                    form.Left = SystemInformation.VirtualScreen.X + newSource.XYPosition.Value.X;
                if (form.Top != SystemInformation.VirtualScreen.Y + newSource.XYPosition.Value.Y)
                    form.Top = SystemInformation.VirtualScreen.Y + newSource.XYPosition.Value.Y;
            }
            if (newSource.Size != null)
            {
                if (form.Width != newSource.Size.Value.Width)
                    form.Width = newSource.Size.Value.Width;
                if (form.Height != newSource.Size.Value.Height)
                    form.Height = newSource.Size.Value.Height;
            }
            // The RGB region is applied only when the position is non-negative, the size is
            // positive, and the position lies inside the size; for example, position (100,50) with
            // size (1920,1080) is accepted, while (1920,0) is rejected.
            if (newSource.RGBXYPosition != null &&
                newSource.RGBSize != null &&
                newSource.RGBXYPosition != null &&
                newSource.RGBSize != null &&
                (newSource.RGBXYPosition.Value.X >= 0 && newSource.RGBXYPosition.Value.Y >= 0 && newSource.RGBSize.Value.X > 0 &&
                  newSource.RGBSize.Value.Y > 0 && newSource.RGBXYPosition.Value.X < newSource.RGBSize.Value.X &&
                  newSource.RGBXYPosition.Value.Y < newSource.RGBSize.Value.Y))
            {
                form.RgbPosition = newSource.RGBXYPosition.Value;
                form.RgbSize = newSource.RGBSize.Value;
            }

            if (newSource.ShowHeader != null)
                form.ShowHeader = newSource.ShowHeader.Value;
            if (newSource.HeaderText != null)
            {
                form.HeaderText = newSource.HeaderText;
            }

            // A null or empty aspect ratio keeps the window's current setting.
            if (newSource.AspectRatio != null && !newSource.AspectRatio.Equals(String.Empty))
            {
                ((MainForm)form).AspectRatio = newSource.AspectRatio;
            }

            // The creator's result is cast directly, so a non-Matrox description throws
            // InvalidCastException here.
            var matroxSource = (MatroxSourceMeta)newSource;

            // Nullable Equals compares values, so a reconnect starts only when an input id is
            // given and differs from the window's current one, including when the window has none
            // yet.
            if (matroxSource.InputId != null && !matroxSource.InputId.Equals(((MainForm)form).InputId))
            {
                ((MainForm)form).ConnectAsync(matroxSource.InputId.Value);
            }
        }

        /// <summary>
        /// BeginInvoke queues the change and returns at once, so the caller neither waits for it
        /// nor sees its errors.
        /// </summary>
        public void SourceChangeAsync(Persistence.XSD.sourceType source)
        {
            var d = new SourceChangeDelegate(SourceChange);
            _formController.BeginInvoke(d, source);
        }

        /// <summary>
        /// Invoke blocks until the change is done on the controller's thread and passes any
        /// exception back to the caller.
        /// </summary>
        public void SourceChangeSync(Persistence.XSD.sourceType source)
        {
            var d = new SourceChangeDelegate(SourceChange);
            _formController.Invoke(d, source);
        }

        /// <summary>
        /// Returns the window's current size and top-left in screen coordinates, or null when the
        /// id is unknown or the window is not a BasePluginForm.
        /// </summary>
        public SourceDescription GetSourceDescription(string id)
        {
            BasePluginForm form = null;
            lock (_idToFormDict)
            {
                if (_idToFormDict.ContainsKey(id))
                    form = _idToFormDict[id] as BasePluginForm;
            }
            if (form != null)
            {
                var rect = new SourceDescription
                {
                    Size = new Size(form.Width, form.Height),
                    XYPosition = new Point(form.Left, form.Top),
                };

                return rect;
            }
            return null;
        }

        /// <summary>
        /// Returns the last published bytes: null while previews are disabled, before the first
        /// pass, for unknown ids, or for a failed preview.
        /// </summary>
        public byte[] GetSourcePreview(string id)
        {
            byte[] preview = null;
            lock (_previewImagesLock)
            {
                if (_previewImages != null && _previewImages.ContainsKey(id))
                {
                    try
                    {
                        preview = _previewImages[id];
                    }
                    catch
                    {
                    }
                }
            }

            return preview;
        }

        /// <summary>
        /// The window is closed first, which fires MainFormFormClosing to release its stream; the
        /// registry entries are then removed even if Close threw.
        /// </summary>
        private void CloseSource(string id)
        {
            BasePluginForm form = null;
            lock (_idToFormDict)
            {
                if (_idToFormDict.ContainsKey(id))
                    form = _idToFormDict[id] as BasePluginForm;
            }
            if (form != null)
            {
                try
                {
                    form.Close();
                }
                catch
                {
                }
            }
            try
            {
                // Removal takes the lock that the preview and creation threads use.
                lock (_idToFormDict)
                {
                    _idToFormDict.Remove(id);
                }
            }
            catch
            {
            }
            try
            {
                _idToFormAndInputIDandStreamId.Remove(id);
            }
            catch
            {
            }
        }

        private delegate void CloseSourceDelegate(string id);

        /// <summary>
        /// Any pending matrix connection for the id is closed and dropped before the window close
        /// is queued; the sync variant does not do this.
        /// </summary>
        public void CloseSourceAsync(string id)
        {
            lock (_waitingMatrixSources)
            {
                if (_waitingMatrixSources.ContainsKey(id))
                {
                    _waitingMatrixSources[id].Close();
                    _waitingMatrixSources.Remove(id);
                }
            }
            var d = new CloseSourceDelegate(CloseSource);
            _formController.BeginInvoke(d, id);
        }

        public void CloseSourceSync(string id)
        {
            var d = new CloseSourceDelegate(CloseSource);
            _formController.Invoke(d, id);
        }

        /// <summary>
        /// Iterates over a ToList copy because each CloseSourceSync removes its entry from the
        /// dictionary; a failure is logged and the remaining windows are still closed.
        /// </summary>
        public void CloseAllSources()
        {
            foreach (var f in _idToFormDict.ToList())
            {
                try
                {
                    CloseSourceSync(f.Key);
                }
                catch (Exception e)
                {
                    Logger.ErrorException("Error closing videowall source.", e);
                }
            }
        }

        public void BringSourceOnTopAsync(string id)
        {
        }

        public void BringSourceOnTopSync(string id)
        {
        }

        /// <summary>
        /// False for an unknown id, for a window that is not a BasePluginForm, or when reading
        /// `isShown` throws.
        /// </summary>
        public bool IsShown(string id)
        {
            BasePluginForm form = null;
            lock (_idToFormDict)
            {
                if (_idToFormDict.ContainsKey(id))
                    form = _idToFormDict[id] as BasePluginForm;
            }
            if (form != null)
            {
                try
                {
                    return form.isShown;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        private delegate void ShowFormDelegate(ShowMatroxFormHelper helper);

        /// <summary>
        /// Invoked through the controller form so Show runs on that thread.
        /// </summary>
        private void ShowForm(ShowMatroxFormHelper helper)
        {
            helper.Form.Show();
        }

        /// <summary>
        /// Runs on its own background thread per request. It waits one second, builds and
        /// initializes the window on this thread, registers it by id, and then shows it through a
        /// blocking Invoke. Errors are logged, and a failed show is ignored.
        /// </summary>
        private void CreateSourceProcess(object threadState)
        {
            try
            {
                var source = (Persistence.XSD.sourceType)threadState;
                var sourceMeta = (MatroxSourceMeta)_sourceCreator.CreateSource(source);

                MainForm form = null;
                Thread.Sleep(1000);
                form = new MainForm(_matroxApi);
                // The handler is attached before the window is shown, so every close of this
                // window goes through MainFormFormClosing.
                form.FormClosing += MainFormFormClosing;
                form.Init(sourceMeta);
                lock (_idToFormDict)
                {
                    // The indexer overwrites: a second create with the same id replaces the
                    // registered window without closing the earlier one.
                    _idToFormDict[source.id] = form;
                }

                var showFormDel = new ShowFormDelegate(ShowForm);
                var formHelper = new ShowMatroxFormHelper { Form = form, SourceMeta = sourceMeta };
                try
                {
                    _formController.Invoke(showFormDel, formHelper);
                }
                catch
                {
                }
            }
            catch (Exception e)
            {
                Logger.ErrorException("Error creating matrox plugin form.", e);
            }
        }

        /// <summary>
        /// When a window with a non-negative input id closes, the API's OnDisable receives that
        /// input and the window handle; errors are logged so the close still proceeds.
        /// </summary>
        private void MainFormFormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                var form = (MainForm)sender;
                if (!form.InputId.HasValue || form.InputId.Value < 0) return;
                _matroxApi.OnDisable((uint)form.InputId.Value, form.Handle);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error disconnecting form handle with stream in matrox plugin.", ex);
            }
        }



        /// <summary>
        /// Returns at once: the window is registered about a second later, so until then lookups by
        /// this id return null or false.
        /// </summary>
        public void CreateAndInitSource(Persistence.XSD.sourceType source)
        {
            var t = new Thread(CreateSourceProcess) { IsBackground = true };
            t.Start(source);
        }

        /// <summary>
        /// Does nothing; a successful call only shows the service is answering.
        /// </summary>
        public void Ping() { }

        /// <summary>
        /// Returns the window's handle as a 32-bit integer, or 0 for an unknown id or a window that
        /// is not a BasePluginForm.
        /// </summary>
        public int GetFormHandle(string id)
        {
            BasePluginForm form = null;
            lock (_idToFormDict)
            {
                if (_idToFormDict.ContainsKey(id))
                    form = _idToFormDict[id] as BasePluginForm;
            }
            if (form != null)
            {
                return form.Handle.ToInt32();
            }

            return (int)IntPtr.Zero;
        }
    }
}
