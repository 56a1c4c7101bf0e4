/*
 * Builds XML directory listings for a file-serving endpoint. CollectDirInfo lists the drives when
 * the path is empty; otherwise it lists the visible supported files, subdirectories and zip
 * archives holding scenario.xml, sorted and paged by start and end, each with a URL built from the
 * protocol, ip and port. For every listed file whose cached metadata is missing or out of date, it
 * starts a background thread running CollectFileMetaInfo, which serializes a per-file record into
 * PathToMetaBin. Both sides lock PathToMetaBin, and per-path thread maps live in DirCollector
 * entries shared through _collectors. Static helpers classify extensions from configuration and
 * convert between file paths and URL paths.
 */
namespace Collector
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using System.IO.Compression;
    using Collector.Configuration;
    using System.Collections.Generic;
    using NLog;
    using System.Threading;
    using Ionic.Zip;
    using System.Web;
    using System.Linq;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Security;

    /// <summary>
    /// A single instance can serve concurrent requests: _collectors, each DirCollector.threads and
    /// PathToMetaBin are shared, and each is locked on itself before access.
    /// </summary>
    public class MetaDataCollector
    {
        private readonly String protocol;
        private readonly String _port;
        private readonly String _ip;
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These arrays are read once, when the class is first used. If GetExtensionsFromConfig
        /// fails, the field holds null, and GetFileType is the only reader.
        /// </summary>
        private static readonly String[] ImageExtensions = GetExtensionsFromConfig(FileType.Image);
        private static readonly String[] VideoExtensions = GetExtensionsFromConfig(FileType.Video);
        private static readonly String[] MsWordExtensions = GetExtensionsFromConfig(FileType.MsWord);
        private static readonly String[] MsExcelExtensions = GetExtensionsFromConfig(FileType.MsExcel);
        private static readonly String[] MsPowerpointExtensions = GetExtensionsFromConfig(FileType.MsPowerpoint);
        private static readonly String[] PdfExtensions = GetExtensionsFromConfig(FileType.AcrobatReader);
        private static readonly String[] SourceExtensions = GetExtensionsFromConfig(FileType.Source);
        /// <summary>
        /// The sort order of this comparer defines the positions that start and end index into, so
        /// it must stay stable between paged requests.
        /// </summary>
        FileInfoComparer _comparer = new FileInfoComparer();
        /// <summary>
        /// One DirCollector per requested path string, created on the first request and never
        /// removed. Keys use the default case-sensitive comparison, so "C:\Data" and "c:\data" get
        /// separate entries.
        /// </summary>
        System.Collections.Generic.Dictionary<String, DirCollector> _collectors = new System.Collections.
        Generic.Dictionary<string,DirCollector>();

        /// <summary>
        /// Maps a file's full path to its serialized metadata, stamped with the local LastWriteTime
        /// the data was built from. Every access in this class happens under lock on the dictionary
        /// itself.
        /// </summary>
        public System.Collections.Generic.Dictionary<String, BinDateSent> PathToMetaBin = new System.Collections.Generic.Dictionary<string, BinDateSent>();

        /// <summary>
        /// The base64 previews are loaded once per instance, before any listing is served.
        /// </summary>
        public MetaDataCollector(String ip, String protocol, String port)
        {
            this.protocol = protocol;
            this._port = port;
            this._ip = ip;
            Base64.LoadDefaultPreviewsFromFiles();
        }

        /// <summary>
        /// start is a zero-based index into the sorted list of files and directories, and end is
        /// exclusive; end &lt;= 0 means no upper limit. Returns the serialized dirmetainfotype, or
        /// null if serialization fails. Thumbnail work is only started here and never awaited.
        /// </summary>
        public byte[] CollectDirInfo(string directory, int start, int end)
        {
            DirCollector curDir = null;
            // Taking the lock around both the check and the add means two concurrent requests for
            // the same path share one DirCollector.
            lock(_collectors)
            {
                if(!_collectors.ContainsKey(directory))
                    _collectors.Add(directory, new DirCollector(directory));
                curDir = _collectors[directory];
            }
            // Stopped threads are dropped so that a file whose earlier collection has finished can
            // get a new thread later in this call.
            lock(curDir.threads)
            {
                var terminatedThreads = curDir.threads.Where(t => t.Value.ThreadState == ThreadState.Stopped).ToList();
                foreach(var thread in terminatedThreads)
                {
                    try
                    {
                        curDir.threads.Remove(thread.Key);
                    }
                    catch {}
                }
            }
            // curDir.end only ever grows: it keeps the largest end requested for this path.
            curDir.end = Math.Max(end, curDir.end);
            var metaList = new System.Collections.Generic.List<metaInfoType>();

            //Если каталог пуст
            if (directory.Equals(String.Empty))
            {
                var drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    try
                    {
                        // Example: the root "C:\" becomes the URL path "C/". start and end are not
                        // applied to the drive list.
                        var metaInfo = new metaInfoType() { type = "dir", displayname = GetDriveName(drive), contenturl = protocol +"://"+ _ip + ":" + _port + "/" + FilePathToUrlString(drive.RootDirectory.Name), resourcetype = "" };
                        metaList.Add(metaInfo);
                    }
                    catch(Exception ex)
                    {
                        // A failing drive is logged and left out; the other drives are still
                        // listed.
                        Logger.Error("При получении информации о дисках произошла ошибка", ex);
                    }
                }
            }

            //Если каталог не пуст
            else
            {
                var dir = new System.IO.DirectoryInfo(directory);
                // A path that does not exist yields an empty listing rather than an error.
                if (dir.Exists)
                {
                    var files = dir.GetFiles();
                    var dirs = dir.GetDirectories();

                    // The ".zip" test is case-sensitive, so "A.ZIP" counts only if the
                    // configuration lists it. Each zip is opened on every listing to look for an
                    // entry named exactly scenario.xml. Hidden and system entries are excluded.
                    files = files.Where(f => ((IsSupportedType(f) || (f.Extension.Equals(".zip") && ArchiveContainsFile(f.FullName, "scenario.xml")))
                        && ((f.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && ((f.Attributes & FileAttributes.System) != FileAttributes.System))).ToArray();
                    dirs = dirs.Where(f => ((f.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        && ((f.Attributes & FileAttributes.System) != FileAttributes.System)).ToArray();
                    // Files and directories are merged and sorted together; Skip(start) drops the
                    // first start entries, and i keeps counting absolute positions from start.
                    var infos = files.Cast<FileSystemInfo>().Union(dirs).OrderBy(f => f, _comparer);
                    var infoList = infos.Skip(start).ToList();

                    int i = start;

                    foreach (var inf in infoList)
                    {
                        // Example: with start=20 and end=30, positions 20 through 29 are returned.
                        // With end=0, every entry from position 20 onward is returned.
                        if (i >= end && end > 0) break;
                        // The Directory attribute separates DirectoryInfo from FileInfo; the cast
                        // below relies on these being the only two kinds in the list.
                        if((inf.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            // creationdate is written in UTC with a trailing Z.
                            // filecontentmodifieddate uses local time with an offset (K), and FF
                            // leaves out trailing zero fractions. The trailing "/" marks the URL
                            // as a folder.
                            metaInfoType metaInfo = new metaInfoType()
                            { 
                                type = "dir",
                                displayname = inf.Name,
                                contenturl = protocol + "://" + _ip + ":" + _port + "/" + FilePathToUrlString(inf.FullName) + "/",
                                resourcetype = "",
                                creationdate = inf.CreationTimeUtc.ToString("yyyy-MM-dd") + "T" + inf.CreationTimeUtc.ToString("HH:mm:ss") + "Z",
                                filecontentmodifieddate = inf.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss:FF.0 K")
                            };
                            metaList.Add(metaInfo);
                            i++;
                            continue;
                        }

                        //добавляем файл в список метаинформации

                        var file = (FileInfo)inf;
                        metaInfoType fileMetaInfo = new metaInfoType();
                        // Regular files get full file metadata. A zip archive is presented as a
                        // directory with a trailing-slash URL so that clients can browse into it.
                        if (!file.Extension.Equals(".zip"))
                        {
                            fileMetaInfo.type = GetFileType(file.Extension).GetStringValue();
                            fileMetaInfo.creationdate = file.CreationTimeUtc.ToString("yyyy-MM-dd") + "T" + file.CreationTimeUtc.ToString("HH:mm:ss") + "Z";
                            // In the default unchecked context, a length above int.MaxValue wraps
                            // to a negative number. getcontentlength keeps the full length as
                            // invariant-culture text.
                            fileMetaInfo.filecontentsize = (int)file.Length;
                            fileMetaInfo.displayname = file.Name;
                            fileMetaInfo.getcontentlength = file.Length.ToString(CultureInfo.InvariantCulture);
                            fileMetaInfo.getlastmodified = file.LastWriteTimeUtc.ToString("yyyy-MM-dd") + "T" + file.LastWriteTimeUtc.ToString("HH:mm:ss") + "Z";
                            fileMetaInfo.contenturl = protocol + "://" + _ip + ":" + _port + "/" + FilePathToUrlString(file.FullName);
                            fileMetaInfo.filecontentmodifieddate = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss:FF.0 K");
                        }
                        else
                        {
                            fileMetaInfo.type = "dir";
                            fileMetaInfo.displayname = file.Name;
                            fileMetaInfo.resourcetype = "";
                            fileMetaInfo.creationdate = file.CreationTimeUtc.ToString("yyyy-MM-dd") + "T" + file.CreationTimeUtc.ToString("HH:mm:ss") + "Z";
                            fileMetaInfo.contenturl = protocol + "://" + _ip + ":" + _port + "/" + FilePathToUrlString(file.FullName) + "/";
                            fileMetaInfo.filecontentmodifieddate = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss:FF.0 K");
                        }

                        // A new collection is skipped only when the cached stamp equals the file's
                        // current LastWriteTime exactly; any change in either direction triggers
                        // one.
                        bool needThumb = true;
                        lock (PathToMetaBin)
                        {
                            if(PathToMetaBin.ContainsKey(file.FullName))
                            {
                                if (DateTime.Compare(file.LastWriteTime, PathToMetaBin[file.FullName].DateTime) == 0)
                                {
                                    needThumb = false;
                                }
                            }
                        }
                        if (needThumb)
                        {
                            Thread th = null;
                            // Registering the thread under the lock means a file never has two
                            // collection threads listed at once for this path. th stays null while
                            // one is still registered, and Start runs outside the lock.
                            lock(curDir.threads)
                            {
                                if (!curDir.threads.ContainsKey(file.FullName))
                                {
                                    th = new Thread(new ParameterizedThreadStart(this.CollectFileMetaInfo))
                                    {
                                        Name = file.FullName
                                    };
                                    curDir.threads.Add(file.FullName, th);
                                }
                            }
                            if(th != null)
                                th.Start(file);
                        }

                        // The entry is added at once, without waiting for the background thread.
                        metaList.Add(fileMetaInfo);
                        i++;
                    }

                    // The check covers every filtered file in the directory, not just the page
                    // returned, so index.vmf shows up on every page once any file has cached
                    // metadata.
                    bool hasBin = false;
                    lock(PathToMetaBin)
                    {
                        foreach(var fl in files)
                        {
                            if(PathToMetaBin.ContainsKey(fl.FullName))
                            {
                                hasBin = true;
                                break;
                            }
                        }
                    }
                    if(hasBin)
                    {
                        // Both timestamps are taken from the current UTC time at the moment of the
                        // listing, not from any file.
                        var metaInfo = new metaInfoType()
                        {
                            type = "meta",
                            creationdate = DateTime.UtcNow.ToString("yyyy-MM-dd") + "T" + DateTime.UtcNow.ToString("HH:mm:ss") + "Z",
                            displayname = "index.vmf",
                            contenturl = protocol + "://" + _ip + ":" + _port + "/" + FilePathToUrlString(directory),
                            getlastmodified = DateTime.UtcNow.ToString("yyyy-MM-dd") + "T" + DateTime.UtcNow.ToString("HH:mm:ss") + "Z"
                        };

                        

                        // Example: "C:\Data" gives ".../C/Data/index.vmf", and "C:\" gives
                        // ".../C/index.vmf". A slash is added only when the URL does not already
                        // end with one.
                        if (metaInfo.contenturl.EndsWith("/"))
                            metaInfo.contenturl = metaInfo.contenturl + "index.vmf";
                        else
                            metaInfo.contenturl = metaInfo.contenturl + "/index.vmf";
                        metaList.Add(metaInfo);
                    }
                }
            }


            // If the directory was missing, the wrapper still holds an empty array.
            var metaDir = new dirmetainfotype()
            {
                metainfo = metaList.ToArray()
            };
            return Serialize(metaDir);
        }

        //------------------------------------------------------------------------------
        //Заполнение метаинформации для файла(общие атрибуты и специфичные для объекта)
        //------------------------------------------------------------------------------

        
        private void CollectFileMetaInfo(object fileInfoObj)
        {
            // Runs on the thread started in CollectDirInfo and receives the FileInfo passed to
            // Start.
            FileInfo f = (FileInfo)fileInfoObj;
            var type = GetFileType(f.Extension);
            try
            {
                // Files that match no configured category produce no cache entry.
                if (!(type == FileType.None))
                {
                    // Here contenturl and displayname hold only the encoded file name, with no
                    // directory. Example: "my file.png" becomes "my%20file.png". The modified date
                    // is in UTC with a literal "UTC" suffix, which differs from the listing
                    // format.
                    var metaInfo = new metaInfoType()
                    {
                        type = type.GetStringValue(),
                        contenturl = FilePathToUrlString(f.Name),
                        filecontentsize = (int)f.Length,
                        filecontentsizeSpecified = true,
                        filecontentmodifieddate = f.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.0 ") + "UTC",
                        displayname = FilePathToUrlString(f.Name)
                    };


                    var paramList = new System.Collections.Generic.List<parameterType>();

                    // icon and preview always start as the text "empty"; nothing in this method
                    // changes them.
                    parameterType icon = new parameterType()
                    {
                        name = "icon",
                        Value = "empty"
                    };
                    parameterType preview = new parameterType()
                    {
                        name = "preview",
                        Value = "empty"
                    };
                    paramList.Add(icon);
                    paramList.Add(preview);

                    // Only document types get a start-position parameter; Image, Video and Source
                    // keep just icon and preview.
                    switch (type)
                    {
                        case FileType.MsWord:
                            {
                                parameterType param = new parameterType()
                                {
                                    name = "start-page",
                                    Value = "1"
                                };
                                paramList.Add(param);
                                break;
                            }
                        case FileType.MsExcel:
                            {
                                parameterType param = new parameterType()
                                {
                                    name = "start-list",
                                    Value = "1"
                                };
                                paramList.Add(param);
                                break;
                            }
                        case FileType.MsPowerpoint:
                            {
                                parameterType param = new parameterType()
                                {
                                    name = "start-slide",
                                    Value = "1"
                                };
                                paramList.Add(param);
                                break;
                            }
                        case FileType.AcrobatReader:
                            {
                                parameterType param = new parameterType()
                                {
                                    name = "start-page",
                                    Value = "1"
                                };
                                paramList.Add(param);
                                break;
                            }
                    }

                    metaInfo.parameter = paramList.ToArray();

                    byte[] bytes = Serialize(metaInfo);

                    // When Serialize returns null, nothing is cached, so the next listing starts
                    // another thread for this file.
                    if(bytes != null)
                    {
                        try
                        {
                            // The first 21 bytes of the serialized output are dropped before
                            // caching. If the output is shorter than that, the array allocation
                            // throws and the error is logged.
                            byte[] cut_bytes = new byte[bytes.Length - 21];
                            Array.Copy(bytes, 21, cut_bytes, 0, cut_bytes.Length);
                            lock (PathToMetaBin)
                            {
                                // An existing entry is replaced only when the file is newer than
                                // its stamp, and it keeps its Guid. A new path gets a fresh Guid.
                                // Both paths pass false as the last argument.
                                if (PathToMetaBin.ContainsKey(f.FullName))
                                {
                                    if (DateTime.Compare(PathToMetaBin[f.FullName].DateTime, f.LastWriteTime) < 0)
                                    {
                                        PathToMetaBin[f.FullName] = new BinDateSent(PathToMetaBin[f.FullName].Guid,
                                            cut_bytes, f.LastWriteTime, false);
                                    }
                                }
                                else
                                    PathToMetaBin.Add(f.FullName, new BinDateSent(Guid.NewGuid().ToString(),
                                        cut_bytes, f.LastWriteTime, false));
                            }
                        }
                        catch(Exception ex)
                        {
                            Logger.ErrorException(String.Empty, ex);
                        }                       
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                Logger.Error("Произошло ThreadAbortException", ex);
            }
            catch (Exception ex)
            {
                Logger.Error("При сборе метаданных для файла " + f.FullName + " произошла ошибка", ex);
            }
        }

        /// <summary>
        /// A new XmlSerializer is built for the runtime type on each call. Passing a namespace set
        /// that holds only the empty-prefix mapping stops the xsi and xsd declarations from being
        /// written. The returned bytes are the whole stream, including the XML declaration. On
        /// failure the error is logged and null is returned.
        /// </summary>
        public byte[] Serialize(Object meta)
        {
            try
            {
                var serializer = new XmlSerializer(meta.GetType(), String.Empty);
                
                
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "http://tempuri.org/meta.xsd");
                using (MemoryStream ms = new MemoryStream())
                {
                    serializer.Serialize(ms, meta, ns);
                    return ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException(String.Empty, ex);
                return null;
            }
        }

        /// <summary>
        /// Only the text from the last dot onward is lowercased. Example: "Photo.JPG" becomes
        /// "Photo.jpg", but "C:\My.Dir\FILE" becomes "C:\My.dir\file". A name without a dot makes
        /// Substring throw, and the name is returned unchanged after logging.
        /// </summary>
        public static String ExtensionToLower(String name)
        {
            try
            {
                int startIndex = name.LastIndexOf('.');
                String extension = name.Substring(startIndex, name.Length - startIndex);
                String newExtension = extension.ToLower();

                name = name.Substring(0, startIndex);

                name = name + newExtension;
            }
            catch (Exception ex)
            {
                Logger.Error("При преобразовании расширения в нижний регистр для файла " + name + " произошла ошибка", ex);
            }
            return name;
        }

        /// <summary>
        /// extension is expected to include the dot, as FileInfo.Extension gives it. The lists are
        /// checked in a fixed order and the first match wins, so an extension listed under two
        /// categories takes the earlier one.
        /// </summary>
        public static FileType GetFileType(String extension)
        {
            var comparer = new ExtensionComparer();
            if (ImageExtensions.Contains(extension, comparer))
            {
                return FileType.Image;
            }
            if (VideoExtensions.Contains(extension, comparer))
            {
                return FileType.Video;
            }
            else if (MsWordExtensions.Contains(extension, comparer))
            {
                return FileType.MsWord;
            }
            else if (MsExcelExtensions.Contains(extension, comparer))
            {
                return FileType.MsExcel;
            }
            else if (MsPowerpointExtensions.Contains(extension, comparer))
            {
                return FileType.MsPowerpoint;
            }
            else if (PdfExtensions.Contains(extension, comparer))
            {
                return FileType.AcrobatReader;
            }
            else if (SourceExtensions.Contains(extension, comparer))
            {
                return FileType.Source;
            }
            return FileType.None;
        }

        public static bool IsSupportedType(FileInfo file)
        {
            // Supported means the extension matches any category other than None.
            return !(GetFileType(file.Extension) == FileType.None);
        }

        public static bool NeedPreview(FileType type)
        {
            // Only images, PowerPoint files and videos ask for a preview.
            return (type == FileType.Image) || (type == FileType.MsPowerpoint) || (type == FileType.Video);
        }
        public static bool NeedPreview(String fileName)
        {
            try
            {
                // Any exception, for example from a malformed path, makes the answer false.
                return NeedPreview(GetFileType((new FileInfo(fileName)).Extension));
            }
            catch
            {
                return false;
            }
        }

        private static String[] GetExtensionsFromConfig(FileType type)
        {
            
            try
            {
                var fileTypes = ConfigurationManager.Instance.Configuration.SupportedFileTypes;
                // The configuration entry whose name equals the enum's string value is used. If
                // there is none, First throws, the error is logged, and null is returned.
                var exts = fileTypes.First(f => f.name.Equals(type.GetStringValue())).Extensions;
                var resultStr = new String[exts.Length];
                for (int i = 0; i < exts.Length; i++)
                    resultStr[i] = exts[i].name;
                return resultStr;
            }
            catch(Exception ex)
            {
                Logger.Error("При загрузке расширений из конфигурации произошла ошибка", ex);
                return null;
            }
        }

        //Общие функции

        public static bool ArchiveContainsFile(string archivePath, string fileName)
        {
            // The entry name must match exactly, including any folder path inside the archive, so
            // only a root-level "scenario.xml" counts. Unreadable or non-zip files are logged and
            // give false.
            try
            {
                using (ZipFile zip = new ZipFile(archivePath))
                {
                    if(zip.EntryFileNames.Contains(fileName))
                    {
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.ErrorException(String.Empty, ex);
            }
            return false;
        }

        public static String FilePathToUrlString(String fullname)
        {
            // On Linux a rooted path is on drive C: "/tmp/a.png" -> "C/tmp/a.png".
            if (Path.DirectorySeparatorChar == '/' && fullname.StartsWith("/")) fullname = "C" + fullname;
            // Example: "C:\My Docs\a(1).png" loses its colon, gets forward slashes and is
            // URL-encoded. The encoded "/" is then restored, "+" becomes %20 and the parentheses
            // are escaped, giving "C/My%20Docs/a%281%29.png".
            return HttpUtility.UrlEncode(fullname.Replace(":", "").Replace('\\', '/')).Replace("%2f", "/").Replace("+", "%20").Replace("(", "%28").Replace(")", "%29").Replace("'", "%27").Replace(" ", "%20");
        }

        /// <summary>
        /// Reverses FilePathToUrlString. Example: a LocalPath of "/C/My Docs/a.png" becomes "C\My
        /// Docs\a.png" and then "C:\My Docs\a.png". Any exception gives null.
        /// </summary>
        public static string UrlToFilepath(Uri url)
        {
            try
            {
                // LocalPath is already unescaped; only the first colon is removed.
                string result = url.LocalPath.Substring(1).Replace('/', '\\');
                if (!(result.IndexOf(':') < 0)) result = result.Remove(result.IndexOf(':'), 1);
                //Если запрошен корень, то сразу же его и возвращаем
                if (result.Equals(String.Empty)) return result;
                // The fragment includes its leading '#', so names containing '#' are rebuilt by
                // appending it decoded.
                string fragment = url.Fragment;
                if (!fragment.Equals(String.Empty))
                {
                    result += HttpUtility.UrlDecode(fragment);
                }
                // Anything from the first '?' onward is dropped, but only when the '?' is not the
                // first character.
                if (result.IndexOf('?') > 0)
                {
                    result = result.Substring(0, result.IndexOf('?'));
                }
                // On Linux the first part names no drive: "C\tmp\a.png" -> "/tmp/a.png".
                if (Path.DirectorySeparatorChar == '/')
                    return result.Substring(result.IndexOf('\\')).Replace('\\', '/');
                // The text before the first backslash is taken as the drive letter. "C/" maps to
                // "C:\", while "C" with no backslash makes Substring throw and returns null.
                if (result.Length != 0)
                {
                    string letter = result.Substring(0, result.IndexOf('\\'));
                    result = letter + ":" + result.Substring(result.IndexOf('\\'));
                }
                return result;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fixed and removable drives show "(C:) Label" when ready and "(C:)" when not. Other drive
        /// types show the label, or the DriveType name such as "(D:) CDRom" when the label is empty
        /// or the drive is not ready. If reading a property throws, the raw drive.Name is returned.
        /// </summary>
        public static String GetDriveName(DriveInfo drive)
        {
            try
            {
                if (drive.DriveType == DriveType.Fixed || drive.DriveType == DriveType.Removable)
                    return "("+drive.Name.Replace("\\", "")+")"+(drive.IsReady ? " "+drive.VolumeLabel : String.Empty);
                else
                    return "(" + drive.Name.Replace("\\", "") + ") " + (drive.IsReady ?
                (((drive.VolumeLabel.Length > 0) ? drive.VolumeLabel : drive.DriveType.ToString())) : drive.DriveType.ToString());
            }
            catch(Exception ex)
            {
                Logger.ErrorException(String.Empty, ex);
            }
            return drive.Name;
        }

    }

    /// <summary>
    /// Holds per-path listing state shared by concurrent CollectDirInfo calls. threads maps a
    /// file's full path to its collection thread, and callers lock threads before reading or
    /// changing it.
    /// </summary>
    internal class DirCollector
    {
        public readonly String directory;
        public int end;
        public readonly Dictionary<String, Thread> threads;

        public DirCollector(String directory)
        {
            this.directory = directory;
            end = 0;
            threads = new System.Collections.Generic.Dictionary<string, Thread>();
        }
    }

    public static class ApiModule_win
    {
        /// <summary>
        /// Both strings are marshaled as UTF-16 pointers, and the two handle structs are filled in
        /// by reference. SuppressUnmanagedCodeSecurity skips the per-call security stack walk.
        /// </summary>
        [DllImport("ApiModule_win.dll", EntryPoint = "ApiModule_getThumbnail")]
        [SuppressUnmanagedCodeSecurity]
        public static extern bool ApiModule_getThumbnail([MarshalAs(UnmanagedType.LPWStr)]string dirname, [MarshalAs(UnmanagedType.LPWStr)]string filename, uint nSize, ref HBITMAP__ res_hBmp, ref HICON__ res_hIco);
    }

    /// <summary>
    /// The StringValue texts are matched against the configuration's file type names and written as
    /// the type of each entry. None is returned when no list matches.
    /// </summary>
    public enum FileType
    {
        [StringValue("image")]
        Image = 0,
        [StringValue("video")]
        Video = 1,
        [StringValue("ms-word")]
        MsWord = 2,
        [StringValue("ms-excel")]
        MsExcel = 3,
        [StringValue("ms-powerpoint")]
        MsPowerpoint = 4,
        [StringValue("acrobat-reader")]
        AcrobatReader = 5,
        [StringValue("source")]
        Source = 6,
        [StringValue("none")]
        None = 7,
    }

    /// <summary>
    /// Passed by reference to ApiModule_getThumbnail to receive the bitmap result.
    /// </summary>
    public struct HBITMAP__
    {
        public int unused;
    }

    /// <summary>
    /// Passed by reference to ApiModule_getThumbnail to receive the icon result.
    /// </summary>
    public struct HICON__
    {
        public int unused;
    }
}
