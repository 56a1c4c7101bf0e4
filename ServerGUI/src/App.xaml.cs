using System.Windows;

namespace ServerGUI
{
    public partial class App : Application
    {
    }
}
