/*
 * An attribute that exports the class it marks under the IPluginMetadata contract and, as a MEF
 * metadata attribute, publishes its three properties as export metadata.
 */
using System;
using System.ComponentModel.Composition;

namespace Plugins.Metadata {
    /// <summary>
    /// AllowMultiple lets one class carry several of these, and MEF then collects each property as
    /// an array.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [MetadataAttribute]
    public class PluginMetadataAttribute : ExportAttribute {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }

        public PluginMetadataAttribute(string name, string version, string description)
            : base(typeof(IPluginMetadata)) {
            Name = name;
            Version = version;
            Description = description;
        }
    }
}
