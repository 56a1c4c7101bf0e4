/*
 * Applies source-change messages from the controlling process to the video form. The base class
 * handles the generic part first. The video-specific fields are then pushed onto the
 * BaseVideoForm, and parsing is delegated to VideoSourceCreator.
 */
using System;
using System.Linq;
using Persistence.SourceSerializer;
using Plugins.ProcessCommunication;
using Interfaces;
using PlayList.UI;
using System.ServiceModel;
using PlayList.SourceCreation;

namespace PlayList.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class VideoProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new VideoSourceCreator();
        }

        public bool flag = true;

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)sourceMeta;
            BaseVideoForm videoForm = (BaseVideoForm)form;
            // Nothing is applied once the form has reported an error. A message carrying Loop
            // changes only looping. State, position and aspect ratio are applied only from
            // messages without Loop, and each only when it is present.
            if (!videoForm.WasError())
            {
                if (videoSourceMeta.Loop.HasValue)
                    videoForm.IsLoop = videoSourceMeta.Loop.Value;
                else
                {
                    if (videoSourceMeta.State.HasValue)
                        videoForm.State = (VideoSourceMeta.StateType)videoSourceMeta.State;
                    if (videoSourceMeta.CurretPlayPosition.HasValue)
                        videoForm.Position = (int)videoSourceMeta.CurretPlayPosition;

                    if (videoSourceMeta.AspectRatio != null)
                        videoForm.AspectRatio = videoSourceMeta.AspectRatio;
                }
            }
        }
    }
}
