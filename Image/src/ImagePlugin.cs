/*
 * Exposes the image plugin to the host as an IPlugin. Each instance creates its own image
 * visualizator module and image source creator once, and hands them out.
 */
using Interfaces;
using Plugins.Metadata;
using Plugins;
using System.ComponentModel.Composition;
using Plugins.SourceCreation;

using Image.SourceCreation;
using Image.Visualization;
using Plugins.ImplImport;
namespace Image
{
    /// <summary>
    /// The MEF export lets the host find this class by the IPlugin contract.
    /// </summary>
    [Export(typeof(IPlugin))]
    [PluginMetadataAttribute("image", "1.0.0.0", "Image Plugin")]
    public class ImagePlugin : IPlugin
    {
        IVisualizatorModule _visualizatorModule = new ImageVisualizatorModule();
        public IVisualizatorModule VisualizatorModule
        {
            get { return _visualizatorModule; }
        }

        ISourceCreator _sourceCreator = new ImageSourceCreator();
        public ISourceCreator SourceCreator
        {
            get { return _sourceCreator; }
        }
    }
}
