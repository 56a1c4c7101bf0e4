/*
 * Tests of the videowall plugin and its helper process. The test points the MTXVWD_INPUTS
 * environment variable at a text file with one "WxH" line per input. It waits for a .vmfu file per
 * input with a signal in the configured inputs folder, then opens windows on inputs and checks the
 * colour-key blue on screen and the preview bitmaps. WaitUntil polls throughout because files,
 * pixels and previews change asynchronously. The configuration is built per test instance, and
 * Dispose clears the variable and releases the configuration and host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using Persistence.XSD;
using Xunit;

namespace Tests
{
    public class MatroxTests : IDisposable
    {
        private readonly MainProcessHost _host = new MainProcessHost();
        /// <summary>
        /// Built anew for each test, since xUnit makes a new instance per test; Dispose releases
        /// it.
        /// </summary>
        private readonly VideowallConfiguration _configuration = Configuration();

        /// <summary>
        /// The videowall settings of the Matrox tests: previews, input 1 named "Camera", input 4 "R&D".
        /// </summary>
        public static VideowallConfiguration Configuration()
        {
            // Input names are XML-escaped inside the fragment, so "R&amp;D" is read as the name
            // "R&D".
            return new VideowallConfiguration("<PreviewEnabled>true</PreviewEnabled><PreviewWidth>40</PreviewWidth><PreviewHeight>30</PreviewHeight>" +
                "<PreviewTimeOut>500</PreviewTimeOut><Inputs><Input id=\"1\" name=\"Camera\" /><Input id=\"4\" name=\"R&amp;D\" /></Inputs>");
        }

        /// <summary>
        /// Checks the condition every 100 ms until it holds or timeoutMs runs out, 20000 by
        /// default; an exception counts as not yet. The final call outside the try turns a timeout
        /// into an assertion failure, or lets its exception propagate.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                try
                {
                    if (condition()) return;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Waits until the module has a preview for the source, decodes the bytes as a bitmap and
        /// returns its centre pixel.
        /// </summary>
        public static Color PreviewColor(Interfaces.IVisualizatorModule module, string id)
        {
            byte[] preview = null;
            WaitUntil(() => (preview = module.GetCustomSourcePreview(id)) != null);
            using (var bitmap = new Bitmap(new MemoryStream(preview)))
                return bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        }

        /// <summary>
        /// Unlike ImageTests.Source, the first name/value pair goes to meta-info rather than to the
        /// work parameters. URL and download path stay null.
        /// </summary>
        public static sourceType Source(string id, string type, string metaName, string metaValue, params string[] workParameters)
        {
            var source = ImageTests.Source(id, type, null, null, workParameters);
            source.metainfo.parameter.Add(new parameterType { name = metaName, Value = metaValue });
            return source;
        }

        [Fact]
        public void MatroxPluginShowsInputsThroughItsHelperProcess()
        {
            // The driver stand-in: input 1 is 200x200, input 2 400x100, input 3 has no signal, input 4 is 320x240.
            var signals = Path.GetTempFileName();
            // Line n gives the size of input n, and "0x0" means no signal, so input 3 gets no
            // file.
            File.WriteAllText(signals, "200x200\n400x100\n0x0\n320x240\n");
            Environment.SetEnvironmentVariable("MTXVWD_INPUTS", signals);
            // The inputs folder comes from the configuration built for this test.
            var inputs = _configuration.Inputs;
            var plugin = new Matrox.ImagePlugin();
            var module = plugin.VisualizatorModule;
            var shownIds = new List<string>();
            var closed = new ManualResetEvent(false);
            module.SourceShownEvent += (sender, e) => shownIds.Add(e.SourceId);
            module.SourceClosedEvent += (sender, e) => closed.Set();

            // Inputs 1 and 4 are named by the configuration.
            WaitUntil(() => File.Exists(Path.Combine(inputs, "Camera.vmfu")) && File.Exists(Path.Combine(inputs, "Input 2.vmfu")) && File.Exists(Path.Combine(inputs, "R&D.vmfu")));
            var file = File.ReadAllText(Path.Combine(inputs, "Input 2.vmfu"));
            Assert.Contains("<parameter name='inputID'>2</parameter>", file);
            Assert.Contains("<parameter name='media-size'>400x100</parameter>", file);
            Assert.False(File.Exists(Path.Combine(inputs, "Input 3.vmfu")));
            // The displayname attribute holds the raw name once the XML is read.
            Assert.Equal("R&D", XDocument.Load(Path.Combine(inputs, "R&D.vmfu")).Root.Attribute("displayname").Value);

            // The source meta keeps both input ids through its data contract.
            var meta = plugin.SourceCreator.CreateSource(Source("mx0", "videowall", "inputID", "2", "inputID", "1"));
            var serializer = new DataContractSerializer(meta.GetType());
            var stream = new MemoryStream();
            serializer.WriteObject(stream, meta);
            stream.Position = 0;
            // A DataContractSerializer write and read through a memory stream. A nullable member
            // left out of the contract would come back null, so the asserted values show both are
            // carried.
            var copy = (Matrox.MatroxSourceMeta)serializer.ReadObject(stream);
            Assert.Equal(new int?[] { 1, 0 }, new[] { copy.MetaInputId, copy.InputId });

            // The stream shows in the colour key (blue); the square input keeps its aspect.
            module.ShowSource(Source("mx1", "videowall", "inputID", "1", "size", "300x200", "xy-position", "50x60", "aspect-ratio", "yes"), plugin.SourceCreator);
            Assert.Equal(new[] { "mx1" }, shownIds);
            // Input 1 is 200x200 in a 300x200 window with the aspect kept. The scale is the
            // smaller of 1.5 and 1, which is 1, so the stream spans x 50 to 250 with 50-pixel
            // bars. Offset 150 is blue and offset 20 is black.
            Assert.Equal("blue", Screen.WaitForColor(50 + 150, 60 + 100, "blue"));
            Assert.Equal("black", Screen.WaitForColor(50 + 20, 60 + 100, "black"));
            // The preview is the frame image itself, whose centre is red, not the blue key seen on
            // screen.
            Assert.Equal(Color.Red.ToArgb(), PreviewColor(module, "mx1").ToArgb());

            // Input 2, moved and resized: the wide input leaves bars above and below.
            module.SourceChange(ImageTests.Source("mx1", "videowall", null, null, "size", "400x200", "xy-position", "100x300", "inputID", "2"));
            // Input 2 is 400x100 in a 400x200 window at scale 1, so the stream spans y 50 to 150.
            // Offset 100 is blue and offset 20 falls in the top bar.
            Assert.Equal("blue", Screen.WaitForColor(100 + 200, 300 + 100, "blue"));
            Assert.Equal("black", Screen.WaitForColor(100 + 200, 300 + 20, "black"));
            // The description is polled rather than read once. The preview turning lime shows that
            // the new input is the one streamed.
            WaitUntil(() => module.GetSourceDescription("mx1").Size == new Size(400, 200) && module.GetSourceDescription("mx1").XYPosition == new Point(100, 300));
            WaitUntil(() => PreviewColor(module, "mx1").ToArgb() == Color.Lime.ToArgb());

            // Input 2 loses its signal: its file goes.
            File.WriteAllText(signals, "200x200\n0x0\n0x0\n");
            // With input 2 set to 0x0, its file is expected to be removed.
            WaitUntil(() => !File.Exists(Path.Combine(inputs, "Input 2.vmfu")));

            // An input that does not exist: the window opens without a stream.
            module.ShowSource(Source("mx2", "videowall", "inputID", "9", "size", "100x100", "xy-position", "600x60"), plugin.SourceCreator);
            Assert.Equal(new[] { "mx1", "mx2" }, shownIds);
            // Input 9 is not in the list. The window still opens and raises SourceShownEvent, but
            // no blue may appear within 3000 ms.
            Assert.NotEqual("blue", Screen.WaitForColor(650, 110, "blue", 3000));

            // Without an aspect setting the preview is the frame as it is, opaque too.
            module.ShowSource(Source("mx3", "videowall", "inputID", "1", "size", "100x100", "xy-position", "800x60"), plugin.SourceCreator);
            Assert.Equal(Color.Red.ToArgb(), PreviewColor(module, "mx3").ToArgb());

            // Resized, the window without an aspect setting is filled by its stream.
            module.SourceChange(ImageTests.Source("mx3", "videowall", null, null, "size", "200x100", "xy-position", "800x60"));
            // The stream fills the window rather than being letterboxed. With the aspect kept, the
            // 200x200 input would fit into 200x100 at scale 0.5, a 100x100 image from x 50 to 150,
            // which would leave offset 185 black.
            Assert.Equal("blue", Screen.WaitForColor(800 + 185, 60 + 50, "blue"));

            // A second window on input 1 closes: the first one's stream stays open.
            module.ShowSource(Source("mx4", "videowall", "inputID", "1", "size", "100x100", "xy-position", "1100x60"), plugin.SourceCreator);
            Assert.Equal(Color.Red.ToArgb(), PreviewColor(module, "mx4").ToArgb());
            module.CloseSource("mx4");
            Assert.NotEqual("blue", Screen.WaitForColor(1100 + 50, 60 + 50, "black"));
            // Closing mx4 has already set the event, so it is reset here; the later wait then
            // passes only on mx1's close.
            closed.Reset();
            // The pause gives the close time to take effect before mx3's preview is read. That
            // preview must still be red, because the test expects input 1's stream to stay open
            // for mx3.
            Thread.Sleep(1500);
            Assert.Equal(Color.Red.ToArgb(), PreviewColor(module, "mx3").ToArgb());

            module.CloseSource("mx1");
            Assert.True(closed.WaitOne(10000));
            // Once mx1 is closed, its area must stop showing blue.
            Assert.NotEqual("blue", Screen.WaitForColor(100 + 200, 300 + 100, "black"));
            module.CloseSource("mx2");
            module.CloseSource("mx3");
        }

        public void Dispose()
        {
            // Clearing the variable keeps it from reaching later tests in the same process.
            Environment.SetEnvironmentVariable("MTXVWD_INPUTS", null);
            _configuration.Dispose();
            _host.Dispose();
        }
    }
}
