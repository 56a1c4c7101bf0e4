/*
 * Exercises the Jupiter, Nordevia, Yuan and stream video plugins against a shared MainProcessHost,
 * the JupiterController process and a loopback TCP server. Each test gets a VideowallConfiguration
 * built from a settings fragment; its Inputs folder is where the plugins write their .vmfu input
 * files. Tests read those files back with ReadInputFile and Parameter, build sources with Source
 * or Meta, and wait on controller log lines, host commands or screen colours. Dispose undoes
 * environment variables, the configuration and any controller a test started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Interfaces;
using Persistence.XSD;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The videowall plugins with their device stand-ins, each test with its own videowall
    /// settings and inputs folder.
    /// </summary>
    public class VideowallTests : IClassFixture<MainProcessHost>, IDisposable
    {
        /// <summary>
        /// The 64x64 preview size sets the preview checked later. Input 2's name, escaped as XML,
        /// names its input file, and YuanModel prefixes the Yuan file names.
        /// </summary>
        private VideowallConfiguration _configuration = new VideowallConfiguration("<PreviewWidth>64</PreviewWidth>" +
            "<PreviewHeight>64</PreviewHeight><PreviewTimeOut>100</PreviewTimeOut>" +
            "<Inputs><Input id='2' name='Cam &amp; Mic' /></Inputs><NordeviaCustomPreview>true</NordeviaCustomPreview><YuanModel>SC0710</YuanModel>");
        /// <summary>
        /// Not readonly, because the first Jupiter test swaps the configuration and with it this
        /// folder.
        /// </summary>
        private string _inputs;
        private readonly MainProcessHost _host;
        /// <summary>
        /// Filled from the controller's output thread and read by the test thread, so every access
        /// takes the lock.
        /// </summary>
        private readonly List<string> _controllerLog = new List<string>();
        private Process _controller;

        /// <summary>
        /// xUnit passes in the one host shared by the whole class, while the class itself is made
        /// anew per test, so each test gets a fresh configuration.
        /// </summary>
        public VideowallTests(MainProcessHost host)
        {
            _host = host;
            _inputs = _configuration.Inputs;
        }

        private static metaInfoType ReadInputFile(string path)
        {
            // Input files are XML with a meta-info root that maps onto metaInfoType.
            using (var stream = File.OpenRead(path))
                return (metaInfoType)new XmlSerializer(typeof(metaInfoType), new XmlRootAttribute("meta-info")).Deserialize(stream);
        }

        private static string Parameter(metaInfoType metainfo, string name)
        {
            // First throws when the parameter is absent, which fails the test right there.
            return metainfo.parameter.First(p => p.name == name).Value;
        }

        private static string WaitForFile(string path)
        {
            // Polls up to 200 times at 100 ms, then waits 300 ms more so a file that just appeared
            // is complete. The path is returned even if the file never came, and reading it then
            // fails.
            for (var i = 0; i < 200 && !File.Exists(path); i++) Thread.Sleep(100);
            Thread.Sleep(300);
            return path;
        }

        private void StartController()
        {
            // Runs the controller from the test output folder with argument 3, reading its
            // standard output asynchronously, line by line.
            _controller = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JupiterController.exe"), "3")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _controller.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_controllerLog) _controllerLog.Add(e.Data); };
            _controller.BeginOutputReadLine();
        }

        /// <summary>
        /// Searches the whole log on every pass, so a line logged before the call also matches.
        /// Returns the earliest matching line, and gives up after 150 passes of 100 ms.
        /// </summary>
        private Match WaitForControllerLine(string pattern)
        {
            for (var i = 0; i < 150; i++)
            {
                lock (_controllerLog)
                {
                    var match = _controllerLog.Select(l => Regex.Match(l, pattern)).FirstOrDefault(m => m.Success);
                    if (match != null) return match;
                }
                Thread.Sleep(100);
            }
            throw new Exception("The controller never logged " + pattern);
        }

        private static sourceType Source(string id, string type, metaInfoType metainfo, params string[] workParameters)
        {
            var source = ImageTests.Source(id, type, null, null, workParameters);
            // Replacing the metainfo puts the input file's parameters there, while the trailing
            // strings stay work parameters.
            source.metainfo = metainfo;
            return source;
        }

        private static metaInfoType Meta(params string[] parameters)
        {
            // ImageTests.Source is used only to turn name, value pairs into a parameter list.
            var meta = ImageTests.Source(null, null, null, null, parameters).workparameters;
            return new metaInfoType { parameter = meta };
        }

        [Fact]
        public void JupiterListsChannelsAndShowsMovesSwitchesAndClosesWindowsOnTheController()
        {
            // The shipped videowall settings, with only an inputs folder of this test's own.
            _configuration.Dispose();
            _configuration = new VideowallConfiguration(null);
            _inputs = _configuration.Inputs;
            Directory.CreateDirectory(_inputs);
            // A stale input file; after Init only the three channel files are left.
            File.WriteAllText(Path.Combine(_inputs, "old.vmfu"), "");
            StartController();
            var plugin = new Jupiter.NordeviaPlugin();
            var module = plugin.VisualizatorModule;
            try
            {
                module.Init();
                Assert.Equal(new[] { "Input 1.vmfu", "Input 2.vmfu", "Input 3.vmfu" }, Directory.GetFiles(_inputs).Select(Path.GetFileName).OrderBy(f => f));
                var camera = ReadInputFile(Path.Combine(_inputs, "Input 2.vmfu"));
                Assert.Equal("2", Parameter(camera, "inputID"));

                // Channel 2 (1920x1080) fitted into a 400x400 box at 10,20.
                module.ShowSource(Source("j1", "videowall", camera, "size", "400x400", "xy-position", "10x20", "aspect-ratio", "yes"), plugin.SourceCreator);
                // Fitting 1920x1080 into 400x400 gives 400x225 (400 * 1080 / 1920). The spare 175
                // splits to 87 above, so y is 20 + 87 = 107. Group 1 captures the controller's
                // window number.
                var window = WaitForControllerLine(@"window (\d+) channel 2 at 10,107 size 400x225").Groups[1].Value;
                // The channel's size reaches the host as media-size.
                var report = _host.WaitForCommand(c => c.name == "SourceChange" && c.source.id == "j1");
                Assert.Equal("1920x1080", report.source.metainfo.parameter.First(p => p.name == "media-size").Value);

                // Switched to channel 3 and fitted into a wider box.
                module.SourceChange(Source("j1", "videowall", null, "inputID", "3", "size", "200x100", "xy-position", "30x40"));
                // Same window number, so the switch reuses the window. The height-limited fit is
                // 177x100, and the spare 23 splits to 11 on the left, so x is 30 + 11 = 41.
                WaitForControllerLine("window " + window + " channel 3 at 41,40 size 177x100");
                module.CloseSource("j1");
                WaitForControllerLine("window " + window + " deleted");

                // The controller restarts empty; the plugin logs in again and opens new windows there.
                _controller.Kill();
                _controller.WaitForExit();
                // Cleared so the waits below cannot match lines from the killed controller.
                lock (_controllerLog) _controllerLog.Clear();
                StartController();
                WaitForControllerLine("login admin accepted");
                // The controller logs the login before it answers; the plugin takes the answer in first.
                Thread.Sleep(1000);
                module.ShowSource(Source("j2", "videowall", Meta("inputID", "1"), "size", "100x100", "xy-position", "0x0", "aspect-ratio", "no"), plugin.SourceCreator);
                // With aspect-ratio no, the window fills the box exactly.
                WaitForControllerLine(@"window \d+ channel 1 at 0,0 size 100x100");
            }
            finally
            {
                module.Dispose();
            }
        }

        [Fact]
        public void JupiterNamesItsInputFilesFromTheSettings()
        {
            StartController();
            var module = new Jupiter.NordeviaPlugin().VisualizatorModule;
            try
            {
                module.Init();
                // The settings name input 2, so its file and content URL carry that name.
                Assert.Equal("Cam & Mic", ReadInputFile(Path.Combine(_inputs, "Cam & Mic.vmfu")).contenturl);
            }
            finally
            {
                module.Dispose();
            }
        }

        /// <summary>
        /// Controller replies in each shape the plugin reads, and what it makes of them.
        /// </summary>
        [Fact]
        public void JupiterReadsTheControllerReplies()
        {
            var requests = new List<string>();
            // Replies are keyed by a request's first two words; anything else gets =00000000. The
            // padded reply plus CRLF is 257 bytes, so the CR is byte 256, ending one 256-byte
            // read, and the LF begins the next.
            var replies = new Dictionary<string, string>
            {
                { "+RGBSys GetChannelRange", "=00000000 1 6" },
                { "+RGBSys GetInputSize", "=00000000 { 720 1280 }" },
                // Long enough that its CRLF falls across two of the plugin's 256-byte reads.
                { "+RGBSys QueryAllWindows", "=00000000 { { 12 } 0 } { { 345 } 1 }".PadRight(255) },
                { "+RGBSys NewWindowWithId", "=00000000" },
                { "+RGBSys SetChannel", "=0000000A" },
                { "+Window SetState", "=00000001" },
            };
            // The Jupiter client below connects to this loopback port.
            var listener = new TcpListener(IPAddress.Loopback, 25456);
            listener.Start();
            TcpClient client = null;
            // Set once the server sees the connection end, through a null line or an IOException.
            var closed = new ManualResetEvent(false);
            new Thread(() =>
            {
                StreamReader reader = null;
                Action<string> reply = text => client.GetStream().Write(Encoding.UTF8.GetBytes(text + "\r\n"), 0, text.Length + 2);
                // The first login is refused: the plugin connects again.
                foreach (var answer in new[] { "Login failed", "OK" })
                {
                    client = listener.AcceptTcpClient();
                    reader = new StreamReader(client.GetStream());
                    // Each login sends two lines before it waits for an answer.
                    reader.ReadLine();
                    reader.ReadLine();
                    reply(answer);
                }
                try
                {
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        lock (requests) requests.Add(line);
                        var command = string.Join(" ", line.Split(' ').Take(2));
                        reply(replies.ContainsKey(command) ? replies[command] : "=00000000");
                    }
                }
                catch (IOException)
                {
                }
                closed.Set();
            }) { IsBackground = true }.Start();
            var jupiter = new Jupiter.JupiterSDK.Jupiter();
            try
            {
                // The reply's range 1 6 gives 6 channels.
                Assert.Equal(6, jupiter.GetChannelCount());
                Assert.Equal(new[] { 12, 345 }, jupiter.GetWindowIds());
                int width, height;
                Assert.True(jupiter.GetInputSize(5, out width, out height));
                Assert.Equal(new[] { 720, 1280 }, new[] { width, height });
                // A portrait input in a square box: full height, centred across.
                Assert.True(jupiter.ChangeWindow(5, 0, 0, 1000, 1000, true));
                Assert.Contains("+Window SetState { { 5 } 3 41 3105 219 0 562 1000 { -1 } }", requests);
                // A channel the controller refuses: no window id, though the window was placed.
                Assert.Equal(0, jupiter.OpenWindow(9, 7, 8, 10, 10));
                Assert.Contains(requests, r => r.EndsWith(" 3 41 3105 7 8 10 10 { -1 } }"));
                // Disposed, the plugin closes its connection.
                jupiter.Dispose();
                // Waits up to three seconds for the server thread to see the close.
                Assert.True(closed.WaitOne(3000));
            }
            finally
            {
                // Repeated in finally so the connection and listener also go away when an
                // assertion fails first.
                jupiter.Dispose();
                listener.Stop();
                if (client != null) client.Close();
            }
        }

        [Fact]
        public void NordeviaFetchesItsInputsAndShowsOneLetterboxedWithItsPreview()
        {
            // The test then expects two input files; Dispose clears the variable.
            Environment.SetEnvironmentVariable("RGBEASY_INPUTS", "2");
            var plugin = new Nordevia.NordeviaPlugin();
            var module = plugin.VisualizatorModule;
            module.Init();
            // Input 1 keeps a generic name, while input 2 takes its name from the settings.
            var first = ReadInputFile(WaitForFile(Path.Combine(_inputs, "Input 1.vmfu")));
            var second = ReadInputFile(WaitForFile(Path.Combine(_inputs, "Cam & Mic.vmfu")));
            Assert.Equal(new[] { "1", "320x180", "True", "true" }, new[] { "inputID", "media-size", "enabled", "mute" }.Select(n => Parameter(first, n)));
            Assert.Equal("2", Parameter(second, "inputID"));

            // 320x180 fitted into 400x400 is 400x225 (400 * 180 / 320). That leaves 175 rows, and
            // 87 of them lie above the picture.
            module.ShowSource(Source("n1", "videowall", first, "size", "400x400", "xy-position", "50x60", "aspect-ratio", "yes"), plugin.SourceCreator);
            // The 16:9 signal letterboxed in the square window.
            MatroxTests.WaitUntil(() => module.GetSourceDescription("n1").Size == new System.Drawing.Size(400, 225), 15000);
            // The picture's place on the screen: the window's, and below it half the letterbox.
            Assert.Equal(new System.Drawing.Point(50, 60 + 175 / 2), module.GetSourceDescription("n1").XYPosition);
            // The custom preview: the first input's frames (red), scaled into 64x64.
            System.Drawing.Bitmap preview = null;
            // 64 wide at 320x180 is 36 high. The loop keeps the last bitmap so its centre pixel,
            // 32,18, can be read.
            MatroxTests.WaitUntil(() => (preview = Preview(module, "n1")) != null && preview.Width == 64 && preview.Height == 36, 15000);
            var pixel = preview.GetPixel(32, 18);
            Assert.Equal(new[] { 255, 0, 0 }, new int[] { pixel.R, pixel.G, pixel.B });
            module.CloseSource("n1");
        }

        [Fact]
        public void NordeviaFormIsCollectedOnceClosed()
        {
            // The form is made in a non-inlined method so that no local here keeps it alive.
            // Collecting, running finalizers and collecting again frees what the finalizers
            // released, so a live reference then means something still holds the closed form.
            var form = ClosedNordeviaForm();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(form.IsAlive);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static WeakReference ClosedNordeviaForm()
        {
            var form = new Nordevia.UI.MainForm(IntPtr.Zero);
            form.Show();
            form.Close();
            return new WeakReference(form);
        }

        private static System.Drawing.Bitmap Preview(IVisualizatorModule module, string id)
        {
            var png = module.GetCustomSourcePreview(id);
            // Null while the module has no preview; otherwise the bytes are decoded as an image.
            return png == null ? null : new System.Drawing.Bitmap(new MemoryStream(png));
        }

        [Fact]
        public void YuanFetchesItsInputsAndShowsOne()
        {
            // Two devices give input files 0 and 1 under the Yuan folder, named with the model
            // from the settings.
            Environment.SetEnvironmentVariable("QCAP_DEVICES", "2");
            var plugin = new Yuan.YuanPlugin();
            var module = plugin.VisualizatorModule;
            module.Init();
            var input = ReadInputFile(WaitForFile(Path.Combine(_inputs, "Yuan", "SC0710 Input 1.vmfu")));
            Assert.Equal(new[] { "1", "0" }, new[] { "inputID", "volume" }.Select(n => Parameter(input, n)));
            Assert.True(File.Exists(Path.Combine(_inputs, "Yuan", "SC0710 Input 0.vmfu")));

            module.ShowSource(Source("y1", "videowall", input, "size", "300x200", "xy-position", "100x100", "aspect-ratio", "yes"), plugin.SourceCreator);
            // Once the window sits at 100,100, 250,200 is the middle of the 300x200 window.
            MatroxTests.WaitUntil(() => module.GetSourceDescription("y1").XYPosition == new System.Drawing.Point(100, 100), 15000);
            // The second input (green), and no error picture: the input file's volume was understood.
            Assert.Equal("green", Screen.WaitForColor(250, 200, "green"));
            module.CloseSource("y1");
        }

        [Fact]
        public void NordeviaStreamVideoOpensTheStreamAndShowsAnErrorWithoutTheDecoder()
        {
            Environment.SetEnvironmentVariable("SQXEASY_ON", "1");
            var plugin = new NordeviaStreamVideoPlugin.NordeviaStreamVideoPlugin();
            var module = plugin.VisualizatorModule;
            var meta = new metaInfoType { contenturl = "rtsp://127.0.0.1/wall", parameter = new List<parameterType>() };
            module.ShowSource(Source("s1", "stream-video", meta, "size", "240x120", "xy-position", "100x100", "aspect-ratio", "yes"), plugin.SourceCreator);
            MatroxTests.WaitUntil(() => module.GetSourceDescription("s1").XYPosition == new System.Drawing.Point(100, 100), 15000);
            // With SQXEASY_ON set, the middle of s1, 220,160, must not turn red within one second.
            Assert.NotEqual("red", Screen.WaitForColor(220, 160, "red", 1000));

            Environment.SetEnvironmentVariable("SQXEASY_ON", null);
            module.ShowSource(Source("s2", "stream-video", meta, "size", "240x120", "xy-position", "400x100"), plugin.SourceCreator);
            // With the variable unset, the middle of s2, 520,160, shows the red error picture.
            Assert.Equal("red", Screen.WaitForColor(520, 160, "red"));
            module.CloseSource("s1");
            module.CloseSource("s2");
        }

        /// <summary>
        /// What an input file says reaches the source; a work parameter of the same name wins.
        /// </summary>
        [Fact]
        public void CaptureSourcesTakeInputAndSoundFromTheInputFile()
        {
            var nordevia = new Nordevia.NordeviaPlugin().SourceCreator;
            // inputID has spaces around it, yet it still reads as 2.
            var file = Meta("inputID", " 2 ", "mute", "true");
            var meta = (Nordevia.NordeviaSourceMeta)nordevia.CreateSource(Source("a", "videowall", file));
            Assert.Equal(2, meta.InputId);
            Assert.True(meta.Mute);
            // The work parameter mute false wins over the file's true.
            meta = (Nordevia.NordeviaSourceMeta)nordevia.CreateSource(Source("a", "videowall", file, "mute", "false"));
            Assert.False(meta.Mute);
            // A non-numeric inputID gives 0.
            Assert.Equal(0, ((Nordevia.NordeviaSourceMeta)nordevia.CreateSource(Source("a", "videowall", Meta("inputID", "x")))).InputId);

            var yuan = new Yuan.YuanPlugin().SourceCreator;
            file = Meta("inputID", "0", "volume", "30");
            Assert.Equal("30", ((Yuan.YuanSourceMeta)yuan.CreateSource(Source("b", "videowall", file))).Volume);
            // The work parameter volume 80 wins over the file's 30.
            Assert.Equal("80", ((Yuan.YuanSourceMeta)yuan.CreateSource(Source("b", "videowall", file, "volume", "80"))).Volume);
        }

        public void Dispose()
        {
            // Cleared so no later test inherits device counts or the decoder switch.
            foreach (var name in new[] { "RGBEASY_INPUTS", "QCAP_DEVICES", "SQXEASY_ON" })
                Environment.SetEnvironmentVariable(name, null);
            _configuration.Dispose();
            // Killed only if this test started the controller and it is still running.
            if (_controller != null && !_controller.HasExited) _controller.Kill();
        }
    }
}
