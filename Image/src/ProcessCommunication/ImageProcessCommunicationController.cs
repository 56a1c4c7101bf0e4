/*
 * Fits the shared plugin communication controller to images. It supplies an image source creator
 * and, on each source change, passes any new aspect ratio on to the main form.
 */
using Interfaces;
using Plugins.ProcessCommunication;

using System;
using Image.SourceCreation;
using Image.UI;
using System.ServiceModel;
namespace Image.ProcessCommunication
{
    /// <summary>
    /// One service instance handles calls one at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class ImageProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new ImageSourceCreator();
        }

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            // Both casts throw InvalidCastException if the metadata is not ImageSourceMeta or the
            // form is not a MainForm.
            ImageSourceMeta imageMeta = (ImageSourceMeta)sourceMeta;
            MainForm mainForm = (MainForm)form;
            // A null ratio leaves the form's current ratio unchanged.
            if (imageMeta.AspectRatio != null)
            {
                mainForm.AspectRatio = imageMeta.AspectRatio;
            }
        }
    }
}
