using System.Windows.Controls;

namespace ServerGUI.View
{
    /// <summary>
    /// Root of the option panels shown beside the tree.
    /// </summary>
    public class ViewBase : UserControl
    {
    }
}
