namespace MatroxNetApi.MatroxNetApiSdk
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The Matrox network API: inputs, stream sources and wall windows. Each operation is one
    /// command line; the syntax is described in stubs/MatroxNetApiServer/README.md.
    /// </summary>
    public class Matrox : IDisposable
    {
        /// <summary>
        /// The folder the device writes previews into.
        /// </summary>
        private readonly string _previewDir;

        /// <summary>
        /// The preview size and the time a preview is kept.
        /// </summary>
        private readonly int _previewWidth, _previewHeight, _previewTimeOut;

        /// <summary>
        /// When each window's preview was last taken.
        /// </summary>
        private readonly Dictionary<string, DateTime> _previewTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// The values kept per window, by window id and key.
        /// </summary>
        private readonly Dictionary<string, string> _windowValues = new Dictionary<string, string>();

        /// <summary>
        /// The connection; commands on a connection that is not started answer Empty.
        /// </summary>
        private Connection _connection = new Connection();

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrox"/> class.
        /// </summary>
        public Matrox(string previewDir, int previewWidth, int previewHeight, int previewTimeOut)
        {
            this._previewDir = previewDir;
            this._previewWidth = previewWidth;
            this._previewHeight = previewHeight;
            this._previewTimeOut = previewTimeOut;
        }

        /// <summary>
        /// Drops the connection and connects again.
        /// </summary>
        /// <returns>true when connected.</returns>
        public bool RestartApi()
        {
            this.StopApi();
            var connection = new Connection();
            connection.Start();
            this._connection = connection;
            return connection.Connected;
        }

        /// <summary>
        /// Stops the connection.
        /// </summary>
        public void StopApi()
        {
            this._connection.Stop();
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            this.StopApi();
        }

        /// <summary>
        /// Gets the inputs of the device.
        /// </summary>
        public IEnumerable<Input> GetInputs()
        {
            return this.Query("inputs").Select(a => new Input { InputId = int.Parse(a[0]), Width = int.Parse(a[1]), Height = int.Parse(a[2]), IsActive = a[3] == "1", Name = a[4] }).ToList();
        }

        /// <summary>
        /// Gets the input of the given name, or null.
        /// </summary>
        public Input GetInputSource(string name)
        {
            return this.GetInputs().FirstOrDefault(a => a.Name == name);
        }

        /// <summary>
        /// Creates a stream source, an input that plays the URL.
        /// </summary>
        public bool CreateStreamSource(string name, string url)
        {
            return this.Execute("source add \"{0}\" \"{1}\"", name, url);
        }

        /// <summary>
        /// Deletes a stream source.
        /// </summary>
        public bool DeleteSource(string name)
        {
            return this.Execute("source delete \"{0}\"", name);
        }

        /// <summary>
        /// Opens a window showing the input.
        /// </summary>
        public bool AddWindow(string id, string input, int x, int y, int width, int height, bool keepAspectRatio, int zIndex, bool showHeader, string text)
        {
            return this.Execute("window add \"{0}\" \"{1}\" {2} {3} {4} {5} {6} {7} {8} \"{9}\"", id, input, x, y, width, height, keepAspectRatio ? 1 : 0, zIndex, showHeader ? 1 : 0, text);
        }

        /// <summary>
        /// Moves and resizes a window.
        /// </summary>
        public bool SetWindow(string id, int x, int y, int width, int height, bool keepAspectRatio)
        {
            return this.Execute("window set \"{0}\" {1} {2} {3} {4} {5}", id, x, y, width, height, keepAspectRatio ? 1 : 0);
        }

        /// <summary>
        /// Sets a window's z-order.
        /// </summary>
        public bool SetWindowZindex(string id, int zIndex)
        {
            return this.Execute("window z \"{0}\" {1}", id, zIndex);
        }

        /// <summary>
        /// Sets a window's header.
        /// </summary>
        public bool SetWindowText(string id, bool showHeader, string text)
        {
            return this.Execute("window text \"{0}\" {1} \"{2}\"", id, showHeader ? 1 : 0, text);
        }

        /// <summary>
        /// Closes a window.
        /// </summary>
        public bool DeleteWindow(string id)
        {
            return this.Execute("window delete \"{0}\"", id);
        }

        /// <summary>
        /// Gets the number of windows.
        /// </summary>
        public int GetWindowsCount()
        {
            return this.GetWindows().Count;
        }

        /// <summary>
        /// Gets the window at the index, or null.
        /// </summary>
        public Window GetWindow(int index)
        {
            return this.GetWindows().ElementAtOrDefault(index);
        }

        /// <summary>
        /// Gets the window with the id, or null.
        /// </summary>
        public Window GetWindow(string id)
        {
            return this.GetWindows().FirstOrDefault(a => a.Caption == id);
        }

        /// <summary>
        /// Keeps a value for a window on this side.
        /// </summary>
        public void SetWindowValue(string id, string key, string value)
        {
            lock (this._windowValues) this._windowValues[id + "\n" + key] = value;
        }

        /// <summary>
        /// Gets a value kept for a window, or null.
        /// </summary>
        public string GetWindowValue(string id, string key)
        {
            string value;
            lock (this._windowValues) this._windowValues.TryGetValue(id + "\n" + key, out value);
            return value;
        }

        /// <summary>
        /// Gets a PNG preview of a window, taken again once the preview time-out has passed.
        /// </summary>
        /// <returns>The PNG bytes, or null.</returns>
        public byte[] GetInputPreview(string windowId)
        {
            var path = Path.Combine(this._previewDir, windowId + ".png");
            lock (this._previewTimes)
            {
                DateTime time;
                if (!this._previewTimes.TryGetValue(windowId, out time) || DateTime.Now > time.AddMilliseconds(this._previewTimeOut))
                {
                    if (!this.Execute("window preview \"{0}\" {1} {2} \"{3}\"", windowId, this._previewWidth, this._previewHeight, path)) return null;
                    this._previewTimes[windowId] = DateTime.Now;
                }
            }
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Gets the windows of the device.
        /// </summary>
        private List<Window> GetWindows()
        {
            return this.Query("windows").Select(a => new Window { Caption = a[0], X = int.Parse(a[1]), Y = int.Parse(a[2]), Width = int.Parse(a[3]), Height = int.Parse(a[4]), ZIndex = int.Parse(a[5]) }).ToList();
        }

        /// <summary>
        /// Executes one command.
        /// </summary>
        private bool Execute(string format, params object[] args)
        {
            return new Command(this._connection, string.Format(format, args)).Execute() == CommandStatus.OK;
        }

        /// <summary>
        /// Executes a query and splits each line of its answer into words; a quoted word may hold
        /// spaces.
        /// </summary>
        private IEnumerable<string[]> Query(string request)
        {
            var command = new Command(this._connection, request);
            if (command.Execute() != CommandStatus.OK) return new string[0][];
            return command.Response.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => Regex.Matches(line, "\"([^\"]*)\"|\\S+").Cast<Match>().Select(a => a.Groups[1].Success ? a.Groups[1].Value : a.Value).ToArray());
        }
    }
}
