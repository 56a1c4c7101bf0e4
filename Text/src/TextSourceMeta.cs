/*
 * Carries a text source's display settings. Size and Ticker are nullable, so a value that was
 * never assigned stays null rather than 0 or false.
 */
using Plugins;
using System.Runtime.Serialization;
namespace Text
{
    [DataContract]
    public class TextSourceMeta : SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            // Text sources need no downloaded file.
            return false;
        }

        [DataMember]
        public string TextString { get; set; }
        [DataMember]
        public string Font { get; set; }
        [DataMember]
        public int? Size { get; set; }
        [DataMember]
        public string Color { get; set; }
        [DataMember]
        public string Backcolor { get; set; }
        [DataMember]
        public bool? Ticker { get; set; }
    }
}
