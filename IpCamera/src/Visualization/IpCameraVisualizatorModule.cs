/*
 * Visualizer module for the camera plugin, using the base module's behaviour unchanged.
 */
using Plugins.ImplImport;
using NLog;

namespace IpCamera.Visualization
{
	public class IpCameraVisualizatorModule : VisualizatorModule
	{
		static Logger logger = LogManager.GetCurrentClassLogger();
	}

}
