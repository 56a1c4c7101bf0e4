namespace Collector
{
    using System;

    /// <summary>
    /// Cached &lt;meta-info&gt; bytes of a file, the file's write time they belong to, and its preview.
    /// </summary>
    public class BinDateSent
    {
        public String Guid { get; set; }
        public byte[] Bin { get; set; }
        public DateTime DateTime { get; set; }
        public bool Sent { get; set; }
        public byte[] PngPreview { get; set; }

        public BinDateSent(String guid, byte[] bin, DateTime dateTime, bool sent)
        {
            Guid = guid;
            Bin = bin;
            DateTime = dateTime;
            Sent = sent;
        }
    }
}
