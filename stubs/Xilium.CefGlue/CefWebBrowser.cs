// Stand-in for Xilium.CefGlue.WindowsForms: the browser control of the CEF stand-in. It creates its
// browser once it has a window, raises LoadEnd after each load and BeforePopup for a page that opens
// a window, and paints the URL and the text that reached it, scaled by the zoom level.
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
	public sealed class LoadEndEventArgs : EventArgs
	{
	}

	public sealed class BeforePopupEventArgs : EventArgs
	{
		public string TargetUrl { get; set; }
		public bool Handled { get; set; }
	}

	public class CefWebBrowser : Control
	{
		private string _url = string.Empty;
		private string _text = string.Empty;

		public CefBrowser Browser { get; private set; }

		public event EventHandler BrowserCreated;
		public event EventHandler<LoadEndEventArgs> LoadEnd;
		public event EventHandler<BeforePopupEventArgs> BeforePopup;

		public CefWebBrowser()
		{
			BackColor = Color.White;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (Browser != null) return;
			var browser = new CefBrowser();
			browser.GetMainFrame().Loaded += (url, text) =>
			{
				if (!IsDisposed) BeginInvoke(new Action(() => OnLoaded(url, text)));
			};
			browser.GetHost().Changed += Invalidate;
			// CEF reports the new browser asynchronously.
			BeginInvoke(new Action(() =>
			{
				Browser = browser;
				if (BrowserCreated != null) BrowserCreated(this, EventArgs.Empty);
			}));
		}

		private void OnLoaded(string url, string text)
		{
			_url = url;
			_text = text;
			Invalidate();
			if (LoadEnd != null) LoadEnd(this, new LoadEndEventArgs());
			var popup = Regex.Match(text, @"window\.open\(\s*['""]([^'""]+)['""]");
			if (!popup.Success || BeforePopup == null) return;
			Uri page, target;
			var targetUrl = popup.Groups[1].Value;
			if (Uri.TryCreate(url, UriKind.Absolute, out page) && Uri.TryCreate(page, targetUrl, out target)) targetUrl = target.ToString();
			BeforePopup(this, new BeforePopupEventArgs { TargetUrl = targetUrl });
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var zoom = Browser == null ? 0 : Browser.GetHost().ZoomLevel;
			using (var font = new Font(FontFamily.GenericSansSerif, (float)(10 * Math.Pow(1.2, zoom))))
				e.Graphics.DrawString(_url + Environment.NewLine + _text, font, Brushes.Black, ClientRectangle);
		}
	}
}
