/*
 * Holds path fragments for the configuration directories and files, plus one settable Path for a
 * config file's location. Each RELATIVE_FILEPATH constant equals its directory constant followed
 * by its file constant, for example "\rooms" + "\rooms.xml" = "\rooms\rooms.xml".
 */
namespace TorviVan
{
    /// <summary>
    /// Contains only config information.
    /// </summary>
    public class ConfigInfo
    {
        /// <summary>
        /// Each fragment starts with a backslash so that it can be appended directly to a base
        /// directory without adding a separator.
        /// </summary>
        public const string ROOMS_DIRECTORY = @"\rooms";
        public const string ROOMS_FILE = @"\rooms.xml";
        public const string REPOSITORIES_DIRECTORY = @"\repositories";
        public const string REPOSITORIES_FILE = @"\repositories.xml";
        public const string ROOMLIST_DIRECTORY = @"\roomlist";
        public const string ROOMLIST_FILE = @"\room-list.xml";
        public const string SECURITYS_DIRECTORY = @"\security";
        public const string SECURITYS_FILE = @"\security.xml";

        public const string ROOMS_RELATIVE_FILEPATH = @"\rooms\rooms.xml";
        public const string REPOSITORIES_RELATIVE_FILEPATH = @"\repositories\repositories.xml";
        public const string ROOMLIST_RELATIVE_FILEPATH = @"\roomlist\room-list.xml";
        public const string SECURITYS_RELATIVE_FILEPATH = @"\security\security.xml";

        /// <summary>
        /// Relative and starting with "..", so it resolves against the parent of the base
        /// directory.
        /// </summary>
        public const string WEBBAPP_DIRECTORY = @"..\tomcat\webapps\polywall";

        /// <summary>
        /// Full path of the config file; ServerRoomsConfig builds it from the current directory,
        /// the directory name and the file name.
        /// </summary>
        public string Path { get; set; }
    }
}
