/*
 * Thin user32 wrappers that change a window's z-order or its parent without moving, sizing or
 * activating it.
 */
using System;
using System.Runtime.InteropServices;

namespace UITools
{
    public static class WinAPI
    {
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            IgnoreResize = 0x1,
            IgnoreMove = 0x2,
            IgnoreZOrder = 0x4,
            DoNotActivate = 0x10,
            ShowWindow = 0x40
        }

        /// <summary>
        /// The special insert-after value -1 places a window above all non-topmost windows and
        /// keeps it there.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        public static void MakeFormTopMost(IntPtr hWnd)
        {
            // IgnoreMove and IgnoreResize make SetWindowPos ignore the zero position and size, so
            // only the z-order changes.
            SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.IgnoreMove | SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.DoNotActivate);
        }

        /// <summary>
        /// Places hWnd right below after in the z-order.
        /// </summary>
        public static void InsertFormAfter(IntPtr after, IntPtr hWnd)
        {
            // The same flags apply here, so only the z-order changes and the window is not
            // activated.
            SetWindowPos(hWnd, after, 0, 0, 0, 0, SetWindowPosFlags.IgnoreMove | SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.DoNotActivate);
        }
    }
}
