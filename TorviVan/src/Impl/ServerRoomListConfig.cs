/*
 * ServerRoomListConfig finds the room list XML file, by default under the current directory, and
 * Initialize loads it and builds a RoomList from its root element.
 */
using System;
using System.Xml.Linq;
using TorviVan.ConfigComponents.RoomList;

namespace TorviVan.Impl
{
    /// <summary>
    /// Configuration for Room list
    /// </summary>
    public class ServerRoomListConfig : AbstractConfig
    {
        public RoomList RoomList { get; private set; }

        public sealed override string DirectoryName
        {
            get { return "\\roomlist"; }
        }
        public sealed override string FileName
        {
            get { return "\\room-list.xml"; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ServerRoomListConfig()
        {
            Type = ConfigType.ServerRoomList;
            // For example, a current directory of D:\app gives the path
            // D:\app\roomlist\room-list.xml.
            ConfigInfo = new ConfigInfo {Path = System.Environment.CurrentDirectory + DirectoryName + FileName};
        }

        public ServerRoomListConfig(ConfigInfo configInfo)
        {
            Type = ConfigType.ServerRoomList;
            if (configInfo == null) ConfigInfo = new ConfigInfo { Path = System.Environment.CurrentDirectory + DirectoryName + FileName };
            else
                ConfigInfo = configInfo;
        }

        /// <summary>
        /// Init all field for Room list configuration
        /// </summary>
        public override bool Initialize()
        {
            // Any exception makes this return false. FilePath, and possibly Document, may already
            // have changed while RoomList keeps its previous value.
            try
            {
                FilePath = ConfigInfo.Path;
                Document = XDocument.Load(ConfigInfo.Path);
                RoomList = new RoomList(Document.Root);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
