/*
 * An abstract visualizer that adds a private thread field and keeps every inherited Visualizator
 * behaviour.
 */
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using NLog;
using Plugins.Exceptions;

namespace Plugins.Visualization
{
    /// <summary>
    /// Трансляция внешним приложением.
    /// </summary>
    public abstract class VisualizatorAppl : Visualizator
    {
        private readonly Thread _thread;

    }
}
