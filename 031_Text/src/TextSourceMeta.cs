using Plugins;
using System.Runtime.Serialization;
namespace Text
{
    [DataContract]
    public class TextSourceMeta : SourceMeta
    {
        /// <summary>
        /// All content comes from the settings, so there is never a file to fetch.
        /// </summary>
        public override bool PluginNeedDownload()
        {
            return false;
        }

        /// <summary>
        /// Stored still URL-escaped; TextForm unescapes it before display.
        /// </summary>
        public string TextString { get; set; }
        public string Font { get; set; }
        public int? Size { get; set; }
        public string Color { get; set; }
        public string Backcolor { get; set; }
        public bool? Ticker { get; set; }
    }
}
