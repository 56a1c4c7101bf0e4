// Stand-in for Xilium.CefGlue (the CEF browser engine): CEF is a renderer and is not rebuilt here.
// The runtime answers as in the browser process, and each browser keeps what it is asked to load,
// its zoom and the scripts it is given, writing them to the log file named in CefSettings.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace Xilium.CefGlue
{
	public sealed class CefMainArgs
	{
		public CefMainArgs(string[] args)
		{
		}
	}

	public enum CefLogSeverity
	{
		Default
	}

	public sealed class CefSettings
	{
		public bool SingleProcess { get; set; }
		public bool MultiThreadedMessageLoop { get; set; }
		public bool NoSandbox { get; set; }
		public bool IgnoreCertificateErrors { get; set; }
		public CefLogSeverity LogSeverity { get; set; }
		public string LogFile { get; set; }
		public string ResourcesDirPath { get; set; }
		public string CachePath { get; set; }
	}

	public sealed class CefCommandLine
	{
		public readonly List<string> Switches = new List<string>();

		public void AppendSwitch(string name)
		{
			Switches.Add(name);
		}
	}

	public abstract class CefApp
	{
		protected internal virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
		{
		}
	}

	public static class CefRuntime
	{
		private static CefSettings _settings;

		public static void Load(string path)
		{
		}

		/// <summary>No subprocess is ever started, so this is always the browser process.</summary>
		public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
		{
			return -1;
		}

		public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
		{
			_settings = settings;
			var commandLine = new CefCommandLine();
			if (application != null) application.OnBeforeCommandLineProcessing(string.Empty, commandLine);
			Log("Initialize " + string.Join(" ", commandLine.Switches));
		}

		public static void Shutdown()
		{
			Log("Shutdown");
		}

		internal static void Log(string line)
		{
			if (_settings == null || string.IsNullOrEmpty(_settings.LogFile)) return;
			lock (_settings)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_settings.LogFile));
				File.AppendAllText(_settings.LogFile, line + Environment.NewLine);
			}
		}
	}

	public sealed class CefPostData
	{
	}

	public sealed class CefRequest
	{
		public string Url { get; private set; }
		public string Method { get; private set; }
		public NameValueCollection Headers { get; private set; }

		public static CefRequest Create()
		{
			return new CefRequest { Headers = new NameValueCollection() };
		}

		public void Set(string url, string method, CefPostData postData, NameValueCollection headers)
		{
			Url = url;
			Method = method;
			Headers = headers ?? new NameValueCollection();
		}
	}

	public sealed class CefBrowserHost
	{
		public double ZoomLevel { get; private set; }
		internal event Action Changed;

		public void SetZoomLevel(double level)
		{
			ZoomLevel = level;
			CefRuntime.Log("SetZoomLevel " + level);
			if (Changed != null) Changed();
		}
	}

	public sealed class CefFrame
	{
		public readonly List<string> Scripts = new List<string>();
		/// <summary>Raised with the URL and the text a load brought, or null while a fetch runs.</summary>
		internal event Action<string, string> Loaded;

		public void ExecuteJavaScript(string code, string url, int line)
		{
			Scripts.Add(code);
			CefRuntime.Log("ExecuteJavaScript " + code);
		}

		public void LoadUrl(string url)
		{
			var request = CefRequest.Create();
			request.Set(url, "GET", null, null);
			LoadRequest(request);
		}

		/// <summary>Fetches the document with the request's headers on another thread, as CEF does.</summary>
		public void LoadRequest(CefRequest request)
		{
			CefRuntime.Log("LoadRequest " + request.Url + " " + string.Join(" ", Array.ConvertAll(request.Headers.AllKeys, k => k + ": " + request.Headers[k])));
			if (string.IsNullOrEmpty(request.Url)) return;
			new System.Threading.Thread(() =>
			{
				string text;
				try
				{
					using (var client = new WebClient { Proxy = null })
					{
						client.Headers.Add(request.Headers);
						text = client.DownloadString(request.Url);
					}
				}
				catch (Exception ex)
				{
					text = ex.Message;
				}
				if (Loaded != null) Loaded(request.Url, text);
			}) { IsBackground = true }.Start();
		}

		public void LoadString(string value, string url)
		{
			CefRuntime.Log("LoadString " + url + " " + value);
			if (Loaded != null) Loaded(url, value);
		}
	}

	public sealed class CefBrowser
	{
		private readonly CefFrame _frame = new CefFrame();
		private readonly CefBrowserHost _host = new CefBrowserHost();

		public CefFrame GetMainFrame()
		{
			return _frame;
		}

		public CefBrowserHost GetHost()
		{
			return _host;
		}
	}
}
