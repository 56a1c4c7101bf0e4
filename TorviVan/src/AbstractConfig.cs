/*
 * Base class for XML-backed config files. A subclass's Initialize loads the XDocument into
 * Document and sets FilePath, and Save writes that same Document back out. Save takes its target
 * path from the argument if one is given. Otherwise it uses a fixed folder under the current
 * directory for four server config types, or FilePath for every other type. The file is written as
 * UTF-8 without a byte order mark, and Save reports any failure by returning false rather than
 * throwing.
 */
namespace TorviVan
{
    using System;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// <value>AbstractConfig</value> class.
    /// Base class for all configs in TORRALIX.
    /// </summary>
    public abstract class AbstractConfig
    {
        /// <summary>
        /// Path to config.
        /// </summary>
        protected string FilePath;

        /// <summary>
        /// Type of config.
        /// </summary>
        protected ConfigType Type;

        /// <summary>
        /// XML document.
        /// </summary>
        protected XDocument Document;

        /// <summary>
        /// Backing field; subclasses set it only through the protected ConfigInfo setter.
        /// </summary>
        private ConfigInfo _configInfo;

        /// <summary>
        /// Gets directory name.
        /// </summary>
        /// <value>Return directory from <see cref="AbstractConfig"/></value>
        public abstract string DirectoryName { get; }

        /// <summary>
        /// Gets file name.
        /// </summary>
        /// <value>Return file name from <see cref="AbstractConfig"/></value>
        public abstract string FileName { get; }

        /// <summary>
        /// Gets<value><see cref="ConfigInfo"/></value>ConfigInfo.[Read Only]
        /// </summary>
        public ConfigInfo ConfigInfo
        {
            get => _configInfo;

            protected set => _configInfo = value;
        }

        /// <summary>
        /// Initializing of <value>AbstractConfig</value> object.
        /// </summary>
        /// <returns><value>bool</value>true or false.</returns>
        public abstract bool Initialize();

        /// <summary>
        /// Save <value>AbstractConfig</value> object.
        /// </summary>
        /// <param name="path">Custom path of config. If null - use config path.</param>
        /// <returns><value>bool</value>true or false.</returns>
        public bool Save(string path = null)
        {
            // Only a null path triggers the default lookup; an empty string is passed on to the
            // writer as it is.
            if (path == null)
            {
                // For these four types the default path is built from
                // Environment.CurrentDirectory, not from FilePath, so a custom ConfigInfo path
                // given to Initialize plays no part here; for example ServerSecuritys always
                // targets <current directory>\security\security.xml.
                switch (Type)
                {
                    case ConfigType.ServerRooms:
                        path = Environment.CurrentDirectory + "\\rooms\\rooms.xml";
                        break;
                    case ConfigType.ServerRoomList:
                        path = Environment.CurrentDirectory + "\\roomlist\\room-list.xml";
                        break;
                    case ConfigType.ServerRepositories:
                        path = Environment.CurrentDirectory + "\\repositories\\repositories.xml";
                        break;
                    case ConfigType.ServerSecuritys:
                        path = Environment.CurrentDirectory + "\\security\\security.xml";
                        break;
                    default:
                        // Any other type falls back to the path its Initialize recorded; if that
                        // was never set, the writer throws and Save returns false.
                        path = this.FilePath;
                        break;
                }
            }

            try
            {
                // UTF8Encoding(false) leaves out the byte order mark; disposing the writer flushes
                // and closes the file.
                using (var writer = new XmlTextWriter(path, new System.Text.UTF8Encoding(false)))
                {
                    this.Document.Save(writer);
                }

                return true;
            }
            catch
            {
                // Every failure ends here as false: a null Document because Initialize never ran
                // or failed, a null path, or a path that cannot be written.
                return false;
            }
        }
    }
}
