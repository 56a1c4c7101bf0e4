/*
 * Lays out structures with sequential one-byte packing, so fields are marshaled to native calls in
 * declared order with no padding.
 */
using System;
using System.Runtime.InteropServices;

namespace Nordevia.RGBEasy
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AUDIOCAPS
    {
        /// <summary>
        /// Callers set this to Marshal.SizeOf of the struct before passing it in. The three enum
        /// fields after it are int-backed, so each takes four bytes.
        /// </summary>
        public uint Size;
        public AUDIOCAPTURECHANNELS Channels;
        public AUDIOCAPTURESAMPLESPERSEC SamplesPerSec;
        public AUDIOCAPTURESAMPLEDEPTH SampleDepth;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public Int32 biWidth;
        public Int32 biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public Int32 biXPelsPerMeter;
        public Int32 biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BITMAPINFO
    {
        public BITMAPINFOHEADER bmiHeader;
        /// <summary>
        /// The 256 colour entries are marshaled inline after the header rather than as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public RGBQUAD[] bmiColors;
    }
}
