/*
 * Source metadata for a presentation: the slide count, the current slide and an optional one-step
 * playback command.
 */
namespace PowerPointPlugin
{
    using Plugins;

    public class PowerPointSourceMeta : SourceMeta
    {
        /// <summary>
        /// Always true for presentation sources, whatever the instance holds.
        /// </summary>
        public override bool PluginNeedDownload()
        {
            return true;
        }

        /// <summary>
        /// Each of these is null or empty when the value has not been read or set; readers check
        /// for null before using it.
        /// </summary>
        private int? _slidesCount;
        private int? currentSlide;
        private string playBack;

        public int? SlidesCount
        {
            get
            {
                return _slidesCount;
            }
            set
            {
                _slidesCount = value;
            }
        }

        public int? CurrentSlide
        {
            get
            {
                return currentSlide;
            }
            set
            {
                currentSlide = value;
            }
        }

        public string PlayBack
        {
            get
            {
                return playBack;
            }
            set
            {
                playBack = value;
            }
        }
    }

}
