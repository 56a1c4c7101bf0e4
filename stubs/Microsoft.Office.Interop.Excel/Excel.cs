// Stand-in for Excel's interop assembly (Excel itself, a host program, is not here): the
// interfaces the Excel plugin calls, and ApplicationClass, a plain Excel with one workbook open
// that keeps the state the code sets and reads back (active sheet, selected cell, scroll).
// Sheets are counted in the workbook's .xlsx package; no cell is read or drawn.
using System;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Window ActiveWindow { get; }
        Sheets Worksheets { get; }
    }

    public interface Application : _Application
    {
    }

    public interface Window
    {
        Pane ActivePane { get; }
    }

    public interface Pane
    {
        object SmallScroll(object Down, object Up, object ToRight, object ToLeft);
    }

    public interface Sheets
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface _Worksheet
    {
        void Activate();
    }

    /// <summary>
    /// Excel with one workbook open. It stands for that workbook too (its Application is
    /// itself), and for its one window, pane and sheet list. Changed asks a viewer to paint again.
    /// </summary>
    public class ApplicationClass : Application, Window, Pane, Sheets
    {
        private readonly WorksheetClass[] _sheets;
        private string _selection = "A1";
        private int _scrollRow = 1;
        private int _scrollColumn = 1;

        public ApplicationClass(string path)
        {
            using (var package = ZipFile.OpenRead(path))
                _sheets = package.Entries.Where(e => Regex.IsMatch(e.FullName, @"^xl/worksheets/sheet\d+\.xml$"))
                    .Select((e, i) => new WorksheetClass(this, i + 1, null)).ToArray();
            ActiveSheet = _sheets[0];
        }

        public event EventHandler Changed;

        public Application Application { get { return this; } }
        public WorksheetClass ActiveSheet { get; private set; }
        public Window ActiveWindow { get { return this; } }
        public Sheets Worksheets { get { return this; } }
        public Pane ActivePane { get { return this; } }
        public int Count { get { return _sheets.Length; } }
        public object this[object Index] { get { return _sheets[(int)Index - 1]; } }

        public object SmallScroll(object Down, object Up, object ToRight, object ToLeft)
        {
            _scrollRow = Math.Max(1, _scrollRow + (int)Down - (int)Up);
            _scrollColumn = Math.Max(1, _scrollColumn + (int)ToRight - (int)ToLeft);
            OnChanged();
            return null;
        }

        internal void Select(WorksheetClass sheet, string cells)
        {
            ActiveSheet = _sheets[sheet.Index - 1];
            if (cells != null) _selection = cells;
            OnChanged();
        }

        private void OnChanged()
        {
            var changed = Changed;
            if (changed != null) changed(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return string.Format("Sheet {0} of {1}, {2} selected\nRow {3}, column {4} at the top left",
                ActiveSheet.Index, Count, _selection, _scrollRow, _scrollColumn);
        }
    }

    /// <summary>
    /// A sheet, or cells of it (Range gives those). The code reaches both late-bound through the
    /// sheet's type, as COM objects share one type.
    /// </summary>
    public class WorksheetClass : _Worksheet
    {
        private readonly ApplicationClass _application;
        private readonly string _cells;

        internal WorksheetClass(ApplicationClass application, int index, string cells)
        {
            _application = application;
            Index = index;
            _cells = cells;
        }

        public int Index { get; private set; }

        [IndexerName("Range")]
        public WorksheetClass this[object Cell1, [Optional] object Cell2]
        {
            get { return new WorksheetClass(_application, Index, (string)Cell1); }
        }

        public void Activate()
        {
            _application.Select(this, null);
        }

        public void Select()
        {
            _application.Select(this, _cells);
        }
    }
}
