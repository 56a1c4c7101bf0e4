/*
 * Ties the worker's lifetime to Unix signals: the main thread starts the listener, then only
 * waits, and shuts the listener down once either signal arrives.
 */
using Mono.Unix;
using Mono.Unix.Native;
using NLog;

namespace Worker
{
    public static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serves content until Ctrl-C or SIGTERM, then stops the listener.
        /// </summary>
        public static void Main()
        {
            var listener = new Listener();
            listener.Start();
            Logger.Info("Worker started on port " + Properties.Settings.Default.port);
            // Blocks until SIGINT or SIGTERM is delivered; the returned index is ignored, so both
            // signals lead to the same shutdown.
            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            listener.Stop();
            Logger.Info("Worker stopped");
        }
    }
}
