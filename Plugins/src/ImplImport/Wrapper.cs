using System.Diagnostics;
using System.Threading;
using Plugins.ProcessCommunication;

namespace Plugins.ImplImport
{
    /// <summary>
    /// One shown source of a module: its id, the plugin process showing it and the channel to that
    /// process.
    /// </summary>
    public class Wrapper
    {
        public string ID;
        public PluginProcessContract communicateChannel;
        public Process process;
        public ManualResetEvent shownEvent = new ManualResetEvent(false);
        public bool shown;
        /// <summary>
        /// 0 while unknown.
        /// </summary>
        public int formHandle;
    }
}
