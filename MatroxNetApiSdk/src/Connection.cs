namespace MatroxNetApi.MatroxNetApiSdk
{
    using System;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using NLog;

    /// <summary>
    /// The connection.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// The _reconnect.
        /// </summary>
        private readonly AutoResetEvent _reconnect = new AutoResetEvent(false);

        /// <summary>
        /// The _auth ok.
        /// </summary>
        private readonly AutoResetEvent _authOk = new AutoResetEvent(false);

        /// <summary>
        /// The socket lock.
        /// </summary>
        private object _socketLock = new object();

        /// <summary>
        /// The _keep alive.
        /// </summary>
        private volatile bool _keepAlive = true;

        /// <summary>
        /// The _ping.
        /// </summary>
        private volatile bool _ping = true;

        /// <summary>
        /// Determines if the connection is connected.
        /// </summary>
        private volatile bool _connected = false;

        /// <summary>
        /// The IP address.
        /// </summary>
        private const string MatroxHost = "127.0.0.1";

        /// <summary>
        /// The port: the MATROX_NETAPI_PORT environment variable, else 23.
        /// </summary>
        private static int MatroxPort => int.Parse(Environment.GetEnvironmentVariable("MATROX_NETAPI_PORT") ?? "23");

        /// <summary>
        /// The socket.
        /// </summary>
        private Socket _socket;

        /// <summary>
        /// The logger instance (NLog).
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets a value indicating whether socket is connected.
        /// </summary>
        /// <value>
        /// true if connected socket; otherwise, false.
        /// </value>
        public bool Connected
        {
            get
            {
                // Reflects the last Connect result. Disconnect clears it.
                return this._connected;
            }
        }

        /// <summary>
        /// Starts the connection.
        /// </summary>
        public void Start()
        {
            // Waits up to 5 seconds for the first successful connect, then returns either way.
            // Callers must check Connected.
            var processThread = new Thread(this.ProcessConnection);
            processThread.Start();
            this._authOk.WaitOne(5000);
        }

        /// <summary>
        /// Stops the connection process.
        /// </summary>
        public void Stop()
        {
            this._ping = false;
            this._keepAlive = false;
            // Closes the socket and wakes ProcessConnection so it sees _keepAlive is false and
            // exits after its 1 second sleep.
            this.Disconnect();
        }

        /// <summary>
        /// Sends the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>The response from server.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public string SendRequest(string request)
        {
            Logger.Debug("Request: " + request);
            // Each request is terminated with CRLF.
            this.Send(Encoding.UTF8.GetBytes(request + "\r\n"));
            var response = this.Receive();
            // When the response begins with the request text, that echoed prefix is removed.
            if (response.StartsWith(request)) response = response.Remove(0, request.Length);
            Logger.Debug("Response: " + response);
            return response;
        }

        /// <summary>
        /// The connection process.
        /// </summary>
        private void ProcessConnection()
        {
            while (this._keepAlive)
            {
                // Cycle: connect, start a ping thread, then block until Disconnect or Stop sets
                // _reconnect, and retry 1 second later.
                this._connected = this.Connect();
                if (this._connected)
                {
                    this._authOk.Set();
                    var ping = new Thread(this.ProcessPing);
                    // Must be set again here because Disconnect clears _ping.
                    this._ping = true;
                    ping.Start();
                }
                else this.Disconnect();
                
                this._reconnect.WaitOne();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// The connection process.
        /// </summary>
        private void ProcessPing()
        {
            while (this._ping)
            {
                var pingResult = false;
                
                try
                {
                    lock (this._socketLock)
                    {
                        // Readable with nothing available means the peer closed the connection.
                        if (this._socket.Poll(1, SelectMode.SelectRead) && this._socket.Available == 0)
                            pingResult = false;
                        else
                            pingResult = true;
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e.ToString());
                    pingResult = false;
                }

                // Disconnect clears _ping, which ends this thread. A new one starts after the
                // reconnect.
                if (!pingResult)
                    this.Disconnect();

                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Connect to the API via <see cref="MatroxNetApi.MatroxNetApiSdk.Connection.MatroxHost"/> and <see cref="MatroxNetApi.MatroxNetApiSdk.Connection.MatroxPort"/>.
        /// </summary>
        /// <returns>The result of connection process.</returns>
        private bool Connect()
        {
            try
            {
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // With 10 second timeouts, a stalled Receive throws and leads to Disconnect.
                this._socket.ReceiveTimeout = 10000;
                this._socket.SendTimeout = 10000;

                Logger.Debug("Connecting...");
                this._socket.Connect(MatroxHost, MatroxPort);
                // Reads and discards the greeting up to the first '>', so the next Receive starts
                // at a command reply.
                this.Receive();

                if (this._socket.Connected)
                    Logger.Debug("Connected");

                return this._socket.Connected;
            }
            catch (Exception e)
            {
                Logger.Debug(e.ToString());
                this.Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Sends the byteData to API.
        /// </summary>
        /// <param name="byteData">The byte data.</param>
        private void Send(byte[] byteData)
        {
            // On a closed or null socket the send is silently skipped, and the following Receive
            // returns empty.
            if (this._socket != null && this._socket.Connected)
            {
                lock (this._socketLock)
                {
                    try
                    {
                        this._socket.Send(byteData, 0, byteData.Length, SocketFlags.None);
                    }
                    catch (Exception e)
                    {
                        Logger.Debug(e.ToString());
                        this.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Receives the response from API.
        /// </summary>
        /// <returns>
        /// The response from API.
        /// </returns>
        private string Receive()
        {
            if (this._socket != null && this._socket.Connected)
            {
                try
                {
                    var buffer = new byte[256];
                    var content = new StringBuilder();
                    lock (this._socketLock)
                    {
                        while (true)
                        {
                            // Reads in 256-byte chunks until a chunk contains '>', which marks the
                            // end of a reply. Every '>' is removed and the text is trimmed. For
                            // example, "OK\r\n>" gives "OK".
                            var receivedBytesCount = this._socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                            // Zero bytes means the peer closed the connection.
                            if (receivedBytesCount == 0)
                            {
                                this.Disconnect();
                                return string.Empty;
                            }

                            var fragment = Encoding.UTF8.GetString(buffer, 0, receivedBytesCount);
                            content.Append(fragment);
                            if (fragment.Contains(">")) return content.ToString().Replace(">", string.Empty).TrimStart().TrimEnd();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Debug(e);
                    this.Disconnect();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Disconnects from the API.
        /// </summary>
        private void Disconnect()
        {
            Logger.Debug("Disconnecting...");
            this._ping = false;
            try
            {
                this._socket.Shutdown(SocketShutdown.Both);
                this._socket.Close();
            }
            catch (Exception e)
            {
                Logger.Debug(e.ToString());
            }
            finally
            {
                // In finally so the state is reset and a reconnect is signalled even when Shutdown
                // or Close throws.
                this._connected = false;
                this._socket = null;
                this._reconnect.Set();
            }
        }


    }
}
