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
        /// Waits until the pixel is mostly red, green, blue, black or white, as named, and returns
        /// the name seen last.
        /// </summary>
        public static string WaitForColor(int x, int y, string expected, int timeoutMs = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            string seen;
            do
            {
                seen = Name(PixelAt(x, y));
                if (seen == expected) break;
                Thread.Sleep(100);
            } while (DateTime.Now < end);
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
