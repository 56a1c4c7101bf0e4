/*
 * Serializable source metadata that tells the host the plugin needs no download, and carries two
 * optional input identifiers that stay null when unset.
 */
using System.Runtime.Serialization;
using NLog;
using Plugins;

namespace Matrox
{
    [DataContract]
    public class MatroxSourceMeta : SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            return false;
        }

        [DataMember]
        public int? MetaInputId { get; set; }

        [DataMember]
        public int? InputId { get; set; }
    }
}
