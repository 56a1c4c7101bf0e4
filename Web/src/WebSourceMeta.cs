/*
 * Holds the web plugin's per-source settings. Each value is nullable, and null means the setting
 * was not given; the source creator, the controller and WebForm.Init all check for null and skip
 * such values.
 */
using Plugins;

namespace Web
{
	public class WebSourceMeta : SourceMeta
	{
		public WebSourceMeta()
		{
		}

		public class ScrollPosition
		{
			private int _x;
			private int _y;

			public int X
			{
				get { return _x; }
				set { _x = value; }
			}

			public int Y
			{
				get { return _y; }
				set { _y = value; }
			}

			/// <summary>
			/// Produces the "XxY" text stored under scroll-position, e.g. X=10, Y=40 gives "10x40".
			/// </summary>
			public override string ToString()
			{
				return X + "x" + Y;
			}
		}
		
		#region JS cube
		/// <summary>
		/// Returns false: a web source needs no downloaded file.
		/// </summary>
		public override bool PluginNeedDownload()
		{
			return false;
		}
		#endregion

		#region Поля и свойства
		private float? _currentZoom;

		public float? CurrentZoom
		{
			get { return _currentZoom; }
			set { _currentZoom = value; }
		}

		private bool? _webTimerFlag;

		public bool? WebTimerFlag
		{
			get { return this._webTimerFlag; }
			set { this._webTimerFlag = value; }
		}

		private int? _webTimerInterval;

		public int? WebTimerInterval
		{
			get { return this._webTimerInterval; }
			set { this._webTimerInterval = value; }
		}

		private ScrollPosition _scrollPosition;

		public WebSourceMeta.ScrollPosition ScrollPosition1
		{
			get { return _scrollPosition; }
			set { _scrollPosition = value; }
		}
		#endregion
	}
}
