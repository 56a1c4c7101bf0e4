/*
 * Exports the text plugin through MEF under the name "text". It exposes a visualizator module and
 * a source creator.
 */
using Interfaces;
using Plugins.Metadata;
using System.ComponentModel.Composition;
using Text.Visualization;
using Text.SourceCreation;

namespace Text
{
    [Export(typeof(IPlugin))]
    [PluginMetadata("text", "1.0.0.0", "Text Plugin")]
    public class TextPlugin : IPlugin
    {
        /// <summary>
        /// Each plugin instance builds its module and creator once. The getters return those same
        /// objects on every call.
        /// </summary>
        private IVisualizatorModule _visualizatorModule = new TextVisualizatorModule();
        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }
        private ISourceCreator _sourceCreator = new TextSourceCreator();
        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
