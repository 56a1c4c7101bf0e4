/*
 * Keeps one process-wide object that is hosted as a WCF service for ILongPollClient the first time
 * Instance is read, and that forwards change commands to a configured server over HTTP. The
 * constructor reads the server URI from configuration and tries to swap its host name for an IP
 * address, keeping the configured text if that lookup throws. SendChangeCommand serializes the
 * command to XML, wraps it in a plugin request carrying room and display parameters, form-encodes
 * it with URLEncode and posts it to the "send" path of that URI. Close aborts the host that
 * Instance opened.
 */
using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Xml.Serialization;
using Configuration;
using Interfaces;
using NetTools;
using NLog;
using Persistence.XSD.Command;
using System.ServiceModel.Description;
using System.Web;

namespace LongPollClient
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class LongPollClient : ILongPollClient
    {
        /// <summary>
        /// Volatile, so the unlocked first check in Instance reads a fully published reference.
        /// </summary>
        private static volatile LongPollClient instance;

        private static object syncRoot = new Object();

        private string _serverUri = string.Empty;

        private ServiceHost _serviceHost = null;

        /// <summary>
        /// Private, so the only instance is the one Instance creates and hosts.
        /// </summary>
        private LongPollClient()
        {
            _serverUri = ConfigurationManager.Instance.Configuration.Server;
            try
            {                
                _serverUri = NetTools.NetTools.ReplaceDNSNameWithIp(_serverUri);
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error getting ip address by dns name.", ex);
                // Falls back to the raw configured server string.
                _serverUri = ConfigurationManager.Instance.Configuration.Server;
            }
        }

        public static LongPollClient Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed it from each building and
                // hosting an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new LongPollClient();
                            // Hosting an existing object requires single instance mode, which the
                            // class attribute sets.
                            ServiceHost serviceHost = new ServiceHost(instance);
                            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                            binding.MaxConnections = 255;
                            ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior();
                            throttle.MaxConcurrentCalls = 100;
                            throttle.MaxConcurrentInstances = 100;
                            throttle.MaxConcurrentSessions = 100;
                            serviceHost.Description.Behaviors.Add(throttle);

                            binding.ReaderQuotas.MaxStringContentLength = 300000;
                            serviceHost.AddServiceEndpoint(typeof(ILongPollClient), binding, LocalEndpoint.Address(address));

                            serviceHost.Open();
                            instance._serviceHost = serviceHost;
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Abort drops channels at once instead of waiting for calls in progress. Nothing happens
        /// when no host was stored, and Instance keeps returning the same object afterwards without
        /// opening a new host.
        /// </summary>
        public void Close()
        {
            if (_serviceHost != null)
            {
                try
                {
                    _serviceHost.Abort();
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Error aborting ServiceHost on LongPollClient.", ex);
                }
            }
        }

        private static string address = "net.pipe://localhost/visualizer/longpollclient";
        
        public void SendChangeCommand(commandType command)
        {            
            // Writes the configured display id into the caller's command object before it is
            // serialized.
            command.displayid = ConfigurationManager.Instance.Configuration.DisplayID;
            // No separator is added, so any trailing slash must come from the configured server
            // value.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_serverUri + "send");
            byte[] body = null;
            try
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(commandType));
                MemoryStream ms = new MemoryStream();
                xmlSer.Serialize(ms, command);
                // The serializer writes UTF-8; the text is spliced into the request.
                string cmd = Encoding.UTF8.GetString(ms.ToArray());
                string payload = "<request name=\"Plugin\">";
                payload = payload + "<parameter name=\"room-id\">" + ConfigurationManager.Instance.Configuration.RoomID + "</parameter>";
                payload = payload + "<parameter name=\"display-id\">" + ConfigurationManager.Instance.Configuration.DisplayID + "</parameter>";
                payload = payload + "<parameter name=\"client-type\">visualizer</parameter>";
                payload = payload + "<parameter name=\"plugin-type\">display</parameter>";

                // Drops the XML declaration and line breaks so the command sits as one line inside
                // the request element.
                cmd = cmd.Replace("<?xml version=\"1.0\"?>", "");
                cmd = cmd.Replace("\n", "");
                cmd = cmd.Replace("\r", "");
                // After encoding, every character is ASCII, so the code page 1251 conversion maps
                // each character to one byte.
                payload = "request=" + URLEncode(payload + cmd + "</request>", true);
                body = Encoding.GetEncoding(1251).GetBytes(payload);

                // If anything above throws, body stays null and the second block sends nothing.
                // Exceptions from either block are caught and discarded, so the caller is never
                // told.
                request.ContentLength = body.Length;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = 1000;
                request.KeepAlive = false;

            }
            catch (Exception e1)
            {                
            }            
            try
            {                
                if (request != null && body != null)
                {
                    Stream dataStream = request.GetRequestStream();
                    dataStream.Write(body, 0, body.Length);
                    dataStream.Close();
                    // Only the arrival of the response is awaited; its content is closed unread.
                    request.GetResponse().Close();
                }
            }
            catch (Exception e2)
            {                
            }
        }

        /// <summary>
        /// Returns at once with no effect.
        /// </summary>
        public void Ping()
        {
            
        }

        /// <summary>
        /// Unreserved characters pass through unchanged, and a space becomes '+' when SpaceAsPlus
        /// is set. Codes 0 to 15 get a leading zero because "X" gives one digit, so 10 becomes
        /// "%0A". Codes 16 to 255 use their own two-digit hex code, so '&lt;' (60) becomes "%3C".
        /// </summary>
        private static string URLEncode(string Url, bool SpaceAsPlus)
        {     
            string result = "";
            char [] array = Url.ToCharArray();
            for (int i = 0; i < Url.Length; i++) 
            {
                char c = array[i];
                int code = c;
                if ((code >= 'a' && code <= 'z') || (code >= 'A' && code <= 'Z') || (code >= '0' && code <= '9') || code == '-' || code == '.' || code == '_' || code == '~')
                    result += c;
                else if (c.Equals(' ') && SpaceAsPlus)
                    result += '+';
                else if (code >= 0 && code <= 15)
                    result = result + "%0" + code.ToString("X");
                // Other characters go as their bytes in code page 1251, as the body is sent.
                else if (code > 255)
                    foreach (byte b in Encoding.GetEncoding(1251).GetBytes(new[] { c }))
                        result = result + "%" + b.ToString("X2");
                else
                    result = result + "%" + code.ToString("X2");
            }
            return result;
        }


        /// <summary>
        /// Used by the constructor and by Close.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
