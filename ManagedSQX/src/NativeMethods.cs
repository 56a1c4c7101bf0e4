/*
 * Declares the platform-invoke entry points into the native sqxeasy library, which SQXEasy
 * forwards to one for one. Each import reports its outcome as an SQXERROR value instead of
 * throwing, and zero means no error. Handles cross the boundary as raw IntPtr values: SQXLoad
 * returns one through out, SQXOpen through ref, and the other functions take a handle back.
 */
using System;

namespace ManagedSQX
{
    /// <summary>
    /// A delegate passed to SQXSetErrorFn becomes a native function pointer the garbage collector
    /// does not track, so the caller must keep it referenced while native code may call it.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The library is found by name through the normal DLL search when a function is first
        /// called, so a missing file surfaces then as DllNotFoundException.
        /// </summary>
        private const string DLLLocation = "sqxeasy.dll";

        /// <summary>
        /// The URL goes across as a BSTR whatever CharSet says, and ref passes the caller's current
        /// value in before the native side writes the handle back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet=System.Runtime.InteropServices.CharSet.Auto,
EntryPoint = "SQXOpen")]
        public static extern SQXERROR SQXOpen(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string pURL, ref IntPtr phSQX);

        /// <summary>
        /// Handles are bare IntPtr values with no SafeHandle wrapper, so the caller alone decides
        /// when to release them.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXFree")]
        public static extern SQXERROR SQXFree(
            IntPtr hSQXDll);

        // Gets the render rate for the current image

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXGetRenderRate")]
        public static extern SQXERROR SQXGetRenderRate(
            IntPtr hSQXDll,
            out int renderRate);

        // Inital call to use easy dll 

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXLoad")]
        public static extern SQXERROR SQXLoad(
            out IntPtr phSQXDll);

        // Releases the interface object

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXClose")]
        public static extern SQXERROR SQXClose(
            IntPtr hSQX);

        // Set the callback function and the user data object

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXSetErrorFn")]
        public static extern SQXERROR SQXSetErrorFn(
            IntPtr hSQX,
            SQXERRORFN pSQXErrorFn,
            IntPtr UserData);

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXStart")]
        public static extern SQXERROR SQXStart(
            IntPtr hSQX);

        //
        // Stop streaming
        //

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXStop")]
        public static extern SQXERROR SQXStop(
            IntPtr hSQX);

        // Causes the interface to draw the images

        [System.Runtime.InteropServices.DllImport(DLLLocation,
            CharSet = System.Runtime.InteropServices.CharSet.Auto,
            EntryPoint = "SQXSetWindow")]
        public static extern SQXERROR SQXSetWindow(
            IntPtr hSQX,
            IntPtr hWnd);
    }
}
