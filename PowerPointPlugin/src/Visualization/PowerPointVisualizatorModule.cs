/*
 * Subclasses VisualizatorModule, adding only a static NLog logger to what the base class provides.
 */
using Configuration;
using Plugins;
using Plugins.ImplImport;
using Plugins.Metadata;
using NLog;
using PowerPointPlugin.SourceCreation;

namespace PowerPointPlugin.Visualization
{
    public class PowerPointVisualizatorModule : VisualizatorModule
    {
        /// <summary>
        /// Static, so every instance of this module shares one logger.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
