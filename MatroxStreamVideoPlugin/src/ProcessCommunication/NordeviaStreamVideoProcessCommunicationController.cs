/*
 * Exposes the plugin to its host as a WCF service. It supplies the stream-video source creator and
 * pushes aspect-ratio changes from incoming source metadata into the main form.
 */
using System;
using Interfaces;
using Plugins.ProcessCommunication;
using MatroxStreamVideoPlugin.SourceCreation;
using System.ServiceModel;
using MatroxStreamVideoPlugin.UI;

namespace MatroxStreamVideoPlugin.ProcessCommunication
{
    /// <summary>
    /// One service object serves every call, one call at a time, and exception details are returned
    /// to the caller in faults.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class NordeviaStreamVideoProcessCommunicationController : PluginProcessCommunicateController
    {
        /// <summary>
        /// Creates the source creator.
        /// </summary>
        /// <returns>ISourceCreator.</returns>
        protected override ISourceCreator CreateSourceCreator()
        {
            return new MatroxStreamVideoSourceCreator();
        }

        /// <summary>
        /// Sources the change.
        /// </summary>
        /// <param name="sourceMeta">The source meta.</param>
        protected override void SourceChange(Interfaces.ISourceMeta sourceMeta)
        {
            // The base handler runs first. The casts after it require a
            // MatroxStreamVideoSourceMeta and a MainForm and throw InvalidCastException otherwise.
            base.SourceChange(sourceMeta);
            MatroxStreamVideoSourceMeta sourceDataMeta = (MatroxStreamVideoSourceMeta)sourceMeta;
            MainForm mainForm = (MainForm)form;
            if (!mainForm.WasError()) 
            {
                // A null AspectRatio keeps the form's current value; once the form reports an
                // error, nothing is applied.
                if (sourceDataMeta.AspectRatio != null) mainForm.AspectRatio = sourceDataMeta.AspectRatio;
            }
        }
    }
}
