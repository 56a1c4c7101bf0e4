// Stand-in for Vlc.DotNet 1.x (Vlc.DotNet.Core and Vlc.DotNet.Forms) with only the members the VLC
// plugins call. The work is handed to Debian's libvlc (libvlc.so.5), which draws into the control's
// X window; its events reach the handlers on the control's UI thread.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Vlc.DotNet.Core;
using Vlc.DotNet.Core.Interops.Signatures.LibVlc.MediaListPlayer;
using Vlc.DotNet.Core.Medias;

namespace Vlc.DotNet.Core
{
    public delegate void VlcEventHandler<TSender, TArgs>(TSender sender, VlcEventArgs<TArgs> e);

    public class VlcEventArgs<TData> : EventArgs
    {
    }

    public class VlcLogOptions
    {
        public bool LogInFile { get; set; }
        public bool ShowLoggerConsole { get; set; }
    }

    public class VlcStartupOptions
    {
        internal readonly List<string> Options = new List<string>();
        public bool IgnoreConfig { get; set; }
        public VlcLogOptions LogOptions { get; } = new VlcLogOptions();

        public void AddOption(string option)
        {
            Options.Add(option);
        }
    }

    /// <summary>
    /// The one engine of the process, started with the collected options when the first player
    /// needs it. The Windows install paths are kept only: Debian's libvlc finds its own plugins.
    /// </summary>
    public static class VlcContext
    {
        private static IntPtr _instance;

        public static string LibVlcDllsPath { get; set; }
        public static string LibVlcPluginsPath { get; set; }
        public static VlcStartupOptions StartupOptions { get; } = new VlcStartupOptions();

        internal static IntPtr Instance
        {
            get
            {
                if (_instance != IntPtr.Zero) return _instance;
                // The Windows GDI output does not exist here; libvlc picks an X11 output instead.
                var args = StartupOptions.Options.FindAll(o => o != "--vout=wingdi");
                if (StartupOptions.IgnoreConfig) args.Add("--ignore-config");
                if (StartupOptions.LogOptions.LogInFile) args.Add("--file-logging");
                args.Add(StartupOptions.LogOptions.ShowLoggerConsole ? "--extraintf=logger" : "--quiet");
                return _instance = LibVlc.libvlc_new(args.Count, args.ToArray());
            }
        }

        public static void CloseAll()
        {
            if (_instance != IntPtr.Zero) LibVlc.libvlc_release(_instance);
            _instance = IntPtr.Zero;
        }
    }

    internal static class LibVlc
    {
        private const string Lib = "libvlc.so.5";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void Callback(IntPtr vlcEvent, IntPtr data);

        [DllImport(Lib)] internal static extern IntPtr libvlc_new(int argc, string[] argv);
        [DllImport(Lib)] internal static extern void libvlc_release(IntPtr instance);
        [DllImport(Lib)] internal static extern IntPtr libvlc_media_new_path(IntPtr instance, string path);
        [DllImport(Lib)] internal static extern IntPtr libvlc_media_new_location(IntPtr instance, string mrl);
        [DllImport(Lib)] internal static extern void libvlc_media_add_option(IntPtr media, string option);
        [DllImport(Lib)] internal static extern void libvlc_media_release(IntPtr media);
        [DllImport(Lib)] internal static extern IntPtr libvlc_media_player_new(IntPtr instance);
        [DllImport(Lib)] internal static extern void libvlc_media_player_release(IntPtr player);
        [DllImport(Lib)] internal static extern void libvlc_media_player_set_media(IntPtr player, IntPtr media);
        [DllImport(Lib)] internal static extern void libvlc_media_player_set_xwindow(IntPtr player, uint drawable);
        [DllImport(Lib)] internal static extern int libvlc_media_player_play(IntPtr player);
        [DllImport(Lib)] internal static extern void libvlc_media_player_set_pause(IntPtr player, int pause);
        [DllImport(Lib)] internal static extern void libvlc_media_player_stop(IntPtr player);
        [DllImport(Lib)] internal static extern long libvlc_media_player_get_length(IntPtr player);
        [DllImport(Lib)] internal static extern long libvlc_media_player_get_time(IntPtr player);
        [DllImport(Lib)] internal static extern void libvlc_media_player_set_time(IntPtr player, long time);
        [DllImport(Lib)] internal static extern int libvlc_video_get_size(IntPtr player, uint num, out uint width, out uint height);
        [DllImport(Lib)] internal static extern void libvlc_video_set_crop_geometry(IntPtr player, string geometry);
        [DllImport(Lib)] internal static extern void libvlc_video_set_aspect_ratio(IntPtr player, string aspect);
        [DllImport(Lib)] internal static extern IntPtr libvlc_media_player_event_manager(IntPtr player);
        [DllImport(Lib)] internal static extern int libvlc_event_attach(IntPtr manager, int type, Callback callback, IntPtr data);
    }
}

namespace Vlc.DotNet.Core.Medias
{
    public abstract class MediaBase
    {
        private readonly List<string> _options = new List<string>();

        public void AddOption(string option)
        {
            _options.Add(option);
        }

        protected abstract IntPtr Open(IntPtr instance);

        internal IntPtr Create(IntPtr instance)
        {
            var media = Open(instance);
            foreach (var option in _options) LibVlc.libvlc_media_add_option(media, option);
            return media;
        }
    }

    public class PathMedia : MediaBase
    {
        public PathMedia(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// The plugins hand over Windows paths; here the file is found with '/' separators.
        /// </summary>
        protected override IntPtr Open(IntPtr instance)
        {
            return LibVlc.libvlc_media_new_path(instance, Path.Replace('\\', '/'));
        }
    }

    public class LocationMedia : MediaBase
    {
        private readonly string _location;

        public LocationMedia(string location)
        {
            _location = location;
        }

        protected override IntPtr Open(IntPtr instance)
        {
            return LibVlc.libvlc_media_new_location(instance, _location);
        }
    }
}

namespace Vlc.DotNet.Core.Interops.Signatures.LibVlc.MediaListPlayer
{
    public enum PlaybackModes
    {
        Default,
        Loop,
        Repeat
    }
}

namespace Vlc.DotNet.Forms
{
    public class VlcVideoProperties
    {
        private readonly VlcControl _control;

        internal VlcVideoProperties(VlcControl control)
        {
            _control = control;
        }

        /// <summary>
        /// The size of the first video track; empty while it is not known.
        /// </summary>
        public Size Size
        {
            get
            {
                uint width, height;
                return LibVlc.libvlc_video_get_size(_control.Player, 0, out width, out height) == 0
                    ? new Size((int)width, (int)height) : Size.Empty;
            }
        }

        /// <summary>
        /// "W:H" shows the whole picture at that shape; empty keeps the picture's own.
        /// </summary>
        public string AspectRatio
        {
            set
            {
                _control.AspectRatio = value;
                LibVlc.libvlc_video_set_aspect_ratio(_control.Player, value);
            }
        }
    }

    /// <summary>
    /// A player drawing into this control's window. At the end of the media the player stops, so
    /// Play starts it again from the beginning; Loop and Repeat do that at once.
    /// </summary>
    public class VlcControl : Control
    {
        private const int PlayingEvent = 0x104, EndReachedEvent = 0x109, ErrorEvent = 0x10a, TimeChangedEvent = 0x10b, VoutEvent = 0x112;

        private IntPtr _player;
        private MediaBase _media;
        private bool _playingPending;
        private string _cropGeometry;
        internal string AspectRatio;
        private readonly LibVlc.Callback _callback;

        public VlcControl()
        {
            BackColor = Color.Black;
            VideoProperties = new VlcVideoProperties(this);
            _callback = OnVlcEvent;
        }

        public event VlcEventHandler<VlcControl, EventArgs> Playing;
        public event VlcEventHandler<VlcControl, EventArgs> EndReached;
        public event VlcEventHandler<VlcControl, EventArgs> EncounteredError;

        public VlcVideoProperties VideoProperties { get; private set; }
        public PlaybackModes PlaybackMode { get; set; }

        internal IntPtr Player
        {
            get
            {
                if (_player != IntPtr.Zero) return _player;
                _player = LibVlc.libvlc_media_player_new(VlcContext.Instance);
                var manager = LibVlc.libvlc_media_player_event_manager(_player);
                foreach (var type in new[] { PlayingEvent, EndReachedEvent, ErrorEvent, TimeChangedEvent, VoutEvent })
                    LibVlc.libvlc_event_attach(manager, type, _callback, IntPtr.Zero);
                return _player;
            }
        }

        public MediaBase Media
        {
            get { return _media; }
            set
            {
                _media = value;
                var media = value == null ? IntPtr.Zero : value.Create(VlcContext.Instance);
                LibVlc.libvlc_media_player_set_media(Player, media);
                if (media != IntPtr.Zero) LibVlc.libvlc_media_release(media);
            }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromMilliseconds(LibVlc.libvlc_media_player_get_length(Player)); }
        }

        public TimeSpan Time
        {
            get { return TimeSpan.FromMilliseconds(LibVlc.libvlc_media_player_get_time(Player)); }
            set { LibVlc.libvlc_media_player_set_time(Player, (long)value.TotalMilliseconds); }
        }

        /// <summary>
        /// "WxH+X+Y"; a region without width or height, or not of that form, leaves the picture
        /// whole. libvlc 3.0 reads the two numbers before the offsets as the region's right and
        /// bottom edges.
        /// </summary>
        public void SetCropGeometry(string geometry)
        {
            var match = Regex.Match(geometry, @"^(\d+)x(\d+)\+(\d+)\+(\d+)$");
            if (!match.Success) return;
            var n = new int[4];
            for (var i = 0; i < 4; i++) n[i] = int.Parse(match.Groups[i + 1].Value);
            if (n[0] == 0 || n[1] == 0) return;
            _cropGeometry = (n[2] + n[0]) + "x" + (n[3] + n[1]) + "+" + n[2] + "+" + n[3];
            LibVlc.libvlc_video_set_crop_geometry(Player, _cropGeometry);
        }

        public void Play()
        {
            LibVlc.libvlc_media_player_set_xwindow(Player, (uint)Handle.ToInt64());
            LibVlc.libvlc_media_player_play(Player);
        }

        public void Pause()
        {
            LibVlc.libvlc_media_player_set_pause(Player, 1);
        }

        public void Stop()
        {
            LibVlc.libvlc_media_player_stop(Player);
        }

        /// <summary>
        /// Runs on a libvlc thread, where calling libvlc again would deadlock: the event is posted
        /// to the UI thread.
        /// </summary>
        private void OnVlcEvent(IntPtr vlcEvent, IntPtr data)
        {
            var type = Marshal.ReadInt32(vlcEvent);
            if (type == TimeChangedEvent && !_playingPending) return;
            try
            {
                BeginInvoke(new Action(() => Raise(type)));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void Raise(int type)
        {
            if (IsDisposed) return;
            // A new video output may miss the region and shape set just before it.
            if (type == VoutEvent && _cropGeometry != null) LibVlc.libvlc_video_set_crop_geometry(_player, _cropGeometry);
            if (type == VoutEvent && AspectRatio != null) LibVlc.libvlc_video_set_aspect_ratio(_player, AspectRatio);
            // A stream may play before its picture size is known: Playing then waits for a time
            // change that finds it, so that handlers can read the size.
            if (type == TimeChangedEvent && _playingPending) type = PlayingEvent;
            if (type == PlayingEvent) _playingPending = VideoProperties.Size.IsEmpty;
            var args = new VlcEventArgs<EventArgs>();
            if (type == PlayingEvent && !_playingPending && Playing != null) Playing(this, args);
            if (type == ErrorEvent && EncounteredError != null) EncounteredError(this, args);
            if (type != EndReachedEvent) return;
            Stop();
            if (PlaybackMode != PlaybackModes.Default) Play();
            if (EndReached != null) EndReached(this, args);
        }

        protected override void Dispose(bool disposing)
        {
            if (_player != IntPtr.Zero)
            {
                LibVlc.libvlc_media_player_stop(_player);
                LibVlc.libvlc_media_player_release(_player);
                _player = IntPtr.Zero;
            }
            base.Dispose(disposing);
        }
    }
}
