/*
 * Adapts the inter-process service base class to VNC: it supplies VNC source creators and, on a
 * source change, passes an aspect ratio on to the form. The service attributes give one shared
 * service instance that handles one call at a time and returns exception details in faults.
 */
using System.ServiceModel;
using System.Windows.Forms;
using VNC.UI;
using VNC.SourceCreation;
using Interfaces;

namespace VNC.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
                     IncludeExceptionDetailInFaults = true)]
	public class VNCProcessCommunicationController : Plugins.ProcessCommunication.PluginProcessCommunicateController
	{
		protected override ISourceCreator CreateSourceCreator()
		{
			return new VNCSourceCreator();
		}

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            // These casts throw InvalidCastException unless the meta is a VNCSourceMeta and the
            // base form is a VNCForm.
            VNCSourceMeta vncSourceMeta = (VNCSourceMeta)sourceMeta;

            VNCForm currentForm = (VNCForm)form;

            // A null ratio leaves the form untouched; any other value goes through the form's
            // AspectRatio setter.
            if (sourceMeta.AspectRatio != null)
                currentForm.AspectRatio = sourceMeta.AspectRatio;
        }
	}
}
