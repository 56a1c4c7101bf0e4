/*
 * Adds only a class logger to the VisualizatorModule base, which VideoPlugin exposes as its
 * visualizer.
 */
using Plugins.ImplImport;
using NLog;
using PlayList.Properties;

namespace PlayList.Visualization
{
    public class VideoVisualizatorModule : VisualizatorModule
    {
        #region IVisualizatorModule Members

        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
