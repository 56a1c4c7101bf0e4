/*
 * Gives the whole process one lazily created ConfigurationManager, which loads the supported file
 * types once and exposes them through Configuration.
 */
namespace Collector.Configuration
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using NLog;

    public class ConfigurationManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly object SyncRoot = new Object();
        /// <summary>
        /// Volatile, so a thread that skips the lock cannot see the instance before its constructor
        /// has finished.
        /// </summary>
        private static volatile ConfigurationManager instance;

        private readonly Configuration _config;

        /// <summary>
        /// Reads SupportedFileTypes.xml beside the executable once; on failure Configuration is null.
        /// </summary>
        private ConfigurationManager()
        {
            try
            {
                using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SupportedFileTypes.xml")))
                    _config = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(stream);
            }
            catch (Exception ex)
            {
                Logger.FatalException("Не удалось загрузить список поддерживаемых типов файлов.", ex);
            }
        }

        public Configuration Configuration
        {
            // Null when the XML could not be read or parsed.
            get { return _config; }
        }

        public static ConfigurationManager Instance
        {
            get
            {
                // The outer check avoids the lock once the instance exists. The inner one, under
                // the lock, stops two threads that both saw null from each building an instance.
                if (instance == null)
                {
                    lock (SyncRoot)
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
