/*
 * Exposes the web plugin to MEF as an IPlugin under the "web-page" metadata name. Each plugin
 * instance creates its own visualizator module and source creator once and returns them from its
 * properties.
 */
using System.ComponentModel.Composition;
using Interfaces;
using Plugins.Metadata;
using Web.SourceCreation;
using Web.Visualization;

namespace Web
{
	/// <summary>
	/// Плагин "Web"
	/// </summary>
	[PluginMetadata("web-page", "1.0.0.0", "Web Plugin")]
	[Export(typeof (IPlugin))]
	public class WebPlugin : IPlugin
	{
		private IVisualizatorModule _visualizatorModule = new WebVisualizatorModule();

		public IVisualizatorModule VisualizatorModule
		{
			get { return _visualizatorModule; }
		}

		private ISourceCreator _sourceCreator = new WebSourceCreator();

		public ISourceCreator SourceCreator
		{
			get { return _sourceCreator; }
		}
	}
}
