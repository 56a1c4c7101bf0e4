/*
 * Exports the Word plugin through MEF under the "ms-word" metadata. It gives the host one
 * visualizer module and one source creator, each created once along with the plugin instance.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;
using WordPlugin.Visualization;
using WordPlugin.SourceCreation;
namespace WordPlugin
{
    [PluginMetadata("ms-word", "1.0.0.0", "MS Word Plugin")]
    [Export(typeof(IPlugin))]
    public class WordPlugin : IPlugin
    {
        private IVisualizatorModule _visualizatorModule = new WordVisualizatorModule();

        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        private ISourceCreator _sourceCreator = new WordSourceCreator();

        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
