/*
 * Entry point of the image plugin's own process. It shows the main form, linked to the image
 * communication controller, and passes the first argument on.
 */
using NLog;
using Plugins;
using Plugins.ProcessCommunication;

using Image.UI;
using Image.SourceCreation;
using System;
using Image.ProcessCommunication;
namespace Image
{
    public class ImageProgram : Program
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        [STAThread]
        public static void Main(string[] args)
        {
            // With no arguments the process shows nothing and exits.
            if (args.Length > 0)
            {
                try
                {
                    Program.FormInitAndShow(new MainForm(), args[0], new ImageProcessCommunicationController());
                }
                catch (Exception ex)
                {
                    // Startup failures are logged and not rethrown, so Main simply returns.
                    logger.ErrorException("Error starting plugin.", ex);
                }
            }
        }
    }
}
