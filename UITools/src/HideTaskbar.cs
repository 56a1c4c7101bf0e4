/*
 * Finds the taskbar's top-level window by its class name and changes its show state through
 * user32.
 */
using System;
using System.Runtime.InteropServices;

namespace UITools
{
    /// <summary>
    /// Hides and shows the Windows taskbar window.
    /// </summary>
    public static class HideTaskbar
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowText);

        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int command);

        public static void Hide()
        {
            // A null title makes FindWindow match on class alone; SW_HIDE hides the window without
            // closing it.
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_HIDE);
        }

        public static void Show()
        {
            ShowWindow(FindWindow("Shell_TrayWnd", null), SW_SHOW);
        }
    }
}
