using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Interfaces;
using Persistence.XSD;
using Persistence.XSD.Command;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The VLC plugins, each through its own module and exe, with clips made by Debian's ffmpeg.
    /// </summary>
    public class VideoTests : IDisposable
    {
        private static readonly string Grey = System.Drawing.Color.FromArgb(128, 128, 128).ToString();
        private readonly MainProcessHost _host = new MainProcessHost();
        private readonly List<Action> _close = new List<Action>();
        /// <summary>
        /// A 160x120 clip, left half of one colour and right half of another.
        /// </summary>
        public static string Clip(string left, string right, int seconds, string extension = "avi")
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension);
            Process.Start(new ProcessStartInfo("ffmpeg", "-v error -f lavfi -i color=c=" + left + ":s=160x120:r=10:d=" + seconds +
                ",drawbox=x=80:w=80:h=120:c=" + right + ":t=fill -c:v mpeg4 " + path) { UseShellExecute = false }).WaitForExit();
            return path;
        }

        private static sourceType Local(string id, string type, string file, params string[] workParameters)
        {
            var url = "http://localhost/C" + file;
            return ImageTests.Source(id, type, url, HTTPTools.HTTPTools.UrlToFilepath(new Uri(url)), workParameters);
        }

        private static string Parameter(commandType command, string name)
        {
            var parameter = command.source.metainfo.parameter.Concat(command.source.workparameters).FirstOrDefault(p => p.name == name);
            return parameter == null ? null : parameter.Value;
        }

        private IVisualizatorModule Show(IPlugin plugin, sourceType source)
        {
            plugin.VisualizatorModule.ShowSource(source, plugin.SourceCreator);
            _close.Add(() => plugin.VisualizatorModule.CloseSource(source.id));
            return plugin.VisualizatorModule;
        }

        /// <summary>
        /// Waits for the colour and checks that it stays, as a first frame can come before the
        /// region or shape is applied, and the picture can go black for a moment while it is
        /// applied: a colour that goes within 400 ms is waited for again, for up to 15 seconds.
        /// </summary>
        private static string Steady(int x, int y, string colour)
        {
            var end = DateTime.Now.AddSeconds(15);
            string seen;
            do
            {
                Screen.WaitForColor(x, y, colour);
                Thread.Sleep(400);
                seen = Screen.WaitForColor(x, y, colour, 0);
            }
            while (seen != colour && DateTime.Now < end);
            return seen;
        }

        private commandType Report(string id, string name)
        {
            return _host.WaitForCommand(c => c.source.id == id && Parameter(c, name) != null);
        }

        [Fact]
        public void VideoPlaysTheRegionReportsAndShowsThePlaceholderAtTheEnd()
        {
            // From 40,0 to the far corner 120,120: red on the left half, blue on the right,
            // stretched over the 200x100 window at 50,60.
            var module = Show(new Video.VideoPlugin(), Local("v1", "video", Clip("red", "blue", 6), "size", "200x100", "xy-position", "50x60",
                "rgb-xy-position", "40x0", "rgb-size", "120x120", "aspect-ratio", "no", "autostart", "true"));
            var report = Report("v1", "duration");
            Assert.Equal("6", Parameter(report, "duration"));
            Assert.Equal("160x120", Parameter(report, "media-size"));
            Assert.Equal("red", Steady(50 + 84, 60 + 50, "red"));
            Assert.Equal("blue", Steady(50 + 180, 60 + 50, "blue"));

            // Keeping the aspect letterboxes the region; then the red half alone.
            module.SourceChange(ImageTests.Source("v1", "video", null, null, "aspect-ratio", "yes"));
            Assert.Equal("black", Steady(50 + 20, 60 + 50, "black"));
            Assert.Equal("blue", Steady(50 + 116, 60 + 50, "blue"));
            module.SourceChange(ImageTests.Source("v1", "video", null, null, "rgb-xy-position", "0x0", "rgb-size", "80x120"));
            Assert.Equal("red", Steady(50 + 116, 60 + 50, "red"));
            Assert.NotNull(Report("v1", "current-play-position"));

            // At the end the placeholder shows until the clip is started again.
            Assert.Equal(Grey, Screen.WaitForColor(50 + 100, 60 + 50, Grey));
            module.SourceChange(ImageTests.Source("v1", "video", null, null, "state", "start"));
            Assert.Equal("red", Screen.WaitForColor(50 + 95, 60 + 50, "red"));
        }

        [Fact]
        public void VideoShowsTheErrorPictureForAMissingFile()
        {
            Show(new Video.VideoPlugin(), Local("v2", "video", "/tmp/missing.avi", "size", "240x120", "xy-position", "50x60", "autostart", "true"));
            Assert.Equal("red", Screen.WaitForColor(50 + 120, 60 + 60, "red"));
        }

        [Fact]
        public void PlayListPlaysInOrderMovesOnRequestAndStopsAtTheEnd()
        {
            var source = ImageTests.Source("p1", "playlist", null, null, "size", "200x100", "xy-position", "50x60", "aspect-ratio", "no", "autostart", "true");
            source.metainfo.playlistfilesstring = "http://localhost/C" + Clip("red", "red", 2) + "|http://localhost/C" + Clip("lime", "lime", 2);
            var module = Show(new PlayList.VideoPlugin(), source);
            Assert.Equal("red", Steady(50 + 20, 60 + 50, "red"));
            Assert.Equal("2", Parameter(Report("p1", "duration"), "duration"));

            module.SourceChange(ImageTests.Source("p1", "playlist", null, null, "go-to-next", "true"));
            Assert.Equal("green", Steady(50 + 20, 60 + 50, "green"));
            module.SourceChange(ImageTests.Source("p1", "playlist", null, null, "go-prev", "true"));
            Assert.Equal("red", Steady(50 + 20, 60 + 50, "red"));

            // The first file runs out into the second, and the second into the placeholder.
            Assert.Equal("green", Steady(50 + 20, 60 + 50, "green"));
            Assert.Equal(Grey, Screen.WaitForColor(50 + 100, 60 + 50, Grey));
        }

        [Fact]
        public void PlayListOfMoreThan64ItemsPlaysAndOneWhoseItemsAllFailLeavesLoading()
        {
            // More than 64 items, each waited for.
            var clip = Clip("red", "red", 10);
            var copies = Enumerable.Range(0, 65).Select(i => "http://localhost/C" + clip + "." + i + ".avi").ToArray();
            foreach (var copy in copies) File.Copy(clip, copy.Substring("http://localhost/C".Length));
            var source = ImageTests.Source("p2", "playlist", null, null, "size", "200x100", "xy-position", "50x60", "autostart", "true");
            source.metainfo.playlistfilesstring = string.Join("|", copies);
            Show(new PlayList.VideoPlugin(), source);
            Assert.Equal("red", Steady(50 + 100, 60 + 50, "red"));

            // The download of the only item fails: the progress bar (white, 90 from the top) goes.
            source = ImageTests.Source("p3", "playlist", null, null, "size", "240x240", "xy-position", "300x60", "autostart", "true");
            source.metainfo.playlistfilesstring = "http://127.0.0.1:" + ImageTests.FreePort() + "/clips.zip/missing.avi";
            Show(new PlayList.VideoPlugin(), source);
            Thread.Sleep(2000);
            Assert.Equal("black", Screen.WaitForColor(300 + 60, 60 + 105, "black", 0));
        }

        [Fact]
        public void IpCameraPlaysALiveStreamOnceItIsServed()
        {
            PlaysALiveStreamOnceItIsServed(new IpCamera.IpCameraPlugin(), "ip-camera", "c1");
        }

        [Fact]
        public void StreamVideoPlaysALiveStreamOnceItIsServed()
        {
            PlaysALiveStreamOnceItIsServed(new StreamVideo.StreamVideoPlugin(), "stream-video", "s1");
        }

        /// <summary>
        /// Until the stream is served the player fails and is rebuilt under the error picture; then
        /// the region from 60,0 to the far corner 140,120 shows, a quarter red and the rest blue,
        /// letterboxed, and the picture size is reported.
        /// </summary>
        private void PlaysALiveStreamOnceItIsServed(IPlugin plugin, string type, string id)
        {
            var clip = File.ReadAllBytes(Clip("red", "blue", 3, "ts"));
            var url = "http://127.0.0.1:" + ImageTests.FreePort() + "/live.ts";
            Show(plugin, ImageTests.Source(id, type, url, null, "size", "240x120", "xy-position", "50x60",
                "rgb-xy-position", "60x0", "rgb-size", "140x120"));
            Assert.Equal("red", Screen.WaitForColor(50 + 120, 60 + 60, "red"));

            var server = ImageTests.Serve(url.Replace("live.ts", ""), request => clip);
            try
            {
                Assert.Equal("blue", Steady(50 + 120, 60 + 60, "blue"));
                Assert.Equal("red", Steady(50 + 95, 60 + 60, "red"));
                Assert.Equal("black", Steady(50 + 20, 60 + 60, "black"));
                Assert.Equal("160x120", Parameter(Report(id, "media-size"), "media-size"));
            }
            finally
            {
                server.Close();
            }
        }

        /// <summary>
        /// The region, a quarter red and the rest blue, is letterboxed until the aspect is turned
        /// off; then it fills the 240x120 window.
        /// </summary>
        [Fact]
        public void LiveStreamsStretchTheRegionWithoutAspect()
        {
            var clip = File.ReadAllBytes(Clip("red", "blue", 20, "ts"));
            var url = "http://127.0.0.1:" + ImageTests.FreePort() + "/live.ts";
            var server = ImageTests.Serve(url.Replace("live.ts", ""), request => clip);
            try
            {
                var plugins = new IPlugin[] { new IpCamera.IpCameraPlugin(), new StreamVideo.StreamVideoPlugin() };
                var types = new[] { "ip-camera", "stream-video" };
                for (var i = 0; i < 2; i++)
                {
                    var module = Show(plugins[i], ImageTests.Source("a" + i, types[i], url, null, "size", "240x120", "xy-position", "50x" + (60 + 200 * i),
                        "rgb-xy-position", "60x0", "rgb-size", "140x120"));
                    Assert.Equal("red", Steady(50 + 95, 60 + 200 * i + 60, "red"));
                    Assert.Equal("black", Steady(50 + 20, 60 + 200 * i + 60, "black"));
                    module.SourceChange(ImageTests.Source("a" + i, types[i], null, null, "aspect-ratio", "no"));
                    Assert.Equal("red", Steady(50 + 20, 60 + 200 * i + 60, "red"));
                    Assert.Equal("blue", Steady(50 + 120, 60 + 200 * i + 60, "blue"));
                }
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void PlayListAspectTellsAPictureNarrowerThanTheTarget()
        {
            var calculate = typeof(PlayList.VideoPlugin).Assembly.GetType("PlayList.UI.VLCImpl.VLCAspect").GetMethod("Calculate");
            var size = (System.Drawing.Size)calculate.Invoke(null, new object[] { new System.Drawing.Size(640, 480), new System.Drawing.Size(1920, 1080) });
            Assert.NotEqual(new System.Drawing.Size(640, 480), size);
            Assert.Equal(4.0 / 3, (double)size.Width / size.Height, 3);
            Assert.Equal(new System.Drawing.Size(1280, 720), calculate.Invoke(null, new object[] { new System.Drawing.Size(1280, 720), new System.Drawing.Size(1920, 1080) }));
        }

        [Fact]
        public void CreatorsReadStatesFlagsAndRanges()
        {
            var video = (Video.VideoSourceMeta)new Video.VideoPlugin().SourceCreator.CreateSource(ImageTests.Source("v", "video", null, null,
                "state", "", "autostart", " TRUE ", "loop", "yes", "play-range", "10x60", "current-play-position", "7"));
            Assert.Equal(Video.VideoSourceMeta.StateType.initial, video.State);
            Assert.Equal(true, video.AutoStart);
            Assert.Equal(false, video.Loop);
            Assert.Equal(new[] { 10, 60 }, new[] { video.PlayRange.Start, video.PlayRange.Stop });
            Assert.Equal(7, video.CurretPlayPosition);
            // A state is named exactly, or not taken.
            Assert.Null(((Video.VideoSourceMeta)new Video.VideoPlugin().SourceCreator.CreateSource(ImageTests.Source("v", "video", null, null,
                "state", "Start"))).State);

            var playlist = (PlayList.PlaylistSourceMeta)new PlayList.VideoPlugin().SourceCreator.CreateSource(ImageTests.Source("p", "playlist", null, null,
                "go-to-next", "True", "state", "stop"));
            Assert.True(playlist.GoNext);
            Assert.False(playlist.GoPrevious);
            Assert.Equal(PlayList.PlaylistSourceMeta.StateType.stop, playlist.State);

            // A live stream starts unless autostart says otherwise.
            Assert.Null(((IpCamera.IpCameraSourceMeta)new IpCamera.IpCameraPlugin().SourceCreator.CreateSource(ImageTests.Source("c", "ip-camera", null, null))).AutoStart);
            Assert.Equal(false, ((StreamVideo.StreamVideoSourceMeta)new StreamVideo.StreamVideoPlugin().SourceCreator.CreateSource(ImageTests.Source("s", "stream-video", null, null,
                "autostart", "no"))).AutoStart);
        }

        /// <summary>
        /// Closes what the test showed, also after a failure, so that no window covers the next.
        /// </summary>
        public void Dispose()
        {
            foreach (var close in _close)
            {
                try
                {
                    close();
                }
                catch (Exception)
                {
                }
            }
            _host.Dispose();
        }
    }
}
