namespace Collector.Configuration
{
    using System.Xml.Serialization;

    /// <summary>
    /// Root of SupportedFileTypes.xml: the file extensions the Worker lists, per content type.
    /// </summary>
    [XmlRoot("Configuration")]
    public class Configuration
    {
        [XmlArray("SupportedFileTypes")]
        [XmlArrayItem("FileType")]
        public SupportedFileType[] SupportedFileTypes;
    }

    public class SupportedFileType
    {
        /// <summary>
        /// A FileType's string value: image, video, ms-word, ms-excel, ms-powerpoint,
        /// acrobat-reader or source.
        /// </summary>
        [XmlAttribute]
        public string name;

        [XmlElement("Extension")]
        public Extension[] Extensions;
    }

    public class Extension
    {
        [XmlAttribute]
        public string name;
    }
}
