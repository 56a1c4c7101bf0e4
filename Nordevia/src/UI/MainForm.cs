/*
 * Shows one capture input inside a plugin form through the RGB interop class. Init opens the
 * input, plus a second handle for previews when custom preview is enabled. OnInited then shows an
 * MDI child form, hands its window to the driver and starts a timer that re-reads the signal size
 * to keep that child letterboxed. The child's Load handler starts capture on the preview handle,
 * and each frame reaches this form through a native callback and a GCHandle. It is shrunk into
 * _bmp, which GetPreviewImage encodes as PNG. Closing detaches the callback, closes both handles,
 * disposes audio and frees the GCHandle.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Nordevia.RGBEasy;
using Plugins.UI;
using BITMAPINFOHEADER = Nordevia.RGBEasy.BITMAPINFOHEADER;

namespace Nordevia.UI
{
	public class MainForm : BasePluginForm
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Fires every InputsRefreshTimeout ms, 2000, to detect a change in the incoming signal's
		/// size.
		/// </summary>
		private readonly Timer _signalCheckTmr;
		private const int InputsRefreshTimeout = 2000;

		[DllImport("user32.dll")]
		static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll")]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		/// <summary>
		/// Extended-style index and sunken-border bit that SetMdiContainerStyle toggles on the MDI
		/// client window.
		/// </summary>
		private const int GWL_EXSTYLE = (-20);
		private const int WS_EX_CLIENTEDGE = 0x00000200;
		[DllImport("user32.dll", EntryPoint = "SetWindowPos", ExactSpelling = true)]
		static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
		   int X, int Y, int cx, int cy, uint uFlags);

		/// <summary>
		/// Display handle from Init that renders into the inner form; stays zero if any opening
		/// step fails.
		/// </summary>
		private IntPtr _inputsHandle = IntPtr.Zero;
		IntPtr _hRgbdll;

		private const uint SWP_NOSIZE = 0x0001;
		private const uint SWP_NOMOVE = 0x0002;
		private const uint SWP_NOZORDER = 0x0004;
		private const uint SWP_NOACTIVATE = 0x0010;
		private const uint SWP_FRAMECHANGED = 0x0020; /* The frame changed: send WM_NCCALCSIZE */
		private const uint SWP_NOOWNERZORDER = 0x0200; /* Don't do owner Z ordering */

		/// <summary>
		/// Second handle on the same input, opened only when CustomPreview is set; while zero, the
		/// Load handler skips frame capture.
		/// </summary>
		private IntPtr _ptrCapture = IntPtr.Zero;
		/// <summary>
		/// Gives native code an IntPtr for this form as callback user data, which FrameCapturedFN
		/// turns back into the form.
		/// </summary>
		System.Runtime.InteropServices.GCHandle gcHandle;

		/// <summary>
		/// Holding the delegate in a field keeps it from being garbage-collected while the driver
		/// still holds its function pointer.
		/// </summary>
		private RGBFRAMECAPTUREDFN m_FrameCapturedFN;
		/// <summary>
		/// Latest downscaled preview; starts as a blank 1024x768 bitmap so GetPreviewImage has
		/// something to encode before the first frame.
		/// </summary>
		private Bitmap _bmp = new Bitmap(1024, 768);

		/// <summary>
		/// Throttles previews: frames arriving less than _previewTimeout ms after the last one that
		/// was processed are dropped.
		/// </summary>
		private Stopwatch _timeoutWatch = Stopwatch.StartNew();

		private string _aspectRatio;
		/// <summary>
		/// Zero-based driver index, -1 until Init runs.
		/// </summary>
		private int _inputId = -1;
		/// <summary>
		/// Assumed signal size until the first successful read from the driver.
		/// </summary>
		private uint _signalHeight = 768;
		private uint _signalWidth = 1024;

		private bool _muteAudio = false;

		private AudioCapture _audioCapture;

		private readonly Form _innerForm;

		/// <summary>
		/// Configuration flags stored as 1 or 0 because the driver calls take an int.
		/// </summary>
		private readonly int DMADirect;
		private readonly int DMADirectPreview;
		private readonly bool CustomPreview;

		private readonly int _previewWidth;
		private readonly int _previewHeight;
		private readonly int _previewTimeout;

		public bool Aspect { get; set; }

		public string AspectRatio
		{
			get { return _aspectRatio; }
			set
			{
				_aspectRatio = value;
				// Re-lays out immediately, which also re-reads the signal size.
				UpdateInnerFormLayout();
			}
		}

		public bool MuteAudio
		{
			get { return _muteAudio; }
			set
			{
				_muteAudio = value;
				RGB.AudioSetDigitalMute((uint) _inputId, (uint) (_muteAudio ? 1 : 0));
			}
		}

		public MainForm(IntPtr hRgbdll)
		{
			InitializeComponent();

			IsMdiContainer = true;

			_hRgbdll = hRgbdll;

			// MDI child that the driver draws video into; it starts at the wrapper's full size.
			_innerForm = new InnerForm();
			_innerForm.MdiParent = this;
			_innerForm.TopMost = true;
			_innerForm.Left = 0;
			_innerForm.Top = 0;
			_innerForm.Width = _controlWrapper.Width;
			_innerForm.Height = _controlWrapper.Height;

		    // Configuration is read once, so later changes need a new form.
		    DMADirect = Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.NordeviaDMADirect ? 1 : 0;
			DMADirectPreview = Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.NordeviaDMADirectPreview ? 1 : 0;
			CustomPreview = Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.NordeviaCustomPreview;

			_previewWidth = Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewWidth;
			_previewHeight = Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewHeight;
			_previewTimeout = Configuration.ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewTimeOut;


			_controlWrapper.SizeChanged += MainForm_SizeChanged;
			this.FormClosing += OnFormClosing;

			SetMdiContainerStyle();

			_signalCheckTmr = new Timer();
			_signalCheckTmr.Interval = InputsRefreshTimeout;
			_signalCheckTmr.Tick += SignalCheckTick;
			// Allocated once here and freed only in OnFormClosing.
			gcHandle = System.Runtime.InteropServices.GCHandle.Alloc(this);

			// The inner form first loads in OnInited, after Init.
			_innerForm.Load += (s, e) =>
			{
				// The callback and pixel format are set before StartCapture so the first frame
				// already arrives as 32-bit RGB and reaches FrameCapturedFN.
				if (_ptrCapture != IntPtr.Zero)
				{
					RGB.SetFrameDropping(_ptrCapture, 0);
					RGB.SetDMADirect(_ptrCapture, DMADirectPreview);
					RGB.SetPixelformat(_ptrCapture, PIXELFORMAT.PIXELFORMAT_RGB8888);
					m_FrameCapturedFN = FrameCapturedFN;
					RGB.SetFrameCapturedFn(_ptrCapture, m_FrameCapturedFN, GCHandle.ToIntPtr(gcHandle));
					RGB.StartCapture(_ptrCapture);
				}

				if (_audioCapture != null)
					_audioCapture.Start();
			};
		}

		private void OnFormClosing(object sender, FormClosingEventArgs formClosingEventArgs)
		{
			_signalCheckTmr.Stop();
			try
			{
				// Each cleanup step has its own try so one failure doesn't skip the rest.
				// Re-registering with zero user data means a late frame fails GCHandle.FromIntPtr
				// inside the callback's try and is ignored once the handle is freed.
				RGB.SetFrameCapturedFn(_ptrCapture, m_FrameCapturedFN, IntPtr.Zero);
			}
			catch (Exception)
			{
			}
			
			try
			{
				// These calls can receive zero handles when Init failed or custom preview is off;
				// any exception is swallowed.
				RGB.StopCapture(_ptrCapture);
				RGB.CloseInput(_ptrCapture);
			}
			catch { }
			try
			{
				RGB.CloseInput(_inputsHandle);
			}
			catch { }

			try
			{
				if (_audioCapture != null)
					_audioCapture.Dispose();
			}
			catch { }

			// Lets the form be collected; the callback that reads it is unregistered above.
			if (gcHandle.IsAllocated)
				gcHandle.Free();
		}

		/// <summary>
		/// Re-lays out only when the size actually changed, and passes false because the size was
		/// just read.
		/// </summary>
		private void SignalCheckTick(object sender, EventArgs e)
		{
			if (UpdateSignalProperties())
				UpdateInnerFormLayout(false);
		}

		/// <summary>
		/// Does nothing while the base form is in an error state.
		/// </summary>
		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
			if (! WasError())
			{
				UpdateInnerFormLayout();
				SetMdiContainerStyle();
			}
		}

		/// <summary>
		/// Null or "no" fills the wrapper; any other string keeps the signal's own ratio, whose
		/// text isn't parsed. Example: a 1920x1080 signal (1.78) in a 1000x1000 wrapper (1.0) is
		/// wider, so the multiplier is 1.0/1.78=0.5625, giving height 562 at top (1000-562)/2=219.
		/// </summary>
		private void UpdateInnerFormLayout(bool getNewSignalProperties = true)
		{
			if (AspectRatio == null || AspectRatio == "no")
			{
				_innerForm.Top = 0;
				_innerForm.Left = 0;
				_innerForm.Width = _controlWrapper.Width;
				_innerForm.Height = _controlWrapper.Height;
			}
			else
			{
				if (getNewSignalProperties)
					UpdateSignalProperties();

				var signalAspectRatio = _signalWidth/(double) _signalHeight;
				var controlAspectRatio = _controlWrapper.Width/(double) _controlWrapper.Height;
				if (signalAspectRatio > controlAspectRatio)
				{
					var multiplier = controlAspectRatio/signalAspectRatio;

					_innerForm.Width = _controlWrapper.Width;
					var newHeight = (int) (_controlWrapper.Height*multiplier);
					_innerForm.Left = 0;
					_innerForm.Top = (_controlWrapper.Height - newHeight) / 2;
					_innerForm.Height = newHeight;
				}
				else
				{
					var multiplier = signalAspectRatio / controlAspectRatio;

					_innerForm.Height = _controlWrapper.Height;
					var newWidth = (int) (_controlWrapper.Width*multiplier);
					_innerForm.Top = 0;
					_innerForm.Left = (_controlWrapper.Width - newWidth) / 2;
					_innerForm.Width = newWidth;
				}
			}
		}

		/// <summary>
		/// Reads from the display handle. It returns true only when both reads succeed and the size
		/// differs; a failed read keeps the previous size and returns false.
		/// </summary>
		private bool UpdateSignalProperties()
		{
			try
			{
				RGBERROR error;
				uint height;
				uint width = 0;
				if ((error = RGB.GetCaptureHeight(_inputsHandle, out height)) != RGBERROR.RGBERROR_NOERROR)
					return false;
				if ((error = RGB.GetCaptureWidth(_inputsHandle, ref width)) != RGBERROR.RGBERROR_NOERROR)
					return false;
				if (height != _signalHeight || width != _signalWidth)
				{
					_signalHeight = height;
					_signalWidth = width;
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				Error(string.Empty, ex);
				return false;
			}
		}

		/// <summary>
		/// The driver's error result is ignored; only an exception yields 0.
		/// </summary>
		public int GetInputsNumber()
		{
			try
			{
				uint numberOfInputs;
				RGB.GetNumberOfInputs(out numberOfInputs);
				return (int) numberOfInputs;
			}
			catch (Exception ex)
			{
				Error(string.Empty, ex);
				return 0;
			}
		}

		/// <summary>
		/// Places the video region by adding the child's offset to the form's own Left and Top, so
		/// letterbox bars are excluded.
		/// </summary>
		public global::Visualization.SourceDescription GetSourceDescription()
		{
			return new global::Visualization.SourceDescription
				{
					Size = new Size(_innerForm.Width, _innerForm.Height),
					XYPosition = new Point(Left + _innerForm.Left, Top + _innerForm.Top)
				};
		}

		/// <summary>
		/// Encodes a copy of the current preview as PNG and returns null on any failure.
		/// </summary>
		public byte[] GetPreviewImage()
		{
			try
			{
				using (var img = new Bitmap(_bmp))
				{
					using (var memoryStream = new MemoryStream())
					{
						img.Save(memoryStream, ImageFormat.Png);
						return (memoryStream.ToArray());
					}
				}
			}
			catch (Exception ex)
			{
				return null;
			}

		}

		/// <summary>
		/// The metadata input number is one-based and becomes a zero-based driver index. Every
		/// early return on a driver error leaves _inputsHandle zero, and base.Init still runs from
		/// finally.
		/// </summary>
		public override void Init(Interfaces.ISourceMeta source)
		{
			try
			{
				_aspectRatio = source.AspectRatio;
				_inputId = ((NordeviaSourceMeta) source).InputId - 1;
				_muteAudio = ((NordeviaSourceMeta)source).Mute;

				IntPtr ptrInputHandle;
				var error = RGB.OpenInput((uint) _inputId, out ptrInputHandle);
				if (error != RGBERROR.RGBERROR_NOERROR)
				{
					
					return;
				}
				error = RGB.SetDMADirect(ptrInputHandle, DMADirect);
				if (error != RGBERROR.RGBERROR_NOERROR)
				{
					return;
				}
				if (CustomPreview)
				{
					// Opens the same input a second time purely for frame capture, so previews
					// don't disturb the display handle.
					error = RGB.OpenInput((uint) _inputId, out _ptrCapture);
					if (error != RGBERROR.RGBERROR_NOERROR)
					{
						return;
					}
				}

				// A mute failure is not treated as fatal; setup continues.
				error = RGB.AudioSetDigitalMute((uint)_inputId, (uint)(_muteAudio ? 1 : 0));
				if (error != RGBERROR.RGBERROR_NOERROR)
				{
					
				}
				// Stored only after the open and DMA steps succeeded.
				_inputsHandle = ptrInputHandle;

				// Audio capture is created only for inputs that support it and is started in the
				// inner form's Load handler.
				if (AudioCapture.IsAudioSupported((uint) _inputId))
					_audioCapture = AudioCapture.Instance((uint) _inputId);
			}
			catch (Exception ex)
			{
				Error(string.Empty, ex);
			}
			finally
			{
				base.Init(source);
			}
		}

		protected override Plugins.SourceCreation.SourceCreator CreateSourceCreator()
		{
			return new Nordevia.SourceCreation.NordeviaSourceCreator();
		}

		/// <summary>
		/// Showing the child fires its Load handler, which starts preview capture. Bringing the MDI
		/// client to the front puts the child above other controls before the driver is given its
		/// window.
		/// </summary>
		protected override void OnInited(string pathToDownloadedFile)
		{
			try
			{
				_innerForm.Show();
				var container = Controls.OfType<MdiClient>().First();
				container.BringToFront();
				RGB.SetWindow(_inputsHandle, _innerForm.Handle);

				UpdateInnerFormLayout(true);
				_signalCheckTmr.Start();

				base.OnInited(pathToDownloadedFile);
			}
			catch (Exception ex)
			{
				Error("Error in initing nordevia.", ex);
			}
		}

		/// <summary>
		/// Acts on the first MdiClient found, adding or removing the sunken edge, undocking it and
		/// giving it the wrapper's bounds; returns false when there is no MDI client.
		/// </summary>
		public bool SetMdiContainerStyle(bool show = false)
		{
			foreach (Control child in Controls)
			{
				if (child is MdiClient)
				{
					var lStyle = GetWindowLong(child.Handle, GWL_EXSTYLE);
					if (show)
					{
						lStyle |= WS_EX_CLIENTEDGE;
					}
					else
					{
						lStyle &= ~WS_EX_CLIENTEDGE;
					}
					SetWindowLong(child.Handle, GWL_EXSTYLE, lStyle);

					child.Dock = DockStyle.None;
					child.Size = _controlWrapper.Size;
					child.Location = _controlWrapper.Location;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Signature used to marshal a frame onto the UI thread through Invoke.
		/// </summary>
		private delegate void FrameCapturedDelegate(IntPtr hRGB, IntPtr bitmapInfo, IntPtr bitmapBits);

		/// <summary>
		/// Runs on the driver's thread. Invoke blocks until FrameCaptured finishes on the UI
		/// thread, and the stopwatch restarts only after that succeeds, so a failed attempt doesn't
		/// delay the next frame.
		/// </summary>
		public void FrameCapturedFN(IntPtr window, IntPtr capture, IntPtr bitmapInfo, IntPtr bitmapBits, IntPtr userData)
		{
			if (_timeoutWatch.ElapsedMilliseconds < _previewTimeout)
				return;

			try
			{
			    var gch = GCHandle.FromIntPtr(userData);
				var form = (MainForm) gch.Target;
				form.Invoke(new FrameCapturedDelegate(form.FrameCaptured), capture, bitmapInfo, bitmapBits);
				_timeoutWatch.Reset();
				_timeoutWatch.Start();
			}
			catch (Exception ex)
			{

			}
		}

		/// <summary>
		/// Wraps the native pixels without copying, using a stride of biSizeImage divided by the
		/// row count; Abs handles the negative height of top-down bitmaps. The image is shrunk to
		/// fit the preview box and never enlarged: 1920x1080 into 320x240 gives a multiplier of
		/// max(6, 4.5)=6, so 320x180.
		/// </summary>
		unsafe void FrameCaptured(IntPtr hRGB, IntPtr bitmapInfo, IntPtr bitmapBits)
		{
			try
			{
				int pWidth;
				int pHeight = 0;
				uint imageSize;
				BITMAPINFOHEADER* pbmpInfo = (BITMAPINFOHEADER*) bitmapInfo;
				pWidth = pbmpInfo->biWidth;
				pHeight = pbmpInfo->biHeight;
				imageSize = pbmpInfo->biSizeImage;
				using (var bmpPostData = new Bitmap(Math.Abs(pWidth),
					Math.Abs(pHeight),
					(int) imageSize/Math.Abs(pHeight),
					PixelFormat.Format32bppRgb, bitmapBits))
				{
					var multiplier = Math.Max(bmpPostData.Width/(double)_previewWidth, bmpPostData.Height/(double) _previewHeight);
					if (multiplier < 1)
						multiplier = 1;
					if (_bmp != null)
						_bmp.Dispose();
					// Drawing into a new bitmap copies the pixels before the wrapper over the
					// driver's buffer is disposed.
					_bmp = new Bitmap(bmpPostData, (int) (bmpPostData.Width/multiplier), (int) (bmpPostData.Height/multiplier));
				}
			}
			catch (Exception ex)
			{ }
		}

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.ControlBox = false;
			this.Name = "MainForm";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
