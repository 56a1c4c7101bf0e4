using System.Collections.Generic;
using System.Linq;
using TorviVan.Impl;

namespace TorviVan
{
    /// <summary>
    /// Class that handles and holds application configuration.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// One instance per config type, shared across the whole process.
        /// </summary>
        static List<AbstractConfig> _configs = new List<AbstractConfig>();

        /// <summary>
        /// Returns the stored config of type T, creating and storing a default one on first
        /// request.
        /// </summary>
        public static T GetConfig<T>() where T : AbstractConfig, new()
        {
            T config = (T) _configs.FirstOrDefault(x => x is T);

            if (config == null)
            {
                config = new T();
                _configs.Add(config);
            }

            return config;
        }

        public static void RefreshConfigs(List<AbstractConfig> configsList)
        {
            // A security config whose file does not exist is replaced by the instance already
            // held, or by a default one GetConfig creates when none is held.
            ServerSecuritysConfig securityConfig = configsList.FirstOrDefault(p => p is ServerSecuritysConfig) as ServerSecuritysConfig;
            // w sytuacji gdy ie ma jeszcze pliku security.xml, tworzona jest domyślna konfiguracja dla niego
            if (securityConfig != null && !System.IO.File.Exists(securityConfig.ConfigInfo.Path))
            {
                // najpierw usuwana jest inicjalizacja z pustą ścieżką
                configsList.Remove(securityConfig);
                // później przypisana jest domyślna konfiguracja z poprzedniego instalatora
                configsList.Add(GetConfig<ServerSecuritysConfig>());
            }
            // The given list becomes the store itself, so later changes to it affect every caller.
            _configs = configsList;
        }
    }
}
