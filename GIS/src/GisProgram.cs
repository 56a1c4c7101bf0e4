/*
 * Starts the GIS plugin process: given an argument, shows a GisForm with the GIS communication
 * controller; without one, it exits.
 */
using System;
using System.Windows.Forms;
using GIS.ProcessCommunication;
using GIS.UI;
using Plugins.ProcessCommunication;

namespace GIS
{
    class GisProgram : Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                FormInitAndShow(new GisForm(), args[0], new GISProcessCommunicationController());
            }
        }
    }
}
