/*
 * Shows a downloaded Word document in an embedded office viewer control and keeps its page, zoom
 * and scroll in step with the other side of the process link. Init stores the incoming view state,
 * OnInited opens the file, and the DocumentOpened handler prepares the view and starts a
 * two-second timer. The timer tick marks the form initialized and applies the stored page, zoom
 * and scroll. The CurrentPage, CurrentZoom and ScrollPosition setters drive the document and
 * report changes through SendSourceChangeCommand. firstZoom, the best-fit percentage, is the
 * baseline that shared zoom values are scaled against.
 */
using System;
using NLog;
using Plugins.UI;
using Plugins.SourceCreation;
using System.Windows.Forms;
using Interfaces;
using EDOfficeLib;
using Microsoft.Office.Interop.Word;

namespace WordPlugin.UI
{
    public partial class WordForm : BasePluginForm
    {
        /// <summary>
        /// Null until the DocumentOpened handler assigns it; the timer only starts once it is set.
        /// </summary>
        DocumentClass oDocument = null;
        /// <summary>
        /// Zoom percentage Word chose for best fit; CurrentZoom treats it as the level a shared
        /// zoom of 100 stands for.
        /// </summary>
        int firstZoom = 100;
        /// <summary>
        /// Set only by the timer tick; until then CurrentPage ignores values and
        /// WordForm_SizeChanged does nothing.
        /// </summary>
        bool inited = false;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region ISourceChange members

        /// <summary>
        /// Last known view state: Init fills these from the received meta, and the timer tick
        /// applies them once the document has had time to render.
        /// </summary>
        private int _currentPage = 1;
        private int _pageCount = 0;
        private int _currentZoom = 100;
        private WordSourceMeta.ScrollPosition _scrollPosition = new WordSourceMeta.ScrollPosition { X = 0, Y = 0 };
        #endregion

        #region Initialization

        /// <summary>
        /// The viewer stays hidden until OnInited opens a file, and any failure while setting it up
        /// is only logged, so the form is still built.
        /// </summary>
        public WordForm()
        {
            InitializeComponent();

            // Keeps the viewer sized to the wrapper on every resize; the handler that refits the
            // document is added only later, in timer_Tick.
            _controlWrapper.SizeChanged += new EventHandler(WordFormFit_SizeChanged);

            try
            {
                axEDOffice1.Visible = false;
                axEDOffice1.LicenseName = "YOUR_LICENSE_NAME";
                axEDOffice1.LicenseCode = "YOUR_LICENSE_CODE";
                axEDOffice1.ShowMenubar(false);
                axEDOffice1.WordShowRevisions(false);
                axEDOffice1.Toolbars = false;

                FitEDOControl();
            }
            catch (Exception exception)
            {
                logger.ErrorException("Проблемы при работе с officeviewer.", exception);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
        }

        /// <summary>
        /// The viewer is not docked, so its size is copied from the wrapper by hand; this runs from
        /// InitializeComponent, the constructor, OnInited and every wrapper resize.
        /// </summary>
        private void FitEDOControl()
        {
            axEDOffice1.Size = _controlWrapper.Size;
        }

        protected override SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.WordSourceCreator();
        }

        /// <summary>
        /// Copies only the values present in the meta, so the defaults (page 1, zoom 100, scroll
        /// 0x0, zero pages) stay for the rest, and then lets the base form handle it.
        /// </summary>
        public override void Init(ISourceMeta source)
        {
            WordSourceMeta _source = (WordSourceMeta)source;

            if (_source.CurrentPage != null)
                _currentPage = _source.CurrentPage.Value;
            if (_source.CurrentZoom != null)
                _currentZoom = _source.CurrentZoom.Value;
            if (_source.PagesCount != null)
                _pageCount = _source.PagesCount.Value;
            if (_source.ScrollPosition1 != null)
                _scrollPosition = _source.ScrollPosition1;

            base.Init(source);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region ActionsWithDownloadedFile

        /// <summary>
        /// The DocumentOpened handler is attached before OpenWord, so the opening event is not
        /// missed; failures go to Error instead of only the log.
        /// </summary>
        protected override void OnInited(string pathToDownloadedFile)
        {
            base.OnInited(pathToDownloadedFile);

            FitEDOControl();

            try
            {
                axEDOffice1.Visible = true;
                axEDOffice1.DocumentOpened += axEDOffice1_DocumentOpened;
                axEDOffice1.OpenWord(pathToDownloadedFile);
            }
            catch (Exception exception)
            {
                Error("Проблемы при работе с officeviewer.", exception);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
        }

        /// <summary>
        /// Hides scroll bars, status bar, screen tips and alerts, then switches to print preview
        /// with best-fit zoom. It starts the timer that applies the stored view and reports the
        /// page count. Each stage has its own try block, so a failure in one still lets the later
        /// ones run.
        /// </summary>
        private void axEDOffice1_DocumentOpened(object sender, EventArgs e)
        {

            Microsoft.Office.Interop.Word.Application app;
            try
            {
                oDocument = (DocumentClass)axEDOffice1.ActiveDocument();
                app = oDocument.Application;
                app.DisplayScrollBars = false;
                // The status bar setting is tried on its own, so a failure there still lets the
                // remaining settings and the zoom fit run.
                try
                {
                    app.DisplayStatusBar = false;
                }
                catch (Exception ex) { }
                app.DisplayScreenTips = false;
                app.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                axEDOffice1.PrintPreview();
                oDocument.ActiveWindow.View.Zoom.PageFit = WdPageFit.wdPageFitBestFit;
            }
            catch (Exception ex)
            {
                Error("Error on document opened. Word.", ex);
            }
            try
            {
                // Здесь код задержки, чтобы дать документу отрисоваться.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Tick += new EventHandler(timer_Tick);
                timer.Interval = 2000; // в милисекундах
                // Without an open document there is nothing to render.
                if (oDocument != null) timer.Start();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error setting init properties. Word.", ex);
            }
            try
            {
                // Reports the page count and current page at once, before the timer has applied
                // the stored view.
                SendSourceChangeCommand(new WordSourceMeta { PagesCount = axEDOffice1.WordGetPageCount(),CurrentPage = _currentPage});
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending Word meta.", ex);
            }
        }

        /// <summary>
        /// Runs only once, since it stops its timer at the end. For example, with best fit at 83%,
        /// firstZoom becomes 83, and a stored zoom of 100 is then shown at 83%.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            inited = true;
            firstZoom = oDocument.ActiveWindow.View.Zoom.Percentage;
            // A page of 0 from the received meta is treated as page 1.
            if (_currentPage==0) _currentPage=1;
            // inited must already be true, otherwise the CurrentPage setter ignores the value. The
            // page change resets scrolling to 0x0 and shares that, so the received offset is kept,
            // scrolled to afterwards and shared again.
            var scrollPosition = _scrollPosition;
            CurrentPage = _currentPage;
            CurrentZoom = _currentZoom;
            ScrollPosition = scrollPosition;
            try
            {
                SendSourceChangeCommand(new WordSourceMeta { ScrollPosition1 = ScrollPosition });
            }
            catch { }

            // Only from here on do resizes refit the document, after the stored view has been
            // applied once.
            _controlWrapper.SizeChanged += new EventHandler(WordForm_SizeChanged);

            Timer timer = sender as Timer;
            timer.Stop();
            timer = null;
        }

        #endregion

        #region Position Change events

        /// <summary>
        /// Broadcasts zoom 100 first, then refits the page and takes the new best-fit percentage as
        /// the baseline. It then sets zoom 100 locally, which maps to exactly that baseline, and
        /// reapplies page and scroll.
        /// </summary>
        private void WordForm_SizeChanged(object sender, EventArgs e)
        {
            if (inited)
            {
                try
                {
                    SendSourceChangeCommand(new WordSourceMeta { CurrentZoom = 100 });

                    oDocument.ActiveWindow.View.Zoom.PageFit = WdPageFit.wdPageFitBestFit;
                    firstZoom = oDocument.ActiveWindow.View.Zoom.Percentage;
                    
                    CurrentZoom = 100;
                    CurrentPage = _currentPage;
                    ScrollPosition = _scrollPosition;
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error size changed. Word.", ex);
                }
            }
        }

        private void WordFormFit_SizeChanged(object sender, EventArgs e)
        {
            FitEDOControl();
        }

        #endregion

        #region ISourceChange


        /// <summary>
        /// Scrolls by the difference from the stored offset, not to an absolute spot. Each axis
        /// difference is divided by 10, truncating, and passed as a count of small scroll steps:
        /// going from 0x0 to 25x-37 gives right 2 and up 3. The new value is stored even if
        /// scrolling fails.
        /// </summary>
        public WordSourceMeta.ScrollPosition ScrollPosition
        {
            get
            {
                return _scrollPosition;
            }
            set
            {
                try
                {
                    object left = 0;
                    object right = 0;
                    if (value.X - _scrollPosition.X > 0)
                        right = (value.X - _scrollPosition.X) / 10;
                    else if (value.X - _scrollPosition.X < 0)
                        left = -(value.X - _scrollPosition.X) / 10;

                    object up = 0;
                    object down = 0;
                    if (value.Y - _scrollPosition.Y > 0)
                        down = (value.Y - _scrollPosition.Y) / 10;
                    else if (value.Y - _scrollPosition.Y < 0)
                        up = -(value.Y - _scrollPosition.Y) / 10;

                    oDocument.ActiveWindow.ActivePane.SmallScroll(ref down, ref up, ref right, ref left);
                    try
                    {
                        // If the scroll moved onto another page, the new page index is broadcast
                        // and stored, so CurrentPage follows the scroll.
                        if (_currentPage != axEDOffice1.WordGetCurrentPageIndex())
                        {
                            SendSourceChangeCommand(new WordSourceMeta() { CurrentPage = axEDOffice1.WordGetCurrentPageIndex() });
                            _currentPage = axEDOffice1.WordGetCurrentPageIndex();
                        }
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error scroll in word.", ex);
                }
                _scrollPosition = value;
            }
        }

        /// <summary>
        /// Ignored until a document is open and the timer has run. Out-of-range values are clamped
        /// and the corrected page broadcast: 0 becomes 1, and 12 in a 10-page document becomes 10.
        /// Every page change then resets the scroll to 0x0 and broadcasts that.
        /// </summary>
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
                    if (oDocument != null && inited)
                    {
                        bool correction = (value < 1 || value > axEDOffice1.WordGetPageCount());
                        if (correction)
                        {
                            int pageNum = (value < 1 ? 1 : axEDOffice1.WordGetPageCount());
                            axEDOffice1.WordGotoItem(EDOfficeLib.WdGoToItem.wdGoToPage, EDOfficeLib.WdGoToDirection.wdGoToAbsolute, pageNum, null);
                            try
                            {
                                SendSourceChangeCommand(new WordSourceMeta() { CurrentPage = pageNum });
                            }
                            catch (Exception ex)
                            {
                            }
                            _currentPage = pageNum;

                        }
                        else
                        {
                            axEDOffice1.WordGotoItem(EDOfficeLib.WdGoToItem.wdGoToPage, EDOfficeLib.WdGoToDirection.wdGoToAbsolute, value, null);
                            _currentPage = value;
                        }
                        try
                        {
                            ScrollPosition = new WordSourceMeta.ScrollPosition { X = 0, Y = 0 };
                            SendSourceChangeCommand(new WordSourceMeta { ScrollPosition1 = ScrollPosition });
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the last good page is broadcast again, so the other side returns
                    // to it.
                    try
                    {
                        SendSourceChangeCommand(new WordSourceMeta { CurrentPage = _currentPage });
                    }
                    catch { }
                    logger.ErrorException("Error while changing current word page.", ex);
                }
            }
        }

        /// <summary>
        /// Maps the shared value onto Word percentages. Values up to 100 scale firstZoom linearly,
        /// and 100 to 400 spread from firstZoom up to 500. With firstZoom 80, value 50 gives 40,
        /// and value 250 gives 80 + 420 * 150 / 300 = 290. Results outside 10 to 500 are dropped
        /// without changing the stored zoom or sending anything.
        /// </summary>
        public int CurrentZoom
        {
            get
            {
                return _currentZoom;
            }
            set
            {
                try
                {
                    int zoom = 0;
                    if (value <= 100)
                    {
                        zoom = firstZoom * value / 100;
                    }
                    else
                    {
                        zoom = firstZoom + (500 - firstZoom) * (value - 100) / 300;
                    }

                    if (zoom >= 10 && zoom <= 500)
                    {
                        oDocument.ActiveWindow.View.Zoom.Percentage = zoom;
                        _currentZoom = value;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the last applied zoom is broadcast, so the other side reverts to
                    // it.
                    try
                    {
                        SendSourceChangeCommand(new WordSourceMeta { CurrentZoom = _currentZoom });
                    }
                    catch { }
                    logger.ErrorException("Error setting current zoom Word.", ex);
                }
            }
        }

        /// <summary>
        /// Holds only the value received in Init; nothing in this form updates it.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
        }
        #endregion

        /// <summary>
        /// Closes the document in the viewer and drops the control reference; any failure is only
        /// logged.
        /// </summary>
        private void WordForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                axEDOffice1.CloseDoc(false);
                axEDOffice1 = null;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Проблемы при работе с officeviewer.", ex);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
        }
    }
}
