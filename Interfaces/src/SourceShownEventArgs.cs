/*
 * Event data carrying a shown source's ID and a native window handle, passed through
 * SourceShownEventHandler.
 */
using System;

namespace Interfaces
{
    public class SourceShownEventArgs : EventArgs
    {
        private string _SourceId;
        private IntPtr _WindowHandle;

        public string SourceId
        {
            get { return _SourceId; }
            set { _SourceId = value; }
        }
        /// <summary>
        /// Stays IntPtr.Zero until it is set.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return _WindowHandle; }
            set { _WindowHandle = value; }
        }
    }
}
