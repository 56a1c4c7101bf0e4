/*
 * Holds the source state for a camera, adding an optional auto-start flag to the base metadata.
 */
using Persistence.XSD;
using Plugins;

namespace IpCamera
{
    public class IpCameraSourceMeta : SourceMeta
    {
        public enum StateType { initial, stop, start };
        /// <summary>
        /// Null means the work parameter was absent or unreadable; the form starts playback unless
        /// this is exactly false.
        /// </summary>
        private bool? _autoStart = null;

        public override bool PluginNeedDownload()
        {
            return false;
        }

        public bool? AutoStart
        {
            get
            {
                return _autoStart;
            }
            set
            {
                _autoStart = value;
            }
        }
    }
}
