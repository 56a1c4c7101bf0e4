/*
 * Converts objects of a type T to and from XML with XmlSerializer, reading from a file or string
 * and writing to a string; each call builds its own serializer and no state is shared.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace XMLTools
{
    public class Serialization {
        public static void Deserialize<T>(string path, out T result)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            // The using block closes the file even when Deserialize throws.
            using (FileStream fs = File.OpenRead(path))
                result = (T)ser.Deserialize(fs);
        }
        public static void DeserializeFromString<T>(string xmlData, out T result)
        {
            // Input not starting exactly with "<?xml" gets a version 1.0 declaration prepended.
            if (!xmlData.StartsWith("<?xml"))
                xmlData = "<?xml version=\"1.0\"?>\n" + xmlData;
            StringReader sr = new StringReader(xmlData);
            XmlSerializer ser = new XmlSerializer(typeof(T));
            result = (T)ser.Deserialize(sr);
        }
        public static string SerializeToString<T>(T value, bool omitXmlDeclaration)
        {
            XmlSerializer ser = new XmlSerializer(typeof(T));
            XmlWriterSettings settings = new XmlWriterSettings();
            // A kept declaration names utf-16, since the target is a StringWriter.
            settings.OmitXmlDeclaration = omitXmlDeclaration;
            StringWriter sw = new StringWriter();
            XmlWriter writer = XmlWriter.Create(sw, settings);
            ser.Serialize(writer, value);
            return sw.ToString();
        }
    }
}
