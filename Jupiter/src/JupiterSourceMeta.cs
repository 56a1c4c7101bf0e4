/*
 * Source metadata that carries the device input id and never needs a download.
 */
using System.Runtime.Serialization;
using Plugins;

namespace Jupiter
{
    [DataContract]
    public class JupiterSourceMeta : SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            return false;
        }

        [DataMember]
        public int InputId { get; set; }
    }
}
