using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Persistence.XSD
{
    /// <summary>
    /// A source as the server describes it: &lt;source id type&gt; with its meta-info and
    /// work-parameters. The same type crosses WCF to the plugin processes.
    /// </summary>
    [Serializable]
    public class sourceType
    {
        [XmlAttribute]
        public string id;

        [XmlAttribute]
        public string type;

        [XmlElement("meta-info")]
        public metaInfoType metainfo;

        [XmlArray("work-parameters")]
        [XmlArrayItem("parameter")]
        public List<parameterType> workparameters;

        /// <summary>
        /// Local file the plugin downloads the content to; set by the agent, not by the server.
        /// </summary>
        [XmlElement("path-to-download")]
        public string pathToDownload;
    }

    [Serializable]
    public class metaInfoType
    {
        [XmlElement("parameter")]
        public List<parameterType> parameter;

        [XmlAttribute("content-url")]
        public string contenturl;

        [XmlAttribute("content-url-username")]
        public string contenturlusername;

        [XmlAttribute("content-url-password")]
        public string contenturlpassword;

        [XmlAttribute("playlist-files-string")]
        public string playlistfilesstring;

        /// <summary>
        /// "yyyy-MM-dd HH:mm:ss", optionally followed by fractions of a second.
        /// </summary>
        [XmlAttribute("file-content-modified-date")]
        public string filecontentmodifieddate;

        [XmlAttribute("file-content-size")]
        public int filecontentsize;
    }

    /// <summary>
    /// &lt;parameter name="x"&gt;v&lt;/parameter&gt;
    /// </summary>
    [Serializable]
    public class parameterType
    {
        [XmlAttribute]
        public string name;

        [XmlText]
        public string Value;
    }

    /// <summary>
    /// The server's answer to GetSources.
    /// </summary>
    [Serializable]
    [XmlRoot("sources")]
    public class sources
    {
        [XmlElement("source")]
        public sourceType[] source;
    }
}
