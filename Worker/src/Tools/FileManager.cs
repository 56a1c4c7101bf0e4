using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Collector;
using Ionic.Zip;

namespace Worker.Tools
{
    public static class FileManager
    {
        /// <summary>
        /// Copies a file this Worker serves (a local host on its port), also an entry of a zip,
        /// straight from disk; downloads any other URL with the token.
        /// </summary>
        public static void CopyOrDownloadFile(string url, string dest, int port)
        {
            var uri = new Uri(url);
            if (uri.Port == port && NetTools.NetTools.IsLocalHost(uri.Host))
            {
                var path = MetaDataCollector.UrlToFilepath(uri);
                if (Listener.IsFileFromArchive(path))
                {
                    var fileName = path.Split(Path.DirectorySeparatorChar).Last();
                    using (var zip = ZipFile.Read(path.Substring(0, path.Length - fileName.Length - 1), new ReadOptions { Encoding = Encoding.UTF8 }))
                    using (var fs = File.Create(dest))
                        zip[fileName].Extract(fs);
                }
                else
                    File.Copy(path, dest, true);
                return;
            }
            using (var wc = new WebClient())
            {
                wc.Headers.Add("Token", Convert.ToBase64String(Encoding.UTF8.GetBytes("ACCESS_TOKEN_PLACEHOLDER")));
                wc.DownloadFile(url, dest);
            }
        }

        /// <summary>
        /// Adds or replaces the root entry entryName with the file's bytes, read now so that the
        /// file can be deleted before the zip is saved again.
        /// </summary>
        public static void AddFileToZip(ZipFile zip, string entryName, string file)
        {
            zip.UpdateEntry(entryName, File.ReadAllBytes(file));
        }
    }
}
