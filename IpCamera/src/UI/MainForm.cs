using System;
using System.Windows.Forms;
using VLCLib;
using System.Threading;
using Plugins.SourceCreation;
using System.Drawing;
using Plugins.UI;
using Interfaces;
using IpCamera.SourceCreation;


namespace IpCamera.UI
{
	public class MainForm : BasePluginForm
	{
		private Vlc.DotNet.Forms.VlcControl _vlcControl;
		private Vlc.DotNet.Core.Medias.LocationMedia _locationMedia;

		private Mutex _videoMutex;
		private string _pathToDownloadedFile;

		private string _aspectRatio;
		private string _url;

		private bool _loop = false;
		private IpCameraSourceMeta.StateType _state = IpCameraSourceMeta.StateType.initial;
		bool played = false;

		private System.ComponentModel.IContainer components = null;
		
		public MainForm(Mutex videoMutex) 
		{
			_videoMutex = videoMutex;
			InitializeComponent();
		}
		
		private void _vlcControl_EncounteredError(Vlc.DotNet.Forms.VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
		{
			Error("Error in VLC.", null);
		}
		
		protected override void Error(String message, Exception ex)
		{
			base.Error(message, ex);
			try
			{
				// The lock is released on error so other processes are not left waiting; if this
				// thread does not hold it, the exception is ignored.
				_videoMutex.ReleaseMutex();
			}
			catch
			{
			}
			// A fresh player is built after every error in the root panel, put back behind the
			// error picture, which also subscribes MainForm_FormClosing to FormClosing once more.
			Controls.Add(_rootPanel);
			played = false;
			InitializeVlcControl();
		}
		
		void InitializeVlcControl()
		{
			if (_vlcControl != null) _vlcControl.Dispose();
			_vlcControl = new Vlc.DotNet.Forms.VlcControl();
			_vlcControl.Dock = DockStyle.Fill;
			
			FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
	
			_vlcControl.EncounteredError += _vlcControl_EncounteredError;

			try
			{
				//setting crop geometry "WIDTHxHEIGHT+POSITION_X+POSITION_Y", RgbSize being the far corner
				var cropGeometry = (RgbSize.X-RgbPosition.X)+"x"+(RgbSize.Y-RgbPosition.Y)+"+"+RgbPosition.X+"+"+RgbPosition.Y;
				_vlcControl.SetCropGeometry (cropGeometry);
			}
			catch (Exception ex)
			{
				logger.ErrorException ("Error setting crop geometry in video plugin.", ex);
			}
			_vlcControl.Playing += _vlcControl_Playing;
			
			_locationMedia = new Vlc.DotNet.Core.Medias.LocationMedia(_url);
			
			_vlcControl.Media = _locationMedia;
			_controlWrapper.Controls.Add(_vlcControl);
			if (_state == IpCameraSourceMeta.StateType.start) _vlcControl.Play();

			// This calls the base handler directly, so the OnInited override is not entered again
			// and VLC is not initialised twice.
			base.OnInited(_pathToDownloadedFile);
		}

		void MainForm_FormClosing (object sender, FormClosingEventArgs e)
		{
			// Stop the video since attempting to access native resources from Dispose
			// may fail when HWND has been de-sited.
			// See: https://bz.apache.org/ooo/show_bug.cgi?id=124741
			try
			{
				_vlcControl.Stop();
				_vlcControl.Media = null;
			}
			catch (Exception)
			{
			}
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}

		#region ISourceInit impl
		public override void Init (ISourceMeta source)
		{
			var videoSourceMeta = (IpCameraSourceMeta)source;
			_url = source.ContentURL;
			if(videoSourceMeta.AspectRatio != null)
				_aspectRatio = videoSourceMeta.AspectRatio;
			if (videoSourceMeta.AutoStart != false) _state = IpCameraSourceMeta.StateType.start;

			base.Init(source);
		}
		#endregion

		protected override SourceCreator CreateSourceCreator()
		{
			return new IpCameraSourceCreator();
		}

		protected override void OnInited(String pathToDownloadedFile)
		{
			try
			{
				// VLC must be initialised before the first VlcControl is created in
				// InitializeVlcControl.
				VLCLib.VLCInterop.Init();
				_pathToDownloadedFile = pathToDownloadedFile;
				
				// InitializeVlcControl runs the base handler itself.
				InitializeVlcControl();
			}
			catch (Exception e)
			{
				Error("Error in initing image.", e);
			}
		}

		void _vlcControl_Playing(Vlc.DotNet.Forms.VlcControl sender, Vlc.DotNet.Core.VlcEventArgs<EventArgs> e)
		{
			// Playing can be raised more than once; the flag keeps the lock release and size
			// report to the first time.
			if (!played)
			{
				// Index 0 is the error picture, in front of the root panel (shown when the player
				// was rebuilt after an error), so it is removed once the new player plays.
				if (Controls.Count > 1)
				{
					Controls.RemoveAt(0);
				}

				try
				{
					_videoMutex.ReleaseMutex();
				}
				catch
				{
				}
				
				try
				{
					// Reading the video size may fail before it is known; then nothing is sent to
					// the host.
					MediaSize = _vlcControl.VideoProperties.Size;
					// The aspect ratio needs the picture's size, known from now on.
					AspectRatio = _aspectRatio;
					this.SendSourceChangeCommand (new IpCameraSourceMeta { MediaSize = MediaSize });
				}
				catch (Exception)
				{
				}
				
				played = true;
			}
		}
		
		public string AspectRatio
		{
			get
			{
				return _aspectRatio;
			}
			set
			{
				_aspectRatio = value;
				if (_vlcControl == null) return;
				// "no" stretches the region (the whole picture without one) over the window; otherwise
				// the picture keeps its own shape.
				int width = RgbSize.X - RgbPosition.X, height = RgbSize.Y - RgbPosition.Y;
				if (width <= 0 || height <= 0) { width = MediaSize.Width; height = MediaSize.Height; }
				_vlcControl.VideoProperties.AspectRatio = value == "no" ? StretchedAspectRatio(width, height) : "";
			}
		}
		
		public virtual String Url
		{
			get
			{
				return _url;
			}
		}

		public override Point RgbPosition
		{
			get
			{
				return base.RgbPosition;
			}
			set
			{
				base.RgbPosition = value;
			}
		}

		public override Point RgbSize
		{
			get
			{
				return base.RgbSize;
			}
			set
			{
				base.RgbSize = value;
			}
		}

		static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
