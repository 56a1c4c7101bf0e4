/*
 * Exports, via MEF, a plugin under the IPlugin contract that gives the host a visualizator module
 * and a source creator.
 */
using System.ComponentModel.Composition;
using System.Windows.Forms;
using Interfaces;
using Persistence.XSD;
using Plugins.Metadata;

using Matrox.SourceCreation;
using Matrox.Visualization;

namespace Matrox
{
    [PluginMetadata("videowall", "1.0.0.0", "VideoWall Plugin")]
    [Export(typeof(IPlugin))]
    public class ImagePlugin : IPlugin
    {
        /// <summary>
        /// Both modules are created once, with the plugin instance, and the properties return those
        /// same instances on every read.
        /// </summary>
        private readonly IVisualizatorModule _visualizatorModule = new MatroxVisualizatorModule();
        private readonly ISourceCreator _sourceCreator = new MatroxSourceCreator();

        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
