/*
 * Exposes the playlist video plugin to MEF as an IPlugin. Each instance pairs one
 * VideoVisualizatorModule with one VideoSourceCreator, both created with the plugin and returned
 * unchanged by its read-only properties.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;


namespace PlayList
{
    [Export(typeof(IPlugin))]
    [PluginMetadata("playlist", "1.0.0.0", "Play List")]
    public class VideoPlugin : IPlugin
    {
        private IVisualizatorModule _visualizatorModule = new Visualization.VideoVisualizatorModule();
        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        private ISourceCreator _sourceCreator = new SourceCreation.VideoSourceCreator();
        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
