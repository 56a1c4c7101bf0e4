/*
 * Enumerates four configuration kinds: rooms, room list, visualizer and repositories.
 */
using System.Windows;

namespace ConfigurationWizard.Tools
{
    enum ConfigType
    {
        Rooms,
        RoomList,
        Visualizer,
        Repositories
    }
}
