/*
 * Shapes for XmlSerializer: a dir-meta-info root holds one meta-info element per entry, and each
 * meta-info carries its fields as attributes plus any number of named parameter elements whose
 * text is the value.
 */
namespace Collector
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;meta-info&gt; of one listed entry, as in the *.vmfu input descriptors.
    /// </summary>
    [Serializable]
    [XmlRoot("meta-info")]
    public class metaInfoType
    {
        [XmlElement("parameter")]
        public parameterType[] parameter;

        [XmlAttribute]
        public string type;

        [XmlAttribute]
        public string displayname;

        [XmlAttribute("content-url")]
        public string contenturl;

        [XmlAttribute]
        public string resourcetype;

        [XmlAttribute]
        public string creationdate;

        [XmlAttribute("file-content-modified-date")]
        public string filecontentmodifieddate;

        [XmlAttribute("file-content-size")]
        public int filecontentsize;

        /// <summary>
        /// By XmlSerializer's Specified convention, file-content-size is written only while this is
        /// true and is set to true when the attribute is read, so setting the size alone does not
        /// emit it.
        /// </summary>
        [XmlIgnore]
        public bool filecontentsizeSpecified;

        [XmlAttribute]
        public string getcontentlength;

        [XmlAttribute]
        public string getlastmodified;
    }

    [Serializable]
    public class parameterType
    {
        [XmlAttribute]
        public string name;

        [XmlText]
        public string Value;
    }

    [Serializable]
    [XmlRoot("dir-meta-info")]
    public class dirmetainfotype
    {
        /// <summary>
        /// With no XmlArray wrapper, the meta-info elements sit directly under the root.
        /// </summary>
        [XmlElement("meta-info")]
        public metaInfoType[] metainfo;
    }
}
