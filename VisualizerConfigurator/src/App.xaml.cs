using System.Windows;
using VisualizerConfigurator.Properties;


namespace VisualizerConfigurator
{
    public partial class App : Application
    {
    }
}
