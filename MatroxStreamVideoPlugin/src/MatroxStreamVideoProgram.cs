/*
 * Starts the stream-video plugin process. If at least one command-line argument is given, it
 * passes a new MainForm, the first argument and a communication controller to the inherited
 * FormInitAndShow; with no arguments it exits without showing anything.
 */
using System;
using NLog;
using System.Windows.Forms;
using Plugins.ProcessCommunication;
using MatroxStreamVideoPlugin.UI;
using MatroxStreamVideoPlugin.ProcessCommunication;


namespace MatroxStreamVideoPlugin
{
    /// <summary>
    /// MatroxStreamVideoProgram
    /// </summary>
    public class MatroxStreamVideoProgram : Program
    {

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Main entry point for application
        /// </summary>
        /// <param name="args">The arguments.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Only args[0] is passed on; any further arguments are ignored.
                if (args.Length > 0)
                {
                    FormInitAndShow(new MainForm(), args[0], new NordeviaStreamVideoProcessCommunicationController());
                }
            }
            catch (Exception ex)
            {
                // Any startup exception is logged and swallowed, so the process exits normally
                // instead of crashing.
                logger.ErrorException("Error starting stream-video plugin.", ex);
            }
        }
    }
}
