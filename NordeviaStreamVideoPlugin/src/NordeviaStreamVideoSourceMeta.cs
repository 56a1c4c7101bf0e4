/*
 * Source metadata for the stream-video plugin: it adds a nullable auto-start flag and reports that
 * the plugin needs no download.
 */
using Plugins;



namespace NordeviaStreamVideoPlugin
{
    public class NordeviaStreamVideoSourceMeta : Plugins.SourceMeta
    {
        public enum StateType
        {
            initial,
            stop,
            start
        }

        public override bool PluginNeedDownload()
        {
            return false;
        }

        /// <summary>
        /// Null means the autostart work parameter was absent or unreadable, because the source
        /// creator otherwise sets true or false.
        /// </summary>
        private bool? _autoStart;
        public bool? AutoStart
        {
            get { return _autoStart; }
            set { _autoStart = value; }
        }

    }
}
