/*
 * Subclasses VisualizatorModule with an empty constructor and a static NLog logger for this class.
 */
using Plugins.ImplImport;
using NLog;

namespace PlayList.Visualization
{
    public class VideoVisualizatorModule : VisualizatorModule
    {
        public VideoVisualizatorModule()
        {
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
