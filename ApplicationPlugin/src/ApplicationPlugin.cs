/*
 * Exports the application plugin to MEF as an IPlugin, tagged with its id, version and display
 * name, and exposes its visualizator module and source creator.
 */
using Interfaces;
using Plugins.Metadata;

namespace ApplicationPlugin
{
    [PluginMetadata("application", "1.0.0.0", "Application")]
    [System.ComponentModel.Composition.Export(typeof (IPlugin))]
    public class ApplicationPlugin : IPlugin
    {
        /// <summary>
        /// Both members are created once per plugin instance, and the getters always return that
        /// same object.
        /// </summary>
        private IVisualizatorModule _visualizatorModule = new ApplicationVisualizatorModule();
        public IVisualizatorModule VisualizatorModule => _visualizatorModule;

        private ISourceCreator _sourceCreator = new SourceCreation.ApplicationSourceCreator();
        public ISourceCreator SourceCreator => _sourceCreator;
    }
}
