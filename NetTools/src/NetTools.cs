/*
 * Static DNS helpers: one rewrites a URI so its host is a resolved IP address, preferring IPv4;
 * one reports whether a host resolves to loopback or to an address of this machine; one checks a
 * URI for a ".zip/" segment.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace NetTools
{
    public class NetTools
    {
        /// <summary>
        /// Resolved once, when the class is first used, so later address changes aren't seen by
        /// IsLocalHost.
        /// </summary>
        private static IPAddress[] _localIpAdresses = Dns.GetHostAddresses(Dns.GetHostName());
        public static string ReplaceDNSNameWithIp(string uri)
        {
            Uri currentUri = new Uri(uri);
            IPAddress[] addresses = Dns.GetHostAddresses(currentUri.Host);

            IPAddress newHostIP = addresses[0]; //Set to default in case there is no IP4 address

            // The first IPv4 address wins; if there are only IPv6 results, the first one is kept.
            foreach (IPAddress IP in addresses)
            {
                if (IP.AddressFamily == AddressFamily.InterNetwork)
                {
                    newHostIP = IP;
                    break;
                }
            }

            UriBuilder builder = new UriBuilder(uri);
            builder.Host = newHostIP.ToString();
            string result = builder.ToString();

            // Restores a trailing slash from the input if the rebuilt string lacks one.
            if (uri.EndsWith("/") && !result.EndsWith("/"))
                result += "/";

            return result;
        }

        public static bool IsLocalHost(string host)
        {
            bool localHost = false;

            IPAddress[] addresses = Dns.GetHostAddresses(host);
            foreach(IPAddress ip in addresses)
            {
                if (IPAddress.IsLoopback(ip))
                {
                    localHost = true;
                    break;
                }

                foreach(IPAddress localIP in _localIpAdresses)
                {
                    if(ip.Equals(localIP))
                    {
                        localHost = true;
                        break;
                    }
                }

                // Needed because the inner break only leaves the inner loop.
                if (localHost) break;
            }

            return localHost;
        }

        public static bool IsUriWithZip(string uri)
        {
            return uri.ToLower().Contains(".zip/");
        }
    }
}
