/*
 * Starts the plugin process: given an argument, it passes the first one with a new VNC form and
 * controller to the shared startup routine.
 */
using System;
using System.Windows.Forms;


namespace VNC
{
    public class VNCProgram : Plugins.ProcessCommunication.Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                FormInitAndShow(new UI.VNCForm(), args[0], new ProcessCommunication.VNCProcessCommunicationController());
            }
        }
    }
}
