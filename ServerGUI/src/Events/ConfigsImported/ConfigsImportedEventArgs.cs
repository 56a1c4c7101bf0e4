using System;
using TorviVan;

namespace ServerGUI.Events.ConfigsImported
{
    /// <summary>
    /// The configs read from an imported package.
    /// </summary>
    public class ConfigsImportedEventArgs : EventArgs
    {
        public ConfigsContainer Configs { get; set; }
    }

    public delegate void ConfigsImportedEventHandler(ConfigsImportedEventArgs e);
}
