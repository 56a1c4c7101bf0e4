/*
 * Builds a throwaway server install in a fresh temporary folder. The constructor writes the rooms,
 * room-list, repositories, security and visualizer files from the public constants, makes the
 * folder's config directory the working directory, and reloads the process-wide config store.
 * Tests overwrite files through Write, often with a constant that has one part replaced, and check
 * them with Read. Dispose undoes the working directory before deleting the folder.
 */
using System;
using System.IO;
using TorviVan;
using TorviVan.Impl;

namespace Tests
{
    /// <summary>
    /// A server install in a temporary folder (config, tomcat) made the working directory, as the
    /// config tools expect; the old directory comes back on Dispose.
    /// </summary>
    public sealed class ServerFolder : IDisposable
    {
        /// <summary>
        /// One room R1 with a crestron controller, one matrix input and display 1, which has a
        /// subregion but no controller-inputs element.
        /// </summary>
        public const string Rooms = "<rooms><room id=\"R1\" name=\"Hall\"><equipment-controller type=\"crestron\"><parameter name=\"ip-address\">127.0.0.1</parameter>"
            + "<parameter name=\"port\">9998</parameter></equipment-controller><matrix-input id=\"1\" name=\"In1\" matrixid=\"1\"/>"
            + "<display id=\"1\" type=\"active-display\"><parameter name=\"title\">Wall</parameter><parameter name=\"size\">4200x2100</parameter>"
            + "<parameter name=\"cubes\">3x2</parameter><parameter name=\"grid-spacing\">2</parameter>"
            + "<subregion><parameter name=\"title\">Left</parameter><parameter name=\"left\">0</parameter><parameter name=\"top\">0</parameter>"
            + "<parameter name=\"width\">2100</parameter><parameter name=\"height\">2100</parameter></subregion></display></room></rooms>";
        /// <summary>
        /// Loading needs the license attribute; tests remove it to make loading fail.
        /// </summary>
        public const string RoomList = "<room-list license=\"KEY\"><room id=\"R1\" name=\"Hall\" url=\"http://localhost:8080/polywall/\" repourl=\"http://localhost:8080/repo/\"/></room-list>";
        public const string Repositories = "<repositories><repository name=\"Repo\" url=\"http://localhost:8080/repo/\"/></repositories>";
        /// <summary>
        /// LDAP is off, yet these connection values are what the tomcat tuning is expected to write
        /// into server.xml.
        /// </summary>
        public const string Security = "<security enabled=\"true\" https=\"false\"><ldap enabled=\"false\"><connectionURL>ldap://localhost:389</connectionURL>"
            + "<connectionName>cn</connectionName><connectionPassword>cp</connectionPassword><userBase>ub</userBase><userSearch>(uid={0})</userSearch></ldap></security>";
        public const string Visualizer = "<Configuration><RoomID>R1</RoomID><DisplayID>1</DisplayID><CloneID>1</CloneID><CloneMode>false</CloneMode><ShowMouse>true</ShowMouse>"
            + "<HideTaskbar>false</HideTaskbar><ShowBackgroundForm>true</ShowBackgroundForm><Server>http://localhost:8080/torralix/</Server><DrawingEnable>true</DrawingEnable>"
            + "<Plugins><Video><KeepVLCSettings>false</KeepVLCSettings><Overlay>true</Overlay><GDIMode>false</GDIMode></Video><Videowall><Enabled>true</Enabled>"
            + "<PreviewEnabled>true</PreviewEnabled><PreviewWidth>500</PreviewWidth><PreviewHeight>500</PreviewHeight><PreviewTimeOut>500</PreviewTimeOut>"
            + "<InputsPath>file:///inputs</InputsPath><NordeviaDMADirect>false</NordeviaDMADirect><NordeviaDMADirectPreview>false</NordeviaDMADirectPreview>"
            + "<Inputs><Input id=\"1\" name=\"A\"/><Input id=\"3\" name=\"C\"/></Inputs></Videowall><Web/></Plugins>"
            + "<ScreenCapture><Width>640</Width><Height>480</Height><Aspect>true</Aspect><Quality>80</Quality><FPSTimeOut>100</FPSTimeOut></ScreenCapture></Configuration>";

        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory
        /// before it is changed.
        /// </summary>
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// The GUID gives every instance its own folder, so tests never share files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "server" + Guid.NewGuid().ToString("N"));
        public string Config => Path.Combine(Root, "config");

        public ServerFolder()
        {
            Write("config/rooms/rooms.xml", Rooms);
            Write("config/roomlist/room-list.xml", RoomList);
            Write("config/repositories/repositories.xml", Repositories);
            Write("config/security/security.xml", Security);
            Write("config/Configuration.xml", Visualizer);
            // Set before the refresh, because the config tools find their files through the
            // working directory.
            Environment.CurrentDirectory = Config;
            // The process-wide store starts again from this folder's files.
            ConfigManager.RefreshConfigs(new System.Collections.Generic.List<AbstractConfig>
                { new ServerRoomsConfig(), new ServerRoomListConfig(), new ServerRepositoriesConfig(), new ServerSecuritysConfig() });
        }

        /// <summary>
        /// Creates any missing parent folders, overwrites an existing file and returns the full
        /// path.
        /// </summary>
        public string Write(string relativePath, string text)
        {
            var path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public string Read(string relativePath) => File.ReadAllText(Path.Combine(Root, relativePath));

        public void Dispose()
        {
            // Restored first, because Windows will not delete a folder that is still the working
            // directory, and later code needs the old directory back.
            Environment.CurrentDirectory = _oldDirectory;
            Directory.Delete(Root, true);
        }
    }
}
