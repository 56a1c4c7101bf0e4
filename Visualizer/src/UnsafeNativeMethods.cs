/*
 * Declares user32 entry points for finding a top-level window by class or title and for posting it
 * a message without waiting.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Visualizer
{
    [SuppressUnmanagedCodeSecurity]
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// SetLastError keeps the Win32 error code for callers when no window is found.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern System.IntPtr FindWindow(
            string lpClassName, // класс окна (для системных объектов — нет класса)
            string lpWindowName // текст окна
            );

        [DllImport("user32.Dll")]
        public static extern int PostMessage(System.IntPtr hWnd, uint msg, int wParam, int lParam);
    }
}
