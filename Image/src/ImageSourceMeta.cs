/*
 * Image source metadata, which always reports that the file must be downloaded.
 */
using Plugins;
using System.Runtime.Serialization;

namespace Image
{
    [DataContract]
    public class ImageSourceMeta : SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            return true;
        }
    }
}
