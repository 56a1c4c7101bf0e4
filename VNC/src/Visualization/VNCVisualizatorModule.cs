/*
 * Supplies the VNC visualizator module. It adds only a class logger to the shared
 * VisualizatorModule base, which provides all its behaviour.
 */
using System.ComponentModel.Composition;
using System.Windows.Forms;
using System.Xml.Serialization;
using Interfaces;
using Plugins.ImplImport;
using NLog;

using PARAMETERS = Plugins.SourceCreation.SourceCreator.SOURCE_PARAMETERS_NAMES;

namespace VNC.Visualization
{
    public class VNCVisualizatorModule : VisualizatorModule
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
