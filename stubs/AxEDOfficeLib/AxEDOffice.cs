// Stand-in for the Edraw Office Viewer ActiveX control (AxEDOfficeLib, EDOfficeLib), which shows
// an Excel or Word document inside a form. It opens the document in the Excel or Word stand-in
// and paints the document's name and the state the code set (sheet, page, zoom, scroll), so the
// window shows what reached it. The licence name and code it is given are only stored.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace EDOfficeLib
{
    public enum WdGoToItem
    {
        wdGoToPage = 1
    }

    public enum WdGoToDirection
    {
        wdGoToAbsolute = 1
    }
}

namespace AxEDOfficeLib
{
    public class AxEDOffice : Control, ISupportInitialize
    {
        private string _path;
        private object _document;
        private int? _zoom;
        private bool _menubar = true;
        private bool _revisions = true;
        private bool _printPreview;
        private int _page;

        public AxEDOffice()
        {
            BackColor = Color.White;
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public AxHost.State OcxState { get; set; }
        public string LicenseName { get; set; }
        public string LicenseCode { get; set; }
        public bool Toolbars { get; set; }

        public event EventHandler DocumentOpened;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void ShowMenubar(bool show)
        {
            _menubar = show;
        }

        /// <summary>
        /// Opens the workbook in Excel; DocumentOpened follows once it is open.
        /// </summary>
        public void OpenExcel(string path)
        {
            var excel = new Microsoft.Office.Interop.Excel.ApplicationClass(path);
            excel.Changed += (sender, e) => Invalidate();
            Opened(path, excel);
        }

        public void WordShowRevisions(bool show)
        {
            _revisions = show;
        }

        /// <summary>
        /// Opens the document in Word, on its first page; DocumentOpened follows once it is open.
        /// </summary>
        public void OpenWord(string path)
        {
            var word = new DocumentClass(path);
            word.ActiveWindow.Width = Width * 72f / 96;
            word.Changed += (sender, e) => Invalidate();
            _page = 1;
            Opened(path, word);
        }

        private void Opened(string path, object document)
        {
            _path = path;
            _document = document;
            Invalidate();
            var documentOpened = DocumentOpened;
            if (documentOpened != null) documentOpened(this, EventArgs.Empty);
        }

        public object GetApplication()
        {
            return _document;
        }

        public object ActiveDocument()
        {
            return _document;
        }

        /// <summary>
        /// Zooms the open document; Excel takes 10 to 400 percent and refuses any other value.
        /// </summary>
        public void ViewZoomTo(int view, int percent)
        {
            if (percent < 10 || percent > 400) throw new ArgumentOutOfRangeException("percent");
            _zoom = percent;
            Invalidate();
        }

        public void CloseDoc(bool save)
        {
            _path = null;
            _document = null;
            _printPreview = false;
            Invalidate();
        }

        public void PrintPreview()
        {
            _printPreview = true;
            Invalidate();
        }

        public int WordGetPageCount()
        {
            return ((DocumentClass)_document).ComputeStatistics(WdStatistic.wdStatisticPages);
        }

        public int WordGetCurrentPageIndex()
        {
            return _page;
        }

        /// <summary>
        /// Goes to a page of the Word document (the only item and direction the viewer knows).
        /// </summary>
        public void WordGotoItem(EDOfficeLib.WdGoToItem item, EDOfficeLib.WdGoToDirection direction, int count, object name)
        {
            if (count < 1 || count > WordGetPageCount()) throw new ArgumentOutOfRangeException("count");
            _page = count;
            Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            var word = _document as DocumentClass;
            if (word != null) word.ActiveWindow.Width = Width * 72f / 96;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_document == null) return;
            var text = Path.GetFileName(_path);
            if (_document is DocumentClass)
                text += "\nPage " + _page + " of " + WordGetPageCount() + (_printPreview ? ", print preview" : "");
            text += "\n" + _document + (_zoom != null ? "\nZoom " + _zoom + "%" : "");
            e.Graphics.DrawString(text, Font, Brushes.Black, 10, 10);
        }
    }
}
