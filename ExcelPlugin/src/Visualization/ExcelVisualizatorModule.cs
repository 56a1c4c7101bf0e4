/*
 * Declares only a class logger; all module behaviour comes from VisualizatorModule.
 */
namespace ExcelPlugin.Visualization
{
    using Plugins.ImplImport;

    public class ExcelVisualizatorModule : VisualizatorModule
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
