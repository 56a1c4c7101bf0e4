/*
 * Declares the GIS visualizator module, adding no members to VisualizatorModule.
 */
using Plugins.ImplImport;

namespace GIS.Visualization
{
    class GISVisualizatorModule : VisualizatorModule
    {
    }
}
