/*
 * Process-communication controller for the stream-video plugin, hosted as a single-instance,
 * single-threaded service. It builds sources with the plugin's own creator, and on a source change
 * it pushes the new aspect ratio into the main form after the base handling.
 */
using NordeviaStreamVideoPlugin.UI;
using Interfaces;
using Plugins.ProcessCommunication;
using System;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using NordeviaStreamVideoPlugin.SourceCreation;


namespace NordeviaStreamVideoPlugin.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class NordeviaStreamVideoProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new NordeviaStreamVideoSourceCreator();
        }

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            // This cast throws InvalidCastException for any other meta type; the plugin's creator
            // produces this type from CreateInitialSourceMeta.
            NordeviaStreamVideoSourceMeta nordeviaStreamVideoSourceMeta = (NordeviaStreamVideoSourceMeta)sourceMeta;
            MainForm mainForm = (MainForm)form;
            // After an error the aspect ratio is left as it is, and a null ratio never overwrites
            // the current one.
            if (!mainForm.WasError())
            {
                if (nordeviaStreamVideoSourceMeta.AspectRatio != null)
                    mainForm.AspectRatio = nordeviaStreamVideoSourceMeta.AspectRatio;
            }
        }
    }
}
