namespace ArcGISWPFSDK {
    using System.Windows.Controls;
    
    
    /// <summary>
    /// The tree Map.xaml declares: a Grid holding the ESRI map with one dynamic layer, "MyLayer".
    /// </summary>
    public partial class Map {
        
        internal Grid LayoutRoot;
        
        public ESRI.ArcGIS.Client.Map MyMap;
        
        private void InitializeComponent() {
            this.LayoutRoot = new Grid();
            this.MyMap = new ESRI.ArcGIS.Client.Map();
            this.MyMap.Layers.Add(new ESRI.ArcGIS.Client.ArcGISDynamicMapServiceLayer { ID = "MyLayer" });
            this.LayoutRoot.Children.Add(this.MyMap);
            this.Content = this.LayoutRoot;
        }
    }
}
