// Stand-in for the Matrox network API server (a device service): listens on 127.0.0.1, keeps its
// inputs, stream sources and wall windows in memory and answers the command lines described in
// README.md beside this file. It shows no picture; a preview is the plain colour of the input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MatroxNetApiServer
{
    /// <summary>
    /// The constructor parses the inputs, starts listening and hands each connection to its own
    /// thread. Each thread sends a banner, then answers every line with one reply followed by a
    /// prompt. Execute splits a line into tokens, with a quoted string kept as one token, and holds
    /// a lock on the server, so all connections share Inputs and Windows. It picks the case from
    /// the first two tokens plus the token count, so "window z w1 5" gives "window z 4", while the
    /// same command with a missing or extra argument gives InvalidCommand. A bad number gives
    /// InvalidParameters. Dispose stops the listener and closes every client.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// A capture input (no Url; no signal when its size is 0) or a stream source.
        /// </summary>
        public class Input
        {
            public string Name, Url;
            public int Width, Height;
        }

        public class Window
        {
            public string Id, Input, Text;
            public int X, Y, Width, Height, Z;
            public bool KeepAspect, ShowHeader;
        }

        private static readonly Color[] Colors = { Color.Red, Color.Lime, Color.Blue };

        public readonly List<Input> Inputs = new List<Input>();
        public readonly List<Window> Windows = new List<Window>();
        public int Connections;
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <param name="inputs">Capture inputs as "name=<width>x<height>".</param>
        public Server(int port, params string[] inputs)
        {
            foreach (var input in inputs.Select(i => Regex.Match(i, @"^(.*)=(\d+)x(\d+)$")))
                Inputs.Add(new Input { Name = input.Groups[1].Value, Width = int.Parse(input.Groups[2].Value), Height = int.Parse(input.Groups[3].Value) });
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Serves on the port MATROX_NETAPI_PORT names (else 23) until it is killed.
        /// </summary>
        public static void Main(string[] args)
        {
            using (new Server(int.Parse(Environment.GetEnvironmentVariable("MATROX_NETAPI_PORT") ?? "23"), args))
                Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) _clients.ForEach(c => c.Close());
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    Interlocked.Increment(ref Connections);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                Write(stream, "Matrox network API stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                    Write(stream, Execute(line));
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        private static void Write(Stream stream, string reply)
        {
            var bytes = Encoding.UTF8.GetBytes(reply + "\r\n>");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Executes one command line and gives the reply without its prompt.
        /// </summary>
        public string Execute(string line)
        {
            var a = Regex.Matches(line, "\"([^\"]*)\"|\\S+").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
            lock (this)
            {
                var window = a.Length > 2 && a[0] == "window" ? Windows.Find(w => w.Id == a[2]) : null;
                try
                {
                    switch (string.Join(" ", a.Take(2)) + " " + a.Length)
                    {
                        case "inputs 1":
                            return string.Join("\r\n", Inputs.Where(i => i.Url == null).Select(i =>
                                string.Format("{0} {1} {2} {3} \"{4}\"", Inputs.IndexOf(i) + 1, i.Width, i.Height, i.Width > 0 ? 1 : 0, i.Name)));
                        case "windows 1":
                            return string.Join("\r\n", Windows.Select(w => string.Format("\"{0}\" {1} {2} {3} {4} {5}", w.Id, w.X, w.Y, w.Width, w.Height, w.Z)));
                        case "source add 4":
                            if (Inputs.Any(i => i.Name == a[2])) return "AlreadyExist";
                            if (!Uri.IsWellFormedUriString(a[3], UriKind.Absolute)) return "InvalidParameters";
                            Inputs.Add(new Input { Name = a[2], Url = a[3] });
                            return "OK";
                        case "source delete 3":
                            return Inputs.RemoveAll(i => i.Url != null && i.Name == a[2]) > 0 ? "OK" : "NotFound";
                        case "window add 12":
                            if (window != null) return "AlreadyExist";
                            if (!Inputs.Any(i => i.Name == a[3])) return "NotFound";
                            Windows.Add(new Window { Id = a[2], Input = a[3], X = int.Parse(a[4]), Y = int.Parse(a[5]), Width = int.Parse(a[6]), Height = int.Parse(a[7]),
                                KeepAspect = a[8] == "1", Z = int.Parse(a[9]), ShowHeader = a[10] == "1", Text = a[11] });
                            return "OK";
                        case "window set 8":
                            if (window == null) return "NotFound";
                            window.X = int.Parse(a[3]);
                            window.Y = int.Parse(a[4]);
                            window.Width = int.Parse(a[5]);
                            window.Height = int.Parse(a[6]);
                            window.KeepAspect = a[7] == "1";
                            return "OK";
                        case "window z 4":
                            if (window == null) return "NotFound";
                            window.Z = int.Parse(a[3]);
                            return "OK";
                        case "window text 5":
                            if (window == null) return "NotFound";
                            window.ShowHeader = a[3] == "1";
                            window.Text = a[4];
                            return "OK";
                        case "window delete 3":
                            return Windows.Remove(window) ? "OK" : "NotFound";
                        case "window preview 6":
                            if (window == null) return "NotFound";
                            var input = Inputs.Find(i => i.Name == window.Input);
                            using (var bitmap = new Bitmap(int.Parse(a[3]), int.Parse(a[4])))
                            {
                                using (var graphics = Graphics.FromImage(bitmap))
                                    graphics.Clear(input == null || input.Width == 0 && input.Url == null ? Color.Black : Colors[Inputs.IndexOf(input) % 3]);
                                bitmap.Save(a[5], ImageFormat.Png);
                            }
                            return "OK";
                        default:
                            return "InvalidCommand";
                    }
                }
                catch (Exception)
                {
                    return "InvalidParameters";
                }
            }
        }
    }
}
