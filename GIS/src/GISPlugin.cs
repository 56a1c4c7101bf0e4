/*
 * Exports the GIS plugin through MEF under the "gis-map" metadata, pairing a GIS visualizator
 * module with a GIS source creator.
 */
using Interfaces;
using Plugins.Metadata;
using System.ComponentModel.Composition;
using GIS.UI;
using GIS.SourceCreation;
using GIS.Visualization;

namespace GIS
{
    [Export(typeof(IPlugin))]
    [PluginMetadata("gis-map", "1.0.0.0", "GIS Plugin")]
    class GISPlugin : IPlugin
    {
        /// <summary>
        /// Both objects are created once per plugin instance and handed out by the read-only
        /// properties below.
        /// </summary>
        private IVisualizatorModule _visualizatorModule = new GISVisualizatorModule();
        private ISourceCreator _sourceCreator = new GISSourceCreator();

        //IPlugin Members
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
