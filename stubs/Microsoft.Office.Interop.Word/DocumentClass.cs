// Stand-in for Word's side of a document that a viewer shows (the Edraw viewer stand-in): Word
// lays out no page here; it counts pages at the document's page breaks, fits the page width (from
// the document's page size) into the viewer's window, and keeps zoom and scroll.
using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone = 0
    }

    public enum WdPageFit
    {
        wdPageFitNone = 0,
        wdPageFitBestFit = 2
    }

    public enum WdStatistic
    {
        wdStatisticPages = 2
    }

    public class DocumentClass : Document
    {
        private readonly int _pages;

        public DocumentClass(string path) : base(path)
        {
            string xml;
            using (var package = ZipFile.OpenRead(path))
            using (var reader = new StreamReader(package.GetEntry("word/document.xml").Open()))
                xml = reader.ReadToEnd();
            _pages = Regex.Matches(xml, "<w:br [^>]*w:type=\"page\"").Count + 1;
            var pageWidth = Regex.Match(xml, "<w:pgSz [^>]*w:w=\"(\\d+)\"");
            Application = new Application();
            ActiveWindow = new Window(pageWidth.Success ? int.Parse(pageWidth.Groups[1].Value) / 20f : 612, OnChanged);
        }

        /// <summary>
        /// Asks the viewer to paint again.
        /// </summary>
        public event EventHandler Changed;

        public Application Application { get; private set; }
        public Window ActiveWindow { get; private set; }

        public int ComputeStatistics(WdStatistic Statistic)
        {
            return _pages;
        }

        private void OnChanged()
        {
            var changed = Changed;
            if (changed != null) changed(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return ActiveWindow.View.Zoom + "\n" + ActiveWindow.ActivePane;
        }
    }

    public class Window
    {
        internal Window(float pageWidth, Action changed)
        {
            View = new View { Zoom = new Zoom(this, pageWidth, changed) };
            ActivePane = new Pane(changed);
        }

        public View View { get; private set; }
        public Pane ActivePane { get; private set; }

        /// <summary>
        /// In points; the viewer showing the window sets it.
        /// </summary>
        public float Width { get; set; }
    }

    public class View
    {
        public Zoom Zoom { get; internal set; }
    }

    public class Zoom
    {
        private readonly Window _window;
        private readonly float _pageWidth;
        private readonly Action _changed;
        private WdPageFit _pageFit;
        private int _percentage = 100;

        internal Zoom(Window window, float pageWidth, Action changed)
        {
            _window = window;
            _pageWidth = pageWidth;
            _changed = changed;
        }

        /// <summary>
        /// Best fit zooms the page width to the window's width (10 to 500 percent).
        /// </summary>
        public WdPageFit PageFit
        {
            get { return _pageFit; }
            set
            {
                if (value == WdPageFit.wdPageFitBestFit)
                    _percentage = Math.Max(10, Math.Min(500, (int)(_window.Width * 100 / _pageWidth)));
                _pageFit = value;
                _changed();
            }
        }

        /// <summary>
        /// Setting a percentage ends the fit.
        /// </summary>
        public int Percentage
        {
            get { return _percentage; }
            set
            {
                _percentage = value;
                _pageFit = WdPageFit.wdPageFitNone;
                _changed();
            }
        }

        public override string ToString()
        {
            return "Zoom " + _percentage + "%" + (_pageFit == WdPageFit.wdPageFitBestFit ? ", best fit" : "");
        }
    }

    public class Pane
    {
        private readonly Action _changed;
        private int _lines;
        private int _columns;

        internal Pane(Action changed)
        {
            _changed = changed;
        }

        public void SmallScroll(ref object Down, ref object Up, ref object ToRight, ref object ToLeft)
        {
            _lines = Math.Max(0, _lines + (int)Down - (int)Up);
            _columns = Math.Max(0, _columns + (int)ToRight - (int)ToLeft);
            _changed();
        }

        public override string ToString()
        {
            return "Scrolled " + _lines + " lines down, " + _columns + " columns right";
        }
    }
}
