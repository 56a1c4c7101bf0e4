/*
 * Exports the Excel plugin to MEF as an IPlugin with its metadata. Each plugin instance creates
 * one visualizator module and one source creator when it is constructed, and the two properties
 * hand out those same objects.
 */
namespace ExcelPlugin
{
    using Interfaces;
    using Plugins.Metadata;
    using Visualization;

    [ System.ComponentModel.Composition.Export( typeof ( IPlugin ) ) ]
    [ PluginMetadata( "ms-excel", "1.0.0.0", "MS Excel Plugin" ) ]
    public class ExcelPlugin : IPlugin
    {
        private IVisualizatorModule _visualizatorModule = new ExcelVisualizatorModule();
        private ISourceCreator _sourceCreator = new SourceCreation.ExcelSourceCreator();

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
    }
}
