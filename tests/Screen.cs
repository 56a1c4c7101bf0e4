using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Reads what the X server shows, on a connection of its own: System.Drawing's CopyFromScreen
    /// would share the connection of this process's WinForms threads without their lock.
    /// </summary>
    public static class Screen
    {
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XGetImage(IntPtr display, IntPtr drawable, int x, int y, uint width, uint height, ulong planes, int format);

        [DllImport("libX11.so.6")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11.so.6")]
        private static extern bool XTranslateCoordinates(IntPtr display, IntPtr source, IntPtr destination, int x, int y, out int destinationX, out int destinationY, out IntPtr child);

        [DllImport("libX11.so.6")]
        private static extern int XClearArea(IntPtr display, IntPtr window, int x, int y, uint width, uint height, bool exposures);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        private static readonly IntPtr Display = XOpenDisplay(IntPtr.Zero);
        private static readonly object Lock = new object();

        public static Color PixelAt(int x, int y)
        {
            lock (Lock)
            {
                // A 1x1 ZPixmap image: its data (after four ints) holds the pixel as 0xRRGGBB.
                var image = XGetImage(Display, XDefaultRootWindow(Display), x, y, 1, 1, ulong.MaxValue, 2);
                var data = Marshal.ReadIntPtr(image, 16);
                var pixel = Marshal.ReadInt32(data);
                XFree(data);
                XFree(image);
                return Color.FromArgb((pixel >> 16) & 255, (pixel >> 8) & 255, pixel & 255);
            }
        }

        /// <summary>
        /// Asks every window at the point to paint itself again, as uncovering it would.
        /// </summary>
        private static void Expose(int x, int y)
        {
            lock (Lock)
            {
                var root = XDefaultRootWindow(Display);
                var window = root;
                int windowX, windowY;
                IntPtr child;
                while (XTranslateCoordinates(Display, root, window, x, y, out windowX, out windowY, out child) && child != IntPtr.Zero)
                {
                    window = child;
                    XClearArea(Display, window, 0, 0, 0, 0, true);
                }
                XFlush(Display);
            }
        }

        /// <summary>
        /// Waits until the pixel is mostly red, green, blue, black or white, as named, and returns
        /// the name seen last. Mono now and then loses a repaint under Xvfb, where no window
        /// manager exposes windows again, so while the colour is not there the windows at the
        /// point are exposed every two seconds.
        /// </summary>
        public static string WaitForColor(int x, int y, string expected, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            string seen;
            for (var i = 1; ; i++)
            {
                seen = Name(PixelAt(x, y));
                if (seen == expected || DateTime.Now >= end) break;
                if (i % 20 == 0) Expose(x, y);
                Thread.Sleep(100);
            }
            return seen;
        }

        private static string Name(Color c)
        {
            if (c.R < 40 && c.G < 40 && c.B < 40) return "black";
            if (c.R > 150 && c.G < 80 && c.B < 80) return "red";
            if (c.G > 150 && c.R < 80 && c.B < 80) return "green";
            if (c.B > 150 && c.R < 80 && c.G < 80) return "blue";
            if (c.R > 200 && c.G > 200 && c.B > 200) return "white";
            if (c.R > 150 && c.G < 80 && c.B > 150) return "fuchsia";
            return c.ToString();
        }

        /// <summary>
        /// A PNG of the given size whose left half is red and right half blue.
        /// </summary>
        public static string RedBluePicture(int width, int height)
        {
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
                    graphics.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
                }
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }
    }
}
