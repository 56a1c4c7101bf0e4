/*
 * Read-only name, version and description that a plugin's export metadata exposes.
 */
namespace Plugins.Metadata {
    public interface IPluginMetadata {
        string Name { get; }
        string Version { get; }
        string Description { get; }
    }
}
