/*
 * Carries the parameters of one playlist request; nullable members let a request set only some of
 * them, while GoNext and GoPrevious are plain bools that default to false. The process controller
 * applies Loop alone when it is set, and otherwise applies the navigation, state, position and
 * aspect fields.
 */
using Plugins;

namespace PlayList
{
    /// <summary>
    /// Так называемый мета-класс запроса от клиента к серверу.
    /// Все параметры должны быть nullable, так как часть запросов не требуют полного набора параметров.
    /// Формат и правила передачи запроса см. в SourceMeta.cs
    /// </summary>
    public class PlaylistSourceMeta : SourceMeta
    {
        /// <summary>
        /// Returns true for every playlist request, whatever its fields hold.
        /// </summary>
        public override bool PluginNeedDownload()
        {
            return true;
        }

        /// <summary>
        /// The VLC form treats initial as "current file not yet started": from it, a non-stop state
        /// loads the current file, and start also plays it.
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

        private int? _duration;
        public int? Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        private PlayRangeType _playRange;
        public PlayRangeType PlayRange
        {
            get { return _playRange; }
            set { _playRange = value; }
        }

        private StateType? _state;
        public StateType? State
        {
            get { return _state; }
            set { _state = value; }
        }

        private int? _curretPlayPosition;
        /// <summary>
        /// Playback position in whole seconds, as the VLC form reads and sets it.
        /// </summary>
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
            get { return _loop; }
            set { _loop = value; }
        }

        private string _playListString;
        public string PlayListString
        {
            get { return _playListString; }
            set { _playListString = value; }
        }

        private bool _goNext;
        /// <summary>
        /// False means no step; the form moves to another file only when this is true.
        /// </summary>
        public bool GoNext
        {
            get { return _goNext; }
            set { _goNext = value; }
        }

        private bool _goPrevious;
        public bool GoPrevious
        {
            get { return _goPrevious; }
            set { _goPrevious = value; }
        }
    }
}
