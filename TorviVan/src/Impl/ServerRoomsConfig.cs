/*
 * Loads the rooms XML file into a Rooms tree and exposes its displays. The constructors set the
 * config type and a file path, which by default is the current directory plus "\rooms\rooms.xml".
 * Initialize loads the file, and RoomsRoot stays null until a call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TorviVan.ConfigComponents.Rooms;
using TorviVan.ConfigComponents.Visualizer;
using TorviVan.Impl;
using TorviVan.Validation;

namespace TorviVan.Impl
{
    public class ServerRoomsConfig : AbstractConfig
    {
        public Rooms RoomsRoot { get; private set; }

        public sealed override string DirectoryName
        {
            get { return ConfigInfo.ROOMS_DIRECTORY; }
        }

        public sealed override string FileName
        {
            get { return ConfigInfo.ROOMS_FILE; }
        }
    
        public ServerRoomsConfig()
        {
            Type = ConfigType.ServerRooms;
            // For example, with C:\app as the current directory, the path becomes
            // C:\app\rooms\rooms.xml.
            this.ConfigInfo = new ConfigInfo { Path = Environment.CurrentDirectory + DirectoryName + FileName };
        }

        public ServerRoomsConfig(ConfigInfo configInfo)
        {
            Type = ConfigType.ServerRooms;
            if (configInfo == null)
                this.ConfigInfo = new ConfigInfo { Path = Environment.CurrentDirectory + DirectoryName + FileName };
            else
                this.ConfigInfo = configInfo;
        }

        /// <summary>
        /// Initializes config with values from xml file.
        /// </summary>
        /// <returns>Success value.</returns>
        public override bool Initialize()
        {
            // Any failure while loading or parsing is reported as false rather than thrown;
            // FilePath, and possibly Document, may already be set by then.
            try
            {
                FilePath = this.ConfigInfo.Path;
                Document = XDocument.Load(this.ConfigInfo.Path);
                RoomsRoot = new Rooms(Document.Root);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Incomplete, only for test purpose
        /// </summary>
        public void CreateRoom()
        {
        }

        public IEnumerable<Display> GetDisplays()
        {
            // Needs a prior successful Initialize; before that RoomsRoot is null and this call
            // throws.
            return RoomsRoot.GetDescendants<Display>();
        }
    }
}
