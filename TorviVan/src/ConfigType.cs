/*
 * Lists five configuration kinds with explicit values 0 through 4.
 */
namespace TorviVan
{
    /// <summary>
    /// Configuration types.
    /// </summary>
    public enum ConfigType
    {
        ServerRoomList = 0,
        ServerRooms = 1,
        ServerRepositories = 2,
        ServerSecuritys = 3,
        Visualizer = 4
    }
}
