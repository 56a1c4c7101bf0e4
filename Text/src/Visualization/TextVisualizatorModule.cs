/*
 * Adds nothing to VisualizatorModule; TextPlugin exposes an instance as its visualizator module.
 */
using Interfaces;
using Plugins.ImplImport;
using System.Windows.Forms;

namespace Text.Visualization
{
    public class TextVisualizatorModule : VisualizatorModule
    {

    }
}
