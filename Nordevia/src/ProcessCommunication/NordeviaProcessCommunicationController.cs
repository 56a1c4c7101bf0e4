/*
 * Joins the plugin's communication base to this plugin's source creator and main form. Source
 * changes push aspect ratio and mute to the form. Description and preview requests go to the form,
 * and both return null when form is not a MainForm.
 */
using Interfaces;
using Plugins.ProcessCommunication;
using System.ServiceModel;
using Nordevia.UI;
using Nordevia.SourceCreation;
using Visualization;

namespace Nordevia.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    class NordeviaProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new NordeviaSourceCreator();
        }

        /// <summary>
        /// Base handling runs first. Mute is applied only together with a non-null aspect ratio, so
        /// meta without one leaves both form settings as they were.
        /// </summary>
        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            var meta = (NordeviaSourceMeta) sourceMeta;
            var mainForm = (MainForm) form;
            if (meta.AspectRatio != null)
            {
                mainForm.AspectRatio = meta.AspectRatio;
                mainForm.MuteAudio = meta.Mute;
            }
        }

        public override SourceDescription GetSourceDescription()
        {
            if (form is MainForm)
                return ((MainForm) form).GetSourceDescription();
            return null;
        }

        public override byte[] GetPreviewImage()
        {
            if (form is MainForm)
                return ((MainForm) form).GetPreviewImage();
            return null;
        }
    }
}
