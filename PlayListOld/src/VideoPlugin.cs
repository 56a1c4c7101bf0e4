/*
 * Exposes the video player to the plugin host through MEF as an IPlugin, giving it a
 * VideoVisualizatorModule and a VideoSourceCreator.
 */
using System.ComponentModel.Composition;
using Plugins.Metadata;
using PlayList.Properties;
using Interfaces;

namespace PlayList
{
    [Export(typeof(IPlugin))]
    [PluginMetadata("playlist", "1.0.0.0", "Play List")]
    public class VideoPlugin : IPlugin
    {
        /// <summary>
        /// Each plugin instance creates its module and creator once and returns the same objects on
        /// every get.
        /// </summary>
        private IVisualizatorModule _visualizatorModule = new Visualization.VideoVisualizatorModule();
        /// <summary>
        /// Returns a visualizator module
        /// </summary>
        public IVisualizatorModule VisualizatorModule
        {
            get
            {
                return _visualizatorModule;
            }
        }

        private ISourceCreator _sourceCreator = new SourceCreation.VideoSourceCreator();
        /// <summary>
        /// Returns a source creator
        /// </summary>
        public ISourceCreator SourceCreator
        {
            get
            {
                return _sourceCreator;
            }
        }
    }
}
