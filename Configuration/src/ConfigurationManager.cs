/*
 * Keeps one process-wide ConfigurationManager that reads Configuration.xml from the application's
 * base directory on first access and hands out the result. It also builds unique file paths inside
 * the temp folder named by the TempFileFoler user setting.
 */
using System;
using System.IO;
using System.Diagnostics;
using NLog;
using System.Xml.Serialization;

namespace Configuration
{
    public class ConfigurationManager
    {
        private static object syncRoot = new Object();
        /// <summary>
        /// Marked volatile so the unlocked null check in Instance reads a fully published
        /// reference.
        /// </summary>
        private static volatile ConfigurationManager instance;

        private Configuration _config;
        public bool AppEnd
        {
            get { return appEnd; }
            set { appEnd = value; }
        }
        private bool appEnd = false;

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The file is loaded only once, here; if loading fails, Configuration stays null for the
        /// life of the process.
        /// </summary>
        private ConfigurationManager()
        {
            _config = LoadConfiguration();
        }

        public Configuration Configuration
        {
            get { return _config; }
        }

        public string GetPathToTempFolder()
        {
            return global::Configuration.Properties.Settings.Default.TempFileFoler;
        }

        public void CheckFoldersExists()
        {
            if (!Directory.Exists(global::Configuration.Properties.Settings.Default.TempFileFoler))
                Directory.CreateDirectory(global::Configuration.Properties.Settings.Default.TempFileFoler);
        }

        private string GetExtension(string url)
        {
            if (url.IndexOf('?') >= 0 && url.IndexOf('.') >= 0 && url.IndexOf('?') > url.IndexOf('.'))
            {
                url = url.Substring(0, url.IndexOf('?'));
            }
            return Path.GetExtension(url);
        }

        public string GeneratePathToTempFile(string url)
        {
            CheckFoldersExists();
            // Creates the folder if needed but not the file itself; each call returns a new
            // GUID-based name.
            return Path.Combine(global::Configuration.Properties.Settings.Default.TempFileFoler, Guid.NewGuid() + GetExtension(url));
        }

        private Configuration LoadConfiguration()
        {
            var appPath = AppDomain.CurrentDomain.BaseDirectory;
            var configPath = Path.Combine(appPath, "Configuration.xml");
            
            XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
            Configuration config = null;
            try
            {
                using (FileStream stream = File.OpenRead(configPath))
                {
                    config = (Configuration)serializer.Deserialize(stream);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the caller receives null instead of an
                // exception.
                logger.FatalException("Не удалось загрузить конфигурацию.", ex);
            }
           
            return config;
        }

        public static ConfigurationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ConfigurationManager();
                    }
                }

                return instance;
            }
        }
    }
}
