// Stand-in for the Jupiter wall controller: a TCP server on 127.0.0.1:25456 that takes the login
// and the text commands the Jupiter plugin sends, keeps the wall's windows and its RGB channels in
// memory and answers from them. Usage: JupiterController.exe [channels] (default 4); every channel
// carries a 1920x1080 input. Each change of a window is written to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace JupiterController
{
    /// <summary>
    /// Main accepts connections forever and serves each client on its own background thread. Serve
    /// accepts only user "admin" with an empty password line; after a refusal it sends one reply
    /// and drops the client. Every request is answered while holding a lock on Windows, so all
    /// clients share one window table. Answer collects every integer in the line, uses the first
    /// two words as the command and the first integer as the window id. Every command except the
    /// two queries fails unless NewWindowWithId has first created that id.
    /// </summary>
    public static class Program
    {
        private const string Ok = "=00000000";
        private const string Failed = "=00000002";

        private class Window
        {
            public int Channel, X, Y, Width, Height;
        }

        private static readonly Dictionary<int, Window> Windows = new Dictionary<int, Window>();
        private static int _channels = 4;

        public static void Main(string[] args)
        {
            if (args.Length > 0) _channels = int.Parse(args[0]);
            var listener = new TcpListener(IPAddress.Loopback, 25456);
            listener.Start();
            Console.WriteLine("Jupiter controller on 127.0.0.1:25456, " + _channels + " channels");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// The login is a user line and a password line, answered once; then one reply line per
        /// request line.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    var user = reader.ReadLine();
                    var password = reader.ReadLine();
                    var loggedIn = user == "admin" && password == string.Empty;
                    Console.WriteLine("login " + user + (loggedIn ? " accepted" : " refused"));
                    Reply(stream, loggedIn ? "OK" : "Login failed");
                    string request;
                    while (loggedIn && (request = reader.ReadLine()) != null)
                    {
                        lock (Windows) Reply(stream, Answer(request));
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        private static void Reply(NetworkStream stream, string reply)
        {
            var bytes = Encoding.UTF8.GetBytes(reply + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Answer(string request)
        {
            var numbers = Regex.Matches(request, @"-?\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            var words = request.Split(new[] { ' ' }, 3);
            var command = words.Length > 1 ? words[0] + " " + words[1] : request;
            if (command == "+RGBSys GetChannelRange")
                return Ok + " 1 " + _channels;
            if (command == "+RGBSys QueryAllWindows")
                return Ok + string.Concat(Windows.Keys.Select(id => " { { " + id + " } }"));
            if (numbers.Length == 0)
                return Failed;
            var id = numbers[0];
            Window window;
            if (command == "+RGBSys NewWindowWithId")
            {
                if (id < 1 || Windows.ContainsKey(id)) return Failed;
                Windows[id] = new Window();
                return Changed(id);
            }
            if (!Windows.TryGetValue(id, out window))
                return Failed;
            switch (command)
            {
                case "+RGBSys SetChannel":
                    if (numbers.Length < 2 || numbers[1] < 1 || numbers[1] > _channels) return Failed;
                    window.Channel = numbers[1];
                    return Changed(id);
                case "+RGBSys SetAutoDetectTiming":
                case "+RGBSys DetectTiming":
                case "+RGBSys Start":
                    return Ok;
                case "+RGBSys GetInputSize":
                    return window.Channel == 0 ? Ok + " { 0 0 }" : Ok + " { 1920 1080 }";
                case "+Window SetState":
                    // { { id } 3 41 3105 x y w h { -1 } }
                    if (numbers.Length < 8) return Failed;
                    window.X = numbers[4];
                    window.Y = numbers[5];
                    window.Width = numbers[6];
                    window.Height = numbers[7];
                    return Changed(id);
                case "+WinServer DeleteWindow":
                    Windows.Remove(id);
                    Console.WriteLine("window " + id + " deleted");
                    return Ok;
            }
            return Failed;
        }

        private static string Changed(int id)
        {
            var w = Windows[id];
            Console.WriteLine("window " + id + " channel " + w.Channel + " at " + w.X + "," + w.Y + " size " + w.Width + "x" + w.Height);
            return Ok;
        }
    }
}
