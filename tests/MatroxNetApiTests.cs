using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Interfaces;
using MatroxNetApi.MatroxNetApiSdk;
using MatroxNetApiServer;
using Xunit;
using static Tests.MatroxTests;

namespace Tests
{
    /// <summary>
    /// The network API plugins against the network API stand-in, on a free port set through
    /// MATROX_NETAPI_PORT.
    /// </summary>
    public class MatroxNetApiTests : IDisposable
    {
        private readonly MainProcessHost _host = new MainProcessHost();
        private readonly VideowallConfiguration _configuration = MatroxTests.Configuration();
        private readonly int _port;
        private Server _server;
        private IVisualizatorModule _module;

        public MatroxNetApiTests()
        {
            _port = FreePort();
        }

        /// <summary>
        /// A free port, set as MATROX_NETAPI_PORT.
        /// </summary>
        public static int FreePort()
        {
            var port = ImageTests.FreePort();
            Environment.SetEnvironmentVariable("MATROX_NETAPI_PORT", port.ToString());
            return port;
        }

        [Fact]
        public void MatroxNetApiPluginWritesInputsAndDrivesWallWindows()
        {
            _server = new Server(_port, "DVI 1=1920x1080", "SDI 2=0x0", "R&D 3=640x480");
            var inputs = _configuration.Inputs;
            Directory.CreateDirectory(inputs);
            File.WriteAllText(Path.Combine(inputs, "old.vmfu"), "");
            var plugin = new MatroxNetApi.MatroxNetApiPlugin();
            _module = plugin.VisualizatorModule;
            _module.Init();

            // The first pass clears the folder; input 1 is named by the configuration.
            WaitUntil(() => File.Exists(Path.Combine(inputs, "Camera.vmfu")) && File.Exists(Path.Combine(inputs, "Input 2.vmfu")) && File.Exists(Path.Combine(inputs, "Input 3.vmfu")));
            Assert.False(File.Exists(Path.Combine(inputs, "old.vmfu")));
            Assert.Equal("R&D 3", XDocument.Load(Path.Combine(inputs, "Input 3.vmfu")).Root.Elements("parameter").Last().Value);
            Assert.Contains("<parameter name='inputName'>DVI 1</parameter>", File.ReadAllText(Path.Combine(inputs, "Camera.vmfu")));
            Assert.Contains("<parameter name='enabled'>False</parameter>", File.ReadAllText(Path.Combine(inputs, "Input 2.vmfu")));

            _module.ShowSource(Source("w1", "videowall", "inputName", "DVI 1", "size", "320x180", "xy-position", "10x20", "zindex", "2",
                "aspect-ratio", "yes", "showHeader", "true", "headerText", "Cam"), plugin.SourceCreator);
            var report = _host.WaitForCommand(c => c.name == "SourceChange" && c.source.id == "w1");
            Assert.Equal("1920x1080", report.source.metainfo.parameter.Single(p => p.name == "media-size").Value);
            var window = _server.Windows.Single();
            Assert.Equal(new object[] { "w1", "DVI 1", 10, 20, 320, 180, true, 2, true, "Cam" },
                new object[] { window.Id, window.Input, window.X, window.Y, window.Width, window.Height, window.KeepAspect, window.Z, window.ShowHeader, window.Text });
            Assert.Equal(new Size(320, 180), _module.GetSourceDescription("w1").Size);
            Assert.Equal(Color.Red.ToArgb(), PreviewColor(_module, "w1").ToArgb());

            // Moved, resized, raised and without header; the aspect given at show is kept.
            _module.SourceChange(ImageTests.Source("w1", "videowall", null, null, "size", "640x360", "xy-position", "30x40", "zindex", "5", "showHeader", "false"));
            WaitUntil(() => window.X == 30 && window.Y == 40 && window.Width == 640 && window.Z == 5 && !window.ShowHeader);
            Assert.True(window.KeepAspect);

            // An input that does not exist opens no window.
            _module.ShowSource(Source("w2", "videowall", "inputName", "Nope", "size", "10x10", "xy-position", "0x0"), plugin.SourceCreator);
            Assert.Null(_host.WaitForCommand(c => c.source.id == "w2", 1000));
            Assert.Single(_server.Windows);

            _module.CloseSource("w1");
            WaitUntil(() => _server.Windows.Count == 0);

            // The server restarts: the plugin reconnects, and input 2 now has a signal. Its own
            // waits add up to 17 s (a reply's 10 s timeout, 1 s before each connect, 5 s between
            // refreshes); a loaded machine gets room beyond that.
            _server.Dispose();
            _server = new Server(_port, "DVI 1=1920x1080", "SDI 2=1280x720");
            WaitUntil(() => File.ReadAllText(Path.Combine(inputs, "Input 2.vmfu")).Contains(">True<"), 40000);
        }

        [Fact]
        public void MatroxNetApiPluginStopsConnectingOnceDisposed()
        {
            // No server: the plugin keeps trying until it is disposed, and not after (a try under
            // way ends within its 5 s wait).
            _module = new MatroxNetApi.MatroxNetApiPlugin().VisualizatorModule;
            _module.Init();
            Thread.Sleep(1000);
            _module.Dispose();
            Thread.Sleep(6500);
            _server = new Server(_port);
            Thread.Sleep(3000);
            Assert.Equal(0, _server.Connections);
        }

        [Fact]
        public void MatroxStreamVideoPluginShowsAStreamInAWallWindow()
        {
            _server = new Server(_port);
            var plugin = new MatroxStreamVideoPlugin.MatroxStreamVideoPlugin();
            _module = plugin.VisualizatorModule;
            _module.Init();
            WaitUntil(() => _server.Connections > 0);
            Thread.Sleep(500);

            _module.ShowSource(ImageTests.Source("s1", "stream-video", "rtsp://127.0.0.1:8554/cam", null, "size", "320x240", "xy-position", "10x20"), plugin.SourceCreator);
            WaitUntil(() => _server.Windows.Count == 1);
            var stream = _server.Inputs.Single();
            Assert.Equal("rtsp://127.0.0.1:8554/cam", stream.Url);
            Assert.Equal(stream.Name, _server.Windows[0].Input);
            Assert.Equal(new Point(10, 20), _module.GetSourceDescription("s1").XYPosition);
            Assert.Equal(Color.Red.ToArgb(), PreviewColor(_module, "s1").ToArgb());

            _module.SourceChange(ImageTests.Source("s1", "stream-video", null, null, "size", "640x480", "xy-position", "50x60"));
            WaitUntil(() => _module.GetSourceDescription("s1").Size == new Size(640, 480));

            // Without a URL nothing is created.
            _module.ShowSource(ImageTests.Source("s2", "stream-video", null, null, "size", "320x240", "xy-position", "10x20"), plugin.SourceCreator);
            Thread.Sleep(1000);
            Assert.Single(_server.Inputs);

            // Closing deletes the window, then the stream.
            _module.CloseSource("s1");
            WaitUntil(() => _server.Windows.Count == 0 && _server.Inputs.Count == 0);
        }

        public void Dispose()
        {
            if (_module != null) _module.Dispose();
            if (_server != null) _server.Dispose();
            Environment.SetEnvironmentVariable("MATROX_NETAPI_PORT", null);
            _configuration.Dispose();
            _host.Dispose();
        }
    }

    /// <summary>
    /// The client's rules against a scripted device (no main process host: Mono's WCF listener
    /// fails later when a host that nothing connected to is aborted).
    /// </summary>
    public class MatroxNetApiCommandTests
    {
        [Fact]
        public void CommandsReadRepliesUpToThePromptAndParseTheirStatus()
        {
            // Replies of a device that echoes the request, sends long replies in parts and numbers
            // its status words.
            var listener = new TcpListener(IPAddress.Loopback, MatroxNetApiTests.FreePort());
            listener.Start();
            TcpClient client = null;
            var ended = new ManualResetEvent(false);
            new Thread(() =>
            {
                try
                {
                    client = listener.AcceptTcpClient();
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    Action<string> write = text => stream.Write(Encoding.UTF8.GetBytes(text), 0, Encoding.UTF8.GetByteCount(text));
                    write("Welcome\r\n>");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line == "long")
                        {
                            write("long\r\n" + new string('x', 300));
                            Thread.Sleep(200);
                            write("y\r\n>");
                        }
                        else
                            write(line == "empty" ? "\r\n>" : line + "\r\n" + line.Substring(1) + "\r\n>");
                    }
                }
                catch (Exception)
                {
                }
                ended.Set();
            }) { IsBackground = true }.Start();

            // Before the connection is started every command answers Empty.
            var matrox = new MatroxNetApi.MatroxNetApiSdk.Matrox(Path.GetTempPath(), 10, 10, 0);
            Assert.False(matrox.DeleteWindow("w"));
            Assert.Empty(matrox.GetInputs());
            var connection = new Connection();
            connection.Start();
            try
            {
                Assert.True(connection.Connected);
                Assert.Equal(CommandStatus.NotFound, new Command(connection, "xnotfound7").Execute());
                Assert.Equal(CommandStatus.AlreadyExist, new Command(connection, "-ALREADYEXIST").Execute());
                var command = new Command(connection, "long");
                Assert.Equal(CommandStatus.OK, command.Execute());
                Assert.Equal("\r\n" + new string('x', 300) + "y", command.Response);
                Assert.Equal(CommandStatus.Empty, new Command(connection, "empty").Execute());

                // Stopping closes the connection.
                connection.Stop();
                Assert.True(ended.WaitOne(5000));
            }
            finally
            {
                connection.Stop();
                listener.Stop();
                client.Close();
            }
        }
    }
}
