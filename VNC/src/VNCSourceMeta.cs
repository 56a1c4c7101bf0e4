/*
 * Source metadata whose plugin never needs a file downloaded first.
 */
using Plugins;

namespace VNC
{
    public class VNCSourceMeta : SourceMeta
    {
        public override bool PluginNeedDownload()
        {
            return false;
        }
    }
}
