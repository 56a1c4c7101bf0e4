/*
 * Wraps the native video wall library so the program can list capture inputs, show a chosen input
 * inside a window and grab small preview images. CallApiFunc must run first: it switches the
 * desktop to dynamic XY allocation, queries the stream count, caches one VIDEOWALL_STREAM_CONFIG
 * per stream in both a managed array and an unmanaged buffer, and creates the preview surface.
 * Inputs are then addressed by their position in that cached array, the order ID, which GetInputs,
 * StreamStatus, GetFormat, ConnectForm and OnDisable index directly. ConnectForm and OnDisable
 * share a map from window handle to input ID, so a stream stays open while another recorded window
 * still uses its input. Close releases the preview surface and the library once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Configuration;

namespace Matrox.MatroxAPIInterop
{
	public class MatroxApi : IMatroxApi
	{
        #region Video Wall DLL Imports
		/// <summary>
		/// Flag, attribute and status values exchanged with mtxvwd.dll; of these, the methods below
		/// name only DESKTOP_ALLOCATE_DYNAMIC_XY, INPUT_STREAM_PREVIEW, INPUT_STREAM_RGB,
		/// INPUT_STREAM_YUV and the STATUS_STREAM_ACTIVE, AVAILABLE and AUTHORIZED bits.
		/// </summary>
		const int DESKTOP_RENDER_DESKTOP = 1;
		const uint DESKTOP_RENDER_GRAPHIC = 2;
		const uint DESKTOP_RENDER_COLORKEY = 4;
		const uint DESKTOP_RENDER_OVERLAY = 4;
		const uint DESKTOP_RENDER_OVERLAY_16 = 16;
		const uint DESKTOP_RENDER_OVERLAY_32 = 32;
		const uint DESKTOP_RENDER_OVERLAY_DOUBLE = 64;
		const uint DESKTOP_RENDER_OVERLAY_TRIPLE = 128;
		const uint DESKTOP_RENDER_OVERLAY_COLORFILL = 256;
		const uint DESKTOP_RENDER_OVERLAY_INDEPENDENT = 512;
		const uint DESKTOP_ALLOCATE_DYNAMIC = 2147483648;
		const uint DESKTOP_ALLOCATE_DYNAMIC_16MB = 16777216;
		const uint DESKTOP_ALLOCATE_DYNAMIC_32MB = 33554432;
		const uint DESKTOP_ALLOCATE_DYNAMIC_48MB = 67108864;
		const uint DESKTOP_ALLOCATE_STATIC_XY = 1024;
		const uint DESKTOP_ALLOCATE_DYNAMIC_XY = 2048;
		const uint MAX_SERIAL_NUMBER_LENGTH = 17;
		const uint INPUT_FPGA_TYPE_PPX_RGB4 = 1;
		const uint INPUT_FPGA_TYPE_PPX_VID8 = 2;
		const uint INPUT_FPGA_TYPE_VPX_RGB4 = 3;
		const uint INPUT_FPGA_TYPE_VPX_VID8 = 4;
		const uint INPUT_FPGA_TYPE_PPX_DVI4 = 5;
		const uint INPUT_FPGA_TYPE_LPX_RGB1 = 6;
		const uint INPUT_FPGA_TYPE_LPX_VID4 = 7;
		const uint INPUT_FPGA_TYPE_IP_LINK = 8;
		const uint INPUT_FPGA_TYPE_MPX_INOUT = 9;
		const uint INPUT_FPGA_TYPE_MPX_VID8 = 10;
		const uint INPUT_FPGA_TYPE_MPX_SDI = 11;
		const uint INPUT_IP_MODE_CIF = 2178;
		const uint INPUT_IP_MODE_D1 = 2180;
		const uint INPUT_IP_MODE_MP = 2184;
		const uint INPUT_IP_MODE_DYNAMIC = 2186;
		const uint INPUT_STREAM_FIELD = 1;
		const uint INPUT_STREAM_FRAME = 2;
		const uint INPUT_STREAM_NO_CAPTURING = 16;
		const uint INPUT_STREAM_NO_TRANSFERRING = 32;
		const uint INPUT_STREAM_PREVIEW = 64;
		/// <summary>
		/// Combines two flags: 16 | 32 gives 48, one of the two formats ConnectForm accepts.
		/// </summary>
		const uint INPUT_STREAM_YUV = (INPUT_STREAM_NO_CAPTURING | INPUT_STREAM_NO_TRANSFERRING);
		const uint INPUT_STREAM_RGB = 192;
		const uint INPUT_STREAM_IP = 768; // Stream from IP (Network) board
		const uint CAPS_PRESCALE_X = 256;
		const uint CAPS_PRESCALE_Y = 512;
		const uint CAPS_COLORDECIMATION = 1024;
		const uint CAPS_FRAMEDECIMATION = 2048;
		const uint CAPS_PRIORITY = 4096;
		const uint CAPS_CROPPING = 8192;
		const uint CAPS_NO_RENDERING = 16384;
		const uint CAPS_REGION = 65536;
		const uint CAPS_CAPTURE_XY = 1048576;
		const uint CAPS_ROTATE_90 = 2097152;
		const uint CAPS_ROTATE_180 = 4194304;
		const uint CAPS_ROTATE_270 = 8388608;
		const uint CAPS_PROCAMP_BRIGHTNESS = 65536;
		const uint CAPS_PROCAMP_CONTRAST = 131072;
		const uint CAPS_PROCAMP_HUE = 262144;
		const uint CAPS_PROCAMP_SATURATION = 524288;
		const uint CAPS_FILTER_BOB = 16777216;
		const uint CAPS_FILTER_WEAVE = 33554432;
		const uint CAPS_FILTER_SINGLE_FIELD = 67108864;
		const uint CAPS_FILTER_ADAPTIVE = 134217728;
		const uint CAPS_FILTER_TOP_FIELD = 1;
		const uint CAPS_FILTER_BOTTOM_FIELD = 2;
		/// <summary>
		/// Single-field filtering with a field bit added: 67108864 | 1 = 67108865 here and 67108864
		/// | 2 = 67108866 below.
		/// </summary>
		const uint CAPS_FILTER_SINGLE_FIELD_TOP = (CAPS_FILTER_SINGLE_FIELD | CAPS_FILTER_TOP_FIELD);
		const uint CAPS_FILTER_SINGLE_FIELD_BOTTOM = (CAPS_FILTER_SINGLE_FIELD | CAPS_FILTER_BOTTOM_FIELD);
		const uint _STREAM_FORMAT_RGB16 = 16; // RGB 16 Bits-Per-Pixel (RGB565)
		const uint _STREAM_FORMAT_RGB32 = 32; // RGB 32 Bits-Per-Pixel, with upper 8 bits as "don't care" (0RGB8888)
		const uint _STREAM_FORMAT_FOURCC_YUY2 = 0x32595559; // YUV 4:2:2 16 Bits-Per-Pixel (Y8-U8-Y8-V8)
		const uint _STREAM_FORMAT_FOURCC_UYVY = 0x59565955; // YUV 4:2:2 16 Bits-Per-Pixel (U8-Y8-V8-Y8)
		const uint STATUS_STREAM_ACTIVE = 0x00000001; // Stream is active
		const uint STATUS_STREAM_AUTO_DETECTED = 0x00000010; // Stream automatically detected the new input
		const uint STATUS_STREAM_AVAILABLE = 0x80000000; // Stream is valid and available
		const uint STATUS_STREAM_AUTHORIZED = 0x40000000; // VWAPI authorized user
		const uint STATUS_STREAM_ALLOCATION_ERROR = 0x00010000; // Stream allocation error - Max #streams exceeded
		const uint STATUS_STREAM_CAMERA_ACTIVE = 0x00000400; // This stream is properly configured to use the port camera link.
		const uint STREAM_BOARD_ID = 0x00000001;
		const uint STREAM_INPUT_ID = 0x00000002;
		const uint STREAM_INPUT_FLAGS = 0x00000003;
		const uint STREAM_WIDTH = 0x00000004;
		const uint STREAM_HEIGHT = 0x00000005;
		const uint STREAM_FORMAT = 0x00000006;
		const uint STREAM_REFRESH_RATE = 0x00000007;
		const uint STREAM_OUTPUT_CAPS = 0x00000008;
		const uint STREAM_PRESCALE_X = 0x00000009;
		const uint STREAM_PRESCALE_Y = 0x0000000A;
		const uint STREAM_FRAME_DECIMATION = 0x0000000B;
		const uint STREAM_FILTERING = 0x0000000C;
		const uint STREAM_PROCAMPS = 0x0000000D;
		const uint STREAM_BRIGHTNESS = 0x0000000E;
		const uint STREAM_CONTRAST = 0x0000000F;
		const uint STREAM_HUE = 0x00000010;
		const uint STREAM_SATURATION = 0x00000011;
		const uint STREAM_PRIORITY = 0x00000012;
		const uint STREAM_CROPPING = 0x00000013;
		const uint STREAM_DATA_RATE = 0x00000014;
		const uint STREAM_REGION = 0x00000015;
		const uint STREAM_STATUS = 0x00000016;
		const uint STREAM_CONNECTION_TYPE = 0x00000017;
		const uint STREAM_CONNECTION_INACTIVE = 0x00000000;
		const uint STREAM_CONNECTION_COMPOSITE = 0x00000001;
		const uint STREAM_CONNECTION_SVIDEO = 0x00000002;
		const uint STREAM_CONNECTION_COMPONENT = 0x00000003;
		const uint STREAM_CONNECTION_VGA = 0x00000004;
		const uint STREAM_CONNECTION_DVI_HDMI = 0x00000005;
		const uint STREAM_CONNECTION_SDI = 0x00000006;
		const uint DEFAULT_EDID_ANALOG = 0x00000001;
		const uint DEFAULT_EDID_DIGITAL = 0x00000002;
		const uint RGB_STREAM_MIN_PHASE_ADJUST = 0x00000000; // Minimum phase value
		const uint RGB_STREAM_MAX_PHASE_ADJUST = 0x0000001F;	// Maximum phase value
		const uint RGB_STREAM_MIN_PLL_DIV = 0x000000DD; // Minimum pixel clock in pixel per second
		const uint RGB_STREAM_MAX_PLL_DIV = 0x00000FFF;	// Maximum pixel clock in pixel per second
		const uint RGB_STREAM_MIN_COLOR_CONTRAST = 0x00000000;	// Minimum contrast value
		const uint RGB_STREAM_MAX_COLOR_CONTRAST = 0X000000FF;	//Maximum contrast value
		const uint RGB_STREAM_MIN_COLOR_BRIGHTNESS = 0x00000000;	// Minimum brightness value
		const uint RGB_STREAM_MAX_COLOR_BRIGHTNESS = 0X0000007F;	//Maximum brightness value
		const uint VIDEO_STREAM_CHROMA_COMB_FILTER_NONE = 0;
		const uint VIDEO_STREAM_CHROMA_COMB_FILTER = 1;
		const uint VIDEO_STREAM_CHROMA_COMB_FILTER_ADAPTIVE = 2;
		const uint VIDEO_STREAM_CHROMA_NOTCH_FILTER_NONE = 0;
		const uint VIDEO_STREAM_CHROMA_NOTCH_FILTER_1 = 1;
		const uint VIDEO_STREAM_CHROMA_NOTCH_FILTER_2 = 2;
		const uint VIDEO_STREAM_CHROMA_NOTCH_FILTER_3 = 3;
		const uint VIDEOWALL_CAMERA_EVENT_ATTACH_DONE = 1;
		const uint VIDEOWALL_CAMERA_EVENT_DETACH_DONE = 2;
		const uint VIDEOWALL_CAMERA_EVENT_ATTACH_FAILED = 4;
		const uint VIDEOWALL_CAMERA_EVENT_DETACH_FAILED = 5;
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Unmanaged block holding _streams_count stream configurations back to back; QueryStreams
        /// fills it, RefreshInputsInfo replaces it, and ConnectForm writes single slots of it
        /// before SetStream.
        /// </summary>
        IntPtr pointerToStreamConfigArray;
		/// <summary>
		/// Unmanaged copy of the desktop structure, allocated in CallApiFunc and shared by
		/// GetDesktop and SetDesktop.
		/// </summary>
		IntPtr ptrToVideoWallDesktop;
		
		/// <summary>
		/// Control whose thread GetFormat and StreamStatus move onto through Invoke when they are
		/// called from another thread.
		/// </summary>
		private System.Windows.Forms.Control _invokeDispatcher;		
		//provides same data as _videowall_streams[i].Status
		private VIDEOWALL_STREAM_CONFIG[] _videowall_stream_config;
		
		/// <summary>
		/// Stream count reported by QueryStreams in CallApiFunc; RefreshInputsInfo reads back this
		/// many entries without asking again.
		/// </summary>
		private int _streams_count;
		/// <summary>
		/// Native video wall entry points. Where callers check a result, a value of 1 counts as
		/// success; OpenStream's result is only tested for being non-zero.
		/// </summary>
		[DllImport("mtxvwd.dll")]
        public static extern ulong GetInputBoards(IntPtr videowall_input_board_info);
        [DllImport("mtxvwd.dll")]
        public static extern int QueryStreams(IntPtr ptr);
        [DllImport("mtxvwd.dll")]
        public static extern uint OpenStream(uint dwBoardID, uint dwInputID, uint dwSubInput);
        [DllImport("mtxvwd.dll")]
        public static extern int AttachStream(uint dwStreamID, IntPtr hWnd);
        [DllImport("mtxvwd.dll")]
        public static extern int SetStream(uint dwStreamID, IntPtr videowall_stream_config);
        [DllImport("mtxvwd.dll")]
        public static extern ulong GetDesktop(IntPtr videowall_desktop);
        [DllImport("mtxvwd.dll")]
        public static extern ulong SetDesktop(IntPtr videowall_desktop);
        [DllImport("mtxvwd.dll")]
        public static extern ulong CloseStream(ulong dwStreamID);
        [DllImport("mtxvwd.dll")]
        public static extern ulong DetachStream(ulong dwStreamID, IntPtr hWnd);
        [DllImport("mtxvwd.dll")]
        public static extern ulong FreeVWAPI();
        [DllImport("mtxvwd.dll")]
        public static extern ulong GetStreamAttribute(ulong dwStreamID, ulong dwAttributeType, IntPtr pAttributeData);
        [DllImport("mtxvwd.dll")]
        public static extern int CreatePreviewSurface(IntPtr pWidth, IntPtr pHeight);
        [DllImport("mtxvwd.dll")]
        public static extern int ReleasePreviewSurface();
        [DllImport("mtxvwd.dll")]
        public static extern int LockPreviewSurface(uint streamID, IntPtr pSurface);
        [DllImport("mtxvwd.dll")]
        public static extern int UnlockPreviewSurface(uint streamID);
        [DllImport("mtxvwd.dll")]
        public static extern int LockPreviewSurfaceCount(uint streamID);
		
		#endregion        
        /// <summary>
        /// Preview surface size as granted by CreatePreviewSurface; both stay 0 if creation fails
        /// or throws.
        /// </summary>
        int _surfaceWidth = 0;
        int _surfaceHeight = 0;
		IntPtr _surfacePtr = IntPtr.Zero;		
		/// <summary>
		/// Lets Close run its release calls at most once.
		/// </summary>
		bool _closed = false;
		/// <summary>
		/// Window handle mapped to the input ID shown in it; filled by ConnectForm on success,
		/// checked and pruned by OnDisable.
		/// </summary>
		readonly Dictionary<int, uint> _formHandleToInputId = new Dictionary<int, uint>();
		/// <summary>
		/// Desktop settings read in CallApiFunc; its dwColorKey feeds GetMatroxColor and is zero
		/// before that call.
		/// </summary>
		VIDEOWALL_DESKTOP _videowall_desktop = default(VIDEOWALL_DESKTOP);

		public MatroxApi(Control invokeDispatcher)
		{
			_invokeDispatcher = invokeDispatcher;
		}
		/// <summary>
		/// Re-queries the driver, then builds one Input per cached stream in cache order; OrderID
		/// is the position that later calls take as their order ID.
		/// </summary>
		public List<Input> GetInputs()
		{
			RefreshInputsInfo();
			var inputs = new List<Input>();
			var orderId = 0;
			foreach (VIDEOWALL_STREAM_CONFIG item in _videowall_stream_config)
			{
				// Available is true only when the stream's status has the authorized, available
				// and active bits all set.
				inputs.Add(
					new Input
					{
						ID = (int)item.dwInputID,
						Width = item.dwWidth,
						Height = item.dwHeight,
						Available = StreamStatus((uint) orderId),
						OrderID = orderId
					});
				orderId++;
			}
			return inputs;
		}

		/// <summary>
		/// Needs CallApiFunc first: the new buffer is sized from the current cached array, which is
		/// null before then, and the count read back is the one fixed there.
		/// </summary>
		public void RefreshInputsInfo()
		{
			// The driver fills the buffer in place. Structures are then read back one after
			// another, each Marshal.SizeOf(VIDEOWALL_STREAM_CONFIG) bytes apart. The previous
			// buffer is freed first.
			Marshal.FreeHGlobal(pointerToStreamConfigArray);
			// The new buffer starts as a copy of the cached configurations, so each slot holds the
			// previous values when QueryStreams is called.
			pointerToStreamConfigArray = MarshalToPointerVideoWallStreamConfigArray(_videowall_stream_config);
			QueryStreams(pointerToStreamConfigArray);
			// Reading back into a fresh array keeps GetInputs and the status checks on what the
			// driver just reported.
			_videowall_stream_config = new VIDEOWALL_STREAM_CONFIG[_streams_count];
			for (int i = 0; i < _streams_count; i++)
			{
				_videowall_stream_config[i] = (VIDEOWALL_STREAM_CONFIG)Marshal.PtrToStructure(IntPtr.Add(pointerToStreamConfigArray, i * Marshal.SizeOf(typeof(VIDEOWALL_STREAM_CONFIG))), typeof(VIDEOWALL_STREAM_CONFIG));
			}
		}

		/// <summary>
		/// One-time setup the other methods depend on: configures the desktop, caches every
		/// stream's configuration and creates the preview surface.
		/// </summary>
		public void CallApiFunc()
		{
			ptrToVideoWallDesktop = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(VIDEOWALL_DESKTOP)));
			GetDesktop(ptrToVideoWallDesktop);
			_videowall_desktop = MarshalToStructureVideoWallDesktop(ptrToVideoWallDesktop);
			// Overwrites all desktop flags with dynamic XY allocation before the structure is
			// copied back and applied through SetDesktop.
			_videowall_desktop.dwFlags = DESKTOP_ALLOCATE_DYNAMIC_XY;
			WriteToVideoWallDesktop(_videowall_desktop);
			SetDesktop(ptrToVideoWallDesktop);

			//Get number of streams
			_streams_count = QueryStreams(IntPtr.Zero);
			_videowall_stream_config = new VIDEOWALL_STREAM_CONFIG[_streams_count];
			//get an array of structure of video wall streams
			pointerToStreamConfigArray = MarshalToPointerVideoWallStreamConfigArray(_videowall_stream_config);
			
			// Second call with a real buffer: the driver writes into its _streams_count slots,
			// which the loop then copies back one structure size apart.
			QueryStreams(pointerToStreamConfigArray);
			_videowall_stream_config = new VIDEOWALL_STREAM_CONFIG[_streams_count];
			for (int i = 0; i < _streams_count; i++)
			{
				_videowall_stream_config[i] = (VIDEOWALL_STREAM_CONFIG)Marshal.PtrToStructure(IntPtr.Add(pointerToStreamConfigArray, i * Marshal.SizeOf(typeof(VIDEOWALL_STREAM_CONFIG))), typeof(VIDEOWALL_STREAM_CONFIG));
			}
			try{
			// The requested preview size comes from configuration; it is passed by pointer and
			// read back from the same pointers after creation.
			var previewSize = new Size(ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewWidth,
				ConfigurationManager.Instance.Configuration.Plugins.Videowall.PreviewHeight);
			// Each 4-byte block holds one Int32 that the native call reads and may update.
			IntPtr ptr_w = Marshal.AllocHGlobal(4);
			IntPtr ptr_h = Marshal.AllocHGlobal(4);
			Marshal.WriteInt32(ptr_w, previewSize.Width);
			Marshal.WriteInt32(ptr_h, previewSize.Height);

			var res = CreatePreviewSurface(ptr_w, ptr_h);
			// Only a result of 1 adopts the reported size; otherwise the surface stays 0 by 0 and
			// GetPreviews expects a zero-byte frame.
			if (res == 1)
			{
				_surfaceWidth = Marshal.ReadInt32(ptr_w);
				_surfaceHeight = Marshal.ReadInt32(ptr_h);
			}
			}catch (Exception ex)
			{
			    // Failures here only leave the surface size at 0; the desktop and stream setup
			    // above has already completed.
			    logger.ErrorException("Error initing getting matrox previews.", ex);
			}
		}
		/// <summary>
		/// Idempotent: the first call releases the preview surface and then the library; later
		/// calls do nothing.
		/// </summary>
		public void Close()
		{
			if (!_closed)
			{
				ReleasePreviewSurface();
				FreeVWAPI();
				_closed = true;
			}
		}

		/// <summary>
		/// Copies the managed desktop structure over the unmanaged block so SetDesktop sees the
		/// changed flags.
		/// </summary>
		private void WriteToVideoWallDesktop(VIDEOWALL_DESKTOP desktop)
		{
			Marshal.StructureToPtr(desktop, ptrToVideoWallDesktop, false);
		}
		/// <summary>
		/// The color key's low byte becomes red, the next green and the third blue; for example
		/// 0x00FF8010 gives red 16, green 128, blue 255. The top byte is ignored.
		/// </summary>
		public Color GetMatroxColor()
		{
			return Color.FromArgb((int)(_videowall_desktop.dwColorKey & 0xFF), (int)((_videowall_desktop.dwColorKey & 0x00FF00) >> 8), 
				(int)((_videowall_desktop.dwColorKey & 0xFF0000) >> 16));
		}
		VIDEOWALL_DESKTOP MarshalToStructureVideoWallDesktop(IntPtr ptrToVideoWallDesktop)
		{
			return (VIDEOWALL_DESKTOP)Marshal.PtrToStructure(ptrToVideoWallDesktop, typeof(VIDEOWALL_DESKTOP));
		}

		public void InitializeInputID()
		{
			 
		}

		/// <summary>
		/// Returns the cached format of the stream at position orderInputID; an out-of-range index
		/// throws IndexOutOfRangeException.
		/// </summary>
		public void GetFormat(uint orderInputID, ref uint streamFormat)
		{
			if (_invokeDispatcher.InvokeRequired)
			{
				// A lambda cannot capture a ref parameter, so the off-thread path re-enters this
				// method on the dispatcher thread with a local and copies the value out after the
				// synchronous Invoke returns.
				uint helper = 0;
			    _invokeDispatcher.Invoke(new Action(() => GetFormat(orderInputID, ref helper)));
                streamFormat = helper;
			}
			else
			{
				streamFormat = _videowall_stream_config[orderInputID].dwFormat;
			}
		}
		/// <summary>
		/// Works from the cached status only, so the result is as fresh as the last CallApiFunc or
		/// RefreshInputsInfo.
		/// </summary>
		public bool StreamStatus(uint orderInputID)
		{
			bool returnValue = false;

			if (_invokeDispatcher.InvokeRequired)
			{
			    // Invoke blocks until the lambda has run, so returnValue is already set when it is
			    // returned.
			    _invokeDispatcher.Invoke(new Action(() => returnValue = StreamStatus(orderInputID)));
				return returnValue;
			}
			else
			{
				var authorize = (_videowall_stream_config[orderInputID].dwStatus & STATUS_STREAM_AUTHORIZED) != 0;
				var available = (_videowall_stream_config[orderInputID].dwStatus & STATUS_STREAM_AVAILABLE) != 0;
				var active = (_videowall_stream_config[orderInputID].dwStatus & STATUS_STREAM_ACTIVE) != 0;
				// All three bits must be set: status 0xC0000001 gives true, while 0x80000001 lacks
				// the authorized bit and gives false.
				returnValue = authorize && available && active;
				return returnValue;
			}
		}

		/// <summary>
		/// Attaches the input at position orderInputId to the window with handle formHandle and
		/// switches its stream to preview mode. connectionSuccess becomes true only when status,
		/// format, open, attach and SetStream all succeed. The cached stream ID is returned whether
		/// or not that happens; 0 is returned only after an exception.
		/// </summary>
		public uint ConnectForm(uint orderInputId /* 0,1,2.. n*/, int formHandle, out bool connectionSuccess)
		{
			connectionSuccess = false;
			try
			{
				uint streamFormat = 0;
				GetFormat(orderInputId, ref streamFormat);

				// Takes a copy of the cached entry.
				VIDEOWALL_STREAM_CONFIG streamConfig = _videowall_stream_config[orderInputId];
				// The preview flag goes on the copy only; the cached array entry keeps its
				// original flags.
				streamConfig.dwInputFlags |= INPUT_STREAM_PREVIEW;
				// Only streams that pass StreamStatus and report format 192 (RGB) or 48 (YUV) are
				// opened.
				if (StreamStatus(orderInputId) && (streamFormat == INPUT_STREAM_RGB || streamFormat == INPUT_STREAM_YUV))
				{
					
					var streamId = OpenStream(streamConfig.dwBoardID, streamConfig.dwInputID, 0);
					if (streamId != 0)
					{
						// Attach and the later SetStream use the stream ID from the cached
						// configuration, not the value OpenStream returned.
						var attachStatus = AttachStream(streamConfig.dwStreamID, (IntPtr)formHandle);
						if (attachStatus == 1)
						{
							// Points at this input's slot in the config buffer: orderInputId times
							// the structure size past its start. The copy with the preview flag is
							// written into it first.
							var slot = IntPtr.Add(pointerToStreamConfigArray, Marshal.SizeOf(typeof(VIDEOWALL_STREAM_CONFIG)) * (int)orderInputId);
							Marshal.StructureToPtr(streamConfig, slot, false);
							// SetStream receives the slot pointer, so it reads the configuration
							// with the preview flag set.
							var hr = SetStream(streamConfig.dwStreamID, slot);
							if (hr == 1)
							{
								connectionSuccess = true;
								// Recorded only on success, so OnDisable's keep-open check counts
								// only windows whose connection completed.
								_formHandleToInputId[formHandle] =  streamConfig.dwInputID;
							}
						}
					}
				}
				return streamConfig.dwStreamID;
			}
			catch (Exception ex)
			{
                logger.ErrorException("", ex);
				connectionSuccess = false;
				return 0;
			}

		}
        
		/// <summary>
		/// The stream is always detached from hWnd and the mapping removed. The stream is closed
		/// only when no other window is still recorded for the same input. The result is always
		/// 0, and exceptions are only logged.
		/// </summary>
		public int OnDisable(uint orderInputId, System.IntPtr hWnd)
		{
			try
			{
				var selectedStream = _videowall_stream_config[orderInputId];
				{
					DetachStream(selectedStream.dwStreamID, hWnd);
				    // The check runs before this window's own entry is removed, hence the key
				    // exclusion. Example: handles 100 and 200 both map to input 5; disabling 100
				    // finds 200 and leaves the stream open, then disabling 200 finds none and
				    // closes it.
				    if (!_formHandleToInputId.Any(f => f.Key != (int)hWnd && f.Value == selectedStream.dwInputID))
				    {
                        CloseStream(selectedStream.dwStreamID);
				    }
				    // Removing a handle that was never recorded does nothing.
				    _formHandleToInputId.Remove((int)hWnd);
				}
			}
			catch (Exception ex)
			{
                logger.ErrorException("", ex);
			}
			return 0;
		}
		

		/// <summary>
		/// Converts an array of type VIDEOWALL_STREAM_CONFIG[] to an IntPtr array 
		/// </summary>
		/// <param name="arr">The array pointed to.</param>
		/// <returns>Pointer to an array of type VIDEOWALL_STREAM_CONFIG.</returns>
		private IntPtr MarshalToPointerVideoWallStreamConfigArray(VIDEOWALL_STREAM_CONFIG[] arr)
		{
			// Each slot of the block, at a stride of the structure size, receives a copy of one
			// element. An empty array gives a zero-length block.
			int size = Marshal.SizeOf(typeof(VIDEOWALL_STREAM_CONFIG));
			// The caller owns the returned block and must release it with Marshal.FreeHGlobal;
			// RefreshInputsInfo does so for the previous buffer.
			IntPtr p = Marshal.AllocHGlobal(size * arr.Length);
			for (int i = 0; i < arr.Length; i++) //copies structure to memory
			{
				Marshal.StructureToPtr(arr[i], IntPtr.Add(p, i * size), false); //copies structure into its slot
			}
			return p;
		}

		private void MarshalToStructVideoWallStreamConfigArray(IntPtr ptr)
		{

		}

		/// <summary>
		/// Allocates a block the marshalled size of data and copies it in; the caller frees the
		/// block.
		/// </summary>
		private IntPtr MarshalToPointer(object data)
		{
			IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(data));
			Marshal.StructureToPtr(data, p, fDeleteOld: false);
			return p;
		}
		/// <summary>
		/// Reads a structure of type t from buf into a new boxed object.
		/// </summary>
		private object MarshalToStruct(IntPtr buf, Type t)
		{
			return Marshal.PtrToStructure(buf, t);
		}



		/// <summary>
		/// Copies one frame per requested stream out of the preview surface into a new managed
		/// Bitmap. A stream whose pending byte count does not match the surface size maps to null,
		/// and one whose copy throws is logged and gets no entry. The returned bitmaps belong to
		/// the caller.
		/// </summary>
		public Dictionary<uint, Bitmap> GetPreviews(uint[] streamIds)
		{
			var result = new Dictionary<uint, Bitmap>(streamIds.Length);
			foreach (var streamId in streamIds)
			{
				try
				{
					// Expected size of a 32-bit frame: a 320 by 240 surface gives 320 * 240 * 4 =
					// 307200 bytes.
					var length = _surfaceWidth * _surfaceHeight * 4;
					
					if (length == LockPreviewSurfaceCount(streamId))
					{
						var ptr = Marshal.AllocHGlobal(length);
						// Copies the frame into the buffer, then unlocks before the pixels are
						// wrapped.
						LockPreviewSurface(streamId, ptr);
						UnlockPreviewSurface(streamId);
						// This Bitmap only wraps the unmanaged buffer without copying it, so its
						// pixels are drawn into a separate Bitmap before the buffer is freed.
						var tempImage = new System.Drawing.Bitmap(_surfaceWidth, _surfaceHeight, 4 * _surfaceWidth,
							PixelFormat.Format32bppRgb, ptr);
						var bmp = new System.Drawing.Bitmap(tempImage.Width, tempImage.Height);
						using (var gp = Graphics.FromImage(bmp))
						{
							gp.DrawImage(tempImage, new Point(0, 0));
						}
						tempImage.Dispose();
						Marshal.FreeHGlobal(ptr);
						result[streamId] = bmp;
					}
					else
					{
						// Null marks a stream whose frame size did not match, as distinct from a
						// missing key after an exception.
						result[streamId] = null;
					}
				}
				catch (Exception e)
				{
				    logger.ErrorException("Error Getting matrox previews.",e);
				}
			}
			return result;
		}
	}
}
