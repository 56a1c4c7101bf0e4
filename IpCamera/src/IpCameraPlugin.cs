/*
 * Plugin entry point that the host finds through MEF as an IPlugin. It holds one visualizer module
 * and one source creator, each built once with the plugin instance and returned by its property.
 */
using Plugins.Metadata;
using System.ComponentModel.Composition;
using Interfaces;
using IpCamera.Visualization;
using IpCamera.SourceCreation;

namespace IpCamera
{
	[PluginMetadata("ip-camera", "1.0.0.0", "IP-camera Plugin")]
	[Export(typeof(IPlugin))]
	public class IpCameraPlugin : IPlugin
	{
		private IVisualizatorModule _visualizatorModule = new IpCameraVisualizatorModule();
		private ISourceCreator _sourceCreator = new IpCameraSourceCreator();

		public IVisualizatorModule VisualizatorModule
		{
			get
			{
				return _visualizatorModule;
			}
		}

		public ISourceCreator SourceCreator
		{
			get
			{
				return _sourceCreator;
			}
		}
	}
}
