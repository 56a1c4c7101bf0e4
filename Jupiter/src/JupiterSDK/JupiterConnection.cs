/*
 * Keeps one TCP session to the host and port from application settings and exchanges
 * CRLF-terminated text requests over it. Start launches a connection thread that connects and logs
 * in; on success it signals _authOk, starts a ping thread and then sleeps on _reconnect. Any
 * failure in sending, receiving or pinging calls Disconnect, which clears _authorized, drops the
 * socket and sets _reconnect, so the connection thread waits one second and tries again. Requests
 * are serialized, so each reply read belongs to the request just written.
 */
using System;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Jupiter.JupiterSDK
{
    public class JupiterConnection
    {
        #region const
        /// <summary>
        /// Read once when the type is first used, so later changes to the settings are not picked
        /// up.
        /// </summary>
        private static readonly string JupiterHost = Properties.Settings.Default.JupiterHost;
        private static readonly int JupiterPort = Properties.Settings.Default.JupiterPort;
        #endregion

        #region fields

        /// <summary>
        /// Guards the socket between the ping thread's poll and Send/Receive, so a poll cannot
        /// interleave with a request.
        /// </summary>
        private object _socketLock = new object();
        private Socket _socket;
        /// <summary>
        /// Set by Disconnect. The connection thread waits on it before its next connect attempt.
        /// </summary>
        private readonly AutoResetEvent _reconnect = new AutoResetEvent(false);
        /// <summary>
        /// Set after each successful login. Start waits on it.
        /// </summary>
        private readonly AutoResetEvent _authOk = new AutoResetEvent(false);
        private volatile bool _keepAlive = true;
        private volatile bool _ping = true;
        /// <summary>
        /// Gates public requests: false until login succeeds, and cleared again by Disconnect.
        /// </summary>
        private volatile bool _authorized = false;
        #endregion

        #region private

        #endregion

        #region public
        public void Start()
        {
            var processConnectionThread = new Thread(ProcessConnection);
            processConnectionThread.Start();

            // The wait result is ignored. After five seconds Start returns even without a login,
            // and the connection thread keeps retrying.
            _authOk.WaitOne(5000);
        }

        /// <summary>
        /// Ends both loops and closes the socket. Disconnect sets _reconnect, which wakes the
        /// connection thread so it can exit.
        /// </summary>
        public void Stop()
        {
            _ping = false;
            _keepAlive = false;
            Disconnect();
        }

        public string SendRequest(string request)
        {
            return SendRequest(request, true);
        }

        #endregion

        #region private
        /// <summary>
        /// Synchronized locks the instance, so concurrent callers write and read one request/reply
        /// pair at a time and cannot read each other's replies.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private string SendRequest(string request, bool requireAuth)
        {
            if (requireAuth && !_authorized)
                return string.Empty;
            Console.WriteLine("Request: " + request);
            // The request is terminated with CRLF, and Receive reads until a CRLF comes back.
            Send(Encoding.UTF8.GetBytes(request + "\r\n"));
            var response = Receive();
            Console.WriteLine("Response: " + response);
            return response;
        }
        private void ProcessConnection()
        {
            while (_keepAlive)
            {
                _authorized = Connect();
                if (_authorized)
                {
                    _authOk.Set();
                    var pingThread = new Thread(ProcessPing);
                    // Reset to true here because Disconnect cleared it, which is what ended the
                    // previous ping thread's loop.
                    _ping = true;
                    pingThread.Start();
                }
                // Sleeps until Disconnect signals, then pauses a second before the next connect
                // attempt.
                _reconnect.WaitOne();
                Thread.Sleep(1000);
            }
        }
        private void ProcessPing()
        {
            while (_ping)
            {
                var isConnected = false;
                try
                {
                    lock (_socketLock)
                    {
                        // A socket that is readable but has no bytes available means the peer
                        // closed. If the socket is already null after a disconnect, this throws
                        // and is also treated as a lost connection.
                        if (_socket.Poll(1, SelectMode.SelectRead) && (_socket.Available == 0))
                            isConnected = false;
                        else
                            isConnected = true;
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    isConnected = false;
                }
                if (!isConnected)
                    Disconnect();
                Thread.Sleep(1000);
            }
        }
        private bool Connect()
        {
            try
            {
                // One-second timeouts make a stalled send or receive throw, which leads to
                // Disconnect and a reconnect.
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                              {
                                  ReceiveTimeout = 1000,
                                  SendTimeout = 1000
                              };
                Console.WriteLine("Connecting...");
                _socket.Connect(JupiterHost, JupiterPort);
                Console.WriteLine("Sending auth info...");
                // Sent with requireAuth false because _authorized is not set yet. Login succeeds
                // only if the reply contains "OK"; otherwise the socket is closed and the
                // connection thread tries again.
                var response = SendRequest(string.Format("{0}\r\n{1}",
                                     "admin",
                                     string.Empty), false);
                if (response.Contains("OK") && _socket.Connected)
                {
                    return true;
                }
                Disconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Disconnect();
            }
            return false;
        }

        private void Send(byte[] byteData)
        {
            // Nothing is sent when there is no connected socket, and the Receive that follows then
            // returns an empty reply as well.
            if (_socket != null && _socket.Connected)
            {
                lock (_socketLock)
                {
                    try
                    {
                        _socket.Send(byteData, 0, byteData.Length, SocketFlags.None);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        Disconnect();
                    }
                }
            }
        }
        /// <summary>
        /// Reads 256-byte chunks until the text read so far contains CRLF, then removes every CRLF
        /// from the result. Zero bytes read means the peer closed.
        /// </summary>
        private string Receive()
        {
            if (_socket != null && _socket.Connected)
            {
                try
                {
                    var buffer = new byte[256];
                    var sb = new StringBuilder();
                    int bytesRec = 0;
                    string text;
                    lock (_socketLock)
                    {
                        while (true)
                        {
                            // The whole read runs under _socketLock, so the ping thread's poll
                            // cannot run in the middle of a reply.
                            bytesRec = _socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                            if (bytesRec == 0)
                            {
                                Disconnect();
                                return string.Empty;
                            }
                            text = Encoding.UTF8.GetString(buffer, 0, bytesRec);
                            sb.Append(text);
                            // The accumulated text is checked rather than the last chunk, so a
                            // CRLF split across two chunks is still found.
                            if (sb.ToString().Contains("\r\n"))
                                return sb.ToString().Replace("\r\n", string.Empty);
                        }
                    }
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex);
                    Disconnect();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Can run on any thread and more than once. Shutdown errors, including those from a null
        /// socket, are logged, and the finally block always resets state and wakes the connection
        /// thread.
        /// </summary>
        private void Disconnect()
        {
            _ping = false;
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
                _socket.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                _authorized = false;
                _socket = null;
                _reconnect.Set();
            }
        }
        #endregion
    }
}
