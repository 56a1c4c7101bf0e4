/*
 * Shows a Word document inside a web browser control and maps page, zoom and scroll values onto
 * the Word document the browser hosts. Init stores the incoming view state, and OnInited navigates
 * to the downloaded file. The navigation-complete handler takes the hosted document, fits a full
 * page and records that percentage in firstZoom as the zoom baseline. Its setters only move the
 * document and store values; unlike WordForm, they send nothing to the other side.
 */
using System;
using NLog;
using Plugins.UI;
using Plugins.SourceCreation;
using System.Windows.Forms;
using Interfaces;
using AxSHDocVw;
using Microsoft.Office.Interop.Word;

namespace WordPlugin.UI
{
    public partial class WordFormExplorer : BasePluginForm
    {

        /// <summary>
        /// Assigned from the browser's document in the navigation-complete handler and null before
        /// that.
        /// </summary>
        DocumentClass oDocument;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Full-page-fit percentage taken after navigation and on resize; CurrentZoom adds its
        /// steps to it.
        /// </summary>
        int firstZoom = 0;
        #region ISourceChange members

        /// <summary>
        /// Values from Init; the navigation handler does not apply them, and only a resize
        /// reapplies them through the setters.
        /// </summary>
        private int _currentPage = 1;
        private int _pageCount = 0;
        private int _currentZoom = 100;
        private WordSourceMeta.ScrollPosition _scrollPosition = new WordSourceMeta.ScrollPosition { X = 0, Y = 0 };
        #endregion

        #region Initialization

        public WordFormExplorer()
        {
            InitializeComponent();
        }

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

        /// <summary>
        /// Subscribes to navigation completion before navigating, then lets the base form finish
        /// its own initialization; COM and other failures are only logged.
        /// </summary>
        protected override void OnInited(string pathToDownloadedFile)
        {
            try
            {
                axWebBrowser1.NavigateComplete2 += new DWebBrowserEvents2_NavigateComplete2EventHandler(axWebBrowser1_NavigateComplete2);
                axWebBrowser1.Navigate(pathToDownloadedFile);
            }
            catch (Exception exception)
            {
                logger.ErrorException("Проблемы при работе с officeviewer.", exception);
            }
            catch
            {
                logger.Error("Проблемы COM при работе с officeviewer");
            }
            base.OnInited(pathToDownloadedFile);
        }

        /// <summary>
        /// Fits a full page and records that percentage as firstZoom, then sets 200% directly,
        /// bypassing CurrentZoom, so _currentZoom keeps its stored value.
        /// </summary>
        void axWebBrowser1_NavigateComplete2(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateComplete2Event e)
        {
            try
            {
                oDocument = (DocumentClass)axWebBrowser1.Document;

                Microsoft.Office.Interop.Word.Application app = oDocument.Application;
                app.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                if (oDocument != null)
                {
                    oDocument.ActiveWindow.View.Zoom.PageFit = WdPageFit.wdPageFitFullPage;
                    firstZoom = oDocument.ActiveWindow.View.Zoom.Percentage;
                    if (_currentPage == 0) _currentPage = 1;
                    oDocument.ActiveWindow.View.Zoom.Percentage = 200;
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("Navigation completed error. Word plugin.", ex);
            }
        }

        /// <summary>
        /// Refits the page and takes the new full-page percentage as the baseline, then sets zoom
        /// step 1 and reapplies the stored page and scroll.
        /// </summary>
        private void WordFormExplorer_SizeChanged(object sender, EventArgs e)
        {
            // Before navigation completes there is no document to fit.
            if (oDocument == null) return;
            oDocument.ActiveWindow.View.Zoom.PageFit = WdPageFit.wdPageFitFullPage;
            firstZoom = oDocument.ActiveWindow.View.Zoom.Percentage;
            CurrentZoom = 1;
            CurrentPage = _currentPage;
            ScrollPosition = _scrollPosition;
        }

        #endregion

        #region ISourceChange

        /// <summary>
        /// Only stores the offset; nothing here scrolls the document.
        /// </summary>
        public WordSourceMeta.ScrollPosition ScrollPosition
        {
            get
            {
                return _scrollPosition;
            }
            set
            {
                _scrollPosition = value;
            }
        }

        /// <summary>
        /// Moves relative to the page that holds the selection end, going forward or back by the
        /// difference: from page 3 to page 5 it goes next by 2. If that page number can't be parsed
        /// it counts as 0, and the move goes forward by the full target. Out-of-range targets or a
        /// missing document skip the move, yet the value is still stored.
        /// </summary>
        public int CurrentPage
        {
            get
            {
                return _currentPage;
            }
            set
            {

                if (oDocument != null)
                {
                    Microsoft.Office.Interop.Word.Application app = oDocument.Application;
                    app.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                }

                DocumentClass doc = oDocument;
                int nPage = value;

                if (doc != null && value <= doc.ActiveWindow.ActivePane.Pages.Count && nPage > 0)
                {
                    object oPage = WdGoToItem.wdGoToPage;
                    object oNext = WdGoToDirection.wdGoToNext;
                    object oPrevious = WdGoToDirection.wdGoToPrevious;
                    object count = 0;
                    object oParam = "";
                    int currPage = 0;
                    object res = doc.ActiveWindow.ActivePane.Selection.get_Information(WdInformation.wdActiveEndAdjustedPageNumber);

                    Int32.TryParse(res.ToString(), out currPage);

                    if (nPage > currPage)
                    {
                        count = nPage - currPage;
                        doc.ActiveWindow.Selection.GoTo(ref oPage, ref oNext, ref count, ref oParam);
                    }
                    else if (nPage < currPage)
                    {
                        count = currPage - nPage;
                        doc.ActiveWindow.Selection.GoTo(ref oPage, ref oPrevious, ref count, ref oParam);
                    }
                }
                _currentPage = value;
            }
        }

        /// <summary>
        /// Adds 400 * value / 9 percent to firstZoom with integer division: value 1 gives firstZoom
        /// + 44, and value 9 gives firstZoom + 400. The value is stored even when setting the
        /// percentage fails.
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
                    oDocument.ActiveWindow.View.Zoom.Percentage = firstZoom + 400 * value / 9;
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error setting current zoom Word.", ex);
                }
                _currentZoom = value;
            }
        }

        /// <summary>
        /// Holds only the value received in Init.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
        }
        #endregion
    }
}
