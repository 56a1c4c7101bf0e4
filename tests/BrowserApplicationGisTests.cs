/*
 * Each test drives a plugin's visualizator module directly through ShowSource, SourceChange and
 * CloseSource, then checks the effects from outside: requests recorded by a local HTTP listener,
 * entries in the CEF log file, screen pixels, commands the host receives, and child processes read
 * from /proc. The constructor starts that listener on a free localhost port. The listener serves
 * whatever a test put into _pages and logs every request path with its Authorization header, and
 * Dispose closes it before the host. The parser tests skip the screen and only build sources
 * through each plugin's creator, checking both the parsed meta and the work parameters it writes
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ApplicationPlugin;
using Interfaces;
using Persistence.XSD;
using Persistence.XSD.Command;
using Text;
using Web;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Web, Text, Application and GIS: each shown through its own module and exe, against pages and a
    /// map service that a local HttpListener serves.
    /// </summary>
    public class BrowserApplicationGisTests : IDisposable
    {
        /// <summary>
        /// The GIS test waits on this host for the extent and layer commands the plugin sends;
        /// Dispose disposes it after the listener is closed.
        /// </summary>
        private readonly MainProcessHost _host = new MainProcessHost();
        private readonly HttpListener _server;
        /// <summary>
        /// Maps a request path to the body served for it. The listener callback reads it under the
        /// same lock that the tests take while filling it.
        /// </summary>
        private readonly Dictionary<string, string> _pages = new Dictionary<string, string>();
        /// <summary>
        /// Each entry is "path Authorization". A request without the header concatenates null, so
        /// its entry ends in a bare space, and that is what Requests("other ") counts.
        /// </summary>
        private readonly List<string> _requests = new List<string>();
        private readonly string _root;
        /// <summary>
        /// The log accumulates across runs, so every lookup in it goes through a per-test marker.
        /// </summary>
        private static readonly string CefLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cef", "cef.log");

        public BrowserApplicationGisTests()
        {
            _root = "localhost:" + ImageTests.FreePort();
            _server = ImageTests.Serve("http://" + _root + "/", request =>
            {
                lock (_requests) _requests.Add(request.Url.AbsolutePath + " " + request.Headers["Authorization"]);
                string page;
                lock (_pages) _pages.TryGetValue(request.Url.AbsolutePath, out page);
                // Paths with no page hand null back to the listener helper.
                return page == null ? null : Encoding.UTF8.GetBytes(page);
            });
        }

        private int Requests(string request)
        {
            // Matching is exact, so "page" and "page/popup" are counted apart, and the
            // Authorization suffix must match character for character.
            lock (_requests) return _requests.Count(r => r == request);
        }

        /// <summary>What the CEF stand-in logged from the first entry that names the marker on.</summary>
        private static string CefLog(string marker)
        {
            try
            {
                // FileShare.ReadWrite lets the log be read while its writer still holds it open; a
                // missing folder or file raises an IOException subclass and gives "".
                using (var reader = new StreamReader(new FileStream(CefLogPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    var log = reader.ReadToEnd();
                    var start = log.IndexOf(marker, StringComparison.Ordinal);
                    // Backs up from the first occurrence of the marker to the "\nLoad" line before
                    // it and returns everything from that line to the end of the log, later
                    // entries of other sources included. With no such line before the marker,
                    // LastIndexOf gives -1, +1 makes it 0, and the whole log is returned.
                    return start < 0 ? "" : log.Substring(log.LastIndexOf("\nLoad", start, StringComparison.Ordinal) + 1);
                }
            }
            catch (IOException)
            {
                return "";
            }
        }

        private static int Count(string text, string part)
        {
            // Counts non-overlapping occurrences: "xSxSx" split on "S" gives three pieces, so 2.
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        private static bool IsWhite(int x, int y)
        {
            // Compares full ARGB values, so only opaque pure white passes.
            return Screen.PixelAt(x, y).ToArgb() == System.Drawing.Color.White.ToArgb();
        }

        private static string WorkParameter(commandType command, string name)
        {
            // Names compare case-sensitively, and an absent parameter gives null, which never
            // equals the expected coordinate strings.
            var parameter = command.source.workparameters.FirstOrDefault(p => p.name == name);
            return parameter == null ? null : parameter.Value;
        }

        private static sourceType TextSource(string id, params string[] metaParameters)
        {
            // Every text source sits at 400x60 and is 300x200, so 400+298, 60+198 lies just inside
            // its lower-right corner. The extra arguments are name/value pairs; an odd count would
            // index past the end.
            var source = ImageTests.Source(id, "text", null, null, "size", "300x200", "xy-position", "400x60");
            for (var i = 0; i < metaParameters.Length; i += 2)
                source.metainfo.parameter.Add(new parameterType { name = metaParameters[i], Value = metaParameters[i + 1] });
            return source;
        }

        [Fact]
        public void WebPluginLoadsThePageWithAuthFollowsPopupsReappliesZoomAndScrollAndReloads()
        {
            // A fresh path per run makes it a unique marker in the shared CEF log.
            var page = "/" + Guid.NewGuid().ToString("N");
            var otherSite = "http://127.0.0.1:" + ImageTests.FreePort() + "/";
            lock (_pages)
            {
                _pages[page] = "<p>page</p><script>window.open('" + page + "/popup')</script>";
                _pages[page + "/popup"] = "<p>popup</p><script>window.open('" + otherSite + "other')</script>";
            }
            var other = ImageTests.Serve(otherSite, request =>
            {
                lock (_requests) _requests.Add("other " + request.Headers["Authorization"]);
                return Encoding.UTF8.GetBytes("<p>other</p>");
            });
            var plugin = new WebPlugin();
            var module = plugin.VisualizatorModule;
            var closed = new ManualResetEvent(false);
            module.SourceClosedEvent += (sender, e) => closed.Set();
            // No scheme in the address: the plugin adds http://.
            var source = ImageTests.Source("web1", "web-page", _root + page, null, "size", "300x200", "xy-position", "50x60",
                "current-zoom", "1.5", "scroll-position", "0x250", "isWebTimerActive", "true", "webTimerInterval", "1");
            source.metainfo.contenturlusername = "user";
            source.metainfo.contenturlpassword = "secret";
            module.ShowSource(source, plugin.SourceCreator);

            // The leading space matches the separator in the _requests entries; the value is HTTP
            // Basic of "user:secret".
            var auth = " Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret"));
            MatroxTests.WaitUntil(() => Requests(page + auth) >= 1);
            // The popup opens in the same view, and the timer reloads it every second. The popup of
            // another site that it opens comes there too, without the credentials, and the timer
            // still reloads the first popup.
            MatroxTests.WaitUntil(() => Requests(page + "/popup" + auth) >= 3 && Requests("other ") >= 2);
            // The other site must never have received the credentials.
            Assert.Equal(0, Requests("other" + auth));
            // Checks a pixel two in from the lower-right corner of the 300x200 view placed at
            // 50x60.
            MatroxTests.WaitUntil(() => IsWhite(50 + 298, 60 + 198));
            // Zoom and scroll are applied again after each load.
            MatroxTests.WaitUntil(() => Count(CefLog(page), "SetZoomLevel 1.5") >= 3 && Count(CefLog(page), "window.scrollTo(0, 250);") >= 3);

            // The change carries only zoom and scroll; the log must then show both new values
            // applied.
            module.SourceChange(ImageTests.Source("web1", "web-page", _root + page, null, "current-zoom", "2", "scroll-position", "10x20"));
            MatroxTests.WaitUntil(() => CefLog(page).Contains("SetZoomLevel 2") && CefLog(page).Contains("window.scrollTo(10, 20);"));

            module.CloseSource("web1");
            // The closed event must arrive within 10 seconds of CloseSource.
            Assert.True(closed.WaitOne(10000));
            other.Close();
        }

        [Fact]
        public void TextPluginShowsTheTextPageAndAChangeFromTheHost()
        {
            // The marker lets CefLog find this run's text page; "%20" is expected to reach the
            // page decoded as a space.
            var mark = Guid.NewGuid().ToString("N");
            var plugin = new TextPlugin();
            var module = plugin.VisualizatorModule;
            var closed = new ManualResetEvent(false);
            module.SourceClosedEvent += (sender, e) => closed.Set();
            // "yes" is no boolean: the text does not scroll.
            module.ShowSource(TextSource("text1", "text-string", "Hello%20" + mark, "text-font", "Arial", "text-size", "40",
                "text-color", "red", "text-backcolor", "blue", "text-ticker", "yes"), plugin.SourceCreator);
            MatroxTests.WaitUntil(() => CefLog(mark).Contains("<span>Hello " + mark + "</span>"));
            var shown = CefLog(mark);
            // The entry found begins with LoadString, so the text page is loaded from a string,
            // not from an address.
            Assert.StartsWith("LoadString", shown);
            // An empty class means no marquee, because "yes" was not taken as true.
            Assert.Contains("<h1 class=''", shown);
            Assert.Contains("color: red;", shown);
            Assert.Contains("background-color: blue;", shown);
            Assert.Contains("font-size: 40px;", shown);
            // A pixel just inside the lower-right corner of the text area at 400x60.
            MatroxTests.WaitUntil(() => IsWhite(400 + 298, 60 + 198));

            module.SourceChange(TextSource("text1", "text-string", "Bye%20" + mark, "text-font", "Arial", "text-size", "40",
                "text-color", "red", "text-backcolor", "blue", "text-ticker", "true"));
            // The marker now includes the decoded space, so it finds the entry of the changed text
            // and not the first one.
            MatroxTests.WaitUntil(() => CefLog("Bye " + mark).Contains("<span>Bye " + mark + "</span>"));
            Assert.Contains("<h1 class='marquee'", CefLog("Bye " + mark));

            module.CloseSource("text1");
            Assert.True(closed.WaitOne(10000));
        }

        /// <summary>
        /// Under Mono Process.MainWindowHandle stays 0, so the plugin starts the program and then waits
        /// for its window for good: the test ends both processes itself.
        /// </summary>
        [Fact]
        public void ApplicationPluginStartsTheCommandLineAndShowsAnErrorForAMissingProgram()
        {
            var plugin = new ApplicationPlugin.ApplicationPlugin();
            var module = plugin.VisualizatorModule;
            // ShowSource is run on its own thread because it does not return here; anything it
            // throws once the test ends its processes is ignored.
            var showing = new Thread(() =>
            {
                try
                {
                    module.ShowSource(ImageTests.Source("app1", "application", "xmessage -bg green -geometry 200x100+700+600 application", null,
                        "size", "200x100", "xy-position", "700x600"), plugin.SourceCreator);
                }
                catch (Exception)
                {
                }
            });
            showing.Start();
            try
            {
                // xmessage draws a green 200x100 window at 700,600, and 850,690 lies inside it;
                // the 40-second limit allows for the program to start.
                Assert.Equal("green", Screen.WaitForColor(700 + 150, 600 + 90, "green", 40000));
            }
            finally
            {
                // Runs even when the colour check fails: every direct child whose command line
                // names ApplicationPlugin.exe is killed with its whole tree, so no window stays
                // open for later tests.
                foreach (var child in Children(Process.GetCurrentProcess().Id))
                    if (File.ReadAllText("/proc/" + child + "/cmdline").Contains("ApplicationPlugin.exe")) KillTree(child);
            }
            // Once its processes are gone, the ShowSource thread must end within 20 seconds.
            Assert.True(showing.Join(20000));

            var closed = new ManualResetEvent(false);
            module.SourceClosedEvent += (sender, e) => closed.Set();
            module.ShowSource(ImageTests.Source("app2", "application", "no-such-program-here --help", null,
                "size", "240x120", "xy-position", "100x600"), plugin.SourceCreator);
            // A missing program shows a red error area; 220,660 is the centre of the 240x120
            // source at 100x600.
            Assert.Equal("red", Screen.WaitForColor(100 + 120, 600 + 60, "red"));
            module.CloseSource("app2");
            Assert.True(closed.WaitOne(10000));

            // A program that ends without showing a window ends the plugin's wait for it: the plugin
            // closes its form and ends.
            var starting = Stopwatch.StartNew();
            try
            {
                module.ShowSource(ImageTests.Source("app3", "application", "true", null,
                    "size", "240x120", "xy-position", "100x600"), plugin.SourceCreator);
            }
            catch (Exception)
            {
            }
            // Starting "true", which exits at once, must not block ShowSource for more than 20
            // seconds.
            Assert.InRange(starting.ElapsedMilliseconds, 0, 20000);
            // Afterwards no ApplicationPlugin.exe child may remain.
            MatroxTests.WaitUntil(() => !Children(Process.GetCurrentProcess().Id)
                .Any(child => File.ReadAllText("/proc/" + child + "/cmdline").Contains("ApplicationPlugin.exe")));
        }

        private static void KillTree(int pid)
        {
            // Descendants are collected and killed before their parent, because once a parent dies
            // its children are re-parented and no longer list under its pid.
            foreach (var child in Children(pid)) KillTree(child);
            try
            {
                // A process that has already exited makes the lookup or Kill throw; that is
                // ignored.
                Process.GetProcessById(pid).Kill();
            }
            catch (Exception)
            {
            }
        }

        private static IEnumerable<int> Children(int parent)
        {
            var children = new List<int>();
            foreach (var directory in Directory.GetDirectories("/proc"))
            {
                int pid;
                // Only numeric entries under /proc are processes.
                if (!int.TryParse(Path.GetFileName(directory), out pid)) continue;
                try
                {
                    var stat = File.ReadAllText(Path.Combine(directory, "stat"));
                    // stat reads "pid (comm) state ppid ...". comm may hold spaces or ')', so the
                    // text is cut after the last ')' plus its space. For "123 (my prog) S 45 ..."
                    // that leaves "S 45 ...", and field 1 is the parent pid 45.
                    if (stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == parent.ToString()) children.Add(pid);
                }
                catch (IOException)
                {
                }
            }
            return children;
        }

        [Fact]
        public void GisPluginComesThroughMefReadsItsLayerAndReportsEveryExtentChange()
        {
            // Initial extent: 2000 x 1000 km in Web Mercator, centred on 0 N 10 E.
            lock (_pages)
                _pages["/arcgis/rest/services/World/MapServer"] = "{\"layers\":[{\"id\":0,\"name\":\"Roads\"},{\"id\":1,\"name\":\"Rivers\"}]," +
                    "\"initialExtent\":{\"xmin\":113194.9079327357,\"ymin\":-500000,\"xmax\":2113194.9079327357,\"ymax\":500000}}";
            // Every plugin exe of this part loads into one catalog, as PluginManager loads them.
            var catalog = new AggregateCatalog(new[] { "Image.exe", "Web.exe", "Text.exe", "ApplicationPlugin.exe", "GIS.exe" }
                .Select(exe => new AssemblyCatalog(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe))));
            // Metadata comes as a dictionary, and "Name" holds a string array whose first entry is
            // the source type.
            var exports = new CompositionContainer(catalog).GetExports<IPlugin, IDictionary<string, object>>().ToList();
            var names = exports.Select(e => ((string[])e.Metadata["Name"])[0]).ToList();
            // The sorted names must be exactly these five, so an extra or missing export fails.
            Assert.Equal(new[] { "application", "gis-map", "image", "text", "web-page" }, names.OrderBy(n => n));
            // names is still in export order, so its index picks the matching export.
            var plugin = exports[names.IndexOf("gis-map")].Value;
            var module = plugin.VisualizatorModule;
            var url = "http://" + _root + "/arcgis/rest/services/World/MapServer";
            // Waits for a command from gis1 whose coordinates equal the given strings, so the
            // three-decimal formatting is checked as well.
            Func<string, string, commandType> report = (latitude, longitude) => _host.WaitForCommand(c => c.source.id == "gis1"
                && WorkParameter(c, "latitude") == latitude && WorkParameter(c, "longitude") == longitude);

            module.ShowSource(ImageTests.Source("gis1", "gis-map", url, null, "size", "300x200", "xy-position", "50x300"), plugin.SourceCreator);
            // The initial extent's centre, 0 N 10 E, is reported as "0.000" and "10.000".
            Assert.NotNull(report("0.000", "10.000"));
            // Layer names are joined with a trailing '|'.
            Assert.NotNull(_host.WaitForCommand(c => c.source.id == "gis1" && WorkParameter(c, "layers") == "Roads|Rivers|"));

            module.SourceChange(ImageTests.Source("gis1", "gis-map", url, null, "latitude", "55.75", "longitude", "37.62"));
            Assert.NotNull(report("55.750", "37.620"));
            // "IN" is not "in": only the pan right acts, by half the 2000 km width.
            module.SourceChange(ImageTests.Source("gis1", "gis-map", url, null, "current-zoom", "IN", "scroll-position", "right"));
            // 1000 km in Web Mercator is 1000000 / 6378137 rad, about 8.983°, and 37.62 + 8.983
            // gives 46.603; the latitude is unchanged.
            Assert.NotNull(report("55.750", "46.603"));
            // Zoomed in to 1600 x 800 km, then half a width left and half a height down.
            module.SourceChange(ImageTests.Source("gis1", "gis-map", url, null, "current-zoom", "in", "scroll-position", "left"));
            // Half the zoomed 1600 km width is 800 km, about 7.187°, and 46.603 − 7.187 gives
            // 39.417.
            Assert.NotNull(report("55.750", "39.417"));
            module.SourceChange(ImageTests.Source("gis1", "gis-map", url, null, "scroll-position", "down"));
            Assert.NotNull(report("53.675", "39.417"));
            module.CloseSource("gis1");
        }

        [Fact]
        public void WebWorkParametersParseEachOnItsOwnAndGoBackUnderTheSameNames()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU writes a comma as its decimal separator, so it shows which culture parsing and
            // writing each use.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            try
            {
                var creator = new Web.SourceCreation.WebSourceCreator();
                // A point is the decimal separator in every culture.
                var meta = (WebSourceMeta)creator.CreateSource(ImageTests.Source("w", "web-page", "x", null,
                    "current-zoom", " 1.5 ", "scroll-position", "0x250", "isWebTimerActive", "TRUE", "webTimerInterval", "30"));
                Assert.Equal(1.5f, meta.CurrentZoom);
                Assert.Equal("0x250", meta.ScrollPosition1.ToString());
                Assert.True(meta.WebTimerFlag);
                Assert.Equal(30, meta.WebTimerInterval);
                var written = creator.CreateSourceType(meta).workparameters;
                // Written back in this order, with the zoom in the current culture ("1,5") and the
                // flag as bool.ToString ("True").
                Assert.Equal(new[] { "scroll-position=0x250", "current-zoom=1,5", "webTimerInterval=30", "isWebTimerActive=True" },
                    written.Select(p => p.name + "=" + p.Value));

                // Each bad value leaves only its own setting unset.
                meta = (WebSourceMeta)creator.CreateSource(ImageTests.Source("w", "web-page", "x", null,
                    "current-zoom", "big", "scroll-position", "250", "isWebTimerActive", "false", "webTimerInterval", "30s"));
                Assert.Null(meta.CurrentZoom);
                Assert.Null(meta.ScrollPosition1);
                Assert.False(meta.WebTimerFlag);
                Assert.Null(meta.WebTimerInterval);
            }
            finally
            {
                // Restores the thread's culture so later tests on this thread parse as before.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GisWorkParametersParseEachOnItsOwnAndCoordinatesGoBackWithThreeDecimals()
        {
            // The creator is loaded by name from the GIS assembly; passing true throws if the type
            // cannot be found.
            var creator = (ISourceCreator)Activator.CreateInstance(Type.GetType("GIS.SourceCreation.GISSourceCreator, GIS", true));
            var meta = creator.CreateSource(ImageTests.Source("g", "gis-map", "x", null, "current-zoom", " in ", "scroll-position", " left",
                "latitude", "55.75583", "longitude", "37.6173", "layers", "Roads|Rivers|"));
            // The meta type is reached by reflection. The lambda captures the variable meta, so
            // after the reassignment below it reads the new meta.
            Func<string, object> property = name => meta.GetType().GetProperty(name).GetValue(meta);
            // Only the zoom is trimmed, so this scroll value matches no direction.
            Assert.Equal("in", property("CurrentZoom"));
            Assert.Equal(" left", property("ScrollPosition"));
            // Only coordinates and layers are written back, rounded to three decimals: 55.75583 to
            // 55.756 and 37.6173 to 37.617.
            Assert.Equal(new[] { "latitude=55.756", "longitude=37.617", "layers=Roads|Rivers|" },
                creator.CreateSourceType(meta).workparameters.Select(p => p.name + "=" + p.Value));

            // "north" leaves only the latitude unset, and no layers parameter leaves Layers null.
            meta = creator.CreateSource(ImageTests.Source("g", "gis-map", "x", null, "latitude", "north", "longitude", "37.6173"));
            Assert.Null(property("Latitude"));
            Assert.Equal(37.6173, property("Longitude"));
            Assert.Null(property("Layers"));
        }

        [Fact]
        public void TextMetaInfoIsReadInOrderUpToTheFirstBadValue()
        {
            var meta = (TextSourceMeta)new Text.SourceCreation.TextSourceCreator().CreateSource(TextSource("t", "text-string", " Hello%20world ",
                "text-font", "Arial", "text-size", "big", "text-color", "red", "text-backcolor", "blue", "text-ticker", "true"));
            // The text is trimmed, but "%20" is kept as written.
            Assert.Equal("Hello%20world", meta.TextString);
            Assert.Equal("Arial", meta.Font);
            // "big" stops the reading, so the valid colour and ticker after it stay unset too.
            Assert.Null(meta.Size);
            Assert.Null(meta.Color);
            Assert.Null(meta.Ticker);

            // The settings go through the data contract the meta declares.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(TextSourceMeta));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, meta);
            stream.Position = 0;
            var copy = (TextSourceMeta)serializer.ReadObject(stream);
            // Only the text and the font are compared, since they are the values this meta has
            // set.
            Assert.Equal(new[] { "Hello%20world", "Arial" }, new[] { copy.TextString, copy.Font });
        }

        public void Dispose()
        {
            // The listener is closed before the host is disposed.
            _server.Close();
            _host.Dispose();
        }
    }
}
