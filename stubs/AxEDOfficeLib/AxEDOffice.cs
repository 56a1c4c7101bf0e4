// Stand-in for the Edraw Office Viewer ActiveX control (AxEDOfficeLib, EDOfficeLib), which shows
// an Excel or Word document inside a form. It opens the document in the Excel or Word stand-in
// and paints the document's name and the state the code set (sheet, page, zoom, scroll), so the
// window shows what reached it. The licence name and code it is given are only stored.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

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
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_document == null) return;
            var text = Path.GetFileName(_path) + "\n" + _document + (_zoom != null ? "\nZoom " + _zoom + "%" : "");
            e.Graphics.DrawString(text, Font, Brushes.Black, 10, 10);
        }
    }
}
