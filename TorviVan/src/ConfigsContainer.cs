/*
 * ConfigsContainer keeps every config passed to it in Items and picks the first instance of each
 * of four config subtypes into typed properties. InitializeConfigs then initializes those four in
 * a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using TorviVan.Impl;

namespace TorviVan
{
    /// <summary>
    /// Configurations container.
    /// </summary>
    public class ConfigsContainer
    {
        /// <summary>
        /// Rooms configuration.
        /// </summary>
        public AbstractConfig ServerRoomsConfig { get; set; }

        /// <summary>
        /// Rooms list configuration.
        /// </summary>
        public AbstractConfig ServerRoomListConfig { get; set; }

        /// <summary>
        /// Repositories configuration.
        /// </summary>
        public AbstractConfig ServerRepositoriesConfig { get; set; }

        /// <summary>
        /// Secutity configuration.
        /// </summary>
        public AbstractConfig ServerSecuritysConfig { get; set; }

        /// <summary>
        /// Configurations items collection.
        /// </summary>
        public List<AbstractConfig> Items = new List<AbstractConfig>();

        public ConfigsContainer(params AbstractConfig[] configs)
        {
            foreach (var config in configs)
            {
                // These lookups search the whole array and give the same result on every pass. A
                // subtype that is absent leaves its property null, and an empty array leaves all
                // four null.
                ServerRoomsConfig = configs.Where(x => x is ServerRoomsConfig).FirstOrDefault();
                ServerRoomListConfig = configs.Where(x => x is ServerRoomListConfig).FirstOrDefault();
                ServerRepositoriesConfig = configs.Where(x => x is ServerRepositoriesConfig).FirstOrDefault();
                ServerSecuritysConfig = configs.Where(x => x is ServerSecuritysConfig).FirstOrDefault();

                Items.Add(config);
            }
        }

        /// <summary>
        /// Initializes all configurations.
        /// </summary>
        public void InitializeConfigs()
        {
            // This throws if any of the four properties is null. Initialize's bool results are
            // ignored, so one failed load does not stop the later ones.
            ServerRoomsConfig.Initialize();
            ServerRoomListConfig.Initialize();
            ServerRepositoriesConfig.Initialize();
            ServerSecuritysConfig.Initialize();
        }
    }
}
