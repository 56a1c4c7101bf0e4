/*
 * Two field-only holders: one groups a Form with its MatroxSourceMeta and a SuccessConnecting flag
 * that starts false; the other groups a MainForm with a stream id and an input id.
 */
using Matrox.UI;
using Persistence.XSD;
using System.ServiceModel;
using System.Windows.Forms;
using Persistence;
using System.Drawing.Imaging;
using Matrox.Visualization;
using Visualization;
using Interfaces;
using Configuration;

namespace Matrox.ProcessCommunication
{
    class ShowMatroxFormHelper
    {
        public Form Form;
        public MatroxSourceMeta SourceMeta;
        public bool SuccessConnecting = false;
    }
    class FormWithInputIdWithStreamId
    {
        public MainForm Form;
        public uint StreamId;
        public int InputId;
    }
}
