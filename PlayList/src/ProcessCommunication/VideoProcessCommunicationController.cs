using System;
using System.Linq;
using ConvertingTools;
using System.ServiceModel;
using Persistence;
using Interfaces;
using NLog;
using PlayList.UI;

namespace PlayList.ProcessCommunication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class VideoProcessCommunicationController : Plugins.ProcessCommunication.PluginProcessCommunicateController
    {
        public bool flag = true;
        protected override ISourceCreator CreateSourceCreator()
        {
            return new SourceCreation.VideoSourceCreator();
        }

        /// <summary>
        /// Handles one host command; a Loop value is applied alone and the rest of that message is
        /// ignored.
        /// </summary>
        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            PlaylistSourceMeta source = (PlaylistSourceMeta)sourceMeta;
            BaseVideoForm target = (BaseVideoForm)form;
            // After a player error every command is dropped.
            if (!target.WasError())
            {
                if (source.Loop != null) target.IsLoop = source.Loop.Value;
                else
                {
                    // Moves come before State and Position, but the move itself runs later on the
                    // UI thread.
                    target.GoNext(source.GoNext);
                    target.GoPrevious(source.GoPrevious);
                    if (source.State != null) target.State = source.State.Value;
                    if (source.CurretPlayPosition != null) target.Position = source.CurretPlayPosition.Value;
                    if (source.AspectRatio != null) target.AspectRatio = source.AspectRatio;
                }
            }
        }
    }
}
