/*
 * Carries the Excel view state that is exchanged between processes and persisted as source
 * parameters: sheet count, current sheet, scroll position and zoom. The nullable fields stay null
 * until a value is known, and readers apply or write only the ones that have a value.
 */
namespace ExcelPlugin
{
    using Plugins.Metadata;
    
    using Plugins;
    using Interfaces;
    using Plugins.SourceCreation;

    
    public class ExcelSourceMeta : SourceMeta
    {
        // Количество страниц в документе
        private int? _listsCount;

        // Текущий отображаемый лист
        private int? currentList;

        // Параметры прокутки документа
        private ScrollPosition _scrollPosition;

        // Параметров текущего масштаба
        private int? _currentZoom;


        public override bool PluginNeedDownload()
        {
            return true;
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
            /// Gives the text written as the scroll-position parameter, so X 30 and Y 120 become
            /// "30x120"; ExcelSourceCreator splits on 'x' to read it back.
            /// </summary>
            public override string ToString()
            {
                return X + "x" + Y;
            }
        }

        public int? ListsCount
        {
            get { return _listsCount; }
            set { _listsCount = value; }
        }

        public int? CurrentList
        {
            get { return currentList; }
            set { currentList = value; }
        }

        public ScrollPosition ScrollPosition1
        {
            get { return _scrollPosition; }
            set { _scrollPosition = value; }
        }

        public int? CurrentZoom
        {
            get { return _currentZoom; }
            set { _currentZoom = value; }
        }
    }    
}
