/*
 * Image visualizator module. It adds nothing to VisualizatorModule, and each ImagePlugin instance
 * creates one.
 */
using Plugins;
using System.ComponentModel.Composition;
using Plugins.Metadata;
using Interfaces;
using Plugins.ImplImport;
using Plugins.ProcessCommunication;
using Image.ProcessCommunication;

using System.Drawing.Imaging;
using System.Drawing;

namespace Image.Visualization
{
    public class ImageVisualizatorModule : VisualizatorModule
    {
    }
}
