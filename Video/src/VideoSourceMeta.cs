/*
 * Carries the video settings used by Init and by change messages. Every field is nullable, so a
 * message can hold only some fields, and receivers apply only the non-null ones. A video source
 * always asks for download.
 */
using System;

namespace Video
{
    public class VideoSourceMeta : Plugins.SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            return true;
        }

        /// <summary>
        /// initial is the zero value, so a new StateType field starts as initial.
        /// </summary>
        public enum StateType
        {
            initial,
            stop,
            start
        }

        public class PlayRangeType
        {
            public int Start { get; set; }
            public int Stop { get; set; }
        }

        private Int32? _duration;
        public Int32? Duration { get { return _duration; } set { _duration = value; } }

        private PlayRangeType _playRange;
        public PlayRangeType PlayRange { get { return _playRange; } set { _playRange = value; } }

        private StateType? _state;
        public StateType? State { get { return _state; } set { _state = value; } }

        //Позиция, на которой закончил воспроизведение видеоролик при переходе на следующий;

        private Int32? _curretPlayPosition;
        /// <summary>
        /// Given in whole seconds, matching the Position values that VLCForm reports.
        /// </summary>
        public Int32? CurretPlayPosition { get { return _curretPlayPosition; } set { _curretPlayPosition = value; } }

        private Boolean? _autoStart;
        public Boolean? AutoStart { get { return _autoStart; } set { _autoStart = value; } }

        private Boolean? _loop;
        public Boolean? Loop { get { return _loop; } set { _loop = value; } }
    }
}
