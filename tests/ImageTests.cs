/*
 * End-to-end tests of the image plugin. They open real windows and check the drawn pixels with
 * Screen.WaitForColor, while a MainProcessHost collects the commands the plugin reports back. The
 * first test shows a local picture, then crops, stretches, moves and closes it. The second serves
 * pictures from a local HttpListener and checks both a downloaded picture and the error picture
 * shown after a 404. Source, Serve and FreePort are static helpers that other test classes call as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Image;
using Persistence.XSD;
using Persistence.XSD.Command;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// xUnit makes a new ImageTests for each test, so every test gets its own MainProcessHost,
    /// released in Dispose. The assembly-wide setting above runs tests one at a time because they
    /// all draw on and read from the same screen.
    /// </summary>
    public class ImageTests : IDisposable
    {
        private readonly MainProcessHost _host = new MainProcessHost();

        /// <summary>
        /// Work parameters come as alternating names and values, so an odd count throws on the
        /// missing value. The meta-info list starts empty so that callers such as
        /// MatroxTests.Source and the creator tests can add meta parameters afterwards.
        /// </summary>
        public static sourceType Source(string id, string type, string url, string pathToDownload, params string[] workParameters)
        {
            var parameters = new List<parameterType>();
            for (var i = 0; i < workParameters.Length; i += 2)
                parameters.Add(new parameterType { name = workParameters[i], Value = workParameters[i + 1] });
            return new sourceType
            {
                id = id,
                type = type,
                metainfo = new metaInfoType { contenturl = url, parameter = new List<parameterType>() },
                workparameters = parameters,
                pathToDownload = pathToDownload
            };
        }

        /// <summary>
        /// Returns the value of the first meta-info parameter with that name in the reported
        /// command's source, or null when none matches.
        /// </summary>
        private static string Parameter(commandType command, string name)
        {
            var parameter = command.source.metainfo.parameter.FirstOrDefault(p => p.name == name);
            return parameter == null ? null : parameter.Value;
        }

        [Fact]
        public void ImagePluginShowsCropsChangesAndClosesALocalPicture()
        {
            var file = Screen.RedBluePicture(200, 100);
            // HTTPTools.UrlToFilepath turns the same URL back into a local path, which is passed
            // as pathToDownload.
            var url = "http://localhost/C" + file;
            var plugin = new ImagePlugin();
            var module = plugin.VisualizatorModule;
            var shownIds = new List<string>();
            string closedId = null;
            var closed = new ManualResetEvent(false);
            module.SourceShownEvent += (sender, e) => shownIds.Add(e.SourceId);
            // The closed event's sender is the source id, hence the cast to string. The reset
            // event lets the test wait for a close that may arrive after CloseSource returns.
            module.SourceClosedEvent += (sender, e) => { closedId = (string)sender; closed.Set(); };

            // The right half of the picture (blue), a square, in a 300x200 window at 50,60.
            module.ShowSource(Source("img1", "image", url, HTTPTools.HTTPTools.UrlToFilepath(new Uri(url)),
                "size", "300x200", "xy-position", "50x60", "rgb-xy-position", "100x0", "rgb-size", "200x100"), plugin.SourceCreator);
            // The shown event has already been raised when ShowSource returns, since the list is
            // checked at once.
            Assert.Equal(new[] { "img1" }, shownIds);
            // The plugin reports a SourceChange command whose media-size is the loaded picture's
            // own 200x100.
            var report = _host.WaitForCommand(c => c.name == "SourceChange" && c.source.id == "img1");
            Assert.NotNull(report);
            Assert.Equal("200x100", Parameter(report, "media-size"));
            Assert.Equal("200x100", Parameter(report, "rgb-size"));

            var description = module.GetSourceDescription("img1");
            Assert.Equal(new System.Drawing.Size(300, 200), description.Size);
            Assert.Equal(new System.Drawing.Point(50, 60), description.XYPosition);
            // Letterboxed: the square region fills 200x200 in the middle, black bars on the sides.
            Assert.Equal("blue", Screen.WaitForColor(50 + 150, 60 + 100, "blue"));
            // rgb-size acts as the far corner of the region, not its size: from 100x0 to 200x100
            // is a 100x100 square. With the aspect kept, the scale is the smaller of 300/100 and
            // 200/100, which is 2. The 200x200 image then leaves 50-pixel bars on each side of the
            // 300-wide window. Offset 20 falls in a bar and offset 150 in the blue.
            Assert.Equal("black", Screen.WaitForColor(50 + 20, 60 + 100, "black"));

            // Without aspect the region fills the window.
            module.SourceChange(Source("img1", "image", url, null, "aspect-ratio", "no"));
            // Only aspect-ratio is given, so the earlier size, position and region stay. Stretched
            // to 300x200, the region now covers offset 20 too.
            Assert.Equal("blue", Screen.WaitForColor(50 + 20, 60 + 100, "blue"));

            // The whole picture, moved and resized: red on the left, blue on the right.
            module.SourceChange(Source("img1", "image", url, null, "size", "400x100", "xy-position", "100x300",
                "rgb-xy-position", "0x0", "rgb-size", "200x100"));
            // This change gives no aspect-ratio, yet red at offset 50 needs the earlier "no" to
            // still hold. Letterboxed, a 200x100 picture in a 400x100 window keeps scale 1 and
            // leaves 100-pixel bars, so offset 50 would be black. Stretched, x doubles: red covers
            // 0 to 200 and blue covers 200 to 400.
            Assert.Equal("red", Screen.WaitForColor(100 + 50, 300 + 50, "red"));
            Assert.Equal("blue", Screen.WaitForColor(100 + 350, 300 + 50, "blue"));
            description = module.GetSourceDescription("img1");
            Assert.Equal(new System.Drawing.Size(400, 100), description.Size);
            Assert.Equal(new System.Drawing.Point(100, 300), description.XYPosition);

            var handle = module.GetFormHandle("img1");
            // GetFormHandle gives a non-zero window handle while the source is open.
            Assert.NotEqual(0, handle);
            module.CloseSource("img1");
            Assert.True(closed.WaitOne(10000));
            Assert.Equal("img1", closedId);
            // After the close, the pixel that was blue must change. The call waits for black, but
            // the assertion only rules out blue.
            Assert.NotEqual("blue", Screen.WaitForColor(100 + 350, 300 + 50, "black"));
        }

        [Fact]
        public void ImagePluginDownloadsAPictureOrShowsTheErrorPicture()
        {
            var picture = System.IO.File.ReadAllBytes(Screen.RedBluePicture(200, 100));
            // The port is found first so that the listener prefix and the source URLs agree.
            var port = FreePort();
            // Only the exact picture path is answered; every other path, such as missing.png
            // below, gets a 404.
            var listener = Serve("http://127.0.0.1:" + port + "/", request => request.Url.AbsolutePath == "/pictures.zip/picture.png" ? picture : null);
            var plugin = new ImagePlugin();
            var module = plugin.VisualizatorModule;
            try
            {
                // An address inside a zip is not read from disk but downloaded.
                var url = "http://127.0.0.1:" + port + "/pictures.zip/picture.png";
                // A fresh path from the shared ConfigurationManager is passed as pathToDownload.
                module.ShowSource(Source("img2", "image", url, Configuration.ConfigurationManager.Instance.GeneratePathToTempFile(url),
                    "size", "200x100", "xy-position", "0x0"), plugin.SourceCreator);
                Assert.Equal("red", Screen.WaitForColor(50, 50, "red"));
                Assert.Equal("blue", Screen.WaitForColor(150, 50, "blue"));

                url = "http://127.0.0.1:" + port + "/pictures.zip/missing.png";
                module.ShowSource(Source("img3", "image", url, Configuration.ConfigurationManager.Instance.GeneratePathToTempFile(url),
                    "size", "240x240", "xy-position", "300x0"), plugin.SourceCreator);
                // The error picture, centred.
                Assert.Equal("red", Screen.WaitForColor(300 + 120, 120, "red"));
                // In the 240x240 window the centre is red while 20 pixels in from the left edge is
                // black. So the error picture is drawn smaller than the window and centred.
                Assert.Equal("black", Screen.WaitForColor(300 + 20, 120, "black"));
            }
            finally
            {
                // Closing the listener ends the serving thread at its next GetContext.
                // CloseSourceException is ignored because a test that fails early may leave either
                // source unopened.
                listener.Close();
                foreach (var id in new[] { "img2", "img3" })
                    try { module.CloseSource(id); } catch (Plugins.Exceptions.CloseSourceException) { }
            }
        }

        /// <summary>
        /// Serves at the prefix what the answer gives for a request, or 404 where it gives null;
        /// with its length given when asked (the client's connection then stays open until its
        /// response is let go).
        /// </summary>
        public static System.Net.HttpListener Serve(string prefix, Func<System.Net.HttpListenerRequest, byte[]> answer, bool giveLength = false)
        {
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // A single background thread answers requests one after another, so a slow answer
            // delays the next request. IsBackground keeps the thread from holding the test process
            // open.
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    System.Net.HttpListenerContext context;
                    try
                    {
                        // GetContext blocks until a request arrives or the listener is closed.
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        // Closed: Mono's Close leaves IsListening true.
                        return;
                    }
                    try
                    {
                        // An exception from the answer or from writing is swallowed so that one
                        // bad request does not end the loop.
                        var bytes = answer(context.Request);
                        if (bytes != null)
                        {
                            // Without a set length, HttpListener sends the body chunked.
                            if (giveLength)
                                context.Response.ContentLength64 = bytes.Length;
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                            context.Response.StatusCode = 404;
                        // Close sends the response, with the 404 status when there is no body.
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. The socket is stopped at once so
            // that Serve can bind the number it returns.
            var socket = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            socket.Start();
            var port = ((System.Net.IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose()
        {
            _host.Dispose();
        }
    }
}
