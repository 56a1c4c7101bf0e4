/*
 * End-to-end tests of the Visualizer. A shared fixture starts ContentServer.exe, pushes one
 * picture source to it, shows the tray icon on its own message-loop thread and then runs
 * VisualizerHost on a background thread. Each job sends XML commands through the server's push
 * route and checks pixel colours with Screen.WaitForColor, so screen state carries from one job to
 * the next. ByName makes the jobs run in their numbered order, and Job99 stops the host last.
 * LongPollServiceTests check the long poll against an in-process HTTP listener, and its reader
 * against a raw TCP socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Interfaces;
using Persistence.XSD;
using Persistence.XSD.Command;
using Visualizer;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests
{
    /// <summary>
    /// Runs the jobs of one class in the order of their names.
    /// </summary>
    public class ByName : ITestCaseOrderer
    {
        /// <summary>
        /// Sorting by method name lets the two-digit JobNN prefix set the order, so Job10 follows
        /// Job08 and Job99 runs last. Every earlier job needs the host running, and Job99 stops it.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(c => c.TestMethod.Method.Name);
        }
    }

    /// <summary>
    /// The content server stand-in, holding one picture before the Visualizer starts, and the
    /// Visualizer's host running in this process as Program runs it, after the tray icon.
    /// </summary>
    public sealed class VisualizerFixture : IDisposable
    {
        /// <summary>
        /// Routes such as "sources" and "push" are appended to this by plain concatenation, so it
        /// must already end where a path segment can follow.
        /// </summary>
        public readonly string Server = Configuration.ConfigurationManager.Instance.Configuration.Server;
        public readonly VisualizerHost Host = new VisualizerHost();
        /// <summary>
        /// Both Job99 and Dispose join this thread, and Dispose stops the host only if the thread
        /// is still alive.
        /// </summary>
        public readonly Thread Runner;
        private readonly Process _server;
        /// <summary>
        /// Assigned on the icon thread before the Shown event fires, so it is set once the
        /// constructor returns.
        /// </summary>
        private Visualizer.UI.SystemTray.ProcessIcon _icon;

        public VisualizerFixture()
        {
            // The server gets the configured address as its argument and is started directly
            // rather than through the shell, so Dispose can kill the process it holds.
            _server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentServer.exe"), Server) { UseShellExecute = false });
            // Get returns null on any WebException, so a server that is not yet listening reads as
            // not ready. This waits at most 100 × 100 ms, about 10 s; if the server never answers,
            // the Push below throws.
            for (var i = 0; i < 100 && Get("sources") == null; i++) Thread.Sleep(100);
            // The source is pushed before the host runs, so Job01 can check that registration
            // shows what the server already holds.
            Push(Add("SourceAdd", 1, Picture("first", 0, 0)));
            var shown = new ManualResetEvent(false);
            // The tray icon needs a Windows Forms message loop, so it runs Application.Run on its
            // own background thread. The constructor blocks on the event until Shown fires, so the
            // host starts only after the icon is displayed.
            new Thread(() =>
            {
                _icon = new Visualizer.UI.SystemTray.ProcessIcon();
                _icon.Shown += (sender, args) => shown.Set();
                _icon.Display();
                System.Windows.Forms.Application.Run();
            }) { IsBackground = true }.Start();
            shown.WaitOne();
            // A background thread, so a host that never returns does not keep the test process
            // alive.
            Runner = new Thread(Host.Run) { IsBackground = true };
            Runner.Start();
        }

        public string Get(string route)
        {
            // A new WebClient is created per call. Error statuses and refused connections both
            // surface as WebException and give null.
            try { return new WebClient().DownloadString(Server + route); } catch (WebException) { return null; }
        }

        public void Push(string command)
        {
            // The command XML is the request body; failures are not caught and fail the calling
            // test.
            new WebClient().UploadString(Server + "push", command);
        }

        public static string Picture(string id, int x, int y, string type = "image")
        {
            // The URL is built from the path RedBluePicture returns; Job05 reads that same path as
            // a file. AssertPicture expects the picture's left half red and its right half blue.
            var url = "http://localhost/C" + Screen.RedBluePicture(200, 100);
            // id and type go in unescaped, so callers pass only XML-safe text. The size is always
            // 200x100, whatever the position.
            return "<source id=\"" + id + "\" type=\"" + type + "\"><meta-info content-url=\"" + url + "\" /><work-parameters>" +
                "<parameter name=\"size\">200x100</parameter><parameter name=\"xy-position\">" + x + "x" + y + "</parameter></work-parameters></source>";
        }

        public static string Add(string name, int displayId, string sources)
        {
            // sources is inserted as given, either a single source element or a sources wrapper
            // holding several.
            return "<command name=\"" + name + "\" display-id=\"" + displayId + "\">" + sources + "</command>";
        }

        /// <summary>
        /// Job99 may already have stopped the host, so Stop runs only if the runner is still alive,
        /// with a wait of up to 20 s. The icon and the server process are then always closed.
        /// </summary>
        public void Dispose()
        {
            if (Runner.IsAlive)
            {
                Host.Stop();
                Runner.Join(20000);
            }
            _icon.Close();
            _server.Kill();
            // Stop ended the application for this process; the tests after go on.
            Configuration.ConfigurationManager.Instance.AppEnd = false;
        }
    }

    /// <summary>
    /// The orderer is named by type name and assembly name strings, which must match ByName and the
    /// Tests assembly. The class fixture is created once and shared by every job.
    /// </summary>
    [TestCaseOrderer("Tests.ByName", "Tests")]
    public class VisualizerTests : IClassFixture<VisualizerFixture>
    {
        private readonly VisualizerFixture _v;

        public VisualizerTests(VisualizerFixture v)
        {
            _v = v;
        }

        /// <summary>
        /// For a picture at (300, 0), red is probed at (350, 50) and blue at (450, 50). Only the
        /// first probe waits up to 30 s, which covers a plugin process still starting.
        /// </summary>
        private static void AssertPicture(int x, int y)
        {
            Assert.Equal("red", Screen.WaitForColor(x + 50, y + 50, "red", 30000));
            Assert.Equal("blue", Screen.WaitForColor(x + 150, y + 50, "blue"));
        }

        /// <summary>
        /// The ids of the running Image plugin processes.
        /// </summary>
        private static int[] ImageProcesses()
        {
            // Lists the numeric directories under /proc and keeps those whose cmdline contains
            // Image.exe. A process that exits between listing and reading throws IOException and
            // is dropped.
            return Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(p => p.All(char.IsDigit))
                .Where(p => { try { return File.ReadAllText("/proc/" + p + "/cmdline").Contains("Image.exe"); } catch (IOException) { return false; } })
                .Select(int.Parse).ToArray();
        }

        [Fact]
        public void Job01_StartRegistersAndShowsTheSourcesTheServerHolds()
        {
            // The fixture's "first" picture at 0,0.
            AssertPicture(0, 0);
        }

        [Fact]
        public void Job02_SourceAddAndSourcesAddShowSources()
        {
            _v.Push(VisualizerFixture.Add("SourceAdd", 1, VisualizerFixture.Picture("added", 300, 0)));
            // SourcesAdd carries several sources inside one sources element, here at (600, 0) and
            // (600, 150).
            _v.Push(VisualizerFixture.Add("SourcesAdd", 1, "<sources>" + VisualizerFixture.Picture("many1", 600, 0) + VisualizerFixture.Picture("many2", 600, 150) + "</sources>"));
            AssertPicture(300, 0);
            AssertPicture(600, 0);
            AssertPicture(600, 150);
        }

        [Fact]
        public void Job03_SourceDeleteClosesOne()
        {
            // many2 comes from Job02. It is checked first so the fuchsia below proves a change.
            // The tests treat fuchsia as the colour of an empty screen area.
            AssertPicture(600, 150);
            _v.Push(VisualizerFixture.Add("SourceDelete", 1, "<source id=\"many2\" type=\"image\" />"));
            Assert.Equal("fuchsia", Screen.WaitForColor(600 + 50, 150 + 50, "fuchsia"));
            Assert.DoesNotContain("many2", _v.Get("sources"));
        }

        [Fact]
        public void Job04_SourceChangeMovesAndResizes()
        {
            // "added" was put at (300, 0) by Job02. At 400x200 placed at (300, 300), the red half
            // spans x 300 to 500 and the blue half x 500 to 700. That is why (400, 400) reads red,
            // (600, 400) reads blue, and the old spot (350, 50) turns fuchsia.
            _v.Push(VisualizerFixture.Add("SourceChange", 1, "<source id=\"added\" type=\"image\"><work-parameters><parameter name=\"size\">400x200</parameter>" +
                "<parameter name=\"xy-position\">300x300</parameter><parameter name=\"zindex\">2</parameter></work-parameters></source>"));
            Assert.Equal("red", Screen.WaitForColor(300 + 100, 300 + 100, "red"));
            Assert.Equal("blue", Screen.WaitForColor(300 + 300, 300 + 100, "blue"));
            Assert.Equal("fuchsia", Screen.WaitForColor(300 + 50, 50, "fuchsia"));
        }

        [Fact]
        public void Job05_BackgroundSetsAndClearsThePicture()
        {
            // Every request to this listener gets the same red and blue file bytes, whatever name
            // it asks for.
            var picture = File.ReadAllBytes(Screen.RedBluePicture(200, 100));
            var port = ImageTests.FreePort();
            var listener = ImageTests.Serve("http://127.0.0.1:" + port + "/", request => picture);
            try
            {
                // Without base nothing happens; base with png shows the picture over the whole screen.
                _v.Push("<command name=\"Background\" display-id=\"1\"><work-parameters><parameter name=\"png\">b.png</parameter></work-parameters></command>");
                // The base prefixes the png name. The picture then fills the screen, so (100, 900)
                // lies in its red left half and (1200, 900) in its blue right half.
                _v.Push("<command name=\"Background\" display-id=\"1\"><work-parameters><parameter name=\"base\">http://127.0.0.1:" + port + "/</parameter>" +
                    "<parameter name=\"png\">b.png</parameter></work-parameters></command>");
                Assert.Equal("blue", Screen.WaitForColor(1200, 900, "blue"));
                Assert.Equal("red", Screen.WaitForColor(100, 900, "red"));
                // An empty png element clears the background back to fuchsia.
                _v.Push("<command name=\"Background\" display-id=\"1\"><work-parameters><parameter name=\"base\">http://127.0.0.1:" + port + "/</parameter>" +
                    "<parameter name=\"png\" /></work-parameters></command>");
                Assert.Equal("fuchsia", Screen.WaitForColor(1200, 900, "fuchsia"));

                // A server that gives the length keeps each connection open until its response is
                // let go, and two are opened to one server at most: the third picture comes only
                // if each response is let go.
                var keepingUrl = "http://127.0.0.1:" + ImageTests.FreePort() + "/";
                // The third argument sets the length-giving behaviour that the comment above
                // describes. Each of the three rounds asks for a different file name.
                var keeping = ImageTests.Serve(keepingUrl, request => picture, true);
                for (var i = 0; i < 3; i++)
                {
                    _v.Push("<command name=\"Background\" display-id=\"1\"><work-parameters><parameter name=\"base\">" + keepingUrl + "</parameter>" +
                        "<parameter name=\"png\">" + i + ".png</parameter></work-parameters></command>");
                    Assert.Equal("blue", Screen.WaitForColor(1200, 900, "blue"));
                    // Clearing works even with an unusable base, since only the empty png is
                    // needed to reach fuchsia.
                    _v.Push("<command name=\"Background\" display-id=\"1\"><work-parameters><parameter name=\"base\">x</parameter><parameter name=\"png\" /></work-parameters></command>");
                    Assert.Equal("fuchsia", Screen.WaitForColor(1200, 900, "fuchsia"));
                }
                keeping.Close();
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void Job06_DrawMarksErasesAndClearsTheOverlay()
        {
            // Two points 400 px apart on y = 800; the probe at (900, 800) is their midpoint.
            const string points = "<point x=\"700\" y=\"800\" /><point x=\"1100\" y=\"800\" />";
            _v.Push("<command name=\"Draw\" display-id=\"1\"><line tool=\"marker\" thickness=\"8\" color=\"#00FF00\">" + points + "</line></command>");
            Assert.Equal("green", Screen.WaitForColor(900, 800, "green"));
            // A 20 px eraser along the same points removes the 8 px green stroke.
            _v.Push("<command name=\"Draw\" display-id=\"1\"><line tool=\"eraser\" thickness=\"20\">" + points + "</line></command>");
            Assert.Equal("fuchsia", Screen.WaitForColor(900, 800, "fuchsia"));
            _v.Push("<command name=\"Draw\" display-id=\"1\"><line tool=\"marker\" thickness=\"8\" color=\"#00FF00\"><point x=\"700\" y=\"900\" /><point x=\"1100\" y=\"900\" /></line></command>");
            Assert.Equal("green", Screen.WaitForColor(900, 900, "green"));
            // An eraser line with no points is expected to clear the whole overlay, not just a
            // stroke.
            _v.Push("<command name=\"Draw\" display-id=\"1\"><line tool=\"eraser\" thickness=\"1\" /></command>");
            Assert.Equal("fuchsia", Screen.WaitForColor(900, 900, "fuchsia"));

            // The overlay hides while a video shows and comes back after it (Mono may leave the
            // shown-again window unpainted, so its state is read rather than the screen).
            var overlay = System.Windows.Forms.Application.OpenForms.OfType<ShowAgent.UI.DrawingForm>().Single();
            // The clip file comes from VideoTests.Clip and is addressed like the pictures, by
            // prefixing its path.
            var video = "http://localhost/C" + VideoTests.Clip("red", "blue", 60);
            _v.Push(VisualizerFixture.Add("SourceAdd", 1, "<source id=\"video\" type=\"video\"><meta-info content-url=\"" + video + "\" />" +
                "<work-parameters><parameter name=\"size\">160x120</parameter><parameter name=\"xy-position\">1000x0</parameter><parameter name=\"autostart\">true</parameter></work-parameters></source>"));
            // A 160x120 video at (1000, 0); the probe (1040, 60) lies inside it, with up to 30 s
            // to start.
            Assert.Equal("red", Screen.WaitForColor(1000 + 40, 60, "red", 30000));
            // While the video shows, the empty area is expected black rather than fuchsia.
            Assert.Equal("black", Screen.WaitForColor(900, 900, "black"));
            Assert.False(overlay.IsVisible());
            _v.Push(VisualizerFixture.Add("SourceDelete", 1, "<source id=\"video\" type=\"video\" />"));
            // Both IsVisible() and the form's Visible property must be true, within 15 s of the
            // delete.
            MatroxTests.WaitUntil(() => overlay.IsVisible() && overlay.Visible, 15000);
        }

        [Fact]
        public void Job07_APluginsChangeAndAHeaderReachTheServer()
        {
            // The server's list is split at each closing source tag so that each piece holds one
            // source. The "first" piece must carry media-size, which the pushed XML never had.
            Assert.Contains("<parameter name=\"media-size\">200x100</parameter>", _v.Get("sources").Split(new[] { "</source>" }, StringSplitOptions.None)
                .First(s => s.Contains("id=\"first\"")));

            // Characters outside ASCII reach the server as they were; changes sent in a row all arrive.
            for (var i = 1; i <= 3; i++)
            {
                // The header holds non-ASCII letters together with & and <, and i tells the three
                // changes apart.
                var source = new sourceType { id = "first", type = "image", workparameters = new List<parameterType> { new parameterType { name = "headerText", Value = "Зал & <" + i + ">" } } };
                LongPollClient.LongPollClient.Instance.SendChangeCommand(new commandType { name = "SourceChange", source = source });
            }
            var received = _v.Get("received");
            for (var i = 1; i <= 3; i++)
                Assert.Contains("Зал &amp; &lt;" + i + "&gt;", received);
        }

        [Fact]
        public void Job08_MainProcessPingAnswersForAShownSource()
        {
            // The pipe address passes through NetTools.LocalEndpoint.Address before use. The
            // binding, a NetTcpBinding with no security, must match the one the host exposes.
            var ping = ChannelFactory<IMainProcessPing>.CreateChannel(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress(NetTools.LocalEndpoint.Address("net.pipe://localhost/visualizer/mainprocessping")));
            var description = ping.GetSourceDescription("first");
            // Matches the 200x100 size and 0x0 position pushed for "first" in the fixture.
            Assert.Equal(new System.Drawing.Size(200, 100), description.Size);
            Assert.Equal(new System.Drawing.Point(0, 0), description.XYPosition);
            // Pictures make no preview of their own, so none is listed or given.
            Assert.Empty(ping.GetSourceIDs());
            Assert.Null(ping.GetSourceImage("first"));
            // An unknown id gives null rather than a fault.
            Assert.Null(ping.GetSourceDescription("nothing"));
        }

        [Fact]
        public void Job10_ABadReplyClosesAllSourcesAndRegistersAgain()
        {
            // Process ids are taken first so that only the old plugin processes are tracked. New
            // ones started after re-registering get new ids and do not count.
            var before = ImageProcesses();
            Assert.NotEmpty(before);
            // Not a command the Visualizer can handle, which the job expects to close everything
            // and re-register.
            _v.Push("<no-command>");
            // Waits up to 200 × 100 ms, about 20 s, for every old Image process to end.
            for (var i = 0; i < 200 && ImageProcesses().Intersect(before).Any(); i++) Thread.Sleep(100);
            Assert.Empty(ImageProcesses().Intersect(before));
            // The sources the server holds come back.
            AssertPicture(0, 0);
            // "first" at (0, 0) and "many1" at (600, 0) are both still held by the server.
            AssertPicture(600, 0);
        }

        [Fact]
        public void Job11_CommandsForOtherDisplaysAndUnknownTypesAreSkipped()
        {
            // Display 2 differs from the fixture's display 1, and "no-such-type" names no plugin.
            _v.Push(VisualizerFixture.Add("SourceAdd", 2, VisualizerFixture.Picture("other", 900, 0)));
            _v.Push(VisualizerFixture.Add("SourceAdd", 1, VisualizerFixture.Picture("unknown", 900, 150, "no-such-type")));
            _v.Push(VisualizerFixture.Add("SourceAdd", 1, VisualizerFixture.Picture("valid", 900, 300)));
            // The valid source is pushed last. After it shows, the 2 s sleep gives the skipped
            // ones time to appear if they were going to.
            AssertPicture(900, 300);
            Thread.Sleep(2000);
            // A timeout of 0, so the colour is read without waiting; only red would mean the
            // source was shown.
            Assert.NotEqual("red", Screen.WaitForColor(900 + 50, 50, "fuchsia", 0));
            Assert.NotEqual("red", Screen.WaitForColor(900 + 50, 150 + 50, "fuchsia", 0));
        }

        [Fact]
        public void Job99_ExitClosesEverySourceProcessAndEndsTheProgram()
        {
            Assert.NotEmpty(ImageProcesses());
            // Stopping the host here leaves Runner dead, so the fixture's Dispose skips its own
            // Stop.
            _v.Host.Stop();
            Assert.True(_v.Runner.Join(20000));
            // Waits up to about 10 s for every Image process to be gone.
            for (var i = 0; i < 100 && ImageProcesses().Any(); i++) Thread.Sleep(100);
            Assert.Empty(ImageProcesses());
        }
    }

    /// <summary>
    /// The display's long poll against a server stand-in of the test's own at the configured
    /// address, and the poll's reader against a plain socket.
    /// </summary>
    public class LongPollServiceTests
    {
        /// <summary>
        /// Keeps the ids of the sources it is given, as the screen would show them.
        /// </summary>
        private class Agent : IShowAgent
        {
            public readonly List<string> Shown = new List<string>();
            /// <summary>
            /// Both methods lock Shown because the service may call them while the test reads the
            /// list.
            /// </summary>
            public void AddSources(sourceType[] sources) { lock (Shown) Shown.AddRange(sources.Select(s => s.id)); }
            public void CloseAllSources() { lock (Shown) Shown.Clear(); }
            public void AddSource(sourceType source) { }
            public void CloseSource(sourceType source) { }
            public void SourceChange(sourceType source) { }
            public void CloseShowAgent() { }
            public void DrawLine(lineType[] line) { }
            public string[] GetSourceIDs() { return null; }
            public Visualization.SourceDescription GetSourceDescription(string id) { return null; }
            public byte[] GetSourceImage(string id) { return null; }
        }

        [Fact]
        public void ARetriedRegistrationShowsTheServersSourcesOnceAndWhole()
        {
            // Characters of three bytes, some of them split between two reads.
            var longId = new string('\u20AC', 10000);
            var registers = 0;
            // Listens at the configured server address and answers by the last segment of each
            // request's URL.
            var server = ImageTests.Serve(Configuration.ConfigurationManager.Instance.Configuration.Server, request =>
            {
                switch (request.Url.Segments.Last())
                {
                    case "send":
                        return Encoding.UTF8.GetBytes("<sources><source id=\"one\" type=\"image\" /><source id=\"" + longId + "\" type=\"image\" /></sources>");
                    case "register":
                        // The first registration fails: no client id.
                        return Encoding.UTF8.GetBytes(Interlocked.Increment(ref registers) == 1 ? "" : "client-1");
                    default:
                        // Other routes, such as the poll, wait 1 s and return nothing, so the poll
                        // keeps asking.
                        Thread.Sleep(1000);
                        return new byte[0];
                }
            });
            var agent = new Agent();
            var service = new LongPollService.LongPollService(agent);
            try
            {
                service.Run();
                MatroxTests.WaitUntil(() => registers >= 2);
                // Exactly "one" and the long id, once each. A retried registration must neither
                // repeat the sources nor cut the long id.
                lock (agent.Shown) Assert.Equal(new[] { "one", longId }, agent.Shown);
            }
            finally
            {
                // Ended as the Visualizer ends it, so the aborted poll does not reconnect.
                Configuration.ConfigurationManager.Instance.AppEnd = true;
                service.Stop();
                server.Close();
                // Leaves 3 s for the aborted poll to end before AppEnd is reset for the tests that
                // follow.
                Thread.Sleep(3000);
                Configuration.ConfigurationManager.Instance.AppEnd = false;
            }
        }

        [Fact]
        public void APollReadsACommandWholeAndClosesItsConnection()
        {
            // Two thousand three-byte characters, 6000 bytes, inside the command.
            var command = "<command name=\"SourceChange\">" + new string('\u20AC', 2000) + "</command>";
            // Port 0 lets the system pick a free port, which is read back on the next lines.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var closed = false;
            var server = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    // The request is read once and ignored; only the reply matters.
                    stream.Read(new byte[4096], 0, 4096);
                    // An HTTP/1.0 reply with no length, on a socket this side keeps open. The poll
                    // can only know where the body ends from the "</command>" terminator it is
                    // given.
                    var reply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\n\r\n" + command);
                    stream.Write(reply, 0, reply.Length);
                    // This side stays open: the read ends only when the poll closes its connection.
                    stream.ReadTimeout = 5000;
                    // Read returns 0 once the poll closes its side. After 5 s it throws
                    // IOException instead, which leaves closed false.
                    try { closed = stream.Read(new byte[1], 0, 1) == 0; } catch (IOException) { }
                }
            });
            server.Start();
            try
            {
                // The result must equal the command byte for byte, so the multi-byte characters
                // must survive being read in pieces.
                Assert.Equal(command, HTTPTools.HTTPTools.SendGetData("127.0.0.1", "http://127.0.0.1:" + port + "/async", port, "</command>"));
                // The server thread must finish within 10 s and must have seen the poll close its
                // connection.
                Assert.True(server.Join(10000) && closed);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
