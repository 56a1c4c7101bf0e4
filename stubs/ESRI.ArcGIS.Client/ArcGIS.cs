// Stand-in for ESRI.ArcGIS.Client, the ArcGIS WPF map: a map engine is not rebuilt here. A dynamic
// map service layer reads its layer list and initial extent from the service description at its
// Url (ArcGIS REST, "?f=json"); the map keeps its extent in Web Mercator metres, takes the first
// initial extent, and changes it for PanTo and Zoom, raising ExtentChanged each time. Nothing is
// drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Client
{
	public class ExtentEventArgs : EventArgs
	{
	}

	public class LayerInfo
	{
		public int ID { get; set; }
		public string Name { get; set; }
	}

	public class Layer
	{
		internal Map Map;
		public string ID { get; set; }
	}

	public class LayerCollection : Collection<Layer>
	{
		private readonly Map _map;

		internal LayerCollection(Map map)
		{
			_map = map;
		}

		public Layer this[string id]
		{
			get { return this.FirstOrDefault(l => l.ID == id); }
		}

		protected override void InsertItem(int index, Layer item)
		{
			item.Map = _map;
			base.InsertItem(index, item);
		}
	}

	public class ArcGISDynamicMapServiceLayer : Layer
	{
		public enum RestImageFormat
		{
			JPG
		}

		private string _url;

		public bool DisableClientCaching { get; set; }
		public RestImageFormat ImageFormat { get; set; }
		public LayerInfo[] Layers { get; private set; }
		public int[] VisibleLayers { get; set; }

		/// <summary>Setting the address reads the service description on another thread.</summary>
		public string Url
		{
			get { return _url; }
			set
			{
				_url = value;
				new Thread(() => Initialize(value)) { IsBackground = true }.Start();
			}
		}

		private void Initialize(string url)
		{
			try
			{
				string json;
				using (var client = new WebClient { Proxy = null })
					json = client.DownloadString(url + "?f=json");
				var service = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);
				Layers = ((IEnumerable)service["layers"]).Cast<Dictionary<string, object>>()
					.Select(l => new LayerInfo { ID = Convert.ToInt32(l["id"]), Name = (string)l["name"] }).ToArray();
				var e = (Dictionary<string, object>)service["initialExtent"];
				if (Map != null) Map.LayerInitialized(new Envelope(Convert.ToDouble(e["xmin"]), Convert.ToDouble(e["ymin"]), Convert.ToDouble(e["xmax"]), Convert.ToDouble(e["ymax"])));
			}
			catch (Exception)
			{
				// A layer whose service cannot be read stays uninitialized, and so does the map.
			}
		}
	}

	public class Map : System.Windows.Controls.Control
	{
		private readonly LayerCollection _layers;

		public Map()
		{
			_layers = new LayerCollection(this);
		}

		public LayerCollection Layers
		{
			get { return _layers; }
		}

		public bool IsLogoVisible { get; set; }
		public Envelope Extent { get; private set; }
		public event EventHandler<ExtentEventArgs> ExtentChanged;

		internal void LayerInitialized(Envelope initialExtent)
		{
			if (Extent == null) SetExtent(initialExtent);
		}

		/// <summary>Centres the extent on the geometry, keeping its size.</summary>
		public void PanTo(Geometry.Geometry geometry)
		{
			if (Extent == null || geometry == null) return;
			var to = geometry is Envelope ? ((Envelope)geometry).GetCenter() : (MapPoint)geometry;
			var from = Extent.GetCenter();
			SetExtent(new Envelope(Extent.XMin + to.X - from.X, Extent.YMin + to.Y - from.Y, Extent.XMax + to.X - from.X, Extent.YMax + to.Y - from.Y));
		}

		/// <summary>A factor above 1 zooms in around the centre, below 1 out.</summary>
		public void Zoom(double factor)
		{
			if (Extent == null || factor <= 0) return;
			var c = Extent.GetCenter();
			double w = (Extent.XMax - Extent.XMin) / factor / 2, h = (Extent.YMax - Extent.YMin) / factor / 2;
			SetExtent(new Envelope(c.X - w, c.Y - h, c.X + w, c.Y + h));
		}

		private void SetExtent(Envelope extent)
		{
			Extent = extent;
			var handler = ExtentChanged;
			if (handler != null) handler(this, new ExtentEventArgs());
		}
	}
}

namespace ESRI.ArcGIS.Client.Geometry
{
	public abstract class Geometry
	{
	}

	public class MapPoint : Geometry
	{
		public MapPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }
	}

	public class Envelope : Geometry
	{
		public Envelope(double x1, double y1, double x2, double y2)
		{
			XMin = Math.Min(x1, x2);
			YMin = Math.Min(y1, y2);
			XMax = Math.Max(x1, x2);
			YMax = Math.Max(y1, y2);
		}

		public double XMin { get; set; }
		public double YMin { get; set; }
		public double XMax { get; set; }
		public double YMax { get; set; }

		public MapPoint GetCenter()
		{
			return new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2);
		}
	}
}

namespace ESRI.ArcGIS.Client.Projection
{
	using ESRI.ArcGIS.Client.Geometry;

	/// <summary>Spherical Web Mercator on the WGS 84 radius: X is longitude, Y latitude.</summary>
	public class WebMercator
	{
		private const double Radius = 6378137;

		public Geometry FromGeographic(Geometry geographic)
		{
			var p = (MapPoint)geographic;
			return new MapPoint(p.X * Math.PI / 180 * Radius, Math.Log(Math.Tan(Math.PI / 4 + p.Y * Math.PI / 360)) * Radius);
		}

		public Geometry ToGeographic(Geometry mercator)
		{
			var p = (MapPoint)mercator;
			return new MapPoint(p.X / Radius * 180 / Math.PI, (2 * Math.Atan(Math.Exp(p.Y / Radius)) - Math.PI / 2) * 180 / Math.PI);
		}
	}
}
