/*
 * Plugin entry point that exposes one visualizator module and one source creator. Both are created
 * once per plugin instance and returned unchanged by the getters.
 */
namespace PowerPointPlugin
{
    using Interfaces;
    using System.ComponentModel.Composition;
    using Plugins.Metadata;
    using global::PowerPointPlugin.SourceCreation;
    using global::PowerPointPlugin.Visualization;

    /// <summary>
    /// MEF export under IPlugin, so a composition container can discover and instantiate this
    /// class.
    /// </summary>
    [Export(typeof(IPlugin))]
    [PluginMetadata("ms-powerpoint", "1.0.0.0", "MS PowerPoint Plugin")]
    public class PowerPointPlugin : IPlugin
    {
        #region ISourceCreator

        private IVisualizatorModule _visualizatorModule = new PowerPointVisualizatorModule();

        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        private ISourceCreator _sourceCreator = new PowerPointSourceCreator();

        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }

        #endregion PowerPointSourceCreator
    }
}
