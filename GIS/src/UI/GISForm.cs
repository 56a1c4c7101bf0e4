/*
 * Hosts the WPF ArcGIS map in a Windows Forms plugin window and keeps it in step with other
 * processes. Init stores the service URL; once the form is shown, the map's "MyLayer" dynamic
 * layer is pointed at it and the map is attached to the host. Incoming commands call the pan,
 * zoom, point and layer methods, and every extent change sends the map center and the layer names
 * back out as two SourceChange commands. Layer names travel as one pipe-joined string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Persistence.XSD.Command;
using Persistence.XSD;
using Plugins.UI;
using Interfaces;
using Plugins.SourceCreation;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using GIS.Properties;
using ESRI.ArcGIS.Client.Projection;
using System.Linq;
using GIS.ProcessCommunication;
using NLog;

namespace GIS.UI
{
    public partial class GisForm : BasePluginForm
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created on first read of the map property, so every caller shares one control.
        /// </summary>
        private ArcGISWPFSDK.Map mapInstance;
        
        public ArcGISWPFSDK.Map map
        {
            get
            {
                if (mapInstance == null)
                    mapInstance = new ArcGISWPFSDK.Map();
                return mapInstance;
            }
        }

        /// <summary>
        /// Service URL for MyLayer, copied from the source in Init.
        /// </summary>
        private string contentUrl;

        public GisForm()
        {
            InitializeComponent();
        }
        protected override SourceCreator CreateSourceCreator()
        {
            return new SourceCreation.GISSourceCreator();
        }
        public override void Init(Interfaces.ISourceMeta source)
        {
            base.Init(source);
            contentUrl = source.ContentURL;
            // A form shown before Init sets up its map now.
            if (isShown) GisForm_Shown(this, EventArgs.Empty);
		}
        private void GisForm_Shown(object sender, EventArgs e)
        {
            // The layer address comes with Init.
            if (contentUrl == null) return;
            try
            {
                // The cast assumes the XAML holds a dynamic map service layer keyed "MyLayer"; any
                // failure here, including a missing layer, is logged and leaves the host without a
                // child.
                ArcGISDynamicMapServiceLayer layer = (ArcGISDynamicMapServiceLayer)map.MyMap.Layers["MyLayer"];
                layer.Url = contentUrl;
                layer.DisableClientCaching = false;
                layer.ImageFormat = ArcGISDynamicMapServiceLayer.RestImageFormat.JPG;
                elementHost1.Child = map;
                map.MyMap.IsLogoVisible = false;
                // From here on every pan or zoom reports the new state outward through
                // ExtentChanged.
                map.MyMap.ExtentChanged += new EventHandler<ExtentEventArgs>(ExtentChanged);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Не удалось загрузить карту", ex);
            }
        }

        protected void SendCenterCoordinatesMeta()
        {
            try
            {
                // Only ID, Type and the center are set, so the receiver's null checks skip zoom,
                // scroll and layers.
                GISSourceMeta sourceMeta = new GISSourceMeta()
                {
                    ID = this.ID,
                    Type = this.Type,
                    Latitude = Latitude,
                    Longitude = Longitude
                };
                sourceType sourceType = SourceCreator.CreateSourceType(sourceMeta);
                commandType commandType = new commandType() { name = "SourceChange", source = sourceType };

                LongPollClient.SendChangeCommand(commandType);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending GIS meta.", ex);
            }
        }

        protected void SendLayersMeta()
        {
            try
            {
                // Carries the names from GetLayers and no coordinates, so the receiver changes
                // only layer visibility.
                GISSourceMeta sourceMeta = new GISSourceMeta()
                {
                    ID = this.ID,
                    Type = this.Type,
                    Layers = GetLayers()
                };
                sourceType sourceType = SourceCreator.CreateSourceType(sourceMeta);
                commandType commandType = new commandType() { name = "SourceChange", source = sourceType };

                LongPollClient.SendChangeCommand(commandType);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error sending GIS layers meta.", ex);
            }
        }

        /// <summary>
        /// Pans the center to the left edge, moving the view by half its width: for X from 0 to 100
        /// the center goes from 50 to 0. A map with no extent yet is left alone; the other three
        /// scroll methods mirror this on their own edge.
        /// </summary>
        public void ScrollLeft()
        {
            Envelope extent = this.map.MyMap.Extent;
            if (extent == null) return;
            MapPoint center = extent.GetCenter();
            this.map.MyMap.PanTo(new MapPoint(extent.XMin, center.Y));
        }

        public void ScrollRight()
        {
            Envelope extent = this.map.MyMap.Extent;
            if (extent == null) return;
            MapPoint center = extent.GetCenter();
            this.map.MyMap.PanTo(new MapPoint(extent.XMax, center.Y));
        }

        public void ScrollUp()
        {
            Envelope extent = this.map.MyMap.Extent;
            if (extent == null) return;
            MapPoint center = extent.GetCenter();
            this.map.MyMap.PanTo(new MapPoint(center.X, extent.YMax));
        }

        public void ScrollDown()
        {
            Envelope extent = this.map.MyMap.Extent;
            if (extent == null) return;
            MapPoint center = extent.GetCenter();
            this.map.MyMap.PanTo(new MapPoint(center.X, extent.YMin));
        }

        public void ZoomIn()
        {
            // 1.25 and 0.8 are reciprocals, so one ZoomIn followed by one ZoomOut restores the
            // scale.
            this.map.MyMap.Zoom(1.25);
        }

        public void ZoomOut()
        {
            this.map.MyMap.Zoom(0.8);
        }
        private void MapLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// x is longitude and y latitude in degrees; they are projected to Web Mercator, the
        /// inverse of what the Longitude and Latitude getters do, before panning.
        /// </summary>
        public void GoToPoint(double x, double y)
        {
            try
            {
                WebMercator wm = new WebMercator();
                MapPoint point = (MapPoint)wm.FromGeographic(new MapPoint(x, y));
                map.MyMap.PanTo(point);
            }
            catch (Exception ex) {
                logger.ErrorException("Error setting GIS coordinates.", ex);
            }
        }

        /// <summary>
        /// Joins the names of all sublayers, each followed by a pipe: sublayers Roads and Rivers
        /// give "Roads|Rivers|".
        /// </summary>
        public string GetLayers()
        {
            string layers = string.Empty;
            ArcGISDynamicMapServiceLayer layer = (ArcGISDynamicMapServiceLayer)map.MyMap.Layers["MyLayer"];
            foreach (LayerInfo info in layer.Layers)
            {
                layers += info.Name + "|";
            }
            return layers;
        }

        public void SetLayers(string layers)
        {
            try
            {
                // The trailing pipe yields an empty last entry; names with no matching sublayer
                // are skipped.
                string[] names = layers.Split(new char[] { '|' });
                ArcGISDynamicMapServiceLayer layer = (ArcGISDynamicMapServiceLayer)map.MyMap.Layers["MyLayer"];
                LayerInfo[] infos = layer.Layers;
                List<int> list = new List<int>();
                foreach (LayerInfo info in infos)
                {
                    if (names.Contains(info.Name))
                        list.Add(info.ID);
                }
                // Sublayers not named in the string become hidden.
                layer.VisibleLayers = list.ToArray();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error setting GIS visible layers.", ex);
            }
        }

        /// <summary>
        /// Sent as two commands, the center first and the layers second.
        /// </summary>
        private void ExtentChanged(object sender, ExtentEventArgs e)
        {
            SendCenterCoordinatesMeta();
            SendLayersMeta();
        }

        /// <summary>
        /// Each read converts the current extent's center from Web Mercator to geographic degrees;
        /// with no extent yet the read throws, which the send methods catch and log.
        /// </summary>
        public double? Longitude
        {
            get
            {
                WebMercator wm = new WebMercator();
                MapPoint center = (MapPoint)wm.ToGeographic(map.MyMap.Extent.GetCenter());
                return center.X;
            }

        }

        public double? Latitude
        {
            get
            {
                WebMercator wm = new WebMercator();
                MapPoint center = (MapPoint)wm.ToGeographic(map.MyMap.Extent.GetCenter());
                return center.Y;
            }
        }
    }
}
