/*
 * Subclass of VisualizatorModule that only declares a logger.
 */
using NLog;
using Plugins.ImplImport;

namespace PDF.Visualization
{
    public class PDFVisualizatorModule : VisualizatorModule
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
