/*
 * Runs the VNC plugin against a real x11vnc server and checks what it draws. xUnit builds a fresh
 * instance for each test, so the constructor starts a server on a fixed local port serving a raw
 * framebuffer file, and Dispose stops it along with the main-process host. Tests show sources
 * through the plugin's visualizator module, read pixels with Screen.WaitForColor, and close every
 * source they open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Persistence.XSD;
using Xunit;

namespace Tests
{
    public class VncTests : IDisposable
    {
        private readonly MainProcessHost _host = new MainProcessHost();
        private readonly Process _server;

        /// <summary>
        /// Starts x11vnc on 127.0.0.1:5942 with the password "secret", serving a 200x100 screen
        /// whose left half is red and right half blue.
        /// </summary>
        public VncTests()
        {
            var screen = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".raw");
            var pixels = new byte[200 * 100 * 4];
            for (var i = 0; i < pixels.Length; i += 4)
                pixels[i + (i / 4 % 200 < 100 ? 2 : 0)] = 255;
            File.WriteAllBytes(screen, pixels);
            _server = Process.Start(new ProcessStartInfo("x11vnc", "-rawfb map:" + screen +
                "@200x100x32:ff0000/ff00/ff -localhost -rfbport 5942 -passwd secret -forever -shared -q") { UseShellExecute = false });
            // Polls until the port accepts a connection, at most 100 tries 100 ms apart; if it
            // never does, the tests fail on their colour waits.
            for (var tries = 0; tries < 100; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 5942))
                        break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static sourceType Source(string id, string password, params string[] workParameters)
        {
            // The password is set after the shared helper builds the source; SourceChange calls
            // pass null here.
            var source = ImageTests.Source(id, "virtual-network-client", "127.0.0.1:5942", null, workParameters);
            source.metainfo.contenturlpassword = password;
            return source;
        }

        [Fact]
        public void VncShowsTheRemoteScreenCroppedAndReportsItsSize()
        {
            var plugin = new VNC.PDFPlugin();
            var module = plugin.VisualizatorModule;
            // The right half of the remote screen (blue), a square, in a 300x200 window at 50,60.
            module.ShowSource(Source("vnc1", "secret", "size", "300x200", "xy-position", "50x60", "rgb-xy-position", "100x0", "rgb-size", "200x100"), plugin.SourceCreator);
            // The reported size is that of the whole remote screen, not of the crop.
            var report = _host.WaitForCommand(c => c.source.id == "vnc1" && c.source.metainfo.parameter.Any(p => p.name == "media-size"));
            Assert.Equal("200x100", report.source.metainfo.parameter.First(p => p.name == "media-size").Value);
            // Letterboxed: the square fills 200x200 in the middle, black bars on the sides.
            Assert.Equal("blue", Screen.WaitForColor(50 + 150, 60 + 100, "blue"));
            // The square fills x 50..250 of the 300-wide window, so x 20 lies on the left bar.
            Assert.Equal("black", Screen.WaitForColor(50 + 20, 60 + 100, "black"));

            // Without aspect ratio the crop stretches over all 300 columns; the whole-screen crop
            // then puts the red/blue edge at x 150.
            module.SourceChange(Source("vnc1", null, "aspect-ratio", "no"));
            Assert.Equal("blue", Screen.WaitForColor(50 + 20, 60 + 100, "blue"));
            module.SourceChange(Source("vnc1", null, "rgb-xy-position", "0x0", "rgb-size", "200x100"));
            Assert.Equal("red", Screen.WaitForColor(50 + 50, 60 + 100, "red"));
            Assert.Equal("blue", Screen.WaitForColor(50 + 250, 60 + 100, "blue"));
            module.CloseSource("vnc1");
        }

        [Fact]
        public void VncShowsTheErrorPictureForAWrongPasswordAndWhenTheServerGoes()
        {
            var plugin = new VNC.PDFPlugin();
            // vnc2's wrong password gives the error picture, red at its centre and black at x 250.
            plugin.VisualizatorModule.ShowSource(Source("vnc2", "wrong", "size", "300x200", "xy-position", "50x60"), plugin.SourceCreator);
            plugin.VisualizatorModule.ShowSource(Source("vnc3", "secret", "size", "300x200", "xy-position", "400x60"), plugin.SourceCreator);
            Assert.Equal("red", Screen.WaitForColor(50 + 150, 60 + 100, "red"));
            Assert.Equal("black", Screen.WaitForColor(50 + 250, 60 + 100, "black"));
            Assert.Equal("blue", Screen.WaitForColor(400 + 250, 60 + 100, "blue"));

            _server.Kill();
            Assert.Equal("black", Screen.WaitForColor(400 + 250, 60 + 100, "black"));
            Assert.Equal("red", Screen.WaitForColor(400 + 150, 60 + 100, "red"));
            plugin.VisualizatorModule.CloseSource("vnc2");
            plugin.VisualizatorModule.CloseSource("vnc3");
        }

        /// <summary>
        /// The second test may already have killed the server.
        /// </summary>
        public void Dispose()
        {
            if (!_server.HasExited)
                _server.Kill();
            _host.Dispose();
        }
    }
}
