/*
 * Applies source changes sent to the video process to its window. The WCF attributes keep one
 * service instance and let it handle one call at a time. The base handler runs first, and then the
 * meta's fields are copied to the form. The form also supplies the source creator.
 */
using System;
using System.Linq;
using System.ServiceModel;

using Plugins;
using Plugins.ProcessCommunication;
using Plugins.SourceCreation;

using Interfaces;

using Video.UI;
using Video.SourceCreation;

namespace Video.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class VideoProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new VideoSourceCreator();
        }

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);

            // Both casts throw InvalidCastException if the meta or the form is not of the video
            // type.
            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)sourceMeta;
            BaseVideoForm videoForm = (BaseVideoForm)form;

            if (!videoForm.WasError())
            {
                // A message that carries Loop only changes looping, and any state, position or
                // aspect ratio in it is ignored. Once the form reports an error, nothing is
                // applied.
                if (videoSourceMeta.Loop != null)
                    videoForm.IsLoop = videoSourceMeta.Loop.Value;
                else
                {
                    if (videoSourceMeta.State != null) videoForm.State = videoSourceMeta.State.Value;
                    if (videoSourceMeta.CurretPlayPosition != null) videoForm.Position = videoSourceMeta.CurretPlayPosition.Value;
                    if (videoSourceMeta.AspectRatio != null) videoForm.AspectRatio = videoSourceMeta.AspectRatio;
                }
            }
        }
    }
}
