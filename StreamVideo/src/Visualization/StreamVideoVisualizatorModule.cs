using NLog;
using Plugins.ImplImport;

namespace StreamVideo.Visualization
{
    /// <summary>
    /// Класс - модуль визуализации видео с потока.
    /// </summary>
    public class StreamVideoVisualizatorModule : VisualizatorModule
    {
        #region Fields

        /// <summary>
        /// Логгер.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Fields
    }
}
