/*
 * Loads plugin executables from the application directory into a MEF container and hands out the
 * IPlugin exports found there, looked up by the names in their export metadata. The single
 * instance is built on first use of Instance. Its constructor picks the stream-video assembly from
 * configuration flags and one video-wall assembly by probing the machine's hardware and services,
 * then composes the catalog into _plugins. GetPlugin and GetAllPlugins share one lock, and each
 * plugin object is created on the first request that reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Configuration;
using Interfaces;
using NLog;

namespace Plugins {
    public class PluginManager {
        /// <summary>
        /// volatile makes sure a thread that skips the lock in Instance sees the reference only
        /// after construction has finished.
        /// </summary>
        private static volatile PluginManager instance;
        private static object syncRoot = new Object();
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Nothing here catches errors, so if any assembly fails to load, the exception leaves the
        /// Instance getter, instance stays null and the next call to Instance tries again.
        /// </summary>
        private PluginManager() {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            var imagePath = Path.Combine(dir, "Image.exe");
            var videoPath = Path.Combine(dir, "Video.exe");
            var pdfPath = Path.Combine(dir, "PDF.exe");
            var vncPath = Path.Combine(dir, "VNC.exe");
            var excelPath = Path.Combine(dir, "ExcelPlugin.exe");
            var PowerPointPath = Path.Combine(dir, "PowerPointPlugin.exe");
            var webPath = Path.Combine(dir, "Web.exe");
            string videowallPath = null;
            var streamvideoPath = Path.Combine(dir, "StreamVideo.exe");
            if (ConfigurationManager.Instance.Configuration.Plugins.Videowall.NordeviaForceSqxVideoStream) {
                streamvideoPath = Path.Combine(dir, "NordeviaStreamVideoPlugin.exe");
            }
            // This check runs second, so when both flags are set the Matrox stream assembly
            // replaces the Nordevia one.
            if (ConfigurationManager.Instance.Configuration.Plugins.Videowall.MatroxForceIpxVideoStream) {
                streamvideoPath = Path.Combine(dir, "MatroxStreamVideoPlugin.exe");
            }
            // Probes run in this order and the first one that succeeds picks the assembly.
            // IsJupiter returns true, so Jupiter.exe is chosen whenever none of the earlier probes
            // succeeds.
            if (IsMatroxNetApi()) {
                videowallPath = Path.Combine(dir, "MatroxNetApi.exe");
            } else if (IsMatrox()) {
                videowallPath = Path.Combine(dir, "Matrox.exe");
            } else if (IsNordevia()) {
                videowallPath = Path.Combine(dir, "Nordevia.exe");
            } else if (IsYuan()) {
                videowallPath = Path.Combine(dir, "Yuan.exe");
            } else if (IsJupiter()) {
                videowallPath = Path.Combine(dir, "Jupiter.exe");
            }


            var gisPath = Path.Combine(dir, "GIS.exe");
            var applicationPath = Path.Combine(dir, "ApplicationPlugin.exe");
            var playListPath = Path.Combine(dir, "PlayList.exe");
            var ipCameraPath = Path.Combine(dir, "IpCamera.exe");
            var textPath = Path.Combine(dir, "Text.exe");

            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(new AssemblyCatalog(imagePath));
            catalog.Catalogs.Add(new AssemblyCatalog(videoPath));
            catalog.Catalogs.Add(new AssemblyCatalog(pdfPath));
            catalog.Catalogs.Add(new AssemblyCatalog(vncPath));
            catalog.Catalogs.Add(new AssemblyCatalog(excelPath));
            catalog.Catalogs.Add(new AssemblyCatalog(PowerPointPath));
            catalog.Catalogs.Add(new AssemblyCatalog(webPath));
            if (videowallPath != null) catalog.Catalogs.Add(new AssemblyCatalog(videowallPath));
            catalog.Catalogs.Add(new AssemblyCatalog(streamvideoPath));
            catalog.Catalogs.Add(new AssemblyCatalog(gisPath));
            catalog.Catalogs.Add(new AssemblyCatalog(applicationPath));
            catalog.Catalogs.Add(new AssemblyCatalog(playListPath));
            catalog.Catalogs.Add(new AssemblyCatalog(ipCameraPath));
            catalog.Catalogs.Add(new AssemblyCatalog(textPath));
            // ComposeParts must run after every catalog is added, because it fills _plugins from
            // the IPlugin exports that are in the catalog at that moment.
            _container = new CompositionContainer(catalog);
            _container.ComposeParts(this);
        }

        /// <summary>
        /// Lazy delays building each plugin until its Value is read, and MEF builds its metadata by
        /// passing the export's metadata dictionary to the PluginNamesHelper constructor.
        /// </summary>
        [ImportMany(typeof(IPlugin))] private List<Lazy<IPlugin, PluginNamesHelper>> _plugins;

        private CompositionContainer _container;

        /// <summary>
        /// Gets the plugin registered under the given name.
        /// </summary>
        public IPlugin GetPlugin(string name) {
            IPlugin plugin;
            lock (getPluginLock) {
                plugin = null;
                try {
                    // If no plugin carries the name, Find returns null and reading Value throws.
                    // That exception, like any error while building the plugin, is logged below
                    // and null is returned.
                    plugin = _plugins.Find(p => p.Metadata.Names.Any(p1 => p1 == name)).Value;
                }
                catch (Exception e) {
                    logger.ErrorException("Не удается получить плагин для типа " + name, e);
                }
                return plugin;
            }
        }

        /// <summary>
        /// Gets all instances of plugin
        /// </summary>
        public IList<IPlugin> GetAllPlugins() {
            IList<IPlugin> list;
            lock (getPluginLock) {
                // Reading Value for every entry builds all plugins at once. Unlike GetPlugin, this
                // method lets an exception from any of them reach the caller.
                list = _plugins.Select(p => p.Value).ToList();
            }
            return list;
        }

        public static PluginManager Instance {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        // The second null check stops a thread that waited on the lock from
                        // building a second instance.
                        if (instance == null) instance = new PluginManager();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Turns the "Name" metadata into a list; for example, two attributes named "a" and "b"
        /// give Names {"a", "b"}, so GetPlugin("b") matches.
        /// </summary>
        private class PluginNamesHelper {
            public List<string> Names { get; private set; }

            public PluginNamesHelper(IDictionary<string, object> aDictionary) {
                Names = new List<string>();

                // When "Name" is missing or is not a string array, Names stays empty and GetPlugin
                // can never find that plugin.
                if (aDictionary.ContainsKey("Name") && aDictionary["Name"] is string[])
                    Names.AddRange(aDictionary["Name"] as string[]);
            }
        }
        /// <summary>
        /// Instance-level lock shared by GetPlugin and GetAllPlugins, so plugins are looked up and
        /// built one call at a time.
        /// </summary>
        object getPluginLock = new Object();
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);
        private static bool IsMatrox() {
            // LoadLibrary returns a non-zero handle only if the DLL can be found and loaded. The
            // handle is freed at once because the load serves only as a presence test.
            var hDll = LoadLibrary("mtxvwd.dll");
            if (!hDll.Equals(IntPtr.Zero)) {
                try {
                    // Free the library
                    FreeLibrary(hDll);
                } catch {
                }
                return true;
            }
            return false;
        }
        private static bool IsMatroxNetApi() {
            System.Net.Sockets.TcpClient client = null;
            try {
                // With MATROX_NETAPI_PORT unset, the probe connects to local port 23. A refused
                // connection raises SocketException and gives false.
                client = new System.Net.Sockets.TcpClient("127.0.0.1", int.Parse(Environment.GetEnvironmentVariable("MATROX_NETAPI_PORT") ?? "23"));
                return true;
            }
            catch (System.Net.Sockets.SocketException) {
                return false;
            }
            finally {
                if (client != null) {
                    client.Close();
                }
            }
        }
        private static bool IsNordevia() {
            IntPtr hDevice = IntPtr.Zero;
            try {
                // A return code of 0 means the device loaded. Any exception, as well as a non-zero
                // code, gives false.
                var error = Nordevia.RGBEasy.RGB.Load(out hDevice);
                if (error == 0)
                    return true;
            } catch {

            }
            return false;
        }
        private static bool IsJupiter() {
            // Returns true, making Jupiter the fallback video-wall assembly.
            return true;
        }
        private static bool IsYuan() {
            try {
                uint dwVideoCaptureDeviceNumber = 0, dwVideoCaptureFilterNumber = 0, dwVideoCrossbarNumber = 0;
                uint dwVideoCompressorNumber = 0, dwVideoRendererNumber = 0, dwAudioCaptureDeviceNumber = 0;
                uint dwAudioCompressorNumber = 0, dwAudioRendererNumber = 0, dwDeviceReferenceClockNumber = 0;
                QCAP.NET.EXPORTS.QCAP_DEVICE_ENUMERATION(
                    ref dwVideoCaptureDeviceNumber, ref dwVideoCaptureFilterNumber,
                    ref dwVideoCrossbarNumber, ref dwVideoCompressorNumber,
                    ref dwVideoRendererNumber, ref dwAudioCaptureDeviceNumber,
                    ref dwAudioCompressorNumber, ref dwAudioRendererNumber,
                    ref dwDeviceReferenceClockNumber, null
                );
                // The enumeration fills these counters by reference; only a non-zero count of
                // video capture filters counts as Yuan hardware, and any exception gives false.
                return dwVideoCaptureFilterNumber != 0;
            } catch (Exception){
            }
            return false;
        }
    }
}
