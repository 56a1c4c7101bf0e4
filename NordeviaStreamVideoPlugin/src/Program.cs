/*
 * Entry point of the plugin's separate process. It needs the first command-line argument, which it
 * passes together with a new main form and controller to the base program's setup. It does nothing
 * when no arguments are given.
 */
using System;
using NLog;
using NordeviaStreamVideoPlugin;
using NordeviaStreamVideoPlugin.UI;
using NordeviaStreamVideoPlugin.ProcessCommunication;


namespace NordeviaStreamVideoPlugin
{
    public class NordeviaStreamVideoProgram : Plugins.ProcessCommunication.Program
    {

        #region Fields (1) 

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion Fields 

        #region Methods (1) 

        // Public Methods (1) 

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                if (args.Length > 0)
                {
                    FormInitAndShow(new MainForm(), args[0], new NordeviaStreamVideoProcessCommunicationController());
                }
            }
            catch (Exception e)
            {
                // Any startup exception is only logged, so Main returns without rethrowing.
                logger.ErrorException("Error starting stream-video plugin.", e);
            }
        }

        #endregion Methods 
    }
}
