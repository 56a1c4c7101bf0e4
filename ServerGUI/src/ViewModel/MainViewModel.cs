using TorviVan;
using TorviVan.Impl;

namespace ServerGUI.ViewModel
{
    /// <summary>
    /// Holds the four server configs, the same instances ConfigManager hands out.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public ServerRoomsConfig ServerRoomsConfig { get; private set; }
        public ServerRoomListConfig ServerRoomListConfig { get; private set; }
        public ServerRepositoriesConfig ServerRepositoriesConfig { get; private set; }
        public ServerSecuritysConfig ServerSecuritysConfig { get; private set; }

        /// <summary>
        /// Loads every config from the working directory; false when any of them fails.
        /// </summary>
        public bool Refresh()
        {
            SetConfigs(new ConfigsContainer(ConfigManager.GetConfig<ServerRoomsConfig>(), ConfigManager.GetConfig<ServerRoomListConfig>(),
                ConfigManager.GetConfig<ServerRepositoriesConfig>(), ConfigManager.GetConfig<ServerSecuritysConfig>()));
            return ServerRoomsConfig.Initialize() & ServerRoomListConfig.Initialize() & ServerRepositoriesConfig.Initialize() & ServerSecuritysConfig.Initialize();
        }

        public void SetConfigs(ConfigsContainer configs)
        {
            ServerRoomsConfig = (ServerRoomsConfig)configs.ServerRoomsConfig;
            ServerRoomListConfig = (ServerRoomListConfig)configs.ServerRoomListConfig;
            ServerRepositoriesConfig = (ServerRepositoriesConfig)configs.ServerRepositoriesConfig;
            ServerSecuritysConfig = (ServerSecuritysConfig)configs.ServerSecuritysConfig;
            OnPropertyChanged("ServerRoomsConfig");
            OnPropertyChanged("ServerRoomListConfig");
            OnPropertyChanged("ServerRepositoriesConfig");
            OnPropertyChanged("ServerSecuritysConfig");
        }

        /// <summary>
        /// The licence lives in the room list, so its bindings are refreshed.
        /// </summary>
        public void OnPropertyChangedLicense()
        {
            OnPropertyChanged("ServerRoomListConfig");
        }
    }
}
