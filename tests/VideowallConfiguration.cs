using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using Configuration;

namespace Tests
{
    /// <summary>
    /// Gives a test its own videowall settings (null: the shipped ones) and inputs folder, in the
    /// Configuration.xml beside the exes (the plugin processes read it) and in this process's
    /// loaded configuration; both come back on Dispose.
    /// </summary>
    public sealed class VideowallConfiguration : IDisposable
    {
        private static readonly string ConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration.xml");
        private static readonly FieldInfo Loaded = typeof(ConfigurationManager).GetField("_config", BindingFlags.NonPublic | BindingFlags.Instance);
        private readonly byte[] _originalConfig = File.ReadAllBytes(ConfigPath);
        private readonly object _originalLoaded = Loaded.GetValue(ConfigurationManager.Instance);
        public readonly string Inputs = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public VideowallConfiguration(string settings)
        {
            var config = XDocument.Load(ConfigPath);
            var videowall = config.Root.Element("Plugins").Element("Videowall");
            if (settings == null)
                videowall.SetElementValue("InputsPath", Inputs);
            else
                videowall.ReplaceNodes(XElement.Parse("<x>" + settings + "<InputsPath>" + Inputs + "</InputsPath></x>").Elements());
            config.Save(ConfigPath);
            Loaded.SetValue(ConfigurationManager.Instance, new XmlSerializer(typeof(Configuration.Configuration)).Deserialize(config.CreateReader()));
        }

        public void Dispose()
        {
            File.WriteAllBytes(ConfigPath, _originalConfig);
            Loaded.SetValue(ConfigurationManager.Instance, _originalLoaded);
        }
    }
}
