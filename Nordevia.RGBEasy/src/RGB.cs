/*
 * P/Invoke declarations for rgbeasy.dll: enums for call results, signal state and pixel format, a
 * packed colour entry, the per-frame callback, and entry points that load the library, open
 * inputs, run a capture and handle audio. Every function returns an RGBERROR, where 0 means
 * success. Handles travel as IntPtr: the handle OpenInput returns is what the capture and window
 * calls take, and the handle AudioOpenInput returns is what the audio buffer and state calls take.
 */
using System;
using System.Runtime.InteropServices;

namespace Nordevia.RGBEasy
{
    /// <summary>
    /// Result of every RGBEasy call; the code names success in three ways, all 0.
    /// </summary>
    public enum RGBERROR : uint
    {
        /// <summary>
        /// All three names are 0, so a result can be tested against any of them; ToString on a 0
        /// result may print any of the three.
        /// </summary>
        NO_ERROR = 0,
        RGBERROR_NOERROR = 0,
        RGBE_ERR_NONE = 0,
        /// <summary>
        /// Only one failure is named; any other non-zero code the library returns still arrives as
        /// an unnamed RGBERROR value.
        /// </summary>
        ERROR = 1,
    }

    public enum SIGNALTYPE
    {
        Standard_SignalNone = 0,
        Standard_SignalLost = 1,
        Standard_SignalUnlocked = 2,
        Standard_SignalLocked = 3,
    }

    public enum PIXELFORMAT
    {
        PIXELFORMAT_AUTO = 0,
        /// <summary>
        /// The numbers are passed straight to the library as its own format codes, which is why
        /// they skip 1 and 2; renumbering them would select another format.
        /// </summary>
        PIXELFORMAT_RGB8888 = 3,
    }

    /// <summary>
    /// Pack = 1 lays the four bytes out in the order blue, green, red, reserved, four bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGBQUAD
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;
    }

    /// <summary>
    /// Called by the capture for each frame: the bitmap header and its bits.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void RGBFRAMECAPTUREDFN(IntPtr hWnd, IntPtr hRGB, IntPtr bitmapInfo, IntPtr bitmapBits, IntPtr userData);

    /// <summary>
    /// The capture library's functions.
    /// </summary>
    public static class RGB
    {
        /// <summary>
        /// Every import binds to this one file name, so changing it retargets all the entry points.
        /// </summary>
        private const string Library = "rgbeasy.dll";

        /// <summary>
        /// EntryPoint maps each managed name to the library's RGB-prefixed export, so the C# names
        /// can drop the prefix.
        /// </summary>
        [DllImport(Library, EntryPoint = "RGBLoad")]
        public static extern RGBERROR Load(out IntPtr hDll);

        [DllImport(Library, EntryPoint = "RGBFree")]
        public static extern RGBERROR Free(IntPtr hDll);

        [DllImport(Library, EntryPoint = "RGBGetNumberOfInputs")]
        public static extern RGBERROR GetNumberOfInputs(out uint numberOfInputs);

        [DllImport(Library, EntryPoint = "RGBGetInputSignalType")]
        public static extern RGBERROR GetInputSignalType(uint input, out SIGNALTYPE signalType, out uint width, out uint height, out uint frameRate);

        [DllImport(Library, EntryPoint = "RGBOpenInput")]
        public static extern RGBERROR OpenInput(uint input, out IntPtr hRGB);

        [DllImport(Library, EntryPoint = "RGBCloseInput")]
        public static extern RGBERROR CloseInput(IntPtr hRGB);

        [DllImport(Library, EntryPoint = "RGBSetDMADirect")]
        public static extern RGBERROR SetDMADirect(IntPtr hRGB, int dmaDirect);

        [DllImport(Library, EntryPoint = "RGBSetWindow")]
        public static extern RGBERROR SetWindow(IntPtr hRGB, IntPtr hWnd);

        [DllImport(Library, EntryPoint = "RGBSetFrameDropping")]
        public static extern RGBERROR SetFrameDropping(IntPtr hRGB, int frameDropping);

        [DllImport(Library, EntryPoint = "RGBSetPixelFormat")]
        public static extern RGBERROR SetPixelformat(IntPtr hRGB, PIXELFORMAT pixelFormat);

        /// <summary>
        /// The delegate is marshalled to a native function pointer that the library calls on each
        /// frame, so the caller must keep the delegate referenced while capture runs, or the
        /// garbage collector may reclaim it.
        /// </summary>
        [DllImport(Library, EntryPoint = "RGBSetFrameCapturedFn")]
        public static extern RGBERROR SetFrameCapturedFn(IntPtr hRGB, RGBFRAMECAPTUREDFN frameCapturedFn, IntPtr userData);

        [DllImport(Library, EntryPoint = "RGBStartCapture")]
        public static extern RGBERROR StartCapture(IntPtr hRGB);

        [DllImport(Library, EntryPoint = "RGBStopCapture")]
        public static extern RGBERROR StopCapture(IntPtr hRGB);

        /// <summary>
        /// Width is passed by ref, so the caller must assign the variable before the call, unlike
        /// the out height in GetCaptureHeight.
        /// </summary>
        [DllImport(Library, EntryPoint = "RGBGetCaptureWidth")]
        public static extern RGBERROR GetCaptureWidth(IntPtr hRGB, ref uint width);

        [DllImport(Library, EntryPoint = "RGBGetCaptureHeight")]
        public static extern RGBERROR GetCaptureHeight(IntPtr hRGB, out uint height);

        [DllImport(Library, EntryPoint = "RGBAudioSetDigitalMute")]
        public static extern RGBERROR AudioSetDigitalMute(uint input, uint mute);

        [DllImport(Library, EntryPoint = "RGBAudioIsAudioSupported")]
        public static extern RGBERROR IsAudioSupported(uint input, out int supported);

        [DllImport(Library, EntryPoint = "RGBAudioOpenInput")]
        public static extern RGBERROR AudioOpenInput(uint input, out IntPtr hAudio);

        [DllImport(Library, EntryPoint = "RGBAudioCloseInput")]
        public static extern RGBERROR AudioCloseInput(IntPtr hAudio);

        [DllImport(Library, EntryPoint = "RGBAudioGetCapabilitiesCount")]
        public static extern RGBERROR AudioGetCapabilitiesCount(uint input, out int count);

        [DllImport(Library, EntryPoint = "RGBAudioGetCapabilities")]
        public static extern RGBERROR AudioGetCapabilities(uint input, uint index, ref AUDIOCAPS caps);

        [DllImport(Library, EntryPoint = "RGBAudioSetCapabilities")]
        public static extern RGBERROR AudioSetCapabilities(uint input, uint index);

        [DllImport(Library, EntryPoint = "RGBAudioSetState")]
        public static extern RGBERROR AudioSetState(IntPtr hAudio, AUDIOCAPTURESTATE state);

        [DllImport(Library, EntryPoint = "RGBAudioLoadOutputBuffer")]
        public static extern RGBERROR AudioLoadOutputBuffer(IntPtr hAudio, uint size, uint flags, out IntPtr data, IntPtr buffer);

        [DllImport(Library, EntryPoint = "RGBAudioReleaseOutputBuffers")]
        public static extern RGBERROR AudioReleaseOutputBuffers(IntPtr hAudio);
    }
}
