/*
 * Exposes the plugin to MEF as an IPlugin export and hands the host one visualizer module and one
 * source creator. Both are created together with the plugin instance. Because the module builds a
 * Jupiter in its field initializer, creating the plugin starts a device connection and can block
 * for up to five seconds.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Jupiter.SourceCreation;
using Jupiter.Visualization;
using Plugins.Metadata;

namespace Jupiter
{
    [Export(typeof(IPlugin))]
    [PluginMetadata("videowall", "1.0.0.0", "Jupiter Plugin")]
    public class NordeviaPlugin : IPlugin
    {
        #region fields
        private readonly IVisualizatorModule _visualizatorModule = new JupiterVisualizatorModule();
        private readonly ISourceCreator _sourceCreator = new JupiterSourceCreator();
        #endregion

        #region implementation
        public IVisualizatorModule VisualizatorModule
        {
            get
            {
                return _visualizatorModule;
            }
        }

        public ISourceCreator SourceCreator
        {
            get
            {
                return _sourceCreator;
            }
        }
        #endregion
    }    
}
