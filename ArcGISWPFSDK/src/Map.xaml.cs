/*
 * WPF user control wrapping the map; InitializeComponent loads its XAML-defined content.
 */
namespace ArcGISWPFSDK {
    using System.Windows;
    using System.Windows.Controls;
    
    
    public partial class Map : System.Windows.Controls.UserControl {

        public Map() {
            InitializeComponent();
        }
    }
}
