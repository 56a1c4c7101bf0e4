/*
 * Registers the stream-video plugin with MEF as an exported IPlugin. It hands the host one
 * visualizator module and one source creator, and each is built once per plugin instance when the
 * field initializers run.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;
using NordeviaStreamVideoPlugin.Visualization;
using NordeviaStreamVideoPlugin.SourceCreation;

namespace NordeviaStreamVideoPlugin
{
    [PluginMetadata("stream-video", "1.0.0.0", "Stream Video Plugin")]
    [Export(typeof(IPlugin))]
    public class NordeviaStreamVideoPlugin : IPlugin
    {
        private IVisualizatorModule _visualizatorModule = new NordeviaStreamVideoVisualizatorModule();
        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        private ISourceCreator _sourceCreator = new NordeviaStreamVideoSourceCreator();
        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
