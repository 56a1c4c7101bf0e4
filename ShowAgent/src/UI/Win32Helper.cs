namespace ShowAgent.UI
{
    internal static class Win32Helper
    {
        internal enum ExtendedWindowStyles
        {
            /// <summary>
            /// Keeps a window out of the taskbar and the Alt+Tab list.
            /// </summary>
            WS_EX_TOOLWINDOW = 0x80
        }
    }
}
