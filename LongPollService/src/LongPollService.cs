/*
 * Connects a display client to a server by HTTP long polling and passes the server's commands on
 * to a show agent. Run starts a background thread. That thread first posts a GetSources request
 * and adds the returned sources, then registers to get a client id, retrying every 2 seconds. It
 * then sends GET requests to the async endpoint with that client id, one after another. Each
 * response is deserialized as a command, filtered by display id, and handed to the show agent on
 * its own background thread. A failure in the loop other than an IOException closes all sources
 * and starts the whole sequence again on a new thread; the loops end once AppEnd is set in
 * ConfigurationManager.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using Interfaces;
using Configuration;
using HTTPTools;
using XMLTools;
using NLog;
using Persistence.XSD;
using Persistence.XSD.Command;
using ShowAgent;

namespace LongPollService
{
    public class LongPollService
    {
        private static volatile LongPollService instance;
        /// <summary>
        /// Holds the id returned by Register; Listen puts it into every poll URL, and it stays
        /// empty until the first registration succeeds.
        /// </summary>
        private string ClientId = string.Empty;
        /// <summary>
        /// Server address with its host name replaced by an IP where possible. Endpoint names such
        /// as send, register and async are appended to it by plain string concatenation, so it must
        /// already end where a path segment can follow, e.g. with a slash.
        /// </summary>
        private string _serverUri = string.Empty;
        private static Object syncRoot = new Object();
        /// <summary>
        /// The thread most recently started by Run; a reconnect overwrites it, so Stop acts on the
        /// newest polling thread.
        /// </summary>
        private Thread thread = null;
        private Configuration.Configuration _config;
        /// <summary>
        /// Receives every command; the thread procedures below cast it to the concrete ShowAgent
        /// class, so the object passed to the constructor has to be of that type for commands to be
        /// applied.
        /// </summary>
        private IShowAgent _showAgent;
        private List<string> threads = new List<string>();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public LongPollService(IShowAgent showAgent)
        {
            this._config = ConfigurationManager.Instance.Configuration;
            this._showAgent = showAgent;

            try
            {
                // Resolving once here means every later request goes to the same address; if
                // resolution throws, the configured value is used unchanged.
                _serverUri = NetTools.NetTools.ReplaceDNSNameWithIp(_config.Server);
            }
            catch (Exception e)
            {
                logger.ErrorException("Error getting ip address by dns name.", e);
                _serverUri = _config.Server;
            }
        }

        /// <summary>
        /// Initialize and Register are retried every 2 seconds until both succeed. Once Initialize
        /// has succeeded only Register is retried, so the sources it showed are not added again.
        /// If AppEnd is set during the retries, Listen is still reached, but its loop exits at
        /// once.
        /// </summary>
        private void ThreadProc()
        {
            // Runs on the polling thread before any request is made; its return value is ignored,
            // so failing to change the setting does not stop startup.
            HttpAccessUtils.SetAllowUnsafeHeaderParsing20();
            // Local to this run, so a thread started by ReconnectToServer fetches and adds the
            // sources again.
            bool initialized = false;
            while (!ConfigurationManager.Instance.AppEnd)
            {
                try
                {
                    if (!initialized)
                    {
                        Initialize();
                        initialized = true;
                    }
                    Register();
                    break;
                }
                catch (Exception e)
                {
                    logger.ErrorException("Can't Register connection with server.", e);
                }
                Thread.Sleep(2000);
            }

            Listen();
        }

        public void Run()
        {
            // Each call creates a new thread; the previous reference is overwritten, not joined or
            // stopped.
            thread = new Thread(new ThreadStart(ThreadProc));
            // Marked as background, so the poll loop does not keep the process alive at exit.
            thread.IsBackground = true;
            thread.Start();
        }

        private void SetBackground(object threadState)
        {
            // Pair.First carries the command payload and Pair.Second the show agent; the casts in
            // this and the following procedures must match what Listen packs for each command.
            var p = (Pair)threadState;
            List<parameterType> parameters = (List<parameterType>)p.First;
            ShowAgent.ShowAgent showAgent = (ShowAgent.ShowAgent)p.Second;
            showAgent.SetBackground(parameters);
        }

        private void AddSource(object threadState)
        {
            var p = (Pair)threadState;
            sourceType source = (sourceType)p.First;
            ShowAgent.ShowAgent showAgent = (ShowAgent.ShowAgent)p.Second;
            showAgent.AddSource(source);
        }

        private void AddSources(object threadState)
        {
            var p = (Pair)threadState;
            sourceType[] sources = (sourceType[])p.First;
            ShowAgent.ShowAgent showAgent = (ShowAgent.ShowAgent)p.Second;
            showAgent.AddSources(sources);
        }

        private void CloseSource(object threadState)
        {
            var p = (Pair)threadState;
            sourceType source = (sourceType)p.First;
            ShowAgent.ShowAgent showAgent = (ShowAgent.ShowAgent)p.Second;
            showAgent.CloseSource(source);
        }

        private void SourceChange(object threadState)
        {
            var p = (Pair)threadState;
            sourceType source = (sourceType)p.First;
            ShowAgent.ShowAgent showAgent = (ShowAgent.ShowAgent)p.Second;
            showAgent.SourceChange(source);
        }

        private void DrawLine(object threadState)
        {
            var p = (Pair)threadState;
            lineType[] line = (lineType[])p.First;
            ShowAgent.ShowAgent showAgent = (ShowAgent.ShowAgent)p.Second;
            showAgent.DrawLine(line);
        }

        private void ReconnectToServer()
        {
            // Sources are closed first so the display starts empty before the new thread's
            // Initialize adds the server's current list; the calling thread then returns out of
            // Listen.
            _showAgent.CloseAllSources();

            this.Run();
        }

        private void Listen()
        {
            while (!ConfigurationManager.Instance.AppEnd)
            {
                try
                {
                    // A new Random each iteration; its value only fills the _ parameter, which
                    // gives each poll a different URL, e.g. ...&_=483920117.
                    Random rand = new Random();

                    string uri = _serverUri + "async?client-id=" + ClientId + "&_=" + rand.Next(1000000000);
                    Uri pollUri = new Uri(uri);
                    // Host and port come from the parsed URI, and the full URI is passed along
                    // too; the returned text is handled below.
                    string response = HTTPTools.HTTPTools.SendGetData(pollUri.Host, uri, pollUri.Port, @"</command>", true);

                    // An empty answer carries no command, and the loop simply polls again.
                    if (response.CompareTo(string.Empty) != 0)
                    {
                        commandType command = null;
                        bool dropped = false;
                        try
                        {
                            Serialization.DeserializeFromString<commandType>(response, out command);
                        }
                        catch (Exception ee)
                        {
                            // An InvalidOperationException is rethrown as a plain Exception so the
                            // outer catch logs it, closes all sources and reconnects; any other
                            // failure only drops this response, and polling continues.
                            if (ee is InvalidOperationException)
                            {
                                throw new Exception();
                            }
                            else
                            {
                                dropped = true;
                                logger.ErrorException("Deserialization from Server failed. Request line: " + response, ee);
                            }
                        }

                        if (!dropped)
                        {
                            // Commands addressed to another display are ignored; the display id is
                            // read from the current configuration for each command.
                            if (command.displayid == ConfigurationManager.Instance.Configuration.DisplayID)
                            {
                                sourceType source = null;
                                switch (command.name)
                                {
                                    case "Background":
                                        List<parameterType> param = command.workparameters;
                                        // Background needs at least one parameter; the other
                                        // commands only check their payload for null.
                                        if (param != null && param.Count > 0)
                                        {
                                            // Each command runs on its own background thread so
                                            // the loop can go straight back to polling; two
                                            // commands that arrive close together may therefore
                                            // reach the show agent in either order.
                                            Thread t = new Thread(new ParameterizedThreadStart(SetBackground));
                                            t.IsBackground = true;
                                            t.Start(new Pair()
                                            {
                                                First = param,
                                                Second = this._showAgent
                                            });
                                        }
                                        break;
                                    case "SourceAdd":
                                        source = command.source;
                                        if (source != null)
                                        {
                                            Thread t = new Thread(new ParameterizedThreadStart(AddSource));
                                            t.IsBackground = true;
                                            t.Start(new Pair()
                                            {
                                                First = source,
                                                Second = this._showAgent
                                            });
                                        }
                                        break;
                                    case "SourcesAdd":
                                        sourceType[] sources = command.sources;
                                        if (sources != null)
                                        {
                                            Thread t = new Thread(new ParameterizedThreadStart(AddSources));
                                            t.IsBackground = true;
                                            t.Start(new Pair()
                                            {
                                                First = sources,
                                                Second = this._showAgent
                                            });
                                        }
                                        break;
                                    case "SourceDelete":
                                        source = command.source;
                                        if (source != null)
                                        {
                                            Thread t = new Thread(new ParameterizedThreadStart(CloseSource));
                                            t.IsBackground = true;
                                            t.Start(new Pair()
                                            {
                                                First = source,
                                                Second = this._showAgent
                                            });
                                        }
                                        break;
                                    case "SourceChange":
                                        source = command.source;
                                        if (source != null)
                                        {
                                            Thread t = new Thread(new ParameterizedThreadStart(SourceChange));
                                            t.IsBackground = true;
                                            t.Start(new Pair()
                                            {
                                                First = source,
                                                Second = this._showAgent
                                            });
                                        }
                                        break;
                                    case "Draw":
                                        lineType[] line = command.line;
                                        if (line != null)
                                        {
                                            Thread t = new Thread(new ParameterizedThreadStart(DrawLine));
                                            t.IsBackground = true;
                                            t.Start(new Pair()
                                            {
                                                First = line,
                                                Second = this._showAgent
                                            });
                                        }
                                        break;
                                    // Unknown command names are ignored without logging.
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception ee)
                {
                    // An IOException is caught before this handler and ignored, so the loop polls
                    // again at once; every other exception ends up here.
                    logger.ErrorException("Исключительная ситуация в LongPoll модуле. Текущее состояние: Listen.", ee);

                    ReconnectToServer();

                    // ReconnectToServer has already started a fresh thread, so this one must
                    // return, otherwise this loop would keep polling alongside the new one.
                    return;
                }
            }
        }

        private void Initialize()
        {
            // Asks for the display's current sources with a GetSources command, identified by room
            // id and display id from the configuration.
            string initialize = "<request name=\"Plugin\"><parameter name=\"room-id\">" + ConfigurationManager.Instance.Configuration.RoomID + "</parameter><parameter name=\"display-id\">" + ConfigurationManager.Instance.Configuration.DisplayID + "</parameter><parameter name=\"client-type\">visualizer</parameter><parameter name=\"plugin-type\">display</parameter><command name=\"GetSources\"/></request>";
            // Spaces become %20 here, e.g. the opening <request name="Plugin"> is sent as
            // %3Crequest%20name%3D%22Plugin%22%3E.
            string req = URLEncode(initialize, false);
            // The encoded XML is sent as the single form field named request.
            byte[] postData = Encoding.GetEncoding("windows-1251").GetBytes("request=" + req);

            // The reply is deserialized as a sources document; any exception from the request or
            // parsing reaches ThreadProc's retry loop.
            string response = SendPostData(_serverUri + "send", postData);

            if (response.CompareTo(string.Empty) != 0)
            {
                sources _sources;
                Serialization.DeserializeFromString<sources>(response, out _sources);
                // A reply without source elements is accepted and adds nothing.
                if (_sources.source != null)
                    _showAgent.AddSources(_sources.source);
            }
            else
                throw new Exception("Initialized failed. Response is empty.");
        }

        private void Register()
        {
            Random rand = new Random();
            // The clone id is 1 unless clone mode is on, in which case the configured clone id is
            // sent.
            int cloneID = 1;
            if (ConfigurationManager.Instance.Configuration.CloneMode)
            {
                cloneID = ConfigurationManager.Instance.Configuration.CloneID;
            }
            // params is percent-encoded, with %3D for '=' and %3B for ';', so room 5, display 2
            // and no clone mode decode to room-id=5;display-id=2;clone-id=1.
            string uri = _serverUri + "register?client-type=visualizer&params=room-id%3D" + ConfigurationManager.Instance.Configuration.RoomID + "%3Bdisplay-id%3D" + ConfigurationManager.Instance.Configuration.DisplayID + "%3Bclone-id%3D" + cloneID + "&_=" + rand.Next(1000000000);
            // The whole response body becomes the client id, with no trimming or parsing.
            this.ClientId = SendGetData(uri);
            // Throwing here makes ThreadProc wait 2 seconds and call Register again, skipping
            // Initialize.
            if (ClientId == null || ClientId.CompareTo(string.Empty) == 0)
                throw new Exception("Register failed. Null client ID from server got.");
        }

        private static string SendPostData(string Url, byte[] postData)
        {
            // Used only by Initialize.
            WebRequest req = WebRequest.Create(Url);
            
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            // The content length is set before the request stream is opened and written.
            req.ContentLength = postData.Length;
            
            req.GetRequestStream().Write(postData, 0, postData.Length);
            req.GetRequestStream().Close();
            // GetResponse throws a WebException on a connection failure or an error status, and
            // the exception propagates to the caller.
            WebResponse response = req.GetResponse();
            
            // The body is read in 10000-byte chunks until Read returns 0 and is decoded as UTF-8
            // whatever charset the response headers name.
            byte[] buffer = new byte[10000];
            int readed = 0;
            string allreaded = "";
            // One decoder for the whole response keeps a character split between two reads whole.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            // Sized with GetMaxCharCount so the characters decoded from one full chunk always fit.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

            response.GetResponseStream().ReadTimeout = 10000;
            Stream stream = response.GetResponseStream();
            while ((readed = stream.Read(buffer, 0, 10000)) > 0)
            {
                allreaded += new string(chars, 0, decoder.GetChars(buffer, 0, readed, chars, 0));
            }
            return allreaded;
        }

        private static string SendGetData(string Url)
        {
            // Used only by Register; the 30-second timeout bounds the registration call, while
            // long polls go through HTTPTools instead.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
            req.Method = "GET";
            req.ContentType = "application/x-www-form-urlencoded";
            req.Timeout = 30000;
            WebResponse resp = req.GetResponse();
            byte[] buffer = new byte[10000];
            int readed = 0;
            string allreaded = "";
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            
            Stream stream = resp.GetResponseStream();
            while ((readed = stream.Read(buffer, 0, 10000)) > 0)
            {
                allreaded += new string(chars, 0, decoder.GetChars(buffer, 0, readed, chars, 0));
            }

            return allreaded;
        }

        private static string URLEncode(string Url, bool SpaceAsPlus)
        {
            // Percent-encodes every character except ASCII letters, digits and - . _ ~, using the
            // char's numeric value rather than its bytes in some encoding.
            string encoded = "";
            char c;
            string space;
            if (SpaceAsPlus)
            {
                space = "+";
            }
            else
            {
                space = "%20";
            }
            char[] chars = Url.ToCharArray();
            for (int i = 0; i < Url.Length; i++)
            {
                c = chars[i];
                int code = c;
                bool unreserved;
                if ((((code < 'a') || (code > 'z')) && ((code < 'A') || (code > 'Z'))) && (((code < '0') || (code > '9')) && (((code != '-') && (code != '.')) && ((code != '_') && (code != '~')))))
                {
                    unreserved = false;
                }
                else
                {
                    unreserved = true;
                }
                if (unreserved)
                {
                    encoded = encoded + c;
                    continue;
                }
                // A space is not in the unreserved set, so it is handled here before hex encoding.
                if (code == ' ')
                {
                    encoded = encoded + space;
                    continue;
                }
                // Codes 0 to 15 get a leading zero, e.g. a newline (10) becomes %0A; higher codes
                // use their hex form directly, e.g. '<' (60) becomes %3C.
                if ((code >= 0) && (code <= 15))
                    encoded = encoded + "%0" + code.ToString("X");
                else
                    encoded = encoded + "%" + code.ToString("X2");
            }
            return encoded;
        }

        public void Stop()
        {
            // Aborts only the thread most recently started by Run; the worker threads started for
            // commands are not tracked here.
            thread.Abort();
        }

        /// <summary>
        /// Bundles a payload and the show agent into the single object that a
        /// ParameterizedThreadStart accepts.
        /// </summary>
        private class Pair
        {
            public Object First;
            public Object Second;
        }

        private class HttpAccessUtils
        {
            /// <summary>
            /// Uses reflection to reach the internal System.Net settings object and set its
            /// useUnsafeHeaderParsing field to true, so HttpWebRequest accepts headers that break
            /// strict HTTP rules. Returns true only if the field was set, and false if a type,
            /// instance or field is missing or reflection throws.
            /// </summary>
            public static bool SetAllowUnsafeHeaderParsing20()
            {
                try
                {
                    Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
                    if (aNetAssembly != null)
                    {
                        Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                        if (aSettingsType != null)
                        {
                            // Section is a static non-public property, so it is read through
                            // InvokeMember with no target object and no arguments.
                            object anInstance = aSettingsType.InvokeMember("Section"
                            , BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic
                            , null, null, new Object[] { });
                            if (anInstance != null)
                            {
                                FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing"
                                , BindingFlags.NonPublic | BindingFlags.Instance);
                                if (aUseUnsafeHeaderParsing != null)
                                {
                                    aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
