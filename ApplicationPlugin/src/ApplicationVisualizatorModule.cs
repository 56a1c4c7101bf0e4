/*
 * Visualizator module for the application plugin, inheriting all behavior from VisualizatorModule.
 */
using Interfaces;
using Plugins;
using Plugins.ImplImport;

namespace ApplicationPlugin
{
    public class ApplicationVisualizatorModule : VisualizatorModule
    {
    }
}
