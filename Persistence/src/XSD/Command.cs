using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Persistence.XSD;

namespace Persistence.XSD.Command
{
    /// <summary>
    /// A command between the server and a display: &lt;command name display-id&gt; carrying one
    /// source, several sources, work parameters or drawn lines.
    /// </summary>
    [Serializable]
    [XmlRoot("command")]
    public class commandType
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute("display-id")]
        public int displayid;

        [XmlElement("source")]
        public sourceType source;

        [XmlArray("sources")]
        [XmlArrayItem("source")]
        public sourceType[] sources;

        [XmlArray("work-parameters")]
        [XmlArrayItem("parameter")]
        public List<parameterType> workparameters;

        [XmlElement("line")]
        public lineType[] line;
    }

    /// <summary>
    /// A stroke of the "marker" or "eraser" tool; an eraser without points erases everything.
    /// </summary>
    [Serializable]
    public class lineType
    {
        [XmlElement("point")]
        public lineTypePoint[] point;

        [XmlAttribute]
        public string tool;

        [XmlAttribute]
        public int thickness;

        /// <summary>
        /// HTML colour, e.g. "#FF0000".
        /// </summary>
        [XmlAttribute]
        public string color;
    }

    [Serializable]
    public class lineTypePoint
    {
        [XmlAttribute]
        public int x;

        [XmlAttribute]
        public int y;
    }
}
