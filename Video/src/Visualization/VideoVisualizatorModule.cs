/*
 * Declares the video visualizer module, adding only a logger to the base module.
 */
using Interfaces;

using Video.UI;
using Video.ProcessCommunication;

using Plugins.ImplImport;

using NLog;
using System.ServiceModel;

namespace Video.Visualization
{
    public class VideoVisualizatorModule : VisualizatorModule
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
