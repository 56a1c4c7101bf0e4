/*
 * Drives a real Worker process over HTTP and checks its listings, file and zip access, scenario
 * saving, previews and token checks. WorkerFixture builds a temporary folder of sample files and
 * zips, starts one Worker from a copied app folder with a rewritten config, and stops it on
 * disposal. xUnit shares that single fixture across every WorkerTests test, so tests that add
 * files put them under "sub" or use names the root listing ignores. The remaining tests call the
 * Collector and Worker types directly, with no process involved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Collector;
using Image;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A Worker started as its README says, from a copy of its files whose settings name a free
    /// port and a temporary inputs folder, serving a temporary folder of files and zips.
    /// </summary>
    public sealed class WorkerFixture : IDisposable
    {
        /// <summary>
        /// Holds the served folder "w", the "inputs" folder named in the config, and each started
        /// app copy. The GUID keeps runs from colliding.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "worker" + Guid.NewGuid().ToString("N"));
        public readonly string Dir, Url;
        private readonly Process _worker;

        public WorkerFixture()
        {
            Dir = Path.Combine(Root, "w");
            // Each sample file either appears in or is left out of the root listing. W1 expects
            // only sub, pic.png, show.zip and index.vmf, so a.txt, .hidden.png and other.zip must
            // stay out.
            Directory.CreateDirectory(Path.Combine(Dir, "sub"));
            File.Move(Screen.RedBluePicture(200, 100), Path.Combine(Dir, "pic.png"));
            File.WriteAllText(Path.Combine(Dir, "a.txt"), "hello");
            File.WriteAllText(Path.Combine(Dir, ".hidden.png"), "");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("scenario.xml", "<scenario/>");
                zip.AddEntry("e.txt", Encoding.ASCII.GetBytes("entry"));
                // The empty directory argument puts pic.png at the zip's root, next to
                // scenario.xml.
                zip.AddFile(Path.Combine(Dir, "pic.png"), "");
                zip.Save(Path.Combine(Dir, "show.zip"));
            }
            using (var zip = new ZipFile())
            {
                zip.AddEntry("e.txt", Encoding.ASCII.GetBytes("entry"));
                zip.Save(Path.Combine(Dir, "other.zip"));
            }
            _worker = Start(Root, out Url);
            // Dir is absolute, so Url becomes base + "/C/tmp/.../w". The "/C" prefix maps to the
            // filesystem root, as UrlsAndPathsMapBothWays checks.
            Url += "/C" + Dir;
        }

        public static Process Start(string root, out string baseUrl)
        {
            // Each start gets its own app copy, so a second Worker can run beside the fixture's
            // without sharing config.
            var app = Path.Combine(root, "app" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(Path.Combine(root, "inputs"));
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in new[] { "Worker.exe", "Collector.dll", "DotNetZip.dll", "NLog.dll", "NetTools.dll", "SupportedFileTypes.xml" })
                File.Copy(Path.Combine(bin, file), Path.Combine(app, file));
            Directory.CreateDirectory(Path.Combine(app, "Previews"));
            foreach (var file in Directory.GetFiles(Path.Combine(bin, "Previews")))
                File.Copy(file, Path.Combine(app, "Previews", Path.GetFileName(file)));
            var port = ImageTests.FreePort();
            // Only the port value and the inputs path are changed. Everything else comes from the
            // built Worker.exe.config.
            File.WriteAllText(Path.Combine(app, "Worker.exe.config"), File.ReadAllText(Path.Combine(bin, "Worker.exe.config"))
                .Replace("<value>8090</value>", "<value>" + port + "</value>")
                .Replace("/tmp/visualizer/inputs", Path.Combine(root, "inputs")));
            var worker = Process.Start(new ProcessStartInfo(Path.Combine(app, "Worker.exe")) { UseShellExecute = false });
            baseUrl = "http://127.0.0.1:" + port;
            // Http returns status 0 while the port refuses connections, so this keeps polling for
            // up to 100 × 100 ms. The worker is returned even if it never answers.
            for (var i = 0; i < 100 && Http("OPTIONS", baseUrl + "/").Status != 200; i++)
                Thread.Sleep(100);
            return worker;
        }

        /// <summary>
        /// Returns true only if the process exits within 65 s of SIGTERM. Dispose falls back to
        /// Kill when it does not.
        /// </summary>
        public static bool Stop(Process worker)
        {
            // The shell's own kill: no procps needed.
            Process.Start("sh", "-c \"kill -TERM " + worker.Id + "\"").WaitForExit();
            // Mono 6.8's exit now and then waits for a thread pool thread that parked as the
            // runtime shut down: it wakes at its park timeout, at most 60 s.
            return worker.WaitForExit(65000);
        }

        /// <summary>
        /// Returns the status, the body as UTF-8 text and the raw bytes. A fixed Token header is
        /// sent unless token is false, and the optional Source header names where SAVE copies from.
        /// </summary>
        public static (int Status, string Body, byte[] Bytes) Http(string method, string url, string body = null, bool token = true, string source = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // With no proxy, requests go straight to 127.0.0.1.
            request.Proxy = null;
            if (token) request.Headers.Add("Token", "QUNDRVNTX1RPS0VOX1BMQUNFSE9MREVS");
            if (source != null) request.Headers.Add("Source", source);
            if (body != null)
                using (var stream = request.GetRequestStream())
                    stream.Write(Encoding.UTF8.GetBytes(body), 0, Encoding.UTF8.GetByteCount(body));
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            catch (WebException) { return (0, null, null); }
            using (response)
            using (var ms = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(ms);
                return ((int)response.StatusCode, Encoding.UTF8.GetString(ms.ToArray()), ms.ToArray());
            }
        }

        public void Dispose()
        {
            if (!Stop(_worker)) _worker.Kill();
        }
    }

    public class WorkerTests : IClassFixture<WorkerFixture>
    {
        private readonly WorkerFixture _w;

        public WorkerTests(WorkerFixture w)
        {
            _w = w;
        }

        /// <summary>
        /// A path starting with "http" is used as is; any other path is appended to the served
        /// folder's URL.
        /// </summary>
        private (int Status, string Body, byte[] Bytes) Http(string method, string path, string body = null, bool token = true, string source = null)
        {
            return WorkerFixture.Http(method, path.StartsWith("http") ? path : _w.Url + path, body, token, source);
        }

        private static XElement[] Entries(string listing)
        {
            return XElement.Parse(listing).Elements("meta-info").ToArray();
        }

        private string Save(string route, string xml)
        {
            return Http("POST", _w.Url.Substring(0, _w.Url.IndexOf("/C/")) + "/" + route, "xml=" + HttpUtility.UrlEncode(xml)).Body;
        }

        private string WaitForSave(string zipUrl)
        {
            string progress = null;
            // && binds tighter than ||, so polling goes on while there is no reply yet or the
            // reply holds neither 100 nor 101. It stops after 100 tries and returns the last
            // reply.
            for (var i = 0; i < 100 && (progress == null || !progress.Contains("value=\"100\"") && !progress.Contains("value=\"101\"")); i++, Thread.Sleep(100))
                progress = Save("scenarioprogress", "<progress url=\"" + zipUrl + "\"/>");
            return progress;
        }

        private string ListUntilIndexed()
        {
            var listing = "";
            // index.vmf shows only once the worker has written it, so the listing is fetched again
            // for up to 10 s.
            for (var i = 0; i < 100 && !listing.Contains("index.vmf"); i++, Thread.Sleep(100))
                listing = Http("GET", "/?dirlist=1&end=10").Body;
            return listing;
        }

        [Fact]
        public void W1_ListsFolderDrivesInputsAndIndex()
        {
            File.WriteAllText(Path.Combine(_w.Root, "inputs", "in1.vmfu"), "<meta-info/>");
            var entries = Entries(ListUntilIndexed());
            // Directories come first, then files, then index.vmf last. Directory and zip URLs end
            // with "/".
            Assert.Equal(new[] { "sub", "pic.png", "show.zip", "index.vmf" }, entries.Select(e => (string)e.Attribute("displayname")));
            Assert.Equal(new[] { "dir", "image", "dir", "meta" }, entries.Select(e => (string)e.Attribute("type")));
            Assert.Equal(_w.Url + "/sub/", (string)entries[0].Attribute("content-url"));
            Assert.Equal(_w.Url + "/pic.png", (string)entries[1].Attribute("content-url"));
            Assert.Equal(_w.Url + "/show.zip/", (string)entries[2].Attribute("content-url"));

            var index = XElement.Parse(Http("GET", (string)entries[3].Attribute("content-url")).Body).Element("meta-info");
            Assert.Equal("pic.png", (string)index.Attribute("displayname"));
            // The index's first entry describes pic.png with its exact file size on disk.
            Assert.Equal(new FileInfo(Path.Combine(_w.Dir, "pic.png")).Length, (long)index.Attribute("file-content-size"));

            var root = _w.Url.Substring(0, _w.Url.IndexOf("/C/"));
            // The server root lists the "/C/" entry that leads to the filesystem root.
            Assert.Contains(root + "/C/", Entries(Http("GET", root + "/?dirlist=1").Body).Select(e => (string)e.Attribute("content-url")));
            // The folder's index.vmf may already be listed as well.
            var inputs = Entries(Http("GET", root + "/$Inputs?dirlist=1").Body).Where(e => (string)e.Attribute("displayname") != "index.vmf");
            // A .vmfu file dropped into the configured inputs folder is listed under $Inputs with
            // type "source".
            Assert.Equal("in1.vmfu", (string)inputs.Single().Attribute("displayname"));
            Assert.Equal("source", (string)inputs.Single().Attribute("type"));
        }

        [Fact]
        public void W2_GetsHeadsPutsAndDeletesFiles()
        {
            Assert.Equal((200, "hello"), Take2(Http("GET", "/a.txt")));
            Assert.Equal(404, Http("GET", "/missing.txt").Status);
            Assert.Equal(200, Http("HEAD", "/a.txt").Status);
            Assert.Equal(200, Http("PUT", "/new.txt", "put data").Status);
            Assert.Equal("put data", File.ReadAllText(Path.Combine(_w.Dir, "new.txt")));
            Assert.Equal(200, Http("DELETE", "/new.txt").Status);
            Assert.False(File.Exists(Path.Combine(_w.Dir, "new.txt")));
        }

        private static (int, string) Take2((int Status, string Body, byte[] Bytes) r)
        {
            return (r.Status, r.Body);
        }

        [Fact]
        public void W3_ServesChangesAndDescribesZipEntries()
        {
            // Works on a copy, so show.zip stays as W1 and the image test expect it.
            File.Copy(Path.Combine(_w.Dir, "show.zip"), Path.Combine(_w.Dir, "sub", "w3.zip"));
            Assert.Equal("entry", Http("GET", "/sub/w3.zip/e.txt").Body);
            Http("PUT", "/sub/w3.zip/n.txt", "zz");
            Assert.Equal("zz", Http("GET", "/sub/w3.zip/n.txt").Body);
            // SAVE copies the URL in the Source header into the zip entry.
            Assert.Equal(200, Http("SAVE", "/sub/w3.zip/copy.txt", source: _w.Url + "/a.txt").Status);
            Assert.Equal("hello", Http("GET", "/sub/w3.zip/copy.txt").Body);

            var all = Http("PROPFIND", "/sub/w3.zip/");
            Assert.Equal(207, all.Status);
            XNamespace d = "DAV:";
            // Entries are listed in zip order: the three copied ones, then those added by PUT and
            // SAVE.
            Assert.Equal(new[] { "scenario.xml", "e.txt", "pic.png", "n.txt", "copy.txt" }.Select(n => "/C" + _w.Dir + "/sub/w3.zip/" + n),
                XElement.Parse(all.Body).Descendants(d + "href").Select(h => h.Value));
            var one = XElement.Parse(Http("PROPFIND", "/sub/w3.zip/e.txt").Body);
            // "entry" is five bytes.
            Assert.Equal("5", one.Descendants(d + "getcontentlength").Single().Value);

            // MKCOL on a .zip name creates an empty zip file rather than a folder.
            Assert.Equal(200, Http("MKCOL", "/sub/empty.zip").Status);
            using (var zip = ZipFile.Read(Path.Combine(_w.Dir, "sub", "empty.zip")))
                Assert.Equal(0, zip.Count);

            // A missing entry, a copy that fails and one from another server are errors; that server is not asked.
            Assert.Equal(404, Http("GET", "/sub/w3.zip/none.txt").Status);
            Assert.Equal(500, Http("SAVE", "/sub/w3.zip/none.txt", source: _w.Url + "/missing.txt").Status);
            var asked = false;
            var port = ImageTests.FreePort();
            // The flag shows whether the worker contacted this server. It must stay false, because
            // a SAVE from another host is refused before any request.
            var other = ImageTests.Serve("http://127.0.0.1:" + port + "/", request => { asked = true; return Encoding.ASCII.GetBytes("other"); });
            try
            {
                Assert.Equal(500, Http("SAVE", "/sub/w3.zip/other.txt", source: "http://127.0.0.1:" + port + "/other.txt").Status);
            }
            finally
            {
                other.Close();
            }
            Assert.False(asked);
        }

        [Fact]
        public void W4_SavesScenariosAsNewAndUpdatedZips()
        {
            File.Copy(Path.Combine(_w.Dir, "pic.png"), Path.Combine(_w.Dir, "sub", "pic.png"));
            var zipUrl = _w.Url + "/sub/w4.zip";
            var zipPath = Path.Combine(_w.Dir, "sub", "w4.zip");
            // Two sources of one name from different places: the second is renamed.
            var xml = "<request><scenario-file url=\"" + zipUrl + "\"/>" +
                "<source-to-embed id=\"s1\" name=\"pic.png\" url=\"" + _w.Url + "/pic.png\"/>" +
                "<source-to-embed id=\"s2\" name=\"pic.png\" url=\"" + _w.Url + "/sub/pic.png\"/>" +
                "<scenario><scene><display-data><sources><source id=\"s1\"><meta-info content-url=\"pic.png\"/></source>" +
                "<source id=\"s2\"><meta-info content-url=\"pic.png\"/></source></sources></display-data></scene></scenario></request>";
            Assert.Equal("<response>ok</response>", Save("saveasscenario", xml));
            Assert.Equal("<progress value=\"100\"></progress>", WaitForSave(zipUrl));
            using (var zip = ZipFile.Read(zipPath))
            {
                // The second pic.png gets a new 11-character name ending in "pic.png".
                var renamed = zip.EntryFileNames.Single(n => n != "pic.png" && n.EndsWith("pic.png"));
                Assert.Equal(11, renamed.Length);
                // Each image also gets a "qqq" entry, the JPEG preview that W5 fetches.
                // scenario.xml is rewritten so each source's content-url points at its entry.
                Assert.Equal(new[] { "pic.png", "pic.pngqqq", renamed, renamed + "qqq", "scenario.xml" }.OrderBy(n => n), zip.EntryFileNames.OrderBy(n => n));
                var contentUrls = XElement.Parse(ReadEntry(zip, "scenario.xml")).Descendants("meta-info").Select(m => (string)m.Attribute("content-url"));
                Assert.Equal(new[] { "pic.png", renamed }, contentUrls);
            }
            // saveasscenario refuses a zip that already exists, answering 500 "File exists".
            Assert.Equal((500, "<response>File exists</response>"), Take2(Http("POST", _w.Url.Substring(0, _w.Url.IndexOf("/C/")) + "/saveasscenario", "xml=" + HttpUtility.UrlEncode(xml))));

            xml = "<request><scenario-file url=\"" + zipUrl + "\"/><source-to-embed id=\"s3\" name=\"a.txt\" url=\"" + _w.Url + "/a.txt\"/>" +
                "<scenario><scene><display-data><sources><source id=\"s3\"><meta-info content-url=\"a.txt\"/></source></sources></display-data></scene></scenario></request>";
            Assert.Equal("<response>ok</response>", Save("savescenario", xml));
            Assert.Equal("<progress value=\"100\"></progress>", WaitForSave(zipUrl));
            using (var zip = ZipFile.Read(zipPath))
            {
                // savescenario replaces the contents, so only the new text source and scenario.xml
                // remain. A .txt gets no preview entry.
                Assert.Equal(new[] { "a.txt", "scenario.xml" }, zip.EntryFileNames.OrderBy(n => n));
                Assert.Contains("content-url=\"a.txt\"", ReadEntry(zip, "scenario.xml"));
            }
            Assert.Equal("<response>ok</response>", Save("savecancel", "<request url=\"" + zipUrl + "\"/>"));
            // A URL with no save known to the worker answers 101. The earlier savecancel with
            // nothing running still answers ok.
            Assert.Equal("<progress value=\"101\"></progress>", Save("scenarioprogress", "<progress url=\"" + _w.Url + "/none.zip\"/>"));

            // A save cancelled while it copies a source leaves the scenario file as it was.
            var before = File.ReadAllBytes(zipPath);
            var asked = new ManualResetEvent(false);
            var copied = new ManualResetEvent(false);
            var port = ImageTests.FreePort();
            // Blocks the worker's copy until the test releases it, so the cancel arrives while the
            // save is in progress.
            var slow = ImageTests.Serve("http://127.0.0.1:" + port + "/", request => { asked.Set(); copied.WaitOne(); return Encoding.ASCII.GetBytes("slow"); });
            try
            {
                xml = "<request><scenario-file url=\"" + zipUrl + "\"/><source-to-embed id=\"s4\" name=\"slow.txt\" url=\"http://127.0.0.1:" + port + "/slow.txt\"/>" +
                    "<source-to-embed id=\"s5\" name=\"pic.png\" url=\"" + _w.Url + "/pic.png\"/><scenario><scene><display-data><sources>" +
                    "<source id=\"s4\"><meta-info content-url=\"slow.txt\"/></source><source id=\"s5\"><meta-info content-url=\"pic.png\"/></source></sources></display-data></scene></scenario></request>";
                Assert.Equal("<response>ok</response>", Save("savescenario", xml));
                Assert.True(asked.WaitOne(10000));
                Assert.Equal("<response>ok</response>", Save("savecancel", "<request url=\"" + zipUrl + "\"/>"));
                copied.Set();
                // After a cancel the progress never reaches 100. The byte check below confirms the
                // zip is untouched.
                Assert.NotEqual("<progress value=\"100\"></progress>", WaitForSave(zipUrl));
            }
            finally
            {
                slow.Close();
            }
            Assert.Equal(before, File.ReadAllBytes(zipPath));
        }

        private static string ReadEntry(ZipFile zip, string name)
        {
            using (var reader = new StreamReader(zip[name].OpenReader()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void W5_GivesPreviewsWithoutToken()
        {
            // The listing lets the worker make previews first; the preview is a 200x100 JPEG like
            // the picture. Previews are the one request allowed without a token.
            ListUntilIndexed();
            var preview = Http("GET", "/pic.pngqqq", token: false);
            Assert.Equal(200, preview.Status);
            using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(preview.Bytes)))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, bitmap.RawFormat);
                Assert.Equal(new System.Drawing.Size(200, 100), bitmap.Size);
            }

            // A video's preview is the default one of its type.
            File.WriteAllText(Path.Combine(_w.Dir, "sub", "clip.avi"), "");
            // Listing sub lets the worker notice clip.avi. The preview is polled until it has
            // bytes.
            Http("GET", "/sub/?dirlist=1&end=10");
            byte[] video = null;
            MatroxTests.WaitUntil(() => (video = Http("GET", "/sub/clip.aviqqq", token: false).Bytes).Length > 0);
            using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(video)))
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, bitmap.RawFormat);
        }

        [Fact]
        public void W6_AnswersOptionsLockUnlockAndRefusesRequestsWithoutToken()
        {
            var root = _w.Url.Substring(0, _w.Url.IndexOf("/C/"));
            // Sent without the Token header: OPTIONS is answered anyway, advertising DAV classes 1
            // and 2.
            var request = (HttpWebRequest)WebRequest.Create(root + "/");
            request.Method = "OPTIONS";
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("1,2", response.Headers["DAV"]);
            }
            var lockReply = Http("LOCK", "/a.txt");
            Assert.Equal(200, lockReply.Status);
            Assert.Contains("opaquelocktoken:", lockReply.Body);
            Assert.Equal(204, Http("UNLOCK", "/a.txt").Status);
            Assert.Equal(401, Http("GET", "/a.txt", token: false).Status);
            Assert.Equal(401, Http("PUT", "/b.txt", "x", token: false).Status);
            // The refused PUT must not create the file as a side effect.
            Assert.False(File.Exists(Path.Combine(_w.Dir, "b.txt")));
        }

        [Fact]
        public void W7_ListsAPageWithUtcTimes()
        {
            var dir = Path.Combine(_w.Dir, "sub", "pages");
            Directory.CreateDirectory(dir);
            foreach (var name in new[] { "a", "b", "c", "d" })
                File.WriteAllText(Path.Combine(dir, name + ".png"), "");
            File.SetLastWriteTimeUtc(Path.Combine(dir, "b.png"), new DateTime(2020, 1, 2, 15, 51, 0, DateTimeKind.Utc));
            // The full listing comes first so all four files are listed before a page is asked
            // for.
            Http("GET", "/sub/pages/?dirlist=1&start=0&end=4");
            var page = Entries(Http("GET", "/sub/pages/?dirlist=1&start=1&end=3").Body).Where(e => (string)e.Attribute("type") != "meta").ToArray();
            // start is inclusive and end exclusive, so 1..3 gives the second and third names. The
            // "meta" index entry is dropped before comparing.
            Assert.Equal(new[] { "b.png", "c.png" }, page.Select(e => (string)e.Attribute("displayname")));
            // The time set above comes back in UTC with a Z suffix and no fraction.
            Assert.Equal("2020-01-02T15:51:00Z", (string)page[0].Attribute("getlastmodified"));
        }

        [Fact]
        public void ImagePluginShowsAPictureTheWorkerServesAndOneFromItsZip()
        {
            var entries = Entries(Http("GET", "/?dirlist=1").Body);
            var url = (string)entries.Single(e => (string)e.Attribute("displayname") == "pic.png").Attribute("content-url");
            // show.zip's content-url already ends with "/", so appending the entry name addresses
            // the file inside the zip.
            var zipEntryUrl = (string)entries.Single(e => (string)e.Attribute("displayname") == "show.zip").Attribute("content-url") + "pic.png";
            var download = Path.Combine(_w.Root, "download.png");
            // The temp folder the Visualizer makes at its start, where plugins keep download notes.
            Configuration.ConfigurationManager.Instance.CheckFoldersExists();
            using (new MainProcessHost())
            {
                var plugin = new ImagePlugin();
                var module = plugin.VisualizatorModule;
                // This source is given the file path its URL maps to. The zip entry below gets a
                // download path instead, and its bytes must match the original picture.
                module.ShowSource(ImageTests.Source("wk1", "image", url, HTTPTools.HTTPTools.UrlToFilepath(new Uri(url)),
                    "size", "200x100", "xy-position", "40x40"), plugin.SourceCreator);
                Assert.Equal("red", Screen.WaitForColor(40 + 50, 40 + 50, "red"));
                Assert.Equal("blue", Screen.WaitForColor(40 + 150, 40 + 50, "blue"));

                module.ShowSource(ImageTests.Source("wk2", "image", zipEntryUrl, download, "size", "200x100", "xy-position", "400x40"), plugin.SourceCreator);
                Assert.Equal("red", Screen.WaitForColor(400 + 50, 40 + 50, "red"));
                Assert.Equal("blue", Screen.WaitForColor(400 + 150, 40 + 50, "blue"));
                Assert.Equal(File.ReadAllBytes(Path.Combine(_w.Dir, "pic.png")), File.ReadAllBytes(download));
                module.CloseSource("wk1");
                module.CloseSource("wk2");
            }
        }

        [Fact]
        public void WorkerStopsOnSigterm()
        {
            string url;
            // A second worker in the same root, with its own app copy and free port, so stopping
            // it leaves the fixture's worker running.
            var worker = WorkerFixture.Start(_w.Root, out url);
            Assert.Equal(200, WorkerFixture.Http("OPTIONS", url + "/").Status);
            Assert.True(WorkerFixture.Stop(worker));
        }

        [Fact]
        public void RestartServiceReportsARestartThatFails()
        {
            // The quoted argument is one service name with spaces. A restart that fails must print
            // "FAILED: " and exit with 1.
            var restart = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RestartService.exe"), "\"No such service\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            var output = restart.StandardOutput.ReadToEnd();
            restart.WaitForExit();
            Assert.Contains("FAILED: ", output);
            Assert.Equal(1, restart.ExitCode);
        }

        [Fact]
        public void UrlsAndPathsMapBothWays()
        {
            // "/C" maps to the filesystem root, %20 is unescaped and the query is dropped. Paths
            // going the other way get "C" without a leading slash, with spaces and parentheses
            // escaped.
            Assert.Equal("/tmp/a b/x.png", MetaDataCollector.UrlToFilepath(new Uri("http://127.0.0.1:1/C/tmp/a%20b/x.png?dirlist=1")));
            Assert.Equal("C/tmp/a%20b/x%281%29.png", MetaDataCollector.FilePathToUrlString("/tmp/a b/x(1).png"));
            Assert.Equal("x.png", MetaDataCollector.FilePathToUrlString("x.png"));
            Assert.Equal("/tmp/a b/x(1).png", MetaDataCollector.UrlToFilepath(new Uri("http://h/" + MetaDataCollector.FilePathToUrlString("/tmp/a b/x(1).png"))));
            Assert.Equal("/", MetaDataCollector.UrlToFilepath(new Uri("http://h/C/")));
            Assert.Equal("", MetaDataCollector.UrlToFilepath(new Uri("http://h/")));
            // "/C" without a trailing slash is not a path, so the result is null. The bare host
            // maps to the empty string.
            Assert.Null(MetaDataCollector.UrlToFilepath(new Uri("http://h/C?dirlist=1")));
            Assert.Equal(HTTPTools.HTTPTools.UrlToFilepath(new Uri("http://h/C/tmp/a%20b/x.png")), MetaDataCollector.UrlToFilepath(new Uri("http://h/C/tmp/a%20b/x.png")));
        }

        [Fact]
        public void ExtensionsCompareWithoutCaseOrDotAndGiveTheFileType()
        {
            var comparer = new ExtensionComparer();
            // Case and a leading dot are ignored, and equal extensions must hash alike.
            Assert.True(comparer.Equals(".PNG", "png"));
            Assert.Equal(comparer.GetHashCode(".PNG"), comparer.GetHashCode("png"));
            Assert.False(comparer.Equals(".png", ".jpg"));
            Assert.Equal(FileType.Image, MetaDataCollector.GetFileType(".JPG"));
            Assert.Equal(FileType.Source, MetaDataCollector.GetFileType(".vmfu"));
            Assert.Equal(FileType.None, MetaDataCollector.GetFileType(".txt"));
            Assert.Equal("ms-powerpoint", MetaDataCollector.GetFileType(".pptx").GetStringValue());
        }

        [Fact]
        public void ListingPutsDirectoriesFirstThenNamesWithoutCase()
        {
            // The paths are used only for their names and whether they are files or folders.
            var infos = new FileSystemInfo[] { new FileInfo("/x/b.png"), new DirectoryInfo("/x/Z"), new FileInfo("/x/A.png"), new DirectoryInfo("/x/a") };
            // Folders sort before files, each group by name ignoring case, so "a" comes before
            // "Z".
            Assert.Equal(new[] { "a", "Z", "A.png", "b.png" }, infos.OrderBy(f => f, new FileInfoComparer()).Select(f => f.Name));
        }

        [Fact]
        public void ScenarioXmlWithoutAUsableOrWritablePathIsRefused()
        {
            string error;
            // A request with no scenario-file, a URL with no path after "/C", and a path in a
            // missing folder each give null with their own error text.
            Assert.Null(Worker.Listener.ScenarioSaver.SaverFromXml("<request/>", out error, false));
            Assert.StartsWith("Error getting scenarioSaver from xml", error);
            Assert.Null(Worker.Listener.ScenarioSaver.SaverFromXml("<request><scenario-file url=\"http://h/C\"/></request>", out error, false));
            Assert.Equal("Cannot get path from xml", error);
            Assert.Null(Worker.Listener.ScenarioSaver.SaverFromXml("<request><scenario-file url=\"http://h/C/nonexistent/dir/s.zip\"/></request>", out error, false));
            Assert.Equal("Cannot write to path /nonexistent/dir/s.zip", error);
        }
    }
}
