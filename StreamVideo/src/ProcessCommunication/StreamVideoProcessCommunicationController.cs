/*
 * Connects the stream-video types to the shared plugin controller: it supplies the stream-video
 * source creator, and when the source changes it passes the new aspect ratio to the form. WCF
 * keeps one instance and handles its calls one at a time.
 */
using Interfaces;
using System.ServiceModel;
using NLog;
using Plugins.ProcessCommunication;
using StreamVideo.SourceCreation;
using StreamVideo.UI;

namespace StreamVideo.ProcessCommunication
{
    /// <summary>
    /// Контроллер связи оболочки с конкретным плагином.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class StreamVideoProcessCommunicationController : PluginProcessCommunicateController
    {
        #region PluginProcessCommunicateController
        
        protected override ISourceCreator CreateSourceCreator()
        {
            return new StreamVideoSourceCreator();
        }

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);

            StreamVideoSourceMeta videoSourceMeta = (StreamVideoSourceMeta)sourceMeta;

            MainForm videoForm = (MainForm)form;
            if (!videoForm.WasError())
            {
                // A null aspect ratio keeps the form's current one, and after an error no aspect
                // ratio is applied at all.
                if (videoSourceMeta.AspectRatio != null) videoForm.AspectRatio = videoSourceMeta.AspectRatio;
            }
        }

        #endregion PluginProcessCommunicateController
    }
}
