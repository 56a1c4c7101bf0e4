using Plugins;

namespace StreamVideo
{
    /// <summary>
    /// Класс мета-информации источника.
    /// </summary>
    public class StreamVideoSourceMeta : SourceMeta
    {
        #region Fields
        /// <summary>
        /// Автостарт
        /// </summary>
        private bool? _autoStart;
        #endregion Fields

        #region SourceMeta
        /// <summary>
        /// The stream is played directly from its address, so the shell never downloads content for
        /// this plugin.
        /// </summary>
        public override bool PluginNeedDownload()
        {
            return false;
        }
        #endregion SourceMeta

        /// <summary>
        /// Автостарт
        /// </summary>
        public bool? AutoStart
        {
            get 
            {
                return _autoStart;
            }
            set
            {
                _autoStart = value;
            }
        }

        /// <summary>
        /// Состояния (используется в плагинах, в которых воспроизведение возможно только аппаратно:
        /// VLC, тв-тюнер...)
        /// </summary>
        public enum StateType
        {
            /// <summary>
            /// Исходное состояние
            /// </summary>
            initial=0,
            /// <summary>
            /// Остановлено
            /// </summary>
            stop=1,
            /// <summary>
            /// Запущено
            /// </summary>
            start=2
        }
    }
}
