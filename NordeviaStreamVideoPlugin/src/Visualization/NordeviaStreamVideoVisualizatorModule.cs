/*
 * Visualizator module exposed by the plugin; it adds only a class logger to the base
 * VisualizatorModule.
 */
using System.Windows.Forms;
using NordeviaStreamVideoPlugin;
using NordeviaStreamVideoPlugin.ProcessCommunication;
using Plugins.ProcessCommunication;
using NLog;
using Plugins.ImplImport;

namespace NordeviaStreamVideoPlugin.Visualization
{
    public class NordeviaStreamVideoVisualizatorModule : VisualizatorModule
    {
        static private Logger logger = LogManager.GetCurrentClassLogger();
    }
}
