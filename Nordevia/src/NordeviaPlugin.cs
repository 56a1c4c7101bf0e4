/*
 * Exports the plugin through MEF as an IPlugin tagged with videowall metadata, handing out one
 * visualizator module and one source creator built when the plugin instance is created.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;

namespace Nordevia
{
	[PluginMetadataAttribute(
		"videowall",
		"1.0.0.0",
		"Nordevia Plugin")]
	[Export(typeof(IPlugin))]
	public class NordeviaPlugin : IPlugin
	{
		private readonly IVisualizatorModule _visualizatorModule = new Nordevia.Visualization.NordeviaVisualizatorModule();
		private readonly ISourceCreator _sourceCreator = new Nordevia.SourceCreation.NordeviaSourceCreator();

		public IVisualizatorModule VisualizatorModule => _visualizatorModule;

	    public ISourceCreator SourceCreator => _sourceCreator;
	}
}
