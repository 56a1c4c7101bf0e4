/*
 * Exposes the plugin's two parts, a visualizator module and a source creator; each is built once
 * when the plugin is constructed.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;
using MatroxStreamVideoPlugin.SourceCreation;
using MatroxStreamVideoPlugin.Visualization;

namespace MatroxStreamVideoPlugin
{
    /// <summary>
    /// Exported through MEF as the "stream-video" plugin; PluginManager loads it when
    /// MatroxForceIpxVideoStream is set.
    /// </summary>
    [PluginMetadata("stream-video", "1.0.0.0", "Stream Video Plugin")]
    [Export(typeof(IPlugin))]
    public class MatroxStreamVideoPlugin : IPlugin
    {
        private readonly IVisualizatorModule _visualizatorModule = new MatroxStreamVideoVisualizatorModule();
        public IVisualizatorModule VisualizatorModule
        {
            // Returns the same module on every get, so any state it holds lasts as long as the
            // plugin.
            get { return _visualizatorModule; }
        }

        /// <summary>
        /// Created with the plugin, so every SourceCreator get hands back this one creator.
        /// </summary>
        private readonly ISourceCreator _sourceCreator = new MatroxStreamVideoSourceCreator();
        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
