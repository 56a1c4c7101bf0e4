#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

#endregion

namespace Matrox.MatroxAPIInterop
{
    /// <summary>
    /// Defines an area / rectangle on the screen
    /// </summary>
    public struct RECT
    {
        /// <summary>
        /// Fields are unsigned, so coordinates cannot be negative.
        /// </summary>
        public uint left;   // X-Koordinate der linken, oberen Ecke
        public uint top;    // Y-Koordinate der linken, oberen Ecke
        public uint right;  // X-Koordinate der rechten, unteren Ecke
        public uint bottom; // Y-Koordinate der rechten, unteren Ecke
    }
    
    /// <summary>
    /// This C/C++ struct defines structure used for passing a video signal. 
    /// The structure define the video stream size, format, number of bits per pixel etc... 
    /// </summary>
    public struct VIDEOWALL_DESKTOP
    {
        /// <summary>
        /// Field order and widths must match the native struct, because the layout is sequential by
        /// default.
        /// </summary>
        public UInt32 dwWidth;    // Breite in Pixeln des Eingangsmonitors
        public UInt32 dwHeight;   // Höhe in Pixeln des Eingangsmonitors
        public UInt32 dwBpp;      // Bits pro Pixel (gemäß den VIDEOWALL_ BIT_ PER_ PIXEL_########-Konstanten)
        public UInt32 dwRefresh;  // Refresh-Rate des MonitorausgangsSignals
        public UInt32 dwFlags;    // Flächenkennzeichner(siehe VIDEOWALL_ RECTANGLE_FLAG-Konstanten)
        public UInt32 dwColorKey; // Farbschlüssel(ColorKey)
    }

    /// <summary>
    /// Defines an input source board information
    /// </summary>
    public struct VIDEOWALL_INPUT_BOARD_INFO
    {
        /// <summary>
        /// Declared as a 64-bit field although the stream config uses a 32-bit board id.
        /// </summary>
        public UInt64 dwBoardID; // Board-Serialnumber (Eindeutige Board-ID)
        /// <summary>
        /// Marshalled as exactly 17 chars inline; a longer array does not fit the fixed native
        /// size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public char[] acSerialNumber; // Board-Seriennummer im ANSI-C-String-Format
    };

    /// <summary>
    /// Field order is the native layout, so inserting, removing or reordering fields shifts every
    /// later field when marshalled.
    /// </summary>
    public struct VIDEOWALL_STREAM_CONFIG
    {
        public UInt32 dwBoardID;
        public UInt32 dwInputID;
        public UInt32 dwStreamID;
        public UInt32 dwInputFlags;
        public UInt32 dwWidth;
        public UInt32 dwHeight;
        public UInt32 dwFormat;
        public UInt32 dwRefreshRate;
        public UInt32 dwOutputCaps;
        public UInt32 dwPrescaleX;
        public UInt32 dwPrescaleY;
        public UInt32 dwFrameDecimation;
        public UInt32 dwFiltering;
        public UInt32 dwProcAmpCaps;
        public UInt32 dwBrightness;
        public UInt32 dwContrast;
        public UInt32 dwHue;
        public UInt32 dwSaturation;
        public UInt32 dwPriority;
        /// <summary>
        /// Private fields still take part in marshalling and must keep their position even though
        /// callers cannot set them.
        /// </summary>
        private RECT rCropping;
        public UInt32 dwDataRate;
        private RECT rRegion;
        public UInt32 dwStatus;
    }

}
