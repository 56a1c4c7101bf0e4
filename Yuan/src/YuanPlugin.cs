/*
 * Exports the plugin through MEF under videowall metadata. Each instance creates one visualizator
 * module and one source creator when constructed and exposes them through read-only properties.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;
using Yuan.SourceCreation;
using Yuan.Visualization;

namespace Yuan
{
  [PluginMetadata("videowall", "1.0.0.0", "Yuan Plugin")]
  [Export(typeof(IPlugin))]
  public class YuanPlugin : IPlugin
  {
    public IVisualizatorModule VisualizatorModule { get { return _visualizatorModule; } }

    public ISourceCreator SourceCreator { get { return _sourceCreator; } }

    private readonly IVisualizatorModule _visualizatorModule = new YuanVisualizatorModule();

    private readonly ISourceCreator _sourceCreator = new YuanSourceCreator();
  }
}
