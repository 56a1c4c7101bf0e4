/*
 * Exports the plugin to the host through MEF as an IPlugin tagged with two metadata entries. It
 * hands out one visualizator module and one source creator, each built when the plugin object is
 * constructed.
 */
using System.ComponentModel.Composition;
using Plugins.Metadata;
using Interfaces;
using VNC.Visualization;
using VNC.SourceCreation;
using Plugins;

namespace VNC
{
    [PluginMetadata("quavezo-agent", "1.0.0.0", "Quavezo Agent Plugin")]
    [PluginMetadata("virtual-network-client", "1.0.0.0", "VNC Plugin")]
    [Export(typeof(IPlugin))]
    public class PDFPlugin : IPlugin
    {
        /// <summary>
        /// Never reassigned, so every read of VisualizatorModule returns this same instance; the
        /// same holds for the source creator below.
        /// </summary>
        private IVisualizatorModule _visualizatorModule = new VNCVisualizatorModule();
        public IVisualizatorModule VisualizatorModule
        {
            get
            {
                return _visualizatorModule;
            }
        }

        private ISourceCreator _sourceCreator = new VNCSourceCreator();
        public ISourceCreator SourceCreator
        {
            get
            {
                return _sourceCreator;
            }
        }
    }
}
