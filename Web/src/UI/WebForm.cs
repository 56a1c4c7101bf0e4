/*
 * Hosts a CEF browser that shows one configured URL, keeps it at a stored zoom and scroll position
 * and can reload it on a timer. Init copies settings from WebSourceMeta into fields; once the
 * browser exists, WebForm_BrowserCreated starts the reload timer if enabled and calls LoadPage,
 * and each finished load reapplies the stored zoom and scroll position. Zoom and ScrollPosition
 * push new values into the browser and, when that fails, report the last applied value back
 * through SendSourceChangeCommand. The timer properties stop, reconfigure and restart the shared
 * reload timer.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Forms;
using Interfaces;
using NLog;
using Plugins.SourceCreation;
using Plugins.UI;
using Web.SourceCreation;
using Xilium.CefGlue.WindowsForms;

namespace Web.UI
{
	public partial class WebForm : BasePluginForm
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private string guid = System.Guid.NewGuid().ToString();

		#region Поля и свойства

		/// <summary>
		/// Reload timer whose ticks call LoadPage; the setters below stop it and reset its interval
		/// before restarting.
		/// </summary>
		private Timer _reloadTimer = new Timer();
		private float _zoom = 0;
		private WebSourceMeta.ScrollPosition _scrollPosition;

		private string _username = null;
		private string _password = null;
		private string _url = null;
		private bool _webTimerFlag = false;
		private int _webTimerInterval = 0;

		public WebSourceMeta.ScrollPosition ScrollPosition
		{
			get
			{
				return _scrollPosition;
			}
			set
			{
				try
				{
					// Scrolling runs window.scrollTo in the main frame; a null value or a missing
					// browser throws here and falls into the catch.
					cefWebBrowser.Browser.GetMainFrame().ExecuteJavaScript(String.Format("window.scrollTo({0}, {1});", value.X, value.Y), "", 0);
					_scrollPosition = value;
				}
				catch (Exception ex)
				{
					try
					{
						// The stored position changes only after the script runs, so this reports
						// the last position that was applied.
						SendSourceChangeCommand(new WebSourceMeta() { ScrollPosition1 = _scrollPosition });
						logger.ErrorException("Error setting scroll position in web plugin.", ex);
					}
					catch (Exception) { }
				}
			}
		}

		public float Zoom
		{
			get
			{
				return _zoom;
			}
			set
			{
				try
				{
					// _zoom changes only if SetZoomLevel succeeds, so the catch reports the
					// previous zoom.
					cefWebBrowser.Browser.GetHost().SetZoomLevel(value);
					_zoom = value;
				}
				catch (Exception ex)
				{
					try
					{
						SendSourceChangeCommand(new WebSourceMeta() { CurrentZoom = (int)_zoom });
					}
					catch (Exception) { }
				}
			}
		}

		public bool WebTimerFlag
		{
			get
			{
				return _webTimerFlag;
			}
			set
			{
				try
				{
					// Turning the timer off stops it and detaches the handler; turning it on
					// removes the handler before adding it, so repeated true values never attach
					// it twice.
					if (value == false)
					{
						_reloadTimer.Stop();
						_reloadTimer.Tick -= OnReloadTimerOnTick;
						_reloadTimer.Interval = WebTimerInterval;
					}
					else
					{
						_reloadTimer.Stop();
						_reloadTimer.Tick -= OnReloadTimerOnTick;
						_reloadTimer.Tick += OnReloadTimerOnTick;
						_reloadTimer.Interval = WebTimerInterval;
						_reloadTimer.Start();
					}
					_webTimerFlag = value;
				}
				catch (Exception ex)
				{

				}


			}
		}

		public int WebTimerInterval
		{
			get
			{
				// The stored value is in seconds and the result is milliseconds for
				// Timer.Interval: 5 gives 5000, while 0 or a negative value falls back to 1000.
				return _webTimerInterval > 0 ? _webTimerInterval * 1000 : 1000;
			}
			set
			{
				try
				{

					_webTimerInterval = value;
					// While the timer runs, setting the interval restarts it so the new period
					// takes effect; when it is off, the value is only used once the flag is set.
					if (WebTimerFlag == true)
					{
						_reloadTimer.Stop();
						_reloadTimer.Tick -= OnReloadTimerOnTick;
						_reloadTimer.Tick += OnReloadTimerOnTick;
						_reloadTimer.Interval = WebTimerInterval;
						_reloadTimer.Start();
					}
				}
				catch (Exception ex)
				{

				}
			}
		}

		#endregion
		public WebForm()
		{
			InitializeComponent();
			cefWebBrowser.BrowserCreated += WebForm_BrowserCreated;
			cefWebBrowser.LoadEnd += WebForm_LoadEnd;
			cefWebBrowser.BeforePopup += WebForm_BeforePopup;
		}

		/// <summary>
		/// Popups are loaded into this same window instead of opening a new one. A popup of
		/// another site gets neither the credentials nor the place of the configured URL.
		/// </summary>
		void WebForm_BeforePopup(object sender, BeforePopupEventArgs args)
		{
			if (new Uri(args.TargetUrl).GetLeftPart(UriPartial.Authority) != new Uri(_url).GetLeftPart(UriPartial.Authority))
				cefWebBrowser.Browser.GetMainFrame().LoadUrl(args.TargetUrl);
			else
			{
				_url = args.TargetUrl;
				LoadPage();
			}
			args.Handled = true;//отменяет нормальное поведение загрузки страницы (открытие в новом окне и тд)
		}

		void WebForm_LoadEnd(object sender, LoadEndEventArgs e)
		{
			try
			{
				// Hiding body overflow removes the page's scrollbars, and zoom and scroll are
				// reapplied so every load, including timer reloads, shows the stored values.
				cefWebBrowser.Browser.GetMainFrame().ExecuteJavaScript("document.body.style.overflow = 'hidden';", "", 0);
				Zoom = _zoom;
				ScrollPosition = _scrollPosition;
			}
			catch (Exception ex)
			{
			}
		}

		void WebForm_BrowserCreated(object sender, EventArgs e)
		{
			try
			{
				if (_webTimerFlag == true)
				{
					_reloadTimer.Tick += OnReloadTimerOnTick;
					_reloadTimer.Interval = WebTimerInterval;
					_reloadTimer.Start();
				}
				LoadPage();
			}
			catch (Exception ex)
			{
				Error(string.Empty, ex);
			}
		}

		private void OnReloadTimerOnTick(object o, EventArgs args)
		{
			LoadPage();
		}

		private void LoadPage()
		{
			// Credentials are sent only with a non-empty username and a non-null password; an
			// empty password still counts.
			if (_username != null && _username.CompareTo(String.Empty) != 0 && _password != null)
			{
				// For user "u" and password "p" the header becomes "Basic dTpw", the base64 of
				// "u:p".
				byte[] credentials = System.Text.ASCIIEncoding.ASCII.GetBytes(_username + ":" + _password);

				try
				{
					Xilium.CefGlue.CefRequest request = Xilium.CefGlue.CefRequest.Create();
					NameValueCollection headers = new NameValueCollection();
					headers.Add("Authorization", "Basic " + Convert.ToBase64String(credentials));
					headers.Add("Accept-Encoding", "*");
					request.Set(_url, "GET", null, headers);
					cefWebBrowser.Browser.GetMainFrame().LoadRequest(request);
				}
				catch (Exception ex)
				{
					logger.ErrorException("Error navigate web page.", ex);
				}
			}
			else
			{
				try
				{
					cefWebBrowser.Browser.GetMainFrame().LoadUrl(_url);
				}
				catch (Exception ex)
				{
					logger.ErrorException("Error navigate web page.", ex);
				}
			}
		}
		protected override SourceCreator CreateSourceCreator()
		{
			return new Web.SourceCreation.WebSourceCreator();
		}

		public override void Init(ISourceMeta source)
		{
			WebSourceMeta webSource = (WebSourceMeta)source;
			_username = webSource.ContentURLUsername;
			_password = webSource.ContentURLPassword;
			_url = webSource.ContentURL.ToString();
			if (!_url.StartsWith("http://") && !_url.StartsWith("https://")) _url = "http://" + _url;
			// Settings absent from the meta keep their field defaults: zoom 0, timer off, interval
			// 0.
			if (webSource.CurrentZoom != null) _zoom = webSource.CurrentZoom.Value;
			_scrollPosition = webSource.ScrollPosition1;
			if (webSource.WebTimerFlag != null) _webTimerFlag = webSource.WebTimerFlag.Value;
			if (webSource.WebTimerInterval != null) _webTimerInterval = webSource.WebTimerInterval.Value;
			base.Init(source);
			// A browser created before Init loaded nothing yet.
			if (cefWebBrowser.Browser != null) WebForm_BrowserCreated(this, EventArgs.Empty);
		}

		protected override void OnInited(String pathToDownloadedFile)
		{
			base.OnInited(pathToDownloadedFile);
			// Keeps the browser filling the wrapper each time the wrapper is resized.
			this._controlWrapper.SizeChanged += (sender, args) =>
												{
													cefWebBrowser.Size = _controlWrapper.Size; //change the size of embedded control
													cefWebBrowser.Location = new System.Drawing.Point(0,0);
												};
		}
	}
}
