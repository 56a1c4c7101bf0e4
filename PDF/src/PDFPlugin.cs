/*
 * Exposes one plugin to MEF composition under the IPlugin contract, tagged with two metadata
 * entries. Each instance creates its own visualizer module and PDF source creator and returns them
 * through read-only properties.
 */
using PDF.Visualization;
using Plugins.Metadata;
using PDF.SourceCreation;

namespace PDF
{
    [Plugins.Metadata.PluginMetadata("acrobat-reader", "1.0.0.0", "PDF Plugin")]
    [Plugins.Metadata.PluginMetadata("ms-word", "1.0.0.0", "MS Word Plugin")]
    [System.ComponentModel.Composition.Export(typeof(Interfaces.IPlugin))]
    public class PDFPlugin : Interfaces.IPlugin
    {
        private Interfaces.IVisualizatorModule _visualizatorModule = new PDFVisualizatorModule();
        public Interfaces.IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        private Interfaces.ISourceCreator _sourceCreator = new PDFSourceCreator();
        public Interfaces.ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
