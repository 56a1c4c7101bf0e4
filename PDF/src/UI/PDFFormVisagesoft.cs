/*
 * Shows a PDF in an embedded viewer control and keeps the viewer's page, zoom and scroll in step
 * with the host through SendSourceChangeCommand. Init copies the saved state from PDFSourceMeta
 * into fields before calling base.Init. PostDownloadConversionProcess turns a Word file into a
 * temporary PDF. OnInited loads the file and applies the saved page and zoom. The CurrentPage,
 * CurrentZoom and ScrollPosition setters drive the viewer and report changes back to the host, and
 * PdfForm_Closed deletes the converted file.
 */
using NLog;
using Plugins.UI;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using Plugins.SourceCreation;
using Microsoft.Office.Interop.Word;

namespace PDF.UI
{
    public class PDFFormVisagesoft : BasePluginForm
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private System.ComponentModel.IContainer components = null;
        private AxVSPDFViewerX.AxVSPDFViewer axVSPDFViewer1;
        /// <summary>
        /// Passed to the viewer's Load; stays empty unless the meta carries a ContentURLPassword.
        /// </summary>
        private string _password = string.Empty;
        /// <summary>
        /// Output path for the Word conversion, set in Init; it stays empty for other files, and
        /// PdfForm_Closed checks for that before deleting.
        /// </summary>
        private string _convertedFilePath = string.Empty;
        /// <summary>
        /// One-based page number; OnInited turns 0 into 1.
        /// </summary>
        private int _currentPage = 1;
        private PDFSourceMeta.ScrollPosition _scrollPosition = new PDFSourceMeta.ScrollPosition() { X = 0, Y = 0 };
        /// <summary>
        /// Viewer zoom measured right after fit-to-height is applied; CurrentZoom uses it as the
        /// 100 baseline.
        /// </summary>
        private int _firstZoom;
        private int _pageCount;
        /// <summary>
        /// Zoom on the host's scale, where 100 means fit height, not the viewer's raw zoom.
        /// </summary>
        private int _currentZoom;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PDFFormVisagesoft));
            this.axVSPDFViewer1 = new AxVSPDFViewerX.AxVSPDFViewer();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPDFViewer1)).BeginInit();
            this.SuspendLayout();
            // 
            // axVSPDFViewer1
            // 
            this.axVSPDFViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axVSPDFViewer1.Location = new System.Drawing.Point(0, 0);
            this.axVSPDFViewer1.Name = "axVSPDFViewer1";
            this.axVSPDFViewer1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVSPDFViewer1.OcxState")));
            this.axVSPDFViewer1.Size = new System.Drawing.Size(284, 262);
            this.axVSPDFViewer1.TabIndex = 1;
            // 
            // PDFFormVisagesoft
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this._controlWrapper.Controls.Add(this.axVSPDFViewer1);
            this.Name = "PDFFormVisagesoft";
            ((System.ComponentModel.ISupportInitialize)(this.axVSPDFViewer1)).EndInit();
            this.ResumeLayout(false);

        }

        public PDFFormVisagesoft()
        {
            InitializeComponent();
            axVSPDFViewer1.disableScrollbars = true;
            axVSPDFViewer1.enablePopupWindows = false;
            axVSPDFViewer1.enableHyperlinks = false;
            axVSPDFViewer1.setActivationCode(
                 "ACTIVATION_CODE_PLACEHOLDER", "licensee@company.example");

        }

        /// <summary>
        /// On every resize this reapplies fit-to-height single-page mode and measures _firstZoom
        /// again, so the 100 baseline follows the new height. It then tells the host zoom 100 at
        /// scroll 0x0 and reapplies the saved page and scroll.
        /// </summary>
        private void PDFFormVisagesoft_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                axVSPDFViewer1.ZoomMode = VSPDFViewerX.TxVSZoomMode.moFitHeight;
                axVSPDFViewer1.viewMode = VSPDFViewerX.TxVSViewMode.mvSingle;
                _firstZoom = axVSPDFViewer1.Zoom;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error setting zoom mode in PDF plugin.", ex);
            }

            try
            {
                SendSourceChangeCommand(new PDFSourceMeta()
                {
                    CurrentZoom = 100,
                    ScrollPosition1 = new PDFSourceMeta.ScrollPosition() { X = 0, Y = 0 },
                });
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error sending zoom command in PDF plugin.", ex);
            }

            // The value 0 gives a computed zoom of 0, outside 10..500, so the viewer keeps its
            // fit-height zoom and only _currentZoom becomes 0.
            CurrentZoom = 0;
            CurrentPage = _currentPage;
            ScrollPosition = _scrollPosition;
        }

        protected override SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.PDFSourceCreator();
        }
        private void WordToPdf(string documentPath)
        {
            // Starts a Word instance for this one conversion; the finally block closes the
            // document, releases the COM objects and quits Word after both success and a caught
            // failure.
            Microsoft.Office.Interop.Word.Application application = new Microsoft.Office.Interop.Word.Application();
            Microsoft.Office.Interop.Word.Documents docs = null;
            Microsoft.Office.Interop.Word.Document doc = null;

            try
            {
                try
                {
                    object readOnly = true;
                    docs = application.Documents;
                    object path = documentPath;
                    object passwordDocument = "wrongpassword";
                    object missing = System.Type.Missing;
                    // Opens read-only without the repair dialog; each unused optional argument
                    // gets Type.Missing.
                    doc = docs.OpenNoRepairDialog(ref path, 
                        ref missing, 
                        ref readOnly, 
                        ref missing,
                        ref passwordDocument, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing, 
                        ref missing);
                    object fileName = _convertedFilePath;
                    object fileFormat = WdSaveFormat.wdFormatPDF;
                    // Saves a PDF copy to _convertedFilePath, so GenerateConvertedFilePath must
                    // run first (Init does this for Word files).
                    doc.SaveAs(ref fileName,
                         ref fileFormat, ref missing, ref missing ,ref missing ,ref missing, ref missing, ref missing,
                     ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);
                }
                catch (Exception ex)
                {
                    string message = ex.Message.ToLower();
                    if(message.Contains("пароль")||message.Contains("password"))
                    { }
                    // Open and save failures go to the base Error method instead of being
                    // rethrown, so the catch in PostDownloadConversionProcess does not see them.
                    Error(ex.Message,ex);
                }
            }
            finally
            {
                if (doc != null)
                {
                    object saveChanges = false;
                    object originalFormat = System.Reflection.Missing.Value;
                    object routeDocument = System.Reflection.Missing.Value;
                    doc.Close(ref saveChanges, ref originalFormat, ref routeDocument);
                    // FinalReleaseComObject drops all of the runtime's references to the COM
                    // document; docs is released the same way below.
                    if (Marshal.IsComObject(doc)) Marshal.FinalReleaseComObject(doc);
                }

                if (docs != null && Marshal.IsComObject(docs)) Marshal.FinalReleaseComObject(docs);
                object save = System.Reflection.Missing.Value;
                object originalFormat2 = System.Reflection.Missing.Value;
                object routeDocument2 = System.Reflection.Missing.Value;
                application.Quit(ref save, ref originalFormat2, ref routeDocument2);

                application = null;
                // Clears the reference and forces a collection so that any COM wrappers still left
                // can be finalized.
                GC.Collect();
            }
        }
        /// <summary>
        /// Checks only the extension, so any file named x.docx counts as Word whatever it contains.
        /// </summary>
        public bool IsDocFile(string filePath)
        {
            // In any case: ".DOC" or ".Docx" is a Word file too.
            return String.Equals(Path.GetExtension(filePath), ".doc", StringComparison.OrdinalIgnoreCase) ||
                String.Equals(Path.GetExtension(filePath), ".docx", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// For Word files this shows the form and runs a progress animation on a background thread
        /// while WordToPdf converts on this thread; it then stops the animation and sets progress
        /// to 100. Other files pass through unchanged.
        /// </summary>
        protected override void PostDownloadConversionProcess(string filePath)
        {
            if (IsDocFile(filePath))
            {
                try
                {
                    // Invoke runs on the UI thread; ObjectDisposedException means the form is
                    // already gone, and it is ignored.
                    Invoke(new Action(ShowForm));
                }
                catch (ObjectDisposedException)
                {
                }
                
                AutoResetEvent terminator = new AutoResetEvent(false);
                ParameterizedThreadStart runner = delegate(object parameter)
                {
                    double time = 0;
                    // WaitOne(100) returns false after each 100 ms timeout, so the loop keeps
                    // ticking until terminator.Set makes it return true.
                    while (!((AutoResetEvent) parameter).WaitOne(100))
                    {
                        time += 0.1;
                        // Progress rises toward 100 without reaching it: after 10 ticks (time 1.0)
                        // it is (1 - e^-0.47)*100 ≈ 37, and after 50 ticks about 90; only the
                        // final explicit call sets 100.
                        int progress = (int) ((1 - Math.Exp(-0.47*time))*100);
                        try
                        {
                            Invoke(new Action(delegate
                            {
                                SetDownloadProgress(progress);
                            }));
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                };
                // Runs in the background so it cannot keep the process alive.
                Thread thread = new Thread(runner) {IsBackground = true};
                thread.Start(terminator);
                if (IsDocFile(filePath))
                {
                    try
                    {
                        this.WordToPdf(filePath);
                        terminator.Set();
                        Invoke(new Action(delegate
                        {
                            SetDownloadProgress(100);
                        }));
                    }
                    catch (Exception ex)
                    {
                        // E.g. Word could not start: the progress thread ends, and OnInited shows
                        // the error when it finds no converted file.
                        terminator.Set();
                        Logger.ErrorException("Error converting Word document to PDF.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds "&lt;temp folder&gt;&lt;new GUID&gt;.pdf" by plain concatenation, so the
        /// configured temp path must end with a separator; the folder is created when missing.
        /// </summary>
        private void GenerateConvertedFilePath()
        {
            if (!Directory.Exists(Configuration.ConfigurationManager.Instance.GetPathToTempFolder()))
            {
                Directory.CreateDirectory(Configuration.ConfigurationManager.Instance.GetPathToTempFolder());
            }
            _convertedFilePath = Configuration.ConfigurationManager.Instance.GetPathToTempFolder() + Guid.NewGuid() + ".pdf";
        }

        /// <summary>
        /// For Word sources this hooks the temp-file cleanup and picks the output path. It then
        /// overwrites the field defaults with each value the meta carries and calls base.Init last.
        /// </summary>
        public override void Init(ISourceMeta source)
        {
            if (IsDocFile(source.PathToDownload))
            {
                FormClosed += PdfForm_Closed;
                GenerateConvertedFilePath();
            }

            // Throws InvalidCastException unless the source is a PDFSourceMeta.
            PDFSourceMeta pdfSourceMeta = (PDFSourceMeta)source;
            if (pdfSourceMeta.ContentURLPassword != null)
                _password = pdfSourceMeta.ContentURLPassword;
            if (pdfSourceMeta.CurrentPage.HasValue)
                _currentPage = pdfSourceMeta.CurrentPage.Value;
            if (pdfSourceMeta.CurrentZoom.HasValue)
                _currentZoom = pdfSourceMeta.CurrentZoom.Value;
            if (pdfSourceMeta.PagesCount.HasValue)
                _pageCount = pdfSourceMeta.PagesCount.Value;
            if (pdfSourceMeta.ScrollPosition1 != null)
                _scrollPosition = pdfSourceMeta.ScrollPosition1;
            base.Init(source);

        }
        protected override void OnInited(string pathToDownloadedFile)
        {
            // Keeps the viewer filling _controlWrapper on each resize; every call to OnInited adds
            // this handler again.
            SizeChanged += delegate(object sender, EventArgs args)
            {
                axVSPDFViewer1.Size = _controlWrapper.Size;
                axVSPDFViewer1.Location = new System.Drawing.Point(0, 0);
            };

            if (_currentPage == 0)
                _currentPage = 1;

            // A downloaded Word file is replaced by its converted PDF; if conversion failed, that
            // file does not exist, Load fails and the error is reported.
            if (IsDocFile(pathToDownloadedFile) && File.Exists(pathToDownloadedFile))
            {
                    pathToDownloadedFile = _convertedFilePath;
            }

            try
            {
                // A return value of 1 is treated as a failed load; exceptions are reported too,
                // with an empty message.
                if (axVSPDFViewer1.Load(pathToDownloadedFile, _password) == 1)
                {
                    Error("Ошибка открытия файла", null);
                }
            }
            catch (Exception ex)
            {
                Error(string.Empty, ex);
            }
            try
            {
                if (!WasError())
                {
                    // The resize handler is attached only after a successful load.
                    SizeChanged += PDFFormVisagesoft_SizeChanged;
                    axVSPDFViewer1.ZoomMode = VSPDFViewerX.TxVSZoomMode.moFitHeight;
                    axVSPDFViewer1.viewMode = VSPDFViewerX.TxVSViewMode.mvSingle;
                    _firstZoom = axVSPDFViewer1.Zoom;
                    // Sends the host the viewer's real page count together with the starting page,
                    // then applies the saved zoom and page.
                    SendSourceChangeCommand(new PDFSourceMeta
                    {
                        PagesCount = axVSPDFViewer1.pageCount,
                        CurrentPage = _currentPage
                    });
                    CurrentZoom = _currentZoom;
                    CurrentPage = _currentPage;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error while init PDFForm.", ex);
            }
            base.OnInited(pathToDownloadedFile);
        }

        public PDFSourceMeta.ScrollPosition ScrollPosition
        {
            get
            {
                return _scrollPosition;
            }
            // Scrolls the viewer; if that moves it to another page, it updates _currentPage and
            // reports the page to the host. The value is stored even when scrolling throws.
            set
            {
                try
                {
                    axVSPDFViewer1.scrollTo(value.X, value.Y);
                    try
                    {
                        if (_currentPage != axVSPDFViewer1.CurrentPage)
                        {
                            _currentPage = axVSPDFViewer1.CurrentPage;
                            SendSourceChangeCommand(new PDFSourceMeta()
                            {
                                CurrentPage = _currentPage
                            });
                        }
                    }
                    catch
                    { }
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Error setting scroll position in PDF plugin.", ex);
                }
                _scrollPosition = value;
            }
        }

        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {
                try
                {
                    // Out-of-range values are clamped and the clamped page is sent back so the
                    // host corrects its copy: on a 12-page file, 0 becomes 1 and 15 becomes 12.
                    // In-range values are applied without notifying the host, and nothing happens
                    // when the viewer is already on that page.
                    bool notValid = value < 1 || value > axVSPDFViewer1.pageCount;
                    if (notValid)
                    {
                        int newValue = (value < 1) ? 1 : axVSPDFViewer1.pageCount;
                        _currentPage = newValue;
                        if (axVSPDFViewer1.CurrentPage == newValue)
                        {
                            return;
                        }
                        axVSPDFViewer1.CurrentPage = newValue;
                        try
                        {
                            SendSourceChangeCommand(new PDFSourceMeta()
                            {
                                CurrentPage = newValue
                            });
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        if (axVSPDFViewer1.CurrentPage == value)
                            return;
                        axVSPDFViewer1.CurrentPage = value;
                        _currentPage = value;
                    }
                    

                }
                catch (Exception ex)
                {
                    // On failure the host is sent the last known page so both sides agree.
                    try
                    {
                        SendSourceChangeCommand(new PDFSourceMeta
                        {
                            CurrentPage = _currentPage
                        });
                    }
                    catch
                    { }
                    Logger.ErrorException("Error while changing current PDF page.", ex);
                }
            }
        }

        public int CurrentZoom
        {
            get
            {
                // Reports zoom relative to the fit-height baseline: with _firstZoom 80 and viewer
                // zoom 120, the result is 140.
                return axVSPDFViewer1.Zoom - _firstZoom + 100;
            }
            set
            {
                try
                {
                    int newZoom;
                    // Uses two linear pieces. From 0 to 100 the value scales the baseline, so 50
                    // with baseline 80 gives 40. Above 100 it climbs from the baseline toward 500,
                    // so 250 gives 80 + 420*150/300 = 290. A result outside 10..500 leaves the
                    // viewer unchanged, but _currentZoom still takes the value.
                    if (value <= 100)
                    {
                        newZoom = (_firstZoom * value) / 100;
                    }
                    else
                    {
                        newZoom = (_firstZoom + ((500 - _firstZoom) * (value - 100) / 300));
                    }
                    if (newZoom >= 10 && newZoom <= 500)
                    {
                        axVSPDFViewer1.Zoom = newZoom;
                    }
                    _currentZoom = value;
                }
                catch (Exception ex)
                {
                    try
                    {
                        // On failure the host is sent the last stored zoom.
                        SendSourceChangeCommand(new PDFSourceMeta { CurrentZoom = _currentZoom });
                    }
                    catch
                    { }
                    Logger.ErrorException("Error setting current zoom Word.", ex);
                }
            }
        }

        /// <summary>
        /// Returns the count from the meta given to Init, not the viewer's count.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
        }

        /// <summary>
        /// Attached only for Word sources; clears the viewer and deletes the converted PDF,
        /// ignoring any failure.
        /// </summary>
        private void PdfForm_Closed(object sender, FormClosedEventArgs e)
        {
            try
            {
                axVSPDFViewer1.Clear();
                if (_convertedFilePath != string.Empty)
                    File.Delete(_convertedFilePath);
            }
            catch (Exception)
            { }
        }
    }
}
