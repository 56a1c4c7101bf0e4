using Interfaces;
using Plugins;
namespace WordPlugin
{
    /// <summary>
    /// View state shared between participants; a null member means that value was not sent and is
    /// left unchanged by the receiver.
    /// </summary>
    public class WordSourceMeta : SourceMeta
    {
       /// <summary>
       /// Horizontal and vertical scroll offsets of the page, exchanged as a single "XxY" string.
       /// </summary>
       public class ScrollPosition
        {
            private int _x;

            public int X
            {
                get
                {
                    return _x;
                }
                set
                {
                    _x = value;
                }
            }
            private int _y;

            public int Y
            {
                get
                {
                    return _y;
                }
                set
                {
                    _y = value;
                }
            }


            /// <summary>
            /// Produces the "scroll-position" parameter text, e.g. X=30, Y=120 gives "30x120"; the
            /// reader splits it back on 'x'.
            /// </summary>
            public override string ToString()
            {
                    return X + "x" + Y;
            }

        }
        /// <summary>
        /// Кол-во страниц в документе.
        /// </summary>
        private int? _pagesCount = null;
        /// <summary>
        /// Кол-во страниц в документе.
        /// </summary>
        public int? PagesCount
        {
            get { return _pagesCount; }
            set { _pagesCount = value; }
        }
        /// <summary>
        /// Текущая страница документа.
        /// </summary>
        private int? currentPage = null;
        /// <summary>
        /// Текущая страница документа.
        /// </summary>
        public int? CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }
        /// <summary>
        /// Позиция скроллирования страницы.
        /// </summary>
        private ScrollPosition _scrollPosition;
        /// <summary>
        /// Позиция скроллирования страницы.
        /// </summary>
        public ScrollPosition ScrollPosition1
        {
            get { return _scrollPosition; }
            set { _scrollPosition = value; }
        }
        /// <summary>
        /// Текущий масштаб документа.
        /// </summary>
        private int? _currentZoom = null;
       
        /// <summary>
        /// Текущий масштаб документа.
        /// </summary>
        public int? CurrentZoom
        {
            get { return _currentZoom; }
            set { _currentZoom = value; }
        }

        /// <summary>
        /// Word plugin always need downloading.
        /// </summary>
        /// <returns>Always true for Word plugin.</returns>
        public override bool PluginNeedDownload()
        {
            return true;
        }
    }
}
