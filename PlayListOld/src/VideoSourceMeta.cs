/*
 * Video-specific source meta. Every field is nullable, so null means not specified and consumers
 * apply only the values that are present. The same type carries full descriptions as well as small
 * partial updates such as a lone position.
 */
using Interfaces;

namespace PlayList
{
    public class VideoSourceMeta : Plugins.SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            // Every video source asks for its content to be downloaded first.
            return true;
        }

        private int? _duration;
        public int? Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        private PlayRangeType _playRange;
        public PlayRangeType PlayRange
        {
            get { return _playRange; }
            set { _playRange = value; }
        }

        /// <summary>
        /// Holds the start and stop of the play-range parameter, the two numbers on either side of
        /// its 'x'.
        /// </summary>
        public class PlayRangeType
        {
            public int Start { get; set; }
            public int Stop { get; set; }
        }

        /// <summary>
        /// The member names are the exact texts accepted for the state work parameter.
        /// </summary>
        public enum StateType { initial, stop, start };

        private StateType? _state;
        public StateType? State
        {
            get { return _state; }
            set { _state = value; }
        }

        private int? _curretPlayPosition;
        public int? CurretPlayPosition
        {
            get { return _curretPlayPosition; }
            set { _curretPlayPosition = value; }
        }

        private bool? _autoStart;
        public bool? AutoStart
        {
            get { return _autoStart; }
            set { _autoStart = value; }
        }

        private bool? _loop;
        public bool? Loop
        {
            get
            {
                return _loop;
            }
            set
            {
                _loop = value;
            }
        }
    }

}
