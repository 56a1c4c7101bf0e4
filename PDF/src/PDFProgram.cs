/*
 * Entry point: with at least one argument it passes the first one, a new PDF form and a new
 * communication controller to the inherited FormInitAndShow; with no arguments it does nothing.
 */
using PDF.UI;
using Plugins.ProcessCommunication;
using System.Windows.Forms;
namespace PDF
{
    public class PDFProgram:Program
    {
        [System.STAThreadAttribute()]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                FormInitAndShow(new PDFFormVisagesoft(), args[0], new PDF.ProcessCommunication.PDFProcessCommunicationController());
            }
        }
    }
}
