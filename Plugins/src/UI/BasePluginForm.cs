/*
 * A borderless, topmost WinForms window that shows a media source after its content has been
 * prepared on a background thread. Init reads the source's size, position and header settings and
 * hides the progress bar when nothing has to be downloaded. It then starts a worker that downloads
 * the content or reuses a cached copy, waits until the form has been shown, and calls OnInited on
 * the UI thread with the local path, or with '|'-joined paths for a playlist. Cached downloads are
 * keyed by content size and URL, guarded by a system-wide named mutex per key, and recorded in a
 * small info file holding the cached file's path. Subclasses supply the source creator, the
 * post-download step and OnInited, and send changes back through the long-poll client.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ConvertingTools;
using Interfaces;
using NLog;
using NetTools;
using HTTPTools;
using System;
using Configuration;
using System.Collections.Generic;
using Persistence.XSD;
using Persistence.XSD.Command;
using Plugins.SourceCreation;
using System.Net.Security;

namespace Plugins.UI {
	public class BasePluginForm : Form, IPluginForm {
		/// <summary>
		/// Extended window style added in CreateParams; Windows keeps tool windows out of the
		/// taskbar and Alt+Tab.
		/// </summary>
		private const int WS_EX_TOOLWINDOW = 0x80;

		private string _id;
		private string _type;

		public string ID {
			get { return _id; }
			set { _id = value; }
		}
		public string Type {
			get { return _type; }
			set { _type = value; }
		}
		/// <summary>
		/// Becomes true when Shown fires and is never reset.
		/// </summary>
		public bool isShown {
			get { return _isShown; }
		}

		protected ILongPollClient LongPollClient = null;
		/// <summary>
		/// OnShown sets this, and the init worker waits on it, so OnInited never runs before the
		/// form has been shown.
		/// </summary>
		private readonly AutoResetEvent _shownEvent = new AutoResetEvent(false);
		private bool _isShown;
		private IContainer components = null;

		private readonly SmoothProgressBar _smoothProgressBar;
		protected string _headerText;
		protected bool _showHeader;
		/// <summary>
		/// Restore position: HideForm parks the form off screen, and ShowForm and OnInited move it
		/// back here.
		/// </summary>
		private int _left;
		private int _top;
		/// <summary>
		/// Set by Error and never cleared.
		/// </summary>
		private bool _wasError;
		private Thread _thread;
		private bool _dateTimeSetted;
		private readonly SourceCreator _sourceCreator;
		private Size _mediaSize;
		protected Point rgbSize;
		private Point _rgbPosition;
		protected PictureBox pictureBox1;
		private PictureBox errorPictureBox;

		protected Panel _controlWrapper;
		protected Panel _rootPanel;
		protected Label _headerLabel;
		protected Control _headerRoot;

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		public BasePluginForm() {
			InitializeComponent();
			SizeChanged += BasePluginForm_SizeChanged;

			// Runs after InitializeComponent so errorPictureBox exists; it returns early while
			// there is no image.
			RepositionErrorIcon();

      // Starting geometry only: once the form is resized, the SizeChanged handler uses other
      // margins. That handler was subscribed before this assignment, so its null check covers
      // resizes that happen in between.
      this._smoothProgressBar = new SmoothProgressBar {
					Width = Width - 150,
					Height = 30,
					Top = Height - 50,
					Left = 75
				};
			Controls.Add(_smoothProgressBar);

			Shown += BasePluginForm_Shown;

			// A virtual call from the constructor, so an override runs before the derived class's
			// constructor body; the base version returns null.
			_sourceCreator = CreateSourceCreator();

			// Adds to a process-wide callback that accepts a server certificate only when no
			// policy errors were reported; each new form adds another handler.
			ServicePointManager.ServerCertificateValidationCallback +=
				(sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
		}

		public string HeaderText {
			get {
				return _headerText;
			}
			set {
				_headerText = value;

        // A null value stays in the field, but the label shows an empty string.
        this._headerLabel.Text = value ?? string.Empty;
			}
		}

		public bool ShowHeader {
			get { return _showHeader; }
			set {
				_showHeader = value;

				ProcessHeaderSize();
			}
		}

		/// <summary>
		/// Zero while the header is hidden or the form is not taller than the header, because
		/// ProcessHeaderSize sizes the header that way.
		/// </summary>
		public int HeaderHeight {
      get {
        return _headerRoot.Height;
      }
    }

		public int ControlWidth {
			get {
        return _controlWrapper.Width;
      }
		}

		public int ControlHeight {
			get {
        return _controlWrapper.Height;
      }
		}

		/// <summary>
		/// The VLC aspect ratio that stretches a width x height region of the picture over the
		/// control: VLC takes that shape for the whole picture, so the control's shape is scaled by
		/// the picture's and the region's. Empty, the picture's own shape, while a size is unknown.
		/// </summary>
		protected string StretchedAspectRatio(int width, int height) {
			// Example: a 800x600 control, 1920x1080 media and a 960x540 region give
			// 1000*800*540*1920/(600*960*1080) = 1333.3, so "1333:1000". A non-positive region
			// size gives "".
			return width > 0 && height > 0 && MediaSize.Height > 0 && ControlHeight > 0
				? (int)(1000.0 * ControlWidth * height * MediaSize.Width / ((double)ControlHeight * width * MediaSize.Height)) + ":1000" : "";
		}

		/// <summary>
		/// WinForms reads this when it creates the window handle, so the tool-window style applies
		/// from the start.
		/// </summary>
		protected override CreateParams CreateParams {
			get {
				var createParams = base.CreateParams;
				createParams.ExStyle |= WS_EX_TOOLWINDOW;
				return createParams;
			}
		}

		/// <summary>
		/// Needs Init to have run, so that ID, Type and LongPollClient are set; it stamps this
		/// form's identity onto the meta before sending.
		/// </summary>
		protected void SendSourceChangeCommand(ISourceMeta sourceMeta) {
			sourceMeta.ID = ID;
			sourceMeta.Type = Type;
			var sourceType = SourceCreator.CreateSourceType(sourceMeta);
			var command = new commandType {
				name = "SourceChange",
				source = sourceType
			};
			LongPollClient.SendChangeCommand(command);
		}

		/// <summary>
		/// The icon's width is 1/12 of the form's width and its height keeps the image's aspect
		/// ratio. Example: a 1200-wide form and a 64x32 image give 100x50, centred. Multiplying
		/// before dividing limits truncation. If the result exceeds the form, the icon fills the
		/// whole form.
		/// </summary>
		private void RepositionErrorIcon() {
			if (errorPictureBox == null || errorPictureBox.Image == null || errorPictureBox.Image.Size.Width <= 0 || errorPictureBox.Image.Size.Height <= 0)
				return;

      var width = Size.Width / 12;
      var height = (Size.Width * errorPictureBox.Image.Size.Height / errorPictureBox.Image.Size.Width) / 12;
			if (width > Width || height > Height) {
				width = Width;
				height = Height;
			}
			errorPictureBox.Size = new Size(width, height);
			errorPictureBox.Location = new Point((Width - width) / 2, (Height - height) / 2);
		}

		private void BasePluginForm_SizeChanged(object sender, EventArgs e) {
			RepositionErrorIcon();

			// After OnInited or Error has removed the bar, it is no longer repositioned.
			if(_smoothProgressBar != null && Controls.Contains(_smoothProgressBar)) {
				_smoothProgressBar.Width = Width - 100;
				_smoothProgressBar.Top = Height - 150;
				_smoothProgressBar.Left = 50;
			}
		}

		private void BasePluginForm_Shown(object sender, EventArgs e) {
			_isShown = true;
		}

		/// <summary>
		/// Off the UI thread, Invoke blocks until the UI thread has run the close.
		/// </summary>
		public void CloseApp() {
			if(InvokeRequired) {
				CloseAppDelegate d = CloseApp;
				Invoke(d);
			} else {
				// Closed first: Mono's Application.Exit raises FormClosing but not FormClosed.
				Close();
				Application.Exit();
			}
		}

		/// <summary>
		/// Only stored; it takes effect in ShowForm or OnInited. Init overwrites it when the source
		/// has an XY position.
		/// </summary>
		public void SetInitialPositionLeft(int newLeftPosition) {
			_left = newLeftPosition;
		}

		public void SetInitialPositionTop(int newTopPosition) {
			_top = newTopPosition;
		}

		protected override void OnShown(EventArgs e) {
			base.OnShown(e);

			// The externally supplied event is optional; the private one releases the init worker.
			if(shownEvent != null) shownEvent.Set();
			_shownEvent.Set();

			// Index 0 is the front of the z-order, so the loading picture and then the progress
			// bar sit above the root panel, which InitRootPanel adds last.
			if (Controls.Contains(pictureBox1)) Controls.SetChildIndex(pictureBox1, 0);
			if (Controls.Contains(_smoothProgressBar)) Controls.SetChildIndex(_smoothProgressBar, 0);
		}

		/// <summary>
		/// Runs on the UI thread. It removes the loading visuals, moves the form from its parked
		/// spot to the stored position, and reassigns the header properties so the label text and
		/// layout are refreshed.
		/// </summary>
		protected virtual void OnInited(string pathToDownloadedFile) {
			Controls.Remove(pictureBox1);
			Controls.Remove(_smoothProgressBar);
			Invalidate();

			Location = new Point(_left, _top);

			ShowHeader = _showHeader;
			HeaderText = _headerText;
		}

		public bool WasError() {
			return _wasError;
		}

		protected virtual void Error(string message, Exception ex) {
			// Logging happens on the calling thread. Nulling both arguments makes the re-entry
			// through Invoke skip logging, so each error is logged once.
			if (ex != null && message != null) {
				Logger.ErrorException(message, ex);
				ex = null;
				message = null;
			}

			_wasError = true;

			if (InvokeRequired) {
				ErrorDelegate d = Error;
				Invoke(d, new object[] { message, ex });
			} else {
				// Clears every control, including the root panel and the progress bar, and leaves
				// only the error picture.
				Controls.Clear();
				errorPictureBox.Visible = true;
				Controls.Add(errorPictureBox);
				// A form parked while loading comes back to show the error.
				ShowForm();
			}
		}

		private void InitSourceInAnotherThread(ISourceMeta source) {
			_thread = new Thread(InitSource);
			// A background thread, so it does not keep the process alive at exit.
			_thread.IsBackground = true;
			_thread.Start(source);
		}

    /// <summary>
    /// Touches a control, so callers marshal here with Invoke.
    /// </summary>
    public void SetDownloadProgress(int value) {
    	_smoothProgressBar.Value = value;

			if (_dateTimeSetted)
				return;
    	_dateTimeSetted = true;
    }

    /// <summary>
    /// The calling thread owns the mutex at once only when the name is new; otherwise it waits for
    /// the current owner. Exceptions from the wait are swallowed; an AbandonedMutexException still
    /// grants ownership. The caller must release the mutex on the same thread.
    /// </summary>
    private static Mutex LockFile(string cacheId) {
      bool createdNew;
      var mutex = new Mutex(true, cacheId, out createdNew);
      if (createdNew) return mutex;
      try {
        mutex.WaitOne(); // Ensure that the file writing has finished before we process it
      } catch {
      }
      return mutex;
    }

		/// <summary>
		/// Example: size 1024 and URL u give the hash of "1024"+u followed by "1024". The same id
		/// names both the mutex and the info file; playlist items use size 0.
		/// </summary>
		private static string GenerateCacheId(int fileContentSize, string contentUrl) {
			return StringToMd5Hash.Generate(fileContentSize + contentUrl) + fileContentSize;
		}

		/// <summary>
		/// The info file's text is the path of the cached content file.
		/// </summary>
		private static string GenerateCacheInfo(int fileContentSize, string contentUrl) {
			return ConfigurationManager.Instance.GetPathToTempFolder() + GenerateCacheId(fileContentSize, contentUrl);
		}

		/// <summary>
		/// Returns false when the plugin needs no download or the size is unknown. Under the mutex,
		/// info text of 3 characters or fewer counts as no entry: the file is deleted and the
		/// method returns true. Otherwise it returns true when the cached file is missing or its
		/// length differs from the expected size. Size 0 accepts any length: expected 5000 with a
		/// 4000-byte file gives true, while expected 0 gives false. Any exception gives false.
		/// cachedSourcePath receives the info text even when the result is true.
		/// </summary>
		private static bool NeedToDownload(bool pluginNeedDownload, int? fileContentSize, string contentUrl, out string cachedSourcePath) {
			cachedSourcePath = string.Empty;

			if (!pluginNeedDownload || !fileContentSize.HasValue) return false;
			var cachedInfoFilename = GenerateCacheInfo(fileContentSize.Value, contentUrl);
      Mutex mutex = null;
			try {
        mutex = LockFile(GenerateCacheId(fileContentSize.Value, contentUrl));

				var content = string.Empty;
				if (File.Exists(cachedInfoFilename)) {
					content = File.ReadAllText(cachedInfoFilename);
					cachedSourcePath = content;
				}
				if (content.Length <= 3) {
					try {
						File.Delete(cachedInfoFilename);
					} catch {
					}
					return true;
				}

				var fileInfo = new FileInfo(content);
				return (!fileInfo.Exists || (fileInfo.Length != fileContentSize && fileContentSize != 0));
			} catch {
				return false;
			} finally {
				try {
          if (mutex != null)
					  mutex.ReleaseMutex();
				} catch {
				}
			}
		}

		private void InitSource(object sourceMeta) {
			try {
				var decodedVideoUris = new List<string>();
				var pathToDownload = string.Empty;
				// The argument must be a SourceMeta. A null size becomes 0 here, so the download
				// checks below see a known size and skip the length comparison.
				var sourceMetaTemp = (SourceMeta)sourceMeta;
				sourceMetaTemp.FileContentSize = sourceMetaTemp.FileContentSize ?? 0;
				if (sourceMetaTemp.AttType == "playlist") {
					InitPlayList(sourceMetaTemp, decodedVideoUris);
				} else {
					var client = new WebClient();
					client.Proxy = null;
					pathToDownload = sourceMetaTemp.PathToDownload;
					// URLs on the local host that are not zip URIs are used from PathToDownload
					// directly, with no caching.
					var fromLocalPath = IsFromLocalPath(sourceMetaTemp.ContentURL);

					if (sourceMetaTemp.PluginNeedDownload() && !fromLocalPath) {
            string cachedFilePath;
						var needToDownload = NeedToDownload(sourceMetaTemp.PluginNeedDownload(), sourceMetaTemp.FileContentSize, sourceMetaTemp.ContentURL, out cachedFilePath);
						Mutex mutex = null;
						// When the cache is valid the cached path replaces the target; otherwise
						// PathToDownload is where the download is written.
						if (!needToDownload) pathToDownload = cachedFilePath;
						try {
							// Held for the whole download, so other processes asking about the
							// same id wait until the file is complete.
							mutex = LockFile(GenerateCacheId(sourceMetaTemp.FileContentSize ?? 0, sourceMetaTemp.ContentURL));

							if (needToDownload) {
								// Each progress step is marshalled to the UI thread and also
								// un-parks the form once data starts arriving.
								CacheFile(sourceMetaTemp.ContentURL, sourceMetaTemp.FileContentSize ?? 0, pathToDownload, (progress) => Invoke(new Action(() => {
									SetDownloadProgress(progress);
									ShowForm();
								})));
							}
						} catch (Exception ex) {
							// A failed download shows the error picture; the missing or partial file
							// is not handed on.
							Error("Error downloading " + sourceMetaTemp.ContentURL, ex);
							return;
						} finally {
							try {
								if (mutex != null)
									mutex.ReleaseMutex();
							} catch {
							}
						}
					}
				}

				// Runs on this worker thread before the wait; for playlists the path is empty.
				PostDownloadConversionProcess(pathToDownload);
				_shownEvent.WaitOne();
				
				try {
					var onInitedDelegate = new OnInitedDelegate(OnInited);
					if (sourceMetaTemp.AttType == "playlist") {
						// Example: ["a","b"] becomes "a|b|", then "a|b" after the trailing
						// separator is removed. Items that failed are absent.
						var decodedStr = decodedVideoUris.Aggregate(string.Empty, (current, decodedVideoUri) => current + (decodedVideoUri + '|'));
						if (decodedStr.Length > 0) decodedStr = decodedStr.Remove(decodedStr.Length - 1);
						Invoke(onInitedDelegate, decodedStr);
					} else {
						Invoke(onInitedDelegate, pathToDownload);
					}
				} catch (Exception) {

				}
			} catch (ThreadAbortException) {

			}
		}
		/// <summary>
		/// True only for a local-host URI that is not a zip URI; unparsable strings give false.
		/// </summary>
		private static bool IsFromLocalPath(string contentUrl) {
			try {
				var uri = new Uri(contentUrl);
				if (NetTools.NetTools.IsLocalHost(uri.Host) && !NetTools.NetTools.IsUriWithZip(uri.OriginalString))
					return true;
			} catch {

			}
			return false;
		}

		private void CacheFile(string contentUrl, int fileContentSize, string pathTemp, Action<int> progressCallback) {
			// Replaces the process-wide default proxy with one that has no address.
			WebRequest.DefaultWebProxy = new WebProxy();
			var webRequest = WebRequest.Create(contentUrl) as HttpWebRequest;
			// Every request carries a Token header with a fixed value encoded in Base64.
			webRequest.Headers.Add("Token", Convert.ToBase64String(Encoding.UTF8.GetBytes("ACCESS_TOKEN_PLACEHOLDER")));
			var webResponse = webRequest.GetResponse() as HttpWebResponse;

			var stream = webResponse.GetResponseStream();
			// ReSharper disable once AssignNullToNotNullAttribute
			using (var fs = new FileStream(pathTemp, FileMode.Create)) {
				// Copies in chunks of up to 250000 bytes.
				var buffer = new byte[250000];
				int count;
				var bytes = 0;
				var lastProgress = 0;
				while ((count = stream.Read(buffer, 0, buffer.Length)) > 0) {
					fs.Write(buffer, 0, count);
					bytes += count;
					
					// Progress is reported only when the server sent a length and the window
					// handle exists.
					if (webResponse.ContentLength <= 0 || !IsHandleCreated) continue;
					try {
						// Example: 500000 of 2000000 bytes gives 25. A value is reported only when
						// it rises, so there are at most 100 callbacks; exceptions from the
						// callback are ignored.
						var progress = (int)(((double)bytes / webResponse.ContentLength) * 100);
						if (progress <= lastProgress) continue;

						lastProgress = progress;
						progressCallback?.Invoke(lastProgress);
					} catch {

					}
				}
			}
			stream.Close();
			// The path is recorded once the whole file is there, so an interrupted download leaves
			// no entry; other processes wait for the mutex meanwhile.
			File.WriteAllText(GenerateCacheInfo(fileContentSize, contentUrl), pathTemp);
		}

		/// <summary>
		/// Downloads all items at once on separate threads while a timer thread shows estimated
		/// progress. The resolved local paths are added to decodedVideoUris in playlist order.
		/// </summary>
		private void InitPlayList(SourceMeta sourceMetaTemp, List<string> decodedVideoUris) {
			var areAllPlayListItemsCached = new AutoResetEvent(false);

			var increasingProgressThread = new Thread(parameter => {
				double s = 0;
				while (!((AutoResetEvent)parameter).WaitOne(100)) {
					s += 0.1;
					// Estimated progress approaches 100 without reaching it: s grows by 0.1 every
					// 100 ms, so after 1 s the value is 37 and after 5 s it is 90. Setting the
					// event stops the loop.
					var progress = (int)((1d - Math.Exp(-0.47 * s)) * 100);
					try {
						Invoke(new Action(() => SetDownloadProgress(progress)));
						ShowForm();
					} catch (InvalidOperationException) { }
				};
			}) { IsBackground = true };
			increasingProgressThread.Start(areAllPlayListItemsCached);
			try {
				// Items are separated by '|'.
				string[] playListUris = sourceMetaTemp.PlayListFilesString.Split('|');
				var client = new WebClient();
				client.Proxy = null;

				// One event per item, so the same URI twice is waited for twice.
				var events = playListUris.Select(uri => new AutoResetEvent(false)).ToArray();

				// Keyed by index, so the result keeps playlist order whatever order the threads
				// finish in; it is locked because they write concurrently.
				var orderedUriList = new Dictionary<int, string>();
				for (var i = 0; i < playListUris.Length; ++i) {
					var itemUri = playListUris[i];
					var itemIndex = i;
					// The item threads are not background threads, so they keep the process alive
					// until they finish.
					new Thread(() => {
						try {
							if (IsFromLocalPath(itemUri)) {
								lock (orderedUriList)
									orderedUriList[itemIndex] = HTTPTools.HTTPTools.UrlToFilepath(new Uri(itemUri));
							}
							if (sourceMetaTemp.PluginNeedDownload() && !IsFromLocalPath(itemUri)) {
								var pathDownloaded = string.Empty;
                string cachedFilePath;
								// Size 0 means a cached file of any length is accepted.
								var needToDownload = NeedToDownload(sourceMetaTemp.PluginNeedDownload(), 0, itemUri, out cachedFilePath);
								Mutex mutex = null;
								if (!needToDownload) pathDownloaded = cachedFilePath;
								try {
									mutex = LockFile(GenerateCacheId(0, itemUri));

									if (needToDownload) {
										pathDownloaded = ConfigurationManager.Instance.GeneratePathToTempFile(itemUri);
										CacheFile(itemUri, 0, pathDownloaded, null);
									}

									// An item that throws is never recorded, so it drops out of
									// the result.
									lock (orderedUriList)
										orderedUriList[itemIndex] = pathDownloaded;
								} catch {
								} finally {
									try {
										if (mutex != null)
											mutex.ReleaseMutex();
									} catch {
									}
								}
							}
						} finally {
							// Set in finally so the wait below is released even when an item fails.
							events[itemIndex].Set();
						}
					}).Start();
				}

				// One at a time: WaitAll takes no more than 64 handles.
				foreach (var e in events) e.WaitOne();

				// Indices missing because an item failed are simply skipped.
				decodedVideoUris.AddRange(orderedUriList.OrderBy(elem => elem.Key).Select(elem => elem.Value));

				areAllPlayListItemsCached.Set();

				// Sets the final value after the estimate thread has been stopped.
				Invoke(new Action(() => SetDownloadProgress(100)));
			} catch (Exception) {

			}
		}

		/// <summary>
		/// A hook for subclasses. It runs on the worker thread before the form is known to be
		/// shown.
		/// </summary>
		protected virtual void PostDownloadConversionProcess(string filePath) {}

		public SourceCreator SourceCreator { get { return _sourceCreator; } }

		protected virtual SourceCreator CreateSourceCreator() {
			return null;
		}

		/// <summary>
		/// If creating the channel or the ping throws, LongPollClient stays null.
		/// </summary>
		protected virtual void CreateLongPollClient() {
			var netTcpBinding = new NetTcpBinding(SecurityMode.None);
			netTcpBinding.ReaderQuotas.MaxStringContentLength = 300000;
			ILongPollClient client = null;
			try {
				var channelFactory = new ChannelFactory<ILongPollClient>(
							netTcpBinding,
							new EndpointAddress(LocalEndpoint.Address("net.pipe://localhost/visualizer/longpollclient")));

				client = channelFactory.CreateChannel();
				client.Ping(); // Ping to make sure the connection is valid
			} catch (Exception) {
			}
			LongPollClient = client;
		}

		public virtual void Init(ISourceMeta source) {
			string cachedFilePath;
			if (source.AttType == "playlist") {
				var playlistArr = source.PlayListFilesString.Split('|');
				// The bar is hidden only when no item needs a download; FirstOrDefault returns
				// null when nothing matches.
				if (playlistArr.FirstOrDefault(p => NeedToDownload(source.PluginNeedDownload(), 0, p, out cachedFilePath)) == null) {
					HideProgressBar();
				}
			} else {
				if (!NeedToDownload(source.PluginNeedDownload(), source.FileContentSize, source.ContentURL, out cachedFilePath)) {
          HideProgressBar();
        }
			}
			ID = source.ID;
			Type = source.Type;

			CreateLongPollClient();

			// Without a size the form is 100x100.
			if (source.Size != null) {
				Width = source.Size.Value.Width;
				Height = source.Size.Value.Height;
			} else {
				Width = 100;
				Height = 100;
			}

			if (source.XYPosition != null) {
				// The position is relative to the virtual screen's origin: with an origin of -1920
				// and X 100, the left edge is -1820. The form is then parked until progress,
				// OnInited or Error brings it back.
				_left = SystemInformation.VirtualScreen.Location.X + source.XYPosition.Value.X;
				_top = SystemInformation.VirtualScreen.Location.Y + source.XYPosition.Value.Y;

				// Quick fix for source blinking when loading
				HideForm();
			}
			if (source.MediaSize != null) _mediaSize = source.MediaSize.Value;
			if (source.RGBSize != null) rgbSize = source.RGBSize.Value;
			// The RGB position is taken only together with an RGB size.
			if (source.RGBXYPosition != null && source.RGBSize != null) _rgbPosition = source.RGBXYPosition.Value;
			if (source.ShowHeader != null) _showHeader = source.ShowHeader.Value;
			_headerText = source.HeaderText ?? string.Empty;

			// Started last, so the worker sees every field set above.
			InitSourceInAnotherThread(source);
    }

		public void ShowProgressBar() {
			_smoothProgressBar.Visible = true;
			pictureBox1.Visible = true;
		}

		public void HideProgressBar() {
			_smoothProgressBar.Visible = false;
			pictureBox1.Visible = false;
		}

		public void HideForm() {
			// Moves the form just past the virtual screen's width and height; ShowForm recognises
			// this value of Left.
			Left = SystemInformation.VirtualScreen.Width;
			Top = SystemInformation.VirtualScreen.Height;
		}

		public void ShowForm() {
			// Restores the position only when the form is still parked, so repeated calls do
			// nothing and a form moved elsewhere stays where it is.
			if (Left == SystemInformation.VirtualScreen.Width) {
				Left = _left;
				Top = _top;
			}
		}

		public virtual Size MediaSize {
			get { return _mediaSize; }
			set { _mediaSize = value; }
		}

    public virtual Point RgbSize {
        get { return rgbSize; }
        set { rgbSize = value; }
    }

    public virtual Point RgbPosition {
			get { return _rgbPosition; }
			set { _rgbPosition = value; }
		}

		public ManualResetEvent shownEvent { get; set; }
		public ManualResetEvent formClosed { get; set; }
	    
    /// <summary>
    /// Logs the exception and exits the application; it takes effect only where a caller attaches
    /// it to Application.ThreadException.
    /// </summary>
    public virtual void Application_ThreadException(object sender, ThreadExceptionEventArgs e) { 
      Logger.ErrorException("Application plugin form exception.", e.Exception);
      Application.Exit();
    }

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private delegate void CloseAppDelegate();

		private delegate void ErrorDelegate(string message, Exception ex);

		private delegate void OnInitedDelegate(string pathToDownloadedFile);

		/// <summary>
		/// Builds the loading picture and the hidden error picture from resources and makes the
		/// window borderless, topmost and absent from the taskbar. It builds the root panel last.
		/// </summary>
		private void InitializeComponent() {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(BasePluginForm));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.errorPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(284, 262);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// errorPictureBox
			// 
			this.errorPictureBox.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.errorPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("errorPictureBox.Image")));
			this.errorPictureBox.Location = new System.Drawing.Point(0, 0);
			this.errorPictureBox.Name = "errorPictureBox";
			this.errorPictureBox.Size = new System.Drawing.Size(284, 262);
			this.errorPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.errorPictureBox.TabIndex = 1;
			this.errorPictureBox.TabStop = false;
			this.errorPictureBox.Visible = false;
			// 
			// BasePluginForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Controls.Add(this.errorPictureBox);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "BasePluginForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Quavezo Source Form";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.errorPictureBox)).EndInit();
			this.ResumeLayout(false);

			InitRootPanel();
		}

		/// <summary>
		/// Called from InitializeComponent before Init, so ShowHeader is still false and the header
		/// starts at height 0.
		/// </summary>
		protected void InitRootPanel()
    {
			var headerHeight = ShowHeader ? GetHeaderHeight() : 0;

			_headerRoot = new Control
			{
				BackColor = Color.Black,
				Height = headerHeight,
			    Dock = DockStyle.None
			};

			// Sizes scale with the virtual screen: a height of 1080 gives a 72 px font, an 86 px
			// label and a 108 px header.
			var fontSize = GetHeaderFontSize();

			var font = new Font("Arial", fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

			_headerLabel = new Label
			{
				Font = font,
				ForeColor = Color.FromArgb(245, 245, 245),
				Text = String.Empty,
				Height = fontSize,
        Location = new System.Drawing.Point(0, (_headerRoot.Height - GetHeaderLabelHeight()) / 2),
			};
			_headerRoot.Controls.Add(_headerLabel);

			// This location is overwritten straight away by ProcessHeaderSize.
			_controlWrapper = new Panel
			{
				Dock = DockStyle.None,
				Location = new Point(0, 100)
			};

			_rootPanel = new Panel();
			_rootPanel.Controls.Add(_headerRoot);
			_rootPanel.Controls.Add(_controlWrapper);

			// Keeps the root panel and header laid out on every resize, alongside the
			// constructor's SizeChanged handler.
			SizeChanged += (object sender, EventArgs args) => ProcessHeaderSize();
			ProcessHeaderSize();

			Controls.Add(_rootPanel);
		}

    private int GetScreenHeight()
    {
			return SystemInformation.VirtualScreen.Size.Height;
    }

		private int GetHeaderFontSize()
    {
      return GetScreenHeight() / 15;
    }

    private int GetHeaderLabelHeight()
    {
      return (int)(GetHeaderFontSize() * 1.2);
    }

		private int GetHeaderHeight()
		{
			return GetScreenHeight() / 10;
		}

		/// <summary>
		/// Example with a 1080-high screen: an 800x600 form with the header shown gets a 108 px
		/// header, a wrapper of 800x492 at y=108 and the label at y=(108-86)/2=11. If the form is
		/// no taller than the header, the header collapses to 0 and the wrapper fills the form.
		/// </summary>
		protected void ProcessHeaderSize()
		{
      var headerHeight = ShowHeader ? GetHeaderHeight() : 0;

			_rootPanel.Size = new System.Drawing.Size(this.Width, this.Height);

      var wrapperTop = _rootPanel.Height > headerHeight ? headerHeight : 0;

			_controlWrapper.Location = new Point(0, wrapperTop);
			_headerRoot.Size = new System.Drawing.Size(_rootPanel.Width, wrapperTop);

			_headerLabel.Location = new System.Drawing.Point(0, (_headerRoot.Height - GetHeaderLabelHeight()) / 2);
			_headerLabel.Size = new System.Drawing.Size(_headerRoot.Width, GetHeaderLabelHeight());
			_controlWrapper.Size = new System.Drawing.Size(_rootPanel.Width, _rootPanel.Height - wrapperTop);
		}
	}
}
