/*
 * Builds a WebDAV PROPFIND reply for content inside zip files, listing each entry with its size
 * and modification time.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Collector;
using Ionic.Zip;

namespace Worker.Webdav
{
    public static class Webdav
    {
        /// <summary>
        /// DAV: multistatus with one response per entry of the zip at path, or only for the entry
        /// when path names one inside a zip.
        /// </summary>
        public static string GetPropfindResponseForArchive(string path)
        {
            // Trailing separators are dropped first, so a path such as a.zip/ still ends in .zip.
            path = path.TrimEnd('/', '\\');
            string entryName = null;
            // A path not ending in .zip is taken as an archive plus an entry; e.g.
            // /x/a.zip/clip.mp4 splits into the entry clip.mp4 and the path of a.zip.
            if (!path.EndsWith(".zip"))
            {
                entryName = Path.GetFileName(path);
                path = Path.GetDirectoryName(path);
            }
            XNamespace d = "DAV:";
            // Dates are converted to UTC and written in the R format, the RFC 1123 form HTTP uses.
            var multistatus = new XElement(d + "multistatus", new XAttribute(XNamespace.Xmlns + "D", "DAV:"));
            // The archive is read as UTF-8 so that non-ASCII entry names come out right; with
            // entryName null, every entry is listed.
            using (var zip = ZipFile.Read(path, new ReadOptions { Encoding = Encoding.UTF8 }))
                foreach (var e in zip.Entries.Where(e => entryName == null || e.FileName == entryName))
                    multistatus.Add(new XElement(d + "response",
                        new XElement(d + "href", "/" + MetaDataCollector.FilePathToUrlString(Path.Combine(path, e.FileName))),
                        new XElement(d + "propstat",
                            new XElement(d + "prop",
                                new XElement(d + "getcontentlength", e.UncompressedSize),
                                new XElement(d + "getlastmodified", e.LastModified.ToUniversalTime().ToString("R")),
                                new XElement(d + "resourcetype")),
                            new XElement(d + "status", "HTTP/1.1 200 OK"))));
            // The declaration is added by hand because XElement's string form leaves it out.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + multistatus;
        }
    }
}
