/*
 * A plugin exposes its visualizator module and its source creator.
 */
namespace Interfaces
{
    public interface IPlugin
    {
        IVisualizatorModule VisualizatorModule { get; }
        ISourceCreator SourceCreator { get; }
    }
}
