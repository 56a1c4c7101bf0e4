// Stand-in for the content server that commands the displays. It holds the sources it is given
// and hands a display the commands a tester posts:
//   GET  register?...        registers a display, answers its client id
//   POST send                a display's request (form field "request"): GetSources is answered
//                            with the sources held, SourceChange updates the source it names
//   GET  async?client-id=    long poll: the next command posted since the display registered, or
//                            empty after 20 s
//   POST push                (tester) the body is passed to every registered display as it is; a
//                            command in it also updates the sources held
//   GET  sources, received   (tester) the sources held; the SourceChange commands displays sent
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace ContentServer
{
    public static class ContentServer
    {
        private static readonly List<XElement> Sources = new List<XElement>();
        private static readonly List<XElement> Received = new List<XElement>();
        private static readonly ConcurrentDictionary<string, BlockingCollection<string>> Clients = new ConcurrentDictionary<string, BlockingCollection<string>>();
        private static int _clients;

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/server/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Content server stand-in at " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            var answer = string.Empty;
            try
            {
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                switch (context.Request.Url.Segments.Last())
                {
                    case "register":
                        answer = "client-" + Interlocked.Increment(ref _clients);
                        Clients[answer] = new BlockingCollection<string>();
                        break;
                    case "send":
                        answer = Send(HttpUtility.ParseQueryString(body, Encoding.GetEncoding(1251))["request"]);
                        break;
                    case "async":
                        string command;
                        var queue = Clients[context.Request.QueryString["client-id"]];
                        if (queue.TryTake(out command, 20000)) answer = command;
                        break;
                    case "push":
                        Push(body);
                        break;
                    case "sources":
                        lock (Sources) answer = new XElement("sources", Sources).ToString();
                        break;
                    case "received":
                        lock (Received) answer = new XElement("received", Received).ToString();
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string Send(string request)
        {
            var command = XElement.Parse(request).Element("command");
            if ((string)command.Attribute("name") == "GetSources")
                lock (Sources) return new XElement("sources", Sources).ToString(SaveOptions.DisableFormatting);
            if ((string)command.Attribute("name") == "SourceChange")
            {
                lock (Received) Received.Add(command);
                Apply(command);
            }
            return string.Empty;
        }

        private static void Push(string text)
        {
            try
            {
                Apply(XElement.Parse(text));
            }
            catch (System.Xml.XmlException)
            {
                // Not a command: the display gets it as it is.
            }
            foreach (var queue in Clients.Values)
                queue.Add(text);
        }

        /// <summary>
        /// Keeps the sources as the commands leave them.
        /// </summary>
        private static void Apply(XElement command)
        {
            var sources = command.Elements("source").Concat(command.Elements("sources").Elements("source")).ToList();
            lock (Sources)
                foreach (var source in sources)
                {
                    var held = Sources.FirstOrDefault(s => (string)s.Attribute("id") == (string)source.Attribute("id"));
                    switch ((string)command.Attribute("name"))
                    {
                        case "SourceAdd":
                        case "SourcesAdd":
                            if (held != null) Sources.Remove(held);
                            Sources.Add(new XElement(source));
                            break;
                        case "SourceDelete":
                            if (held != null) Sources.Remove(held);
                            break;
                        case "SourceChange":
                            if (held != null) Merge(held, source);
                            break;
                    }
                }
        }

        /// <summary>
        /// Takes the parameters the change carries, by name, into the held source.
        /// </summary>
        private static void Merge(XElement held, XElement change)
        {
            foreach (var part in new[] { "meta-info", "work-parameters" })
            {
                if (change.Element(part) == null) continue;
                if (held.Element(part) == null) held.Add(new XElement(part));
                foreach (var parameter in change.Element(part).Elements("parameter"))
                {
                    held.Element(part).Elements("parameter").Where(p => (string)p.Attribute("name") == (string)parameter.Attribute("name")).Remove();
                    held.Element(part).Add(new XElement(parameter));
                }
            }
        }
    }
}
