/*
 * Serves local files over HTTP or HTTPS with a WebDAV-style set of verbs, treats .zip archives as
 * folders whose entries can be read, written and listed, and builds scenario archives on
 * background threads. Listen runs on its own thread and accepts one request at a time; each
 * accepted context goes through ListenerCallback into ProcessRequest. ProcessRequest answers
 * OPTIONS directly, checks the Token header (letting plain preview GETs through), then dispatches
 * first on substrings of the raw URL and then on the HTTP method. The scenario endpoints build a
 * ScenarioSaver with SaverFromXml, start it on a new thread and store it in _scenarioSavers under
 * its target file path, so later savecancel and scenarioprogress requests for the same URL reach
 * the same job. Handlers that change an archive (PUT, MKCOL, SAVE) first lock a per-archive object
 * from _archiveToSyncDict, and reads of the metadata cache lock _collector.PathToMetaBin itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Collector;
using Ionic.Zip;
using Ionic.Zlib;
using NLog;
using Worker.Tools;
using Worker.Webdav;


namespace Worker
{
    /// <summary>
    /// One instance owns one HttpListener bound to every host name on the configured port. Start
    /// and Stop switch the accept loop on and off, and the dictionaries below are shared by all
    /// request threads, so concurrent handlers see the same savers and the same archive locks.
    /// </summary>
    public class Listener
    {
        /// <summary>
        /// Evaluates to "https" when the secure setting is on and to "http" otherwise. The same
        /// value builds the listener prefix in the constructor and is handed to MetaDataCollector,
        /// so both agree on the scheme.
        /// </summary>
        static readonly string protocol = "http" + (Properties.Settings.Default.secure ? "s" : string.Empty);


        /// <summary>
        /// Holds one lock object per archive path. TryAdd inserts a new object only when the key is
        /// absent, so every request for the same archive locks the same instance. Every caller
        /// replaces '/' with '\\' before using a key, so both spellings of a path map to one lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, Object> _archiveToSyncDict = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Holds the URL of the scenario archive that most recently finished saving. Both save
        /// paths write it just before setting progress to 100, and being static it is shared by all
        /// savers.
        /// </summary>
        public static string LastPath = "";

        /// <summary>
        /// Describes one scenario save job: the target archive path, the sources to embed with the
        /// URLs to fetch them from, and the final scenario XML. Instances come only from
        /// SaverFromXml. The work then runs on a thread of its own, and the caller learns its state
        /// only through Progress and stops it through CancelSaving.
        /// </summary>
        public class ScenarioSaver
        {
            /// <summary>
            /// Each saver gets its own temporary archive name from a new Guid. The archive is
            /// assembled there and moved onto _path only after every step succeeded, so the target
            /// never holds a half-written archive.
            /// </summary>
            private readonly string _tempZipPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".zip");
            /// <summary>
            /// Holds 0 to 99 while files are being added, 100 after a successful save and 101 after
            /// a failure. A cancelled run leaves it at whatever value it last had.
            /// </summary>
            private int _progress;

            private readonly string _scenarioXml;

            /// <summary>
            /// Is true while a save is running. CancelSaving clears it; the file loop, the final
            /// steps and ZipFileAddProgress all test it to stop early. It also makes a second start
            /// on the same instance return at once while the first run is still going.
            /// </summary>
            private bool _saving;

            /// <summary>
            /// Parallel to _urlFiles: index i of both arrays describes the same source. Only the
            /// part after the last backslash is used, as the entry name inside the archive.
            /// </summary>
            private readonly string[] _files;
            /// <summary>
            /// Gives the location each source's content is copied or downloaded from, read by the
            /// same index as _files.
            /// </summary>
            private readonly string[] _urlFiles;

            /// <summary>
            /// Holds the local file system path of the scenario archive. It is also the key under
            /// which the Listener stores this saver.
            /// </summary>
            private readonly string _path;
            /// <summary>
            /// Holds the scenario URL exactly as the request gave it; it is published through
            /// LastPath when a save completes.
            /// </summary>
            private readonly string _urlPath;

            public int Progress
            {
                get { return _progress; }
            }

            /// <summary>
            /// Creates a new scenario archive. For each source it copies or downloads the file into
            /// the temp directory, adds it to the temp archive together with a shell preview stored
            /// as name + "qqq", saves the archive and deletes the temp copy. When every file is in,
            /// it writes scenario.xml and moves the temp archive onto _path. Checks come first so
            /// that a failing precondition still ends with progress 101, which a polling client
            /// reads as an error.
            /// </summary>
            private void _SaveAsScenario()
            {
                // A missing target ends the job as failed (101) before any file is touched.
                if (_path == null)
                {
                    _progress = 101;
                    Logger.Error("Error Save as scenario. _path is null");
                    Debug.WriteLine("_path is null");

                    return;
                }

                // Save-as never replaces an existing file. A target that already exists when the
                // thread starts ends the job as failed, even though SaverFromXml checked this once
                // already.
                if (File.Exists(_path))
                {
                    _progress = 101;
                    Logger.Error("Error Save as scenario. _path exists");
                    Debug.WriteLine("_path exist");

                    return;
                }

                // A second start on an instance that is still saving returns here without touching
                // progress or the running job.
                if (_saving)
                {
                    return;
                }

                _saving = true;
                try
                {
                    // Opening a ZipFile on a path that does not exist yet produces an empty
                    // archive that is written out on its first Save.
                    using (ZipFile zip = new ZipFile(_tempZipPath, Encoding.UTF8))
                    {
                        // Lets CancelSaving stop an entry that is being added, not only the loop
                        // between files.
                        zip.AddProgress += ZipFileAddProgress;
                        // Entries are stored uncompressed.
                        zip.CompressionLevel = CompressionLevel.Level0;

                        // Temp copies go straight into the system temp directory under their entry
                        // names and are deleted right after they have been added.
                        string tempPath = Path.GetTempPath();
                        for (int i = 0; i < _files.Length; i++)
                        {
                            if (!_saving)
                            {
                                break;
                            }

                            // Splitting on backslash keeps only the last segment. For example
                            // "C:\\media\\clip.mp4" becomes "clip.mp4", and a name without any
                            // backslash is used as it is.
                            string fileName = _files[i].Split('\\').Last();

                            string tempFile = Path.Combine(tempPath, fileName);

                            // The port setting is parsed on every pass. A non-numeric value throws
                            // here, which the catch below turns into progress 101.
                            FileManager.CopyOrDownloadFile(_urlFiles[i], tempFile, Int32.Parse(_port));
                            FileManager.AddFileToZip(zip, fileName, tempFile);

                            // The preview entry takes the entry name plus "qqq", the same suffix
                            // the GET handler strips to serve previews. An empty array means no
                            // preview, and then no entry is added.
                            byte[] preview = Base64.GetShellPreview(tempFile, PreviewSize, JpegQuality);

                            if (preview.Length > 0)
                                zip.AddEntry(fileName + "qqq", preview);

                            // Saving after every file writes that file into the temp archive
                            // before the next one starts, so a cancel or failure later on does not
                            // lose the files already added.
                            zip.Save();
                            File.Delete(tempFile);

                            // Progress counts the files finished before the current one. With 4
                            // files it reads 0 after the first, 25 after the second and 75 after
                            // the last; it only becomes 100 after the move below.
                            _progress = (int) (((double) i)/(_files.Length)*100.0);
                        }

                        // scenario.xml is added only when the run was not cancelled, so an archive
                        // without it is one that was stopped part-way.
                        if (_saving)
                        {
                            zip.AddEntry("scenario.xml", _scenarioXml, Encoding.UTF8);
                            zip.Save();
                        }
                    }

                    // This runs after the using block has disposed the ZipFile and released the
                    // temp file, which File.Move needs. The move throws if a file has appeared at
                    // _path in the meantime, and the catch then handles it.
                    if (_saving)
                    {
                        _saving = false;
                        File.Move(_tempZipPath, _path);
                        // LastPath is written before progress reaches 100, so a client that polls
                        // and sees 100 also finds LastPath updated.
                        LastPath = _urlPath;
                        _progress = 100;
                    }
                }
                catch (Exception exc)
                {
                    // Tries to remove any file left at the target path. A failure to delete is
                    // only logged, so the outer error handling below still runs.
                    Logger.ErrorException(string.Empty, exc);
                    if (!_path.Equals(string.Empty))
                    {
                        if (File.Exists(_path))
                        {
                            try
                            {
                                File.Delete(_path);
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException(string.Empty, ex);
                            }
                        }
                    }

                    // Marks the job as failed for the scenarioprogress endpoint.
                    _progress = 101;
                    Logger.ErrorException("Error Save as scenario.", exc);
                    Debug.WriteLine("!!!!" + exc.Message);
                }
                finally
                {
                    // Clears the flag whether the run succeeded, failed or was cancelled. After
                    // this point CancelSaving no longer has any effect on this run.
                    _saving = false;
                }
            }

            /// <summary>
            /// Starts the save on a new thread and returns at once; the caller follows it through
            /// Progress. A Thread created this way is a foreground thread, so the process does not
            /// exit while a save is still running.
            /// </summary>
            public void SaveAsScenario()
            {
                Thread saveThread = new Thread(_SaveAsScenario);
                saveThread.Start();
            }

            /// <summary>
            /// Updates an existing scenario archive. It copies the current archive to the temp
            /// path, adds the newly embedded sources and their previews, replaces scenario.xml,
            /// then removes every entry the new XML no longer references. Only after all of that
            /// does it replace the file at _path with the temp archive. The original stays
            /// untouched until the last two file operations.
            /// </summary>
            private void _SaveScenario()
            {
                try
                {
                    // Working on a copy keeps the old archive readable while the save runs. A
                    // missing source archive, or an existing file at the temp path, sets progress
                    // to 101 and ends the job here.
                    File.Copy(this._path, _tempZipPath);
                }
                catch (Exception exc)
                {
                    Logger.ErrorException("Error copying old scenario file.", exc);
                    this._progress = 101;
                    return;
                }


                // As in the save-as path, a run already in progress on this instance makes the
                // call return.
                if (_saving)
                {
                    return;
                }

                _saving = true;
                try
                {
                    using (ZipFile zip = new ZipFile(_tempZipPath, Encoding.UTF8))
                    {
                        zip.AddProgress += ZipFileAddProgress;
                        zip.CompressionLevel = CompressionLevel.Level0;

                        string tempPath = Path.GetTempPath();
                        for (int i = 0; i < _files.Length; ++i)
                        {
                            if (!_saving)
                            {
                                break;
                            }

                            // Takes the entry name after the last backslash, the same way as the
                            // save-as loop.
                            string fileName = _files[i].Split('\\').Last();
                            string tempFile = Path.Combine(tempPath, fileName);

                            // Only sources that SaverFromXml found missing from the archive are in
                            // _files, so entries already stored in the archive are not fetched
                            // again.
                            FileManager.CopyOrDownloadFile(_urlFiles[i], tempFile, Int32.Parse(_port));
                            FileManager.AddFileToZip(zip, fileName, tempFile);

                            byte[] preview = Base64.GetShellPreview(tempFile, PreviewSize, JpegQuality);
                            if (preview.Length > 0)
                                zip.AddEntry(fileName + "qqq", preview);

                            zip.Save();
                            File.Delete(tempFile);

                            // Uses the same progress formula as the save-as loop: it counts the
                            // files finished before the current one.
                            _progress = (int) (((double) i)/(_files.Length)*100.0);
                        }

                        if (_saving)
                        {
                            // The old scenario.xml is removed first, so the AddEntry below does
                            // not clash with an entry of the same name.
                            if (zip.ContainsEntry("scenario.xml"))
                            {
                                zip.RemoveEntry("scenario.xml");
                                zip.Save();
                            }

                            zip.AddEntry("scenario.xml", _scenarioXml, Encoding.UTF8);
                            zip.Save();
                        }

                        // Cancelled: the scenario file stays as it was.
                        if (!_saving)
                            return;

                        _saving = false;

                        // Reads the new scenario XML back to gather every entry name it still
                        // refers to; anything else in the archive is pruned below.
                        XmlDocument meta = new XmlDocument();
                        meta.LoadXml(_scenarioXml);
                        // Each source's meta-info content-url that is not an absolute URL names an
                        // entry inside the archive. After URL-decoding it becomes an entry name;
                        // for example "clip%20a.mp4" becomes "clip a.mp4". Absolute URLs point
                        // outside the archive and protect no entry.
                        XmlNodeList metaList = meta.SelectNodes("/scenario/scene/display-data/sources/source/meta-info");

                        List<string> actualFiles = new List<string>();
                        foreach (XmlNode node in metaList)
                        {
                            XmlElement el = node as XmlElement;
                            if (el != null)
                            {
                                string url = el.GetAttribute("content-url");

                                if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                                {
                                    actualFiles.Add(HttpUtility.UrlDecode(url));
                                }
                            }
                        }

                        // Background files are kept only as a full set: when all three attributes
                        // are non-empty, all three decoded names are added. If any one of them is
                        // empty, none of the three is added, and their entries are pruned.
                        XmlNodeList backgroundList = meta.SelectNodes("/scenario/scene/display-data");
                        foreach (XmlNode node in backgroundList)
                        {
                            XmlElement el = node as XmlElement;

                            if (el != null)
                            {
                                string backgroundPpt = el.GetAttribute("background-ppt");
                                string backgroundPng = el.GetAttribute("background-png");
                                string backgroundPpng = el.GetAttribute("background-ppng");

                                if (!string.IsNullOrEmpty(backgroundPpt) && !string.IsNullOrEmpty(backgroundPng) &&
                                    !string.IsNullOrEmpty(backgroundPpng))
                                {
                                    actualFiles.Add(HttpUtility.UrlDecode(backgroundPpt));
                                    actualFiles.Add(HttpUtility.UrlDecode(backgroundPng));
                                    actualFiles.Add(HttpUtility.UrlDecode(backgroundPpng));
                                }
                            }
                        }

                        // Entries are collected first and removed afterwards, so zip.Entries is
                        // not changed while it is being enumerated.
                        var toDelete = new List<ZipEntry>();
                        foreach (ZipEntry entry in zip.Entries)
                        {
                            // Entries whose extension ends in "xml", such as scenario.xml, are
                            // always kept.
                            if (!Path.GetExtension(entry.FileName).EndsWith("xml"))
                            {
                                // A preview entry such as "clip.mp4qqq" has the extension
                                // ".mp4qqq"; it is kept only while "clip.mp4", its name without
                                // the last three characters, is still referenced.
                                if (Path.GetExtension(entry.FileName).EndsWith("qqq"))
                                {
                                    if (!actualFiles.Contains(entry.FileName.Substring(0, entry.FileName.Length - 3)))
                                    {
                                        toDelete.Add(entry);
                                    }
                                }
                                else
                                {
                                    // Any other entry must match a referenced name exactly, with
                                    // case and full name taken into account.
                                    if (!actualFiles.Contains(entry.FileName))
                                    {
                                        toDelete.Add(entry);
                                    }
                                }
                            }
                        }

                        // A failure while pruning is only logged; the archive is still saved back
                        // with the entries it has, and the save counts as successful.
                        try
                        {
                            zip.RemoveEntries(toDelete);
                            zip.Save();
                        }
                        catch (Exception exc)
                        {
                            Logger.ErrorException(string.Empty, exc);
                        }
                    }

                    // File.Move does not overwrite, so the old archive is deleted first and the
                    // rebuilt one is moved into its place.
                    File.Delete(_path);
                    File.Move(_tempZipPath, _path);
                    _progress = 100;
                    // Unlike the save-as path, progress becomes 100 here before LastPath is
                    // written.
                    LastPath = _urlPath;
                }
                catch (Exception exc)
                {
                    // On failure only the temp archive is removed; the file at _path is touched
                    // only by the two lines above.
                    Logger.ErrorException(string.Empty, exc);
                    if (!_tempZipPath.Equals(string.Empty))
                    {
                        if (File.Exists(_tempZipPath))
                        {
                            try
                            {
                                File.Delete(_tempZipPath);
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorException(string.Empty, ex);
                            }
                        }
                    }

                    _progress = 101;
                    Logger.ErrorException("Error saving scenario.", exc);
                    Debug.WriteLine(exc.Message);
                }
            }

            /// <summary>
            /// Starts the update on a new foreground thread and returns at once; the caller follows
            /// it through Progress.
            /// </summary>
            public void SaveScenario()
            {
                Thread saveThread = new Thread(_SaveScenario);
                saveThread.Start();
            }

            /// <summary>
            /// Only clears the flag. The running loop then stops before the next file, and an entry
            /// being added stops through ZipFileAddProgress. Progress keeps its last value, so a
            /// poller sees neither 100 nor 101.
            /// </summary>
            public void CancelSaving()
            {
                _saving = false;
            }

            /// <summary>
            /// Private, so every saver comes from SaverFromXml with its checks already passed.
            /// files and urlFiles must have the same length and order.
            /// </summary>
            private ScenarioSaver(string path, string urlPath, string[] files, string[] urlFiles, string scenarioXml)
            {
                _path = path;
                _urlPath = urlPath;
                _files = files;
                _urlFiles = urlFiles;
                _scenarioXml = scenarioXml;
            }

            /// <summary>
            /// Describes one source-to-embed element of the request: the entry name, the id used to
            /// match scenario sources, and the URL its content comes from.
            /// </summary>
            private class Source
            {
                public string name;
                public string id;
                public string url;
            }

            /// <summary>
            /// Treats two sources as equal only when id, url and name all match ordinally. Since
            /// XmlElement.GetAttribute returns an empty string for a missing attribute, none of the
            /// fields is null when built from the request XML.
            /// </summary>
            private class SourceComparer : IEqualityComparer<Source>
            {
                public bool Equals(Source x, Source y)
                {
                    return x.id.Equals(y.id) && x.url.Equals(y.url) && x.name.Equals(y.name);
                }

                public int GetHashCode(Source obj)
                {
                    // The hash starts at 17 and, for each of id, name and url in turn, multiplies
                    // by 23 and adds that field's hash. unchecked lets the multiplication wrap
                    // around instead of throwing on overflow.
                    const int hashInitial = 17;
                    const int hashFactor = 23;
                    unchecked
                    {
                        int hash = hashInitial;
                        hash = hash*hashFactor + obj.id.GetHashCode();
                        hash = hash*hashFactor + obj.name.GetHashCode();
                        hash = hash*hashFactor + obj.url.GetHashCode();
                        return hash;
                    }
                }
            }

            /// <summary>
            /// Parses the request XML, resolves the scenario-file URL to a local path and checks
            /// it, then builds the lists of files to fetch and the scenario XML to store. With save
            /// false it prepares a new archive, which must not exist yet. With save true it
            /// prepares an update of an existing archive, leaving out sources that are already
            /// entries in it. Every failure returns null with errorMessage set, including any
            /// exception, whose message is appended.
            /// </summary>
            public static ScenarioSaver SaverFromXml(string inputXml, out string errorMessage, bool save)
            {
                errorMessage = null;
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(inputXml);

                    // Takes the first scenario-file element anywhere in the document. If there is
                    // none, the null reference throws and the catch reports it as an error
                    // message.
                    var scenario = doc.SelectNodes("//scenario-file")[0] as XmlElement;
                    var path = MetaDataCollector.UrlToFilepath(new Uri(scenario.GetAttribute("url")));

                    string[] files;
                    string[] urlFiles;

                    if (path == null)
                    {
                        errorMessage = "Cannot get path from xml";
                        return null;
                    }

                    // Save-as refuses a target that already exists. An update (save true) expects
                    // one.
                    if (!save && File.Exists(path))
                    {
                        errorMessage = "File exists";
                        return null;
                    }

                    // The write check looks at the target's directory; see
                    // HasWritePermissionOnFile.
                    if (!HasWritePermissionOnFile(path))
                    {
                        errorMessage = "Cannot write to path " + path;
                        return null;
                    }

                    string urlPath = scenario.GetAttribute("url");

                    if (!save)
                    {
                        // Distinct removes only exact repeats of id, name and url together. Two
                        // elements that differ in any of these stay as separate sources.
                        var nodes = doc.SelectNodes("//source-to-embed");
                        var sources =
                                nodes.Cast<XmlNode>()
                                    .Select(n =>
                                        new Source()
                                            {
                                                id = (n as XmlElement).GetAttribute("id"),
                                                name = (n as XmlElement).GetAttribute("name"),
                                                url = (n as XmlElement).GetAttribute("url")
                                            })
                                        .Distinct(new SourceComparer()).ToList();

                        // The rename map is computed before sources with malformed URLs are
                        // dropped, so their names still count when clashes are detected.
                        var sourcesToRename = GetSourcesToRename(sources);

                        // Drops sources whose url is not a well-formed URI string, for example one
                        // with unescaped spaces. They are never fetched, but any rename already
                        // assigned to their ids is still applied to the XML.
                        sources = sources.Where(s => Uri.IsWellFormedUriString(s.url, UriKind.RelativeOrAbsolute)).ToList();

                        // Each entry name is the renamed name when the id is in the map, else the
                        // source's own name, URL-decoded in both cases. For example "a%20b.png"
                        // becomes "a b.png".
                        files = sources.Select(a => sourcesToRename.ContainsKey(a.id)
                                                        ? HttpUtility.UrlDecode(sourcesToRename[a.id])
                                                        : HttpUtility.UrlDecode(a.name)).ToArray();
                        urlFiles = sources.Select(a => a.url).ToArray();

                        // Takes the first scenario element and rewrites the content-url of renamed
                        // sources, so that the stored XML points at the entry names actually
                        // written.
                        var scenarioXml = doc.SelectNodes("//scenario")[0];
                        XmlNode modifiedScenario = RenameSourcesInScenario(scenarioXml, sourcesToRename);

                        // OuterXml of an element carries no XML declaration, so one is prefixed
                        // here.
                        string scenarioStr = "<?xml version=\"1.0\"?>" + modifiedScenario.OuterXml;

                        return new ScenarioSaver(path, urlPath, files, urlFiles, scenarioStr);
                    }

                    // Update path: the sources are collected and deduplicated in the same way as
                    // for save-as.
                    var embedNodes = doc.SelectNodes("//source-to-embed");
                    var sourcesToEmbed =
                            embedNodes.Cast<XmlNode>()
                                .Select(n =>
                                    new Source()
                                        {
                                            id = (n as XmlElement).GetAttribute("id"),
                                            name = (n as XmlElement).GetAttribute("name"),
                                            url = (n as XmlElement).GetAttribute("url")
                                        })
                                    .Distinct(new SourceComparer()).ToList();

                    // A source counts as already archived when its decoded url equals the name of
                    // an entry in the existing archive. ZipContainsFile opens the archive once for
                    // each source.
                    var sourcesInArchive = sourcesToEmbed.Where(s => ZipContainsFile(path, HttpUtility.UrlDecode(s.url))).ToList();
                    // Except uses default equality here, but both lists hold the same object
                    // references, so exactly the archived sources are removed from the list to
                    // embed.
                    sourcesToEmbed = sourcesToEmbed.Except(sourcesInArchive).ToList();
                    // Keeps the remaining sources whose id matches no archived source. This list
                    // only feeds the rename calculation; the files to fetch are taken from
                    // sourcesToEmbed.
                    var localSources = sourcesToEmbed.Where(s => !sourcesInArchive.Any(sa => sa.id.Equals(s.id))).ToList();

                    var allSources = sourcesInArchive.Concat(localSources).ToList();

                    var allSourcesToRename = GetSourcesToRename(allSources);

                    // Only sources not yet in the archive are fetched, under their renamed or
                    // original names.
                    files = sourcesToEmbed.Select(a => allSourcesToRename.ContainsKey(a.id)
                                                     ? HttpUtility.UrlDecode(allSourcesToRename[a.id])
                                                     : HttpUtility.UrlDecode(a.name)).ToArray();
                    urlFiles = sourcesToEmbed.Select(a => a.url).ToArray();

                    // The scenario XML is rewritten with the rename map computed over the archived
                    // and the new sources together.
                    var scenarioNode = doc.SelectNodes("//scenario")[0];
                    XmlNode updatedScenario = RenameSourcesInScenario(scenarioNode, allSourcesToRename);

                    string updatedScenarioStr = "<?xml version=\"1.0\"?>" + updatedScenario.OuterXml;

                    return new ScenarioSaver(path, urlPath, files, urlFiles, updatedScenarioStr);
                }
                catch (Exception exc)
                {
                    errorMessage = "Error getting scenarioSaver from xml " + exc.Message;
                    return null;
                }
            }

            /// <summary>
            /// Finds names shared by sources with different URLs and gives those sources new,
            /// prefixed names. It returns a map from source id to new name; ids not in the map keep
            /// their names.
            /// </summary>
            private static Dictionary<string, string> GetSourcesToRename(List<Source> sources)
            {
                // A name group is a clash only when it has more than one source and at least one
                // url differs from the first source's url. Several sources sharing both name and
                // url cause no rename.
                var nameClashes =
                    sources.GroupBy(n => n.name)
                        .Where(g => g.Count() > 1 && g.Any(a => a.url != g.First().url))
                        .ToList();

                var sourcesToRename = new Dictionary<string, string>();

                foreach (var nameGroup in nameClashes)
                {
                    // Groups are ordered by the first appearance of each url. Index 0 keeps the
                    // original name, and every later url group is renamed.
                    var urlGroups = nameGroup.GroupBy(a => a.url).ToArray();
                    for (int i = 1; i < urlGroups.Count(); i++)
                    {
                        // Each renamed url group gets its own prefix, the first four characters of
                        // a new Guid string. All ids in that group share it: for example, with
                        // prefix "1a2b", "a.png" becomes "1a2ba.png".
                        var guid = Guid.NewGuid().ToString().Substring(0, 4);

                        // Within one url group name and url are equal, so after Distinct the ids
                        // differ and ToDictionary gets unique keys. The Concat and ToDictionary
                        // merge this group into the result built so far.
                        var sourcesToRenameTemp = urlGroups[i].ToDictionary(a => a.id, a => guid + a.name);
                        sourcesToRename = sourcesToRename.Concat(sourcesToRenameTemp)
                            .ToDictionary(a => a.Key, a => a.Value);
                    }
                }

                return sourcesToRename;
            }

            /// <summary>
            /// Called by DotNetZip while an entry is being added. Setting Cancel when _saving has
            /// been cleared stops the current entry, so a cancel takes effect before a large file
            /// is finished.
            /// </summary>
            private void ZipFileAddProgress(object sender, AddProgressEventArgs e)
            {
                if (!_saving)
                    e.Cancel = true;
            }

            /// <summary>
            /// Returns the target path, which the Listener uses as the key in _scenarioSavers.
            /// </summary>
            internal string GetPath()
            {
                return _path;
            }

            /// <summary>
            /// Copies the scenario node into an XElement, walks scene/display-data/sources/source
            /// beneath its root (direct children at each level only) and sets meta-info content-url
            /// to the new name for every renamed id. It then loads the result into a fresh
            /// XmlDocument. A display-data without sources, or a source without id or meta-info,
            /// throws here, and SaverFromXml reports that as an error.
            /// </summary>
            private static XmlNode RenameSourcesInScenario(XmlNode scenarioXml, Dictionary<string, string> sourcesToRename)
            {
                XmlNodeList nodes = scenarioXml.SelectNodes("//source");

                XElement xmlDoc = XElement.Parse(scenarioXml.OuterXml);

                var sources = from scene in xmlDoc.Elements("scene")
                    from displayData in scene.Elements("display-data")
                    from source in displayData.Element("sources").Elements("source")
                    select source;

                foreach (XElement source in sources)
                {
                    if (sourcesToRename.ContainsKey(source.Attribute("id").Value))
                        source.Element("meta-info").Attribute("content-url").Value = sourcesToRename[source.Attribute("id").Value];
                }

                XmlDocument doc = new XmlDocument();
                // XElement.ToString emits no declaration, so the new document's first child is the
                // scenario root element, which is what the method returns.
                doc.LoadXml(xmlDoc.ToString());
                XmlNode modifiedNode = doc.FirstChild;

                return modifiedNode;
            }

            /// <summary>
            /// Any failure to open the file, whether it is missing or not a zip, is treated as the
            /// entry not being there.
            /// </summary>
            private static bool ZipContainsFile(string path, string fileName)
            {
                try
                {
                    using (ZipFile zip = new ZipFile(path, Encoding.UTF8))
                    {
                        return zip.ContainsEntry(fileName);
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Sets the chunk size, in bytes (about 25 MB), for streaming plain files. Every plain-file
        /// GET allocates a new buffer of this size.
        /// </summary>
        private const int BufferSize = 25000000;

        private readonly HttpListener _listener;

        /// <summary>
        /// Gets the host address, scheme and port it needs from the static fields, which are
        /// initialised before this instance field. Its PathToMetaBin cache is shared by all request
        /// threads and is locked on itself.
        /// </summary>
        private readonly MetaDataCollector _collector = new MetaDataCollector(GetIp(), protocol, _port);
        /// <summary>
        /// Maps a target file path to the saver working on it. A new save to the same path replaces
        /// the old entry, and entries are never removed, so progress stays queryable after a job
        /// ends.
        /// </summary>
        private readonly ConcurrentDictionary<string, ScenarioSaver> _scenarioSavers = new ConcurrentDictionary<string, ScenarioSaver>();

        /// <summary>
        /// Keeps the accept loop in Listen running; Stop clears it.
        /// </summary>
        private bool _listening;

        /// <summary>
        /// Counts the callbacks currently processing a request. Listen stops accepting new requests
        /// while it is above 200.
        /// </summary>
        private int _requestsInProgress;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the port setting as a string; it is parsed with Int32.Parse wherever a number is
        /// needed.
        /// </summary>
        private static readonly string _port = Properties.Settings.Default.port;
        private static readonly string PreviewSize = Properties.Settings.Default.previewSize;
        private static readonly int JpegQuality = Properties.Settings.Default.jpegQuality;

        /// <summary>
        /// Gives the directory the "/$Inputs" dirlist request lists, in place of a path mapped from
        /// the URL.
        /// </summary>
        private static string inputsPath = Properties.Settings.Default.inputsPath;

        /// <summary>
        /// The "+" host in the prefix makes the listener accept requests for any host name on the
        /// configured port. The certificate callback is process-wide, since ServicePointManager is
        /// static: it affects outgoing requests such as the WebClient download in SAVE and accepts
        /// a server certificate only when there are no SSL policy errors. Every Listener
        /// constructed adds one more handler.
        /// </summary>
        public Listener()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(String.Format("{0}://+:{1}/", protocol, _port));

            ServicePointManager.ServerCertificateValidationCallback +=
                delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                         System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    };
        }

        /// <summary>
        /// Sets the flag before starting, so the new Listen thread does not exit at once. Each call
        /// starts another Listen thread. Start failures, such as a port already in use, are logged
        /// rather than thrown.
        /// </summary>
        public void Start()
        {
            try
            {
                _listening = true;
                if (!_listener.IsListening) _listener.Start();
                new Thread(Listen).Start();
            }
            catch (Exception exc)
            {
                Logger.Error("При старте listener возникла ошибка " + exc.Message);
            }
        }

        /// <summary>
        /// Clears the flag and aborts the HttpListener, which closes it and drops requests that
        /// have not been answered. Listen leaves its loop once its current wait returns.
        /// </summary>
        public void Stop()
        {
            _listening = false;
            _listener.Abort();
        }

        /// <summary>
        /// Handles one request on a thread-pool thread. OPTIONS is answered before any token check,
        /// so preflight requests need none. Every other request needs the Token header unless
        /// IsPreviewRequest allows it. After that, index.vmf and the URL substrings (dirlist,
        /// saveasscenario, savescenario, savecancel, scenarioprogress) are tested before the HTTP
        /// method, so those endpoints work with any verb. Anything that throws past a branch's own
        /// handling falls to the outer catch, which answers 500.
        /// </summary>
        private void ProcessRequest(object contextObj)
        {
            var context = (HttpListenerContext) contextObj;
            var localPath = context.Request.Url.LocalPath;
            string path;

            try
            {
                if (context.Request.HttpMethod.Equals("OPTIONS"))
                {
                    // Announces WebDAV class 1 and 2 support and the allowed methods and headers
                    // for cross-origin callers. The response has no body and is closed here.
                    context.Response.AddHeader("DAV", "1,2");
                    context.Response.AddHeader("Allow",
                                               "OPTIONS, GET, HEAD, POST, DELETE, TRACE, PROPPATCH, COPY, MOVE, LOCK, UNLOCK, PROPFIND, PUT");
                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                    context.Response.AddHeader("Access-Control-Allow-Methods",
                                               "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                    context.Response.AddHeader("Access-Control-Allow-Headers",
                                               "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                    context.Response.AddHeader("Access-Control-Max-Age", "1728000");
                    context.Response.AddHeader("MS-Author-Via", "DAV");
                    context.Response.ContentLength64 = 0;
                    context.Response.AddHeader("Date", "Tue, 21 Feb 2012 21:20:53 GMT");
                    context.Response.AddHeader("Server", "Apache-Coyote/1.1");
                    context.Response.ContentType = "text/plain";
                    context.Response.Close();
                }
                else
                {
                    // Maps the request URL to a local path. It is printed to the console and used
                    // for the preview check just below.
                    path = MetaDataCollector.UrlToFilepath(context.Request.Url);

                    Console.WriteLine(path);

                    // The Token header must equal the Base64 encoding of the UTF-8 bytes of a
                    // fixed string literal. A missing or different header gets 401, except for a
                    // request that IsPreviewRequest accepts.
                    if ((context.Request.Headers["Token"] == null ||
                        !context.Request.Headers["Token"].Equals(Convert.ToBase64String(Encoding.UTF8.GetBytes("ACCESS_TOKEN_PLACEHOLDER"))))
                        && !IsPreviewRequest(context.Request, path))
                    {
                        context.Response.StatusCode = 401;
                        context.Response.Close();
                    }
                    else
                    {
                        // Answers index.vmf requests with the cached metadata of every supported
                        // file in the directory the path points into, concatenated and wrapped in
                        // a dir-meta-info element.
                        if (localPath.EndsWith("index.vmf"))
                        {
                            path = MetaDataCollector.UrlToFilepath(context.Request.Url);
                            var metaBin = new byte[0];

                            var folder = new DirectoryInfo(Path.GetDirectoryName(path));
                            // Files are taken in the order GetFiles returns them, filtered by
                            // MetaDataCollector.IsSupportedType.
                            FileInfo[] files = folder.GetFiles().Where(MetaDataCollector.IsSupportedType).ToArray();

                            // The lock is held for the whole loop, so no other request changes the
                            // cache while the concatenation reads from it.
                            lock (_collector.PathToMetaBin)
                            {
                                foreach (FileInfo file in files)
                                {
                                    try
                                    {
                                        // Files with no cached metadata are skipped without
                                        // writing anything for them.
                                        if (!_collector.PathToMetaBin.ContainsKey(file.FullName))
                                            continue;

                                        // Each file's bytes are appended by allocating a larger
                                        // array. For example, an existing 3-byte result plus a
                                        // 5-byte entry gives an 8-byte array, with the new bytes
                                        // at offset 3.
                                        var currBuf = new byte[metaBin.Length + _collector.PathToMetaBin[file.FullName].Bin.Length];
                                        metaBin.CopyTo(currBuf, 0);
                                        _collector.PathToMetaBin[file.FullName].Bin.CopyTo(currBuf, metaBin.Length);
                                        metaBin = currBuf;
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.ErrorException(string.Empty, exc);
                                    }
                                }
                            }

                            var stMetaInfoOpen = System.Text.Encoding.UTF8.GetBytes("<dir-meta-info>");
                            var stMetaInfoClose = System.Text.Encoding.UTF8.GetBytes("</dir-meta-info>");

                            context.Response.StatusCode = 200;
                            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                            context.Response.AddHeader("Access-Control-Allow-Methods",
                                                       "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                            context.Response.AddHeader("Access-Control-Allow-Headers",
                                                       "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                            context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                            context.Response.AddHeader("Accept-Ranges", "bytes");
                            // The content length is the sum of the opening tag, the metadata and
                            // the closing tag, matching the three writes below.
                            context.Response.ContentLength64 = stMetaInfoOpen.Length + metaBin.Length + stMetaInfoClose.Length;
                            context.Response.OutputStream.Write(stMetaInfoOpen, 0, stMetaInfoOpen.Length);
                            context.Response.OutputStream.Write(metaBin, 0, metaBin.Length);
                            context.Response.OutputStream.Write(stMetaInfoClose, 0, stMetaInfoClose.Length);
                            context.Response.OutputStream.Close();

                        }
                        else
                        {
                            // Answers the dirlist query with the directory listing that _collector
                            // builds for the range given by start and end.
                            if (context.Request.RawUrl.IndexOf("?dirlist=") > -1)
                            {
                                int start;
                                // start falls back to 0 and end to 50 when missing or not an
                                // integer.
                                if (!int.TryParse(context.Request.QueryString["start"], out start))
                                    start = 0;

                                int end;
                                if (!int.TryParse(context.Request.QueryString["end"], out end))
                                    end = 50;

                                // The special path "/$Inputs" lists the configured inputs
                                // directory instead of a path mapped from the URL.
                                path = context.Request.Url.LocalPath.Equals("/$Inputs")
                                            ? inputsPath
                                            : MetaDataCollector.UrlToFilepath(context.Request.Url);

                                byte[] stDir = _collector.CollectDirInfo(path, start, end);

                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                try
                                {
                                    context.Response.ContentLength64 = stDir.Length;

                                    context.Response.OutputStream.Write(stDir, 0, stDir.Length);
                                    context.Response.OutputStream.Close();
                                }
                                catch (Exception exc)
                                {
                                    Logger.ErrorException(string.Empty, exc);
                                }
                            }
                                // post body scenario
                            else if (context.Request.RawUrl.IndexOf("saveasscenario") > -1)
                            {
                                string scenarioXml;
                                ScenarioSaver saver = null;
                                string errorMessage = string.Empty;
                                using (var reader = new StreamReader(context.Request.InputStream))
                                {
                                    scenarioXml = reader.ReadToEnd();
                                    // Drops the first four characters of the body before
                                    // URL-decoding. A body shorter than that throws and ends in
                                    // the outer catch with status 500.
                                    scenarioXml = scenarioXml.Substring(4);

                                    scenarioXml = HttpUtility.UrlDecode(scenarioXml);
                                    saver = ScenarioSaver.SaverFromXml(scenarioXml, out errorMessage, false);
                                }


                                // The saver is started first and then registered under its target
                                // path, replacing any saver stored there before.
                                if (saver != null)
                                {
                                    saver.SaveAsScenario();
                                    var scenarioPath = saver.GetPath();
                                    _scenarioSavers[scenarioPath] = saver;

                                    context.Response.StatusCode = 200;
                                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                    context.Response.AddHeader("Access-Control-Allow-Methods",
                                                               "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                    context.Response.AddHeader("Access-Control-Allow-Headers",
                                                               "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                    context.Response.AddHeader("Accept-Ranges", "bytes");

                                    string s = "<response>ok</response>";
                                    var buffer = Encoding.UTF8.GetBytes(s);

                                    context.Response.ContentLength64 = buffer.Length;
                                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                    context.Response.OutputStream.Close();
                                }
                                else
                                {
                                    // SaverFromXml returned null: the error text goes back inside
                                    // a response element with status 500.
                                    context.Response.StatusCode = 500;
                                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                    context.Response.AddHeader("Access-Control-Allow-Methods",
                                                               "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                    context.Response.AddHeader("Access-Control-Allow-Headers",
                                                               "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                    context.Response.AddHeader("Accept-Ranges", "bytes");

                                    string s = "<response>" + errorMessage + "</response>";
                                    var buffer = Encoding.UTF8.GetBytes(s);

                                    context.Response.ContentLength64 = buffer.Length;
                                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                    context.Response.OutputStream.Close();
                                }
                            }
                                // post body scenario
                            else if (context.Request.RawUrl.IndexOf("savescenario") > -1)
                            {
                                string scenarioXml;
                                ScenarioSaver saver = null;
                                string errorMessage = string.Empty;
                                using (var reader = new StreamReader(context.Request.InputStream))
                                {
                                    scenarioXml = reader.ReadToEnd();
                                    scenarioXml = scenarioXml.Substring(4);

                                    scenarioXml = HttpUtility.UrlDecode(scenarioXml);
                                    saver = ScenarioSaver.SaverFromXml(scenarioXml, out errorMessage, true);
                                }

                                if (saver != null)
                                {
                                    // As for save-as: the update is started, then the saver is
                                    // stored under its path.
                                    saver.SaveScenario();
                                    var scenarioPath = saver.GetPath();
                                    _scenarioSavers[scenarioPath] = saver;

                                    context.Response.StatusCode = 200;
                                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                    context.Response.AddHeader("Access-Control-Allow-Methods",
                                                               "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                    context.Response.AddHeader("Access-Control-Allow-Headers",
                                                               "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                    context.Response.AddHeader("Accept-Ranges", "bytes");

                                    string s = "<response>ok</response>";
                                    var buffer = Encoding.UTF8.GetBytes(s);

                                    context.Response.ContentLength64 = buffer.Length;
                                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                    context.Response.OutputStream.Close();
                                }
                                else
                                {
                                    context.Response.StatusCode = 500;
                                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                    context.Response.AddHeader("Access-Control-Allow-Methods",
                                                               "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                    context.Response.AddHeader("Access-Control-Allow-Headers",
                                                               "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                    context.Response.AddHeader("Accept-Ranges", "bytes");

                                    string s = "<response>" + errorMessage + "</response>";
                                    var buffer = Encoding.UTF8.GetBytes(s);

                                    context.Response.ContentLength64 = buffer.Length;
                                    context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                    context.Response.OutputStream.Close();
                                }
                            }
                            else if (context.Request.RawUrl.IndexOf("savecancel") > -1)
                            {
                                using (var reader = new StreamReader(context.Request.InputStream))
                                {
                                    string xml = reader.ReadToEnd();
                                    xml = xml.Substring(4);

                                    xml = HttpUtility.UrlDecode(xml);
                                    var doc = new XmlDocument();
                                    doc.LoadXml(xml);
                                    var request = doc.SelectNodes("//request")[0] as XmlElement;

                                    // Uses the same URL-to-path mapping as SaverFromXml, so the
                                    // key matches the one the saver was stored under.
                                    var scenarioPath = MetaDataCollector.UrlToFilepath(new Uri(request.GetAttribute("url")));

                                    if (_scenarioSavers.ContainsKey(scenarioPath))
                                        _scenarioSavers[scenarioPath].CancelSaving();
                                }

                                context.Response.StatusCode = 200;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                var buffer = Encoding.UTF8.GetBytes("<response>ok</response>");

                                context.Response.ContentLength64 = buffer.Length;
                                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.RawUrl.IndexOf("scenarioprogress") > -1)
                            {
                                // Defaults to 101, so a path with no registered saver reads to the
                                // client like a failed save.
                                int progress = 101;
                                using (var reader = new StreamReader(context.Request.InputStream))
                                {
                                    string xml = reader.ReadToEnd();
                                    xml = xml.Substring(4);

                                    xml = HttpUtility.UrlDecode(xml);
                                    var doc = new XmlDocument();
                                    doc.LoadXml(xml);
                                    var progressElement = doc.SelectNodes("//progress")[0] as XmlElement;

                                    var scenarioPath = MetaDataCollector.UrlToFilepath(new Uri(progressElement.GetAttribute("url")));

                                    if (_scenarioSavers.ContainsKey(scenarioPath))
                                        progress = _scenarioSavers[scenarioPath].Progress;
                                }

                                context.Response.StatusCode = 200;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                // The value goes out as an attribute, for example <progress
                                // value="25"></progress>.
                                string s = "<progress value=\"" + progress + "\"></progress>";
                                var buffer = Encoding.UTF8.GetBytes(s);

                                context.Response.ContentLength64 = buffer.Length;
                                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("DELETE"))
                            {
                                path = MetaDataCollector.UrlToFilepath(context.Request.Url);

                                // A trailing separator is removed, so "dir\\file\\" becomes
                                // "dir\\file" before the delete.
                                if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                    path = path.Substring(0, path.Length - 1);

                                try
                                {
                                    File.Delete(path);
                                }
                                catch (IOException exc)
                                {
                                    Logger.ErrorException(string.Empty, exc);
                                }
                                catch (Exception exc)
                                {
                                    Logger.ErrorException(string.Empty, exc);
                                }

                                context.Response.StatusCode = 200;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                context.Response.ContentLength64 = 0;

                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("PUT"))
                            {
                                string targetPath = MetaDataCollector.UrlToFilepath(context.Request.Url);

                                // The entry name is the last path segment after the platform
                                // directory separator.
                                var fileName = targetPath.Split(Path.DirectorySeparatorChar).Last();

                                if (DirectoryIsArchive(targetPath))
                                {
                                    // Cuts the separator and the entry name off the end. For
                                    // example "D:\\s\\a.zip\\b.png" gives fileName "b.png" and
                                    // zipPath "D:\\s\\a.zip".
                                    string zipPath = targetPath.Substring(0, targetPath.Length - fileName.Length - 1);

                                    // Makes sure a lock object exists for this archive before
                                    // either branch locks it.
                                    _archiveToSyncDict.TryAdd(zipPath.Replace('/', '\\'), new Object());

                                    if (File.Exists(zipPath))
                                    {
                                        lock (_archiveToSyncDict[zipPath.Replace('/', '\\')])
                                        {
                                            using (var zipFile = new ZipFile(zipPath))
                                            {
                                                zipFile.CompressionLevel = CompressionLevel.Level0;
                                                // An entry with the same name is replaced rather
                                                // than duplicated.
                                                if (zipFile.EntryFileNames.Contains(fileName))
                                                    zipFile.RemoveEntry(fileName);
                                                // DotNetZip reads an entry added from a stream only
                                                // when Save runs, which is why Save stays inside the
                                                // block while the request stream is still open.
                                                zipFile.AddEntry(fileName, context.Request.InputStream);
                                                zipFile.Save();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When no file exists at the archive path, a new archive
                                        // holding just this entry is written there.
                                        using (var fs = new FileStream(zipPath, FileMode.Create))
                                        {
                                            lock (_archiveToSyncDict[zipPath.Replace('/', '\\')])
                                            {
                                                using (var zipFile = new ZipFile())
                                                {
                                                    zipFile.CompressionLevel = CompressionLevel.Level0;
                                                    zipFile.AddEntry(fileName, context.Request.InputStream);
                                                    zipFile.Save(fs);
                                                }
                                                fs.Close();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-archive targets are written as plain files.
                                    // FileMode.Create truncates an existing file, and the body is
                                    // copied in 4096-byte chunks until Read returns 0.
                                    var outputFile = new FileInfo(targetPath);

                                    var buffer = new byte[4096];
                                    int bytesRead;
                                    using (var outputStream = new FileStream(outputFile.FullName, FileMode.Create))
                                    {
                                        while ((bytesRead = context.Request.InputStream.Read(buffer, 0, buffer.Length)) > 0)
                                        {
                                            // Write the chunk to disk
                                            outputStream.Write(buffer, 0, bytesRead);
                                        }

                                        // Tidy up
                                        outputStream.Close();
                                    }
                                }

                                context.Response.StatusCode = 200;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                context.Response.ContentLength64 = 0L;

                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("HEAD"))
                            {
                                context.Response.StatusCode = 200;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                context.Response.ContentLength64 = 0L;

                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("LOCK"))
                            {
                                context.Response.StatusCode = 200;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                string s = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:prop xmlns:D=\"DAV:\"><D:lockdiscovery><D:activelock><D:locktype><D:write/></D:locktype><D:lockscope><D:exclusive/></D:lockscope><D:depth>Infinity</D:depth><D:owner></D:owner><D:timeout>Second-59</D:timeout><D:locktoken><D:href>opaquelocktoken:" +
                                Guid.NewGuid().ToString().Replace("-", "") + "</D:href></D:locktoken></D:activelock></D:lockdiscovery></D:prop>";
                                var buffer = Encoding.UTF8.GetBytes(s);

                                context.Response.ContentLength64 = buffer.Length;
                                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("UNLOCK"))
                            {
                                context.Response.StatusCode = 204;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.ContentLength64 = 0L;

                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("MKCOL"))
                            {
                                string zipPath = MetaDataCollector.UrlToFilepath(context.Request.Url);

                                context.Response.AddHeader("DAV", "1,2");
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Access-Control-Max-Age", "1728000");
                                context.Response.AddHeader("MS-Author-Via", "DAV");

                                context.Response.ContentLength64 = 0;

                                _archiveToSyncDict.TryAdd(zipPath.Replace('/', '\\'), new Object());

                                lock (_archiveToSyncDict[zipPath.Replace('/', '\\')])
                                {
                                    // Saving a ZipFile opened on a path that does not exist writes
                                    // an empty archive. An existing archive at that path is opened
                                    // and written back under the same lock.
                                    using (var zipFile = new ZipFile(zipPath))
                                    {
                                        zipFile.Save();
                                    }
                                }

                                context.Response.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("PROPFIND"))
                            {
                                string s = "";
                                path = MetaDataCollector.UrlToFilepath(context.Request.Url);

                                if (ArchiveContainsFile(path))
                                {
                                    s = Webdav.Webdav.GetPropfindResponseForArchive(path);
                                }

                                context.Response.StatusCode = 207;
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.AddHeader("Access-Control-Allow-Methods",
                                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                context.Response.AddHeader("Access-Control-Allow-Headers",
                                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                context.Response.AddHeader("Accept-Ranges", "bytes");

                                var buffer = Encoding.UTF8.GetBytes(s);

                                context.Response.ContentLength64 = buffer.Length;
                                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                context.Response.OutputStream.Close();
                            }
                            else if (context.Request.HttpMethod.Equals("SAVE"))
                            {
                                try
                                {
                                    // A missing Source header makes the Uri constructor throw, and
                                    // the catch below answers 500.
                                    var source = new Uri(context.Request.Headers["Source"]);
                                    // Only this Worker's own files are copied: no other address is fetched or sent the token.
                                    if (source.Port != Int32.Parse(_port) || !NetTools.NetTools.IsLocalHost(source.Host))
                                        throw new ArgumentException("Source is not a file of this Worker: " + source);

                                    path = MetaDataCollector.UrlToFilepath(context.Request.Url);
                                    string fileName =
                                            HttpUtility.UrlDecode(context.Request.Url.Segments.Last<string>());
                                    string zipPath = path.Substring(0, path.Length - fileName.Length - 1);
                                    var zipInfo = new FileInfo(zipPath);
                                    // The copy happens only when the archive exists and its
                                    // extension is exactly ".zip". Otherwise nothing is written
                                    // and the answer is still 200.
                                    if (zipInfo.Exists && zipInfo.Extension.Equals(".zip"))
                                    {
                                        _archiveToSyncDict.TryAdd(zipPath.Replace('/', '\\'), new Object());
                                        lock (_archiveToSyncDict[zipPath.Replace('/', '\\')])
                                        {
                                            using (var zipFile = new ZipFile(zipPath, Encoding.UTF8))
                                            {
                                                zipFile.CompressionLevel = CompressionLevel.Level0;

                                                using (var wc = new WebClient())
                                                {
                                                    // The download carries the same Token header this
                                                    // listener requires, since the Source must be one of
                                                    // this Worker's own URLs.
                                                    wc.Headers.Add("Token", Convert.ToBase64String(Encoding.UTF8.GetBytes("ACCESS_TOKEN_PLACEHOLDER")));
                                                    // DotNetZip throws when an entry of that name
                                                    // already exists, so saving over an existing entry
                                                    // ends in 500.
                                                    zipFile.AddEntry(fileName, wc.DownloadData(source.ToString()));
                                                    zipFile.Save(zipPath);
                                                }
                                            }
                                        }
                                    }

                                    context.Response.StatusCode = 200;
                                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                    context.Response.AddHeader("Access-Control-Allow-Methods",
                                                               "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                    context.Response.AddHeader("Access-Control-Allow-Headers",
                                                               "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                    context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                    context.Response.AddHeader("Accept-Ranges", "bytes");
                                    context.Response.ContentLength64 = 0L;

                                    context.Response.OutputStream.Close();
                                }
                                catch (Exception exc)
                                {
                                    Logger.ErrorException(string.Empty, exc);
                                    context.Response.StatusCode = 500;
                                    context.Response.Close();
                                }
                            }
                            else
                            {
                                path = MetaDataCollector.UrlToFilepath(context.Request.Url);

                                // The test is made on the path string only: its parent segment
                                // must end with ".zip".
                                if (IsFileFromArchive(path))
                                {
                                    try
                                    {
                                        var fileName = path.Split(Path.DirectorySeparatorChar).Last();
                                        var zipPath = path.Substring(0, path.Length - fileName.Length - 1);
                                        var readOptions = new ReadOptions {Encoding = System.Text.Encoding.UTF8};
                                        using (var zip = ZipFile.Read(zipPath, readOptions))
                                        {
                                            // Compares the whole stored entry name with the last
                                            // path segment, so entries in subfolders of the
                                            // archive never match. No match makes First throw, and
                                            // the catch answers 404.
                                            ZipEntry e = zip.Entries.First(z => z.FileName.Equals(fileName));
                                            context.Response.StatusCode = 200;
                                            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                            context.Response.AddHeader("Access-Control-Allow-Methods",
                                                                       "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                                            context.Response.AddHeader("Access-Control-Allow-Headers",
                                                                       "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                                            context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                                            context.Response.AddHeader("Accept-Ranges", "bytes");

                                            // The length is taken from the entry's uncompressed
                                            // size, since Extract writes the decompressed bytes
                                            // straight into the response.
                                            context.Response.ContentLength64 = e.UncompressedSize;
                                            e.Extract(context.Response.OutputStream);
                                            context.Response.OutputStream.Close();
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.ErrorException("Ошибка отдачи файла " + path + " из zip архива.", exc);
                                        context.Response.StatusCode = 404;
                                        context.Response.Close();
                                    }
                                }
                                else if (path.EndsWith("qqq"))
                                {
                                    try
                                    {
                                        // Strips the three-character "qqq" suffix to get the
                                        // source file path. For example ".../clip.mp4qqq" becomes
                                        // ".../clip.mp4".
                                        path = path.Substring(0, path.Length - 3);
                                        byte[] buffer = new byte[0];

                                        // The cached preview is used when there is one; otherwise
                                        // one is generated and stored in the cache. A path with no
                                        // cache entry leaves the buffer empty, and the response
                                        // has a length of 0.
                                        lock (_collector.PathToMetaBin)
                                            if (_collector.PathToMetaBin.ContainsKey(path))
                                                if (_collector.PathToMetaBin[path].PngPreview != null)
                                                {
                                                    buffer = _collector.PathToMetaBin[path].PngPreview;
                                                }
                                                else
                                                {
                                                    buffer = Base64.GetShellPreview(path, PreviewSize, JpegQuality);
                                                    _collector.PathToMetaBin[path].PngPreview = buffer;
                                                }


                                        context.Response.ContentLength64 = buffer.Length;
                                        context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                                        context.Response.Close();
                                    }
                                    catch (Exception exc)
                                    {
                                        // A failure is only logged; the status code stays as it
                                        // was, and the response is closed in the finally block.
                                        Logger.ErrorException("Error getting preview image of file: " + path + ".", exc);
                                    }
                                    finally
                                    {
                                        context.Response.OutputStream.Close();
                                        context.Response.Close();
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // Plain files are streamed in BufferSize chunks after the
                                        // content length is set from the file size.
                                        using (var fs = File.OpenRead(path))
                                        {
                                            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                            context.Response.ContentLength64 = fs.Length;

                                            var buffer = new byte[BufferSize];

                                            int nbytes;
                                            while ((nbytes = fs.Read(buffer, 0, BufferSize)) > 0)
                                            {
                                                context.Response.OutputStream.Write(buffer, 0, nbytes);
                                            }
                                            fs.Close();
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.ErrorException("Error reading file " + path + ".", exc);
                                        // A missing file or directory gives 404 and any other
                                        // error 500. The finally block closes the response in both
                                        // cases.
                                        context.Response.StatusCode = exc is FileNotFoundException || exc is DirectoryNotFoundException ? 404 : 500;
                                    }
                                    finally
                                    {
                                        context.Response.OutputStream.Close();
                                        context.Response.Close();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception not handled inside a branch ends here. The response gets status
                // 500 with the CORS headers, but its body still reads "<response>ok</response>".
                Logger.ErrorException(string.Empty, exc);

                context.Response.StatusCode = 500;
                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                context.Response.AddHeader("Access-Control-Allow-Methods",
                                           "PROPFIND, PROPPATCH, COPY, MOVE, DELETE, MKCOL, LOCK, UNLOCK, PUT, GETLIB, VERSION-CONTROL, CHECKIN, CHECKOUT, UNCHECKOUT, REPORT, UPDATE, CANCELUPLOAD, HEAD, OPTIONS, GET, POST, SAVE");
                context.Response.AddHeader("Access-Control-Allow-Headers",
                                           "Overwrite, Destination, Content-Type, Depth, User-Agent, X-File-Size, X-Requested-With, If-Modified-Since, X-File-Name, Cache-Control, If, Timeout, Lock-Token, Pragma, Authorization, Host, Source, Source-Username, Source-Password, Token");
                context.Response.AddHeader("Access-Control-Allow-Credentials", "true");
                context.Response.AddHeader("Accept-Ranges", "bytes");

                string s = "<response>ok</response>";
                var buffer = Encoding.UTF8.GetBytes(s);

                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                context.Response.OutputStream.Close();
            }
        }

        /// <summary>
        /// Returns true when the path itself ends with ".zip" after trailing slashes are trimmed,
        /// whether or not the file exists. Otherwise it returns true when the parent path opens as
        /// a zip archive containing the last segment as an entry name. Errors are logged and give
        /// false.
        /// </summary>
        public static bool ArchiveContainsFile(string fullPath)
        {
            try
            {
                bool isZipArch = fullPath.TrimEnd('/').TrimEnd('\\').EndsWith(".zip");

                if (isZipArch)
                    return true;

                var entryName = fullPath.Split(Path.DirectorySeparatorChar).Last();
                // Removes the separator plus the entry name to get the archive path. For example
                // "D:\\s\\a.zip\\b.png" becomes "D:\\s\\a.zip".
                var zipPath = fullPath.Replace(Path.DirectorySeparatorChar + entryName, "");
                using (var zip = new ZipFile(zipPath, Encoding.UTF8))
                {
                    if (zip.EntryFileNames.Contains(entryName))
                        return true;
                }
            }
            catch (Exception exp)
            {
                Logger.ErrorException(string.Empty, exp);
            }

            return false;
        }

        /// <summary>
        /// Uses the string only and never touches the disk: it trims trailing slashes, turns '/'
        /// into '\\' and checks whether the second-to-last segment ends with ".zip". For example
        /// "D:/s/a.zip/b.png" splits into [..., "a.zip", "b.png"] and returns true, while a path
        /// with a single segment returns false.
        /// </summary>
        public static bool IsFileFromArchive(string fullPath)
        {
            fullPath = fullPath.TrimEnd('/').TrimEnd('\\');
            fullPath = fullPath.Replace('/', '\\');
            var parents = fullPath.Split('\\');
            return parents.Length > 1 && parents[parents.Length - 2].EndsWith(".zip");
        }

        /// <summary>
        /// Lets a request skip the token only when it is a GET for a path ending in "qqq". The raw
        /// URL must also contain none of the control substrings, so those endpoints always need the
        /// token even when the path ends in "qqq".
        /// </summary>
        private static bool IsPreviewRequest(HttpListenerRequest request, string path)
        {
            if (path == null || !path.EndsWith("qqq") || !request.HttpMethod.Equals("GET"))
                return false;

            string rawUrl = request.RawUrl;
            return rawUrl.IndexOf("?dirlist=") < 0 &&
                   rawUrl.IndexOf("saveasscenario") < 0 &&
                   rawUrl.IndexOf("savescenario") < 0 &&
                   rawUrl.IndexOf("savecancel") < 0 &&
                   rawUrl.IndexOf("scenarioprogress") < 0;
        }


        /// <summary>
        /// Returns true only when the path without its last segment is an existing file whose
        /// extension is exactly ".zip", compared case-sensitively. PUT uses this to decide between
        /// writing an archive entry and writing a plain file.
        /// </summary>
        public static bool DirectoryIsArchive(string fullPath)
        {
            try
            {
                var entryName = fullPath.Split(Path.DirectorySeparatorChar).Last();
                var zipPath = fullPath.Replace(Path.DirectorySeparatorChar + entryName, "");
                var fileInfo = new FileInfo(zipPath);
                if (fileInfo.Exists && fileInfo.Extension.Equals(".zip"))
                    return true;
            }
            catch (Exception exc)
            {
                Logger.ErrorException(string.Empty, exc);
            }

            return false;
        }

        /// <summary>
        /// Uses the ip setting when it parses as an address. Otherwise it takes the last IPv4
        /// address in the host's DNS entry, and "?" when there is none.
        /// </summary>
        private static string GetIp()
        {
            IPAddress address;

            if (IPAddress.TryParse(Properties.Settings.Default.ip, out address))
            {
                return Properties.Settings.Default.ip;
            }
            else
            {
                string ip = "?";
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (IPAddress addr in host.AddressList)
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                        ip = addr.ToString();

                return ip;
            }
        }

        /// <summary>
        /// Checks the directory that would contain the file, not the file itself. A path with no
        /// parent directory gives false.
        /// </summary>
        private static bool HasWritePermissionOnFile(string path)
        {
            var fileInfo = new FileInfo(path);
            if (fileInfo.Directory == null)
                return false;
            string directory = fileInfo.Directory.ToString();

            // Mono has no ACLs (GetAccessControl throws): ask the system whether this process may write there.
            return Mono.Unix.Native.Syscall.access(directory, Mono.Unix.Native.AccessModes.W_OK) == 0;
        }

        /// <summary>
        /// Each pass starts one asynchronous accept and blocks on its wait handle until that accept
        /// completes, so one request is accepted at a time while the callbacks run on thread-pool
        /// threads in parallel. While more than 200 requests are being processed it sleeps for 200
        /// ms and checks again. Errors are logged and the loop goes on until _listening is cleared.
        /// </summary>
        private void Listen()
        {
            while (_listening)
            {
                try
                {
                    if (_requestsInProgress <= 200)
                    {
                        IAsyncResult result = _listener.BeginGetContext(ListenerCallback, _listener);
                        result.AsyncWaitHandle.WaitOne();
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error("При получении запроса произошла ошибка", exc);
                }
            }
        }

        /// <summary>
        /// Runs on the thread-pool thread that completed the accept. It counts the request as in
        /// progress, ends the accept to get its context and processes it there. The finally block
        /// lowers the count again even when ProcessRequest throws.
        /// </summary>
        private void ListenerCallback(IAsyncResult result)
        {
            _requestsInProgress++;

            var context = _listener.EndGetContext(result);

            try
            {
                ProcessRequest(context);
            }
            catch (Exception exc)
            {
                Logger.ErrorException(string.Empty, exc);
                // Logs a second error line together with the request context object.
                Logger.Error("При обработке запроса произошла ошибка", context);
            }
            finally
            {
                _requestsInProgress--;
            }
        }
    }
}
