/*
 * Zips the current configs into an archive, and reads such an archive back into a fresh set of
 * configs. Both directions stage files in a temp_ folder under the working directory and delete it
 * in a finally block. Export saves each config into a subfolder named by its DirectoryName. Import
 * extracts the archive and reloads the four server configs from fixed paths through ConfigManager.
 * It then keeps the result for later exports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using ServerGUI.Tools;
using TorviVan;
using TorviVan.Impl;

namespace ServerGUI.ViewModel
{
    public class ImportExportViewModel
    {
        private ConfigsContainer _configs;
        private readonly string _TEMP_FOLDER;

        public ImportExportViewModel(ConfigsContainer configs)
        {
            // Resolved once from the current directory at construction, so later changes to the
            // working directory do not move it.
            _TEMP_FOLDER = Environment.CurrentDirectory + "\\temp_";
            _configs = configs;
        }

        public void SetConfigs(ConfigsContainer configs)
        {
            _configs = configs;
        }

        public bool Export(string filePath)
        {
            var result = true;
            using (var zip = new ZipFile())
            {
                Directory.CreateDirectory(_TEMP_FOLDER);
                try
                {
                    string folder;
                    foreach (var config in _configs.Items)
                    {
                        folder = _TEMP_FOLDER + config.DirectoryName;
                        Directory.CreateDirectory(folder);
                        // The export succeeds only if every config is saved.
                        result &= config.Save(folder + config.FileName);
                        // The archive stores each folder under its DirectoryName. Import finds a
                        // file only if these names match the fixed paths it reads.
                        zip.AddDirectory(folder, config.DirectoryName);
                    }
                    // The archive is written even when some Save returned false; the caller learns
                    // of that only from the false result.
                    zip.Save(filePath);
                    return result;

                }
                finally
                {
                    FileManagement.DeleteDirectory(_TEMP_FOLDER);
                }
            }
        }

        public ConfigsContainer Import(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException(filePath);

            Directory.CreateDirectory(_TEMP_FOLDER);
            try
            {
                using (var zip = ZipFile.Read(filePath))
                {
                    foreach (var e in zip)
                    {
                        // Entries whose resolved path would land outside the staging folder, such
                        // as names with ..\ segments, are skipped and not extracted.
                        if (!IsInsideTempFolder(e.FileName))
                            continue;
                        e.Extract(_TEMP_FOLDER, ExtractExistingFileAction.OverwriteSilently);
                    }
                }

                // Replaces the configs that ConfigManager holds with ones pointing at the
                // extracted files.
                ConfigManager.RefreshConfigs(new List<AbstractConfig>{
                new ServerRoomsConfig(new ConfigInfo
                    {
                        Path = _TEMP_FOLDER + @"\rooms\rooms.xml"
                    }),
                new ServerRoomListConfig(new ConfigInfo
                    {
                        Path = _TEMP_FOLDER + @"\roomlist\room-list.xml"
                    }),
                new ServerRepositoriesConfig(new ConfigInfo
                    {
                        Path = _TEMP_FOLDER + @"\repositories\repositories.xml"
                    }),
                new ServerSecuritysConfig(new ConfigInfo
                    {
                        Path = _TEMP_FOLDER + @"\security\security.xml"
                    })});

                // Fetched back from ConfigManager and then initialized, so the container holds the
                // instances that were loaded.
                var configs = new ConfigsContainer(new AbstractConfig[]
                {ConfigManager.GetConfig<ServerRoomsConfig>(), ConfigManager.GetConfig<ServerRoomListConfig>(), ConfigManager.GetConfig<ServerRepositoriesConfig>(), ConfigManager.GetConfig<ServerSecuritysConfig>()});
                configs.InitializeConfigs();
                // Later exports write the imported configs, which are now the live ones.
                _configs = configs;
                return configs;

            }
            finally
            {
                FileManagement.DeleteDirectory(_TEMP_FOLDER);
            }

        }

        private bool IsInsideTempFolder(string entryName)
        {
            // The single trailing separator keeps a sibling folder from passing the prefix test.
            // For example, the base ...\temp_\ rejects ...\temp_x\f but accepts
            // ...\temp_\rooms\rooms.xml.
            var basePath = Path.GetFullPath(_TEMP_FOLDER).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(_TEMP_FOLDER, entryName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

    }
}
