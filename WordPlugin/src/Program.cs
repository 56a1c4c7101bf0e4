/*
 * Starts the Word plugin process, which shows a WordForm wired to its process communication
 * controller.
 */
using System;
using System.Windows.Forms;
using Plugins.ProcessCommunication;
using Plugins.UI;
using WordPlugin.UI;
using WordPlugin.ProcessCommunication;

namespace WordPlugin
{
    public class WordProgram : Program
    {
        
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {

            // The form starts only when a first command-line argument is given; with none, Main
            // returns without showing anything.
            if (args.Length > 0)
                FormInitAndShow(new WordForm(), args[0], new WordProcessCommunicationController());
        }
    }
}
