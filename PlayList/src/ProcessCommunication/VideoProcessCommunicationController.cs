/*
 * Receives source-change requests for the video plugin and applies them to its form after the base
 * handling. A request with Loop set only changes looping. Any other request queues the next and
 * previous steps, then sets state, position and aspect ratio, each only when present.
 */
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
        /// The cast throws InvalidCastException for any meta that is not a PlaylistSourceMeta.
        /// </summary>
        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            PlaylistSourceMeta playlistSourceMeta = (PlaylistSourceMeta)sourceMeta;
            BaseVideoForm videoForm = (BaseVideoForm)form;
            // Once the form has recorded an error, later requests change nothing on it.
            if (!videoForm.WasError())
            {
                if (playlistSourceMeta.Loop != null) videoForm.IsLoop = playlistSourceMeta.Loop.Value;
                else
                {
                    // Both are called on every non-loop request; a false argument makes them
                    // return at once.
                    videoForm.GoNext(playlistSourceMeta.GoNext);
                    videoForm.GoPrevious(playlistSourceMeta.GoPrevious);
                    if (playlistSourceMeta.State != null) videoForm.State = playlistSourceMeta.State.Value;
                    if (playlistSourceMeta.CurretPlayPosition != null) videoForm.Position = playlistSourceMeta.CurretPlayPosition.Value;
                    if (playlistSourceMeta.AspectRatio != null) videoForm.AspectRatio = playlistSourceMeta.AspectRatio;
                }
            }
        }
    }
}
