/*
 * Sets VlcContext's static library paths and libVLC startup options from the application's video
 * plugin configuration, and Close releases them through VlcContext.CloseAll.
 */
using System;
using Vlc.DotNet.Core;
namespace VLCLib {
    public static class VLCInterop {
        public static void Init() {
            var config = Configuration.ConfigurationManager.Instance.Configuration;
            // This variable is set only for a 32-bit process under WOW64 on 64-bit Windows, so
            // such a process uses the Program Files (x86) VLC install, while other processes use
            // Program Files.
            var isWow64 = !String.IsNullOrEmpty(
                Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"));
            if (!isWow64) {
                VlcContext.LibVlcDllsPath = @"C:\Program Files\VideoLAN\VLC\";
                VlcContext.LibVlcPluginsPath = @"C:\Program Files\VideoLAN\VLC\plugins\";
            } else {
                VlcContext.LibVlcDllsPath = @"C:\Program Files (x86)\VideoLAN\VLC\";
                VlcContext.LibVlcPluginsPath = @"C:\Program Files (x86)\VideoLAN\VLC\plugins\";
            }
            // When KeepVLCSettings is true, libVLC reads the user's own VLC configuration and none
            // of the option overrides in the else branch are added.
            if (config.Plugins.Video.KeepVLCSettings) {
                VlcContext.StartupOptions.IgnoreConfig = false;
            } else {
                VlcContext.StartupOptions.IgnoreConfig = true;
                if (config.Plugins.Video.GDIMode) {
                    VlcContext.StartupOptions.AddOption("--vout=wingdi");
                }

                VlcContext.StartupOptions.AddOption(config.Plugins.Video.Overlay ? "--overlay" : "--no-overlay");
                VlcContext.StartupOptions.AddOption("--ffmpeg-skiploopfilter=4");
                VlcContext.StartupOptions.AddOption("--ffmpeg-hurry-up");
                VlcContext.StartupOptions.AddOption("--ffmpeg-fast");
            }

            // These lines run whichever branch was taken, so the video title is suppressed and
            // logging stays off in every case.
            VlcContext.StartupOptions.AddOption("--no-video-title");
            VlcContext.StartupOptions.LogOptions.LogInFile = false;
            VlcContext.StartupOptions.LogOptions.ShowLoggerConsole = false;
        }

        public static void Close() {
            VlcContext.CloseAll();
        }
    }
}
