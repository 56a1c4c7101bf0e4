/*
 * Holds the PDF view state of a source on top of the base SourceMeta: page count, current page,
 * zoom and scroll offset. The nullable fields mean "not given", so readers check HasValue or null
 * before applying a value.
 */
using Plugins;

namespace PDF
{
    public class PDFSourceMeta : SourceMeta
    {
        private int? _pagesCount;
        private int? currentPage;
        private ScrollPosition _scrollPosition;
        private int? _currentZoom;

        public override bool PluginNeedDownload()
        {
            return true;
        }

        public int? PagesCount
        {
            get { return _pagesCount; }
            set { _pagesCount = value; }
        }

        public int? CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                currentPage = value;
            }
        }

        public class ScrollPosition
        {
            private int _x;
            private int _y;

            public int X
            {
                get { return _x; }
                set { _x = value; }
            }

            public int Y
            {
                get { return _y; }
                set { _y = value; }
            }

            /// <summary>
            /// Writes X and Y joined by 'x', so X=10, Y=250 gives "10x250"; PDFSourceCreator splits
            /// this text on 'x' when reading it back, so both sides must keep the same format.
            /// </summary>
            public override string ToString()
            {
                return X + "x" + Y;
            }
        }

        public ScrollPosition ScrollPosition1
        {
            get { return _scrollPosition; }
            set { _scrollPosition = value; }
        }

        public int? CurrentZoom { get { return _currentZoom; } set { _currentZoom = value; } }
    }
}
