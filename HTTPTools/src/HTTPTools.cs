/*
 * Two static helpers: one turns a local URL into a Windows or Unix file path, and one sends a raw
 * HTTP/1.0 GET over a TCP socket (TLS for https) and returns the reply body.
 */
using System;
using System.Web;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;

namespace HTTPTools
{
    public class HTTPTools
    {
        /// <summary>
        /// Transformes url to filepath. 
        /// </summary>
        /// <example>
        /// http://localhost/C/Program%20Files/Fxp%20Forger -> C:\Program Files\Fxp Forger
        /// </example>
        /// <param name="url">Url</param>
        public static string UrlToFilepath(Uri url)
        {
            // LocalPath is already unescaped, so "/C/Program%20Files" gives "C\Program Files" once
            // the leading slash is cut.
            string filePath = url.LocalPath.Substring(1).Replace('/', '\\');

            if (filePath.Equals(string.Empty)) return filePath;

            string anchor = url.Fragment;
            
            if (anchor != null && !anchor.Equals(string.Empty))
            {
                // Fragment keeps its leading '#', which is decoded and appended along with the
                // rest.
                filePath += HttpUtility.UrlDecode(anchor);
            }

            // Only a '?' after the first character cuts the path.
            if (filePath.IndexOf('?') > 0)
            {
                filePath = filePath.Substring(0, filePath.IndexOf('?'));
            }

            // On Linux the first part names no drive: "C\tmp\a.png" -> "/tmp/a.png".
            if (Path.DirectorySeparatorChar == '/')
                return filePath.Substring(filePath.IndexOf('\\')).Replace('\\', '/');

            // The first segment becomes the drive, so the path must contain a backslash; otherwise
            // IndexOf returns -1 and Substring throws.
            string drive = filePath.Substring(0, filePath.IndexOf('\\'));
            // "C\Program Files\Fxp Forger" becomes "C:\Program Files\Fxp Forger".
            filePath = drive + ":" + filePath.Substring(filePath.IndexOf('\\'));            
            
            return filePath;
        }

        /// <summary>
        /// Sends GET data
        /// </summary>
        /// <param name="host">Host.</param>
        /// <param name="url">Url.</param>
        /// <param name="port">Port.</param>
        /// <param name="endsWith">End signal.</param>
        /// <param name="encoded">Format as url?</param>
        public static string SendGetData(string host, string url, int port, string endsWith, bool encoded = true)
        {     
            // Sent only when encoded is true.
            string _contentType = "application/x-www-form-urlencoded";
        
            TcpClient client = new TcpClient(host, port);
            Stream stream = client.GetStream();
            try
            {
                // url must be absolute, since its scheme decides TLS; host is also the name the
                // certificate is checked against.
                if (new Uri(url).Scheme.Equals("https"))
                {
                    // The callback accepts a certificate only when there are no policy errors.
                    stream = new SslStream(stream, true, delegate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors) { return errors == SslPolicyErrors.None; });
                    ((SslStream)stream).AuthenticateAsClient(host);
                }

                // 120000 ms; a read waiting longer throws.
                stream.ReadTimeout = 120000; // 2 min

                string req;
                // The encoded form adds Content-Type and Connection: Close; the plain form sends
                // only Host.
                if (encoded) req = "GET " + url + " HTTP/1.0\r\nHost: " + host + "\r\nContent-Type: " + _contentType + "\r\nConnection: Close\r\n\r\n";
                else req = "GET " + url + " HTTP/1.0\r\nHost: " + host + "\r\n\r\n";
            
                byte[] bytes = Encoding.UTF8.GetBytes(req);

                stream.Write(bytes, 0, bytes.Length);

                byte[] responseBytes = new byte[1024];
                int bytesRead = 0;
                // One decoder for the whole reply keeps a character split between two reads whole.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] responseChars = new char[Encoding.UTF8.GetMaxCharCount(responseBytes.Length)];

                string responseData = "";

                // Reads up to 1024 bytes at a time until the text ends with endsWith or
                // "</request>", or the server closes the connection (Read returns 0).
                do 
                {
                    bytesRead = stream.Read(responseBytes, 0, responseBytes.Length);
                    responseData += new string(responseChars, 0, decoder.GetChars(responseBytes, 0, bytesRead, responseChars, 0));
                }
                while (!responseData.EndsWith(endsWith)
                                  && bytesRead != 0 
                                  && !responseData.EndsWith("</request>"));

                // Keeps only what follows the first blank line, dropping the status line and
                // headers.
                if (responseData != null && !responseData.Equals(string.Empty))
                    responseData = responseData.Substring(responseData.IndexOf("\r\n\r\n") + 4);

                return responseData;
            }
            finally
            {
                // The secure stream, if any, and the client with its socket are closed on every way out.
                stream.Close();
                client.Close();
            }
        }      
    }
}
