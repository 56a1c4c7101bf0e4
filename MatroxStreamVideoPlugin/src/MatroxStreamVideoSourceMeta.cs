namespace MatroxStreamVideoPlugin
{
    /// <summary>
    /// Source meta of a stream shown on the Matrox wall.
    /// </summary>
    public class MatroxStreamVideoSourceMeta : Plugins.SourceMeta
    {
        /// <summary>
        /// The stream is played by the device from ContentURL, so nothing is downloaded.
        /// </summary>
        public override bool PluginNeedDownload()
        {
            return false;
        }

        /// <summary>
        /// Null when the autostart parameter was missing.
        /// </summary>
        public bool? AutoStart { get; set; }
    }
}
