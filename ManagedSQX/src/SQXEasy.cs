using System;

namespace ManagedSQX
{
    /// <summary>
    /// Thin instance wrapper: every method forwards to the native call and returns its code
    /// unchanged, so callers must check for SQXERROR_NO_ERROR themselves.
    /// </summary>
    public class SQXEasy
    {
        /// <summary>
        /// phSQX receives the stream handle that the other methods take; pass it to Close when
        /// done.
        /// </summary>
        public SQXERROR Open(string pURL, ref IntPtr phSQX)
        {
            return NativeMethods.SQXOpen(pURL, ref phSQX);
        }

        /// <summary>
        /// Takes the handle from Load, not a stream handle from Open.
        /// </summary>
        public SQXERROR Free(IntPtr hSQXDll)
        {
            return NativeMethods.SQXFree(hSQXDll);
        }

        // Inital call to use easy dll 

        public SQXERROR Load(out IntPtr phSQXDll)
        {
            return NativeMethods.SQXLoad(out phSQXDll);
        }

        // Releases the interface object

        public SQXERROR Close(IntPtr hSQX)
        {
            return NativeMethods.SQXClose(hSQX);
        }

        // Set the callback function and the user data object

        public SQXERROR SetErrorFn(IntPtr hSQX, SQXERRORFN pSQXErrorFn, IntPtr UserData)
        {
            return NativeMethods.SQXSetErrorFn(hSQX, pSQXErrorFn, UserData);
        }

        /// <summary>
        /// Call after Open, and after SetWindow when drawing into a window.
        /// </summary>
        public SQXERROR Start(IntPtr hSQX)
        {
            return NativeMethods.SQXStart(hSQX);
        }

        //
        // To Get Render Rate
        //

        public SQXERROR GetRenderRate(IntPtr hSQX, out int renderRate)
        {
            return NativeMethods.SQXGetRenderRate(hSQX, out renderRate);
        }

        //
        // Stop streaming
        //

        public SQXERROR Stop(IntPtr hSQX)
        {
            return NativeMethods.SQXStop(hSQX);
        }

        // Causes the interface to draw the images

        public SQXERROR SetWindow(IntPtr hSQX, IntPtr hWnd)
        {
            return NativeMethods.SQXSetWindow(hSQX, hWnd);
        }
    }
}
