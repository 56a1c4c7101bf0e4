/*
 * Word visualizer module that adds only a class logger to its base.
 */
using Plugins.ImplImport;
using NLog;

namespace WordPlugin.Visualization
{
    public class WordVisualizatorModule : VisualizatorModule
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
