/*
 * Exports the video plugin to a MEF host as IPlugin "video". Each plugin instance builds one
 * visualizer module and one source creator and returns them on every access.
 */
using System.ComponentModel.Composition;

using Plugins.Metadata;

using Interfaces;

namespace Video
{
    [Export(typeof(IPlugin))]
    [PluginMetadata("video", "1.0.0.0", "Video Plugin")]
    public class VideoPlugin : IPlugin
    {
        #region Export

        private IVisualizatorModule _visualizatorModule = new Video.Visualization.VideoVisualizatorModule();
        public IVisualizatorModule VisualizatorModule { get { return _visualizatorModule; } }

        private ISourceCreator _sourceCreator = new Video.SourceCreation.VideoSourceCreator();
        public ISourceCreator SourceCreator { get { return _sourceCreator; } }

        #endregion
    }
}
