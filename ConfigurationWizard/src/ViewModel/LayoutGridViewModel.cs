/*
 * Builds the row and column line lists that draw a layout grid, where each main cell is split into
 * FrequencyGridCount subdivisions. Each count setter rebuilds its own list through
 * CalculateGridLines, and changing the subdivision count rebuilds both lists, since both depend on
 * it.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace ConfigurationWizard.ViewModel
{
    public class LayoutGridViewModel : ViewModelBase
    {
        private int _columnsCount;
        private int _rowsCount;
        private int _frequencyGridCount;
        public ObservableCollection<LayoutLine> Rows { get; private set; }
        public ObservableCollection<LayoutLine> Columns { get; private set; }

        public int ColumnsCount
        {
            get { return _columnsCount; }
            set
            {
                if (value == _columnsCount) return;
                _columnsCount = value;
                RaisePropertyChanged(() => ColumnsCount);
                // When all three counts are zero the rebuild is skipped, so the lists keep their
                // previous contents.
                if (RowsCount + ColumnsCount + FrequencyGridCount == 0)
                    return;
                CalculateGridLines(Columns, ColumnsCount);
            }
        }

        public int RowsCount
        {
            get { return _rowsCount; }
            set
            {
                if (value == _rowsCount) return;
                _rowsCount = value;
                RaisePropertyChanged(() => RowsCount);
                if (RowsCount + ColumnsCount + FrequencyGridCount == 0)
                    return;
                CalculateGridLines(Rows, RowsCount);
            }
        }

        public int FrequencyGridCount
        {
            get { return _frequencyGridCount; }
            set
            {
                if (value == _frequencyGridCount) return;
                _frequencyGridCount = value;
                if (RowsCount + ColumnsCount + FrequencyGridCount == 0)
                    return;
                CalculateGridLines(Rows, RowsCount);
                CalculateGridLines(Columns, ColumnsCount);
            }
        }

        public LayoutGridViewModel()
        {
            Rows = new ObservableCollection<LayoutLine>();
            Columns = new ObservableCollection<LayoutLine>();

            if (IsInDesignMode)
            {
                // Design-time sample: 3 columns and 2 rows with 2 subdivisions yield 5 column
                // lines and 3 row lines.
                ColumnsCount = 3;
                RowsCount = 2;
                FrequencyGridCount = 2;
                CalculateGridLines(Rows, RowsCount);
                CalculateGridLines(Columns, ColumnsCount);
            }
        }

        /// <summary>
        /// Emits mainLinesCount*FrequencyGridCount lines, with every FrequencyGridCount-th line
        /// flagged as main, then drops index 0. Example: 3 main lines with frequency 2 give
        /// 0M,1,2M,3,4M,5, which leaves 1,2M,3,4M,5. A frequency of zero yields an empty list.
        /// </summary>
        private void CalculateGridLines(ObservableCollection<LayoutLine> lines, int mainLinesCount)
        {
            lines.Clear();
            
            int linesCount = mainLinesCount*FrequencyGridCount;
            for (int i = 0; i < linesCount; ++i)
            {
                lines.Add(new LayoutLine() {Index = i, IsMainLine = true});
                // i is always below linesCount here because the loop condition was just checked, so this
                // break never fires.
                if (i >= linesCount) break;                
                for (int j = 1; j < FrequencyGridCount; ++j)
                    lines.Add(new LayoutLine() { Index = ++i});
            }
            // Drops the line at index zero; the guard covers an empty list.
            if (lines.Count > 0)
                lines.RemoveAt(0);
        }
    }
}
