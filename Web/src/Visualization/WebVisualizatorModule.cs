/*
 * Web plugin's visualizator module, using VisualizatorModule's behavior unchanged.
 */
using Plugins.ImplImport;

namespace Web.Visualization
{
	public class WebVisualizatorModule : VisualizatorModule
	{
	}
}
