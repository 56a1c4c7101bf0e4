/*
 * Entry point of the plugin process, passing a new main form, the first command-line argument and
 * a communication controller to FormInitAndShow.
 */
using System;
using System.Windows.Forms;
using Plugins.ProcessCommunication;
using ApplicationPlugin.UI;
using ApplicationPlugin.ProcessComunnication;

namespace ApplicationPlugin
{
    public class ApplicationProgram : Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // With no arguments, Main returns at once and no form is created.
            if (args.Length > 0)
            {
                FormInitAndShow(new MainForm(), args[0], new ApplicationProcessComunnicationController());
            }
        }
    }
}
