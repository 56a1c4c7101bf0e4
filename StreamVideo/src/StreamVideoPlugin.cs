using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;
using StreamVideo.SourceCreation;
using StreamVideo.Visualization;

namespace StreamVideo
{
    /// <summary>
    /// MEF discovers the plugin through this export, and the shell identifies it by the
    /// "stream-video" key in its metadata.
    /// </summary>
    [PluginMetadata("stream-video", "1.0.0.0", "Stream Video Plugin")]
    [Export(typeof(IPlugin))]
    public class StreamVideoPlugin : IPlugin
    {
        #region Fields

        /// <summary>
        /// Интерфейс модуля визуализации плагина.
        /// </summary>
        private IVisualizatorModule _visualizatorModule = new StreamVideoVisualizatorModule();

        /// <summary>
        /// Интерфейс создателя контрола плагина.
        /// </summary>
        private ISourceCreator _sourceCreator = new StreamVideoSourceCreator();

        #endregion

        #region IPlugin

        /// <summary>
        /// Получает интерфейс модуля визуализации плагина.
        /// </summary>
        public IVisualizatorModule VisualizatorModule { get { return _visualizatorModule; } }

        /// <summary>
        /// Получает интерфейс создателя токнтрола плагина.
        /// </summary>
        public ISourceCreator SourceCreator { get { return _sourceCreator; } }

        #endregion
    }
}
