/*
 * Unit checks for the parts the plugins share: ImageSourceCreator converting between sourceType
 * XML objects and meta objects, CropController placing a picture region in a window,
 * BasePluginForm sizing its content below a header, temp file naming in ConfigurationManager, and
 * the XML form of commands. Each test builds its input by hand, often through ImageTests.Source,
 * calls one member and asserts exact values. Those expected numbers are the contract a change to
 * these classes has to keep.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Image.SourceCreation;
using Persistence.XSD;
using Persistence.XSD.Command;
using Xunit;

namespace Tests
{
    public class SourceCreatorTests
    {
        [Fact]
        public void ParsesSizesPositionsAndHeaderAndSkipsBadValues()
        {
            // Work parameters go to ImageTests.Source as name/value pairs. The values mix padded,
            // negative and malformed forms so each one shows a parse rule: " 640 x 480" and " 3 "
            // are trimmed, "10x-20" keeps its negative y, and "bad" leaves only RGBXYPosition
            // unset.
            var source = ImageTests.Source("s1", "image", "http://localhost/C/a.png", "/tmp/a.png",
                "size", " 640 x 480", "xy-position", "10x-20", "rgb-size", "100x50", "rgb-xy-position", "bad",
                "aspect-ratio", "no", "headerText", "a%20b", "showHeader", "true", "zindex", " 3 ");
            // Media size is read from the meta-info parameters, not the work parameters. A value
            // with three parts is rejected rather than cut to two, so MediaSize stays null.
            source.metainfo.parameter.Add(new parameterType { name = "media-size", Value = "800x600x1" });
            // The stored timestamp has milliseconds but the asserted DateTime has none, so the
            // conversion is expected to drop the fraction of a second.
            source.metainfo.filecontentmodifieddate = "2010-07-29 11:52:24.832";
            source.metainfo.filecontentsize = 12;

            var meta = new ImageSourceCreator().CreateSource(source);

            Assert.Equal("s1", meta.ID);
            Assert.Equal("image", meta.Type);
            Assert.Equal(new Size(640, 480), meta.Size);
            Assert.Equal(new Point(10, -20), meta.XYPosition);
            Assert.Equal(new Point(100, 50), meta.RGBSize);
            Assert.Null(meta.RGBXYPosition);
            Assert.Null(meta.MediaSize);
            Assert.Equal("no", meta.AspectRatio);
            // headerText is URL-decoded, so "%20" becomes a space.
            Assert.Equal("a b", meta.HeaderText);
            Assert.True(meta.ShowHeader);
            Assert.Equal(3, meta.Zindex);
            Assert.Equal(12, meta.FileContentSize);
            Assert.Equal(new DateTime(2010, 7, 29, 11, 52, 24), meta.FileContentModifiedDate);
            Assert.Equal("/tmp/a.png", meta.PathToDownload);
        }

        [Fact]
        public void LeavesValuesUnsetWhenTheyDoNotParse()
        {
            // "axb" has no numbers and 99999999999 does not fit an int, so both positions stay
            // null instead of throwing. "maybe" is neither true nor false, so ShowHeader stays
            // null as well.
            var source = ImageTests.Source("s2", "image", "http://localhost/C/a.png", null,
                "size", "axb", "xy-position", "99999999999x1", "showHeader", "maybe");
            // An icon parameter with the value "empty" leaves Icon null, and a header text that is
            // never given leaves HeaderText null.
            source.metainfo.parameter.Add(new parameterType { name = "icon", Value = "empty" });

            var meta = new ImageSourceCreator().CreateSource(source);

            Assert.Null(meta.Size);
            Assert.Null(meta.XYPosition);
            Assert.Null(meta.ShowHeader);
            Assert.Null(meta.HeaderText);
            Assert.Null(meta.Icon);
        }

        [Fact]
        public void WritesMediaSizeAndRgbSizeBack()
        {
            var creator = new ImageSourceCreator();
            // CreateSourceType turns the meta into XML types and CreateSource reads that result
            // back, so this test covers the write path and the read path together.
            var meta = creator.CreateInitialSourceMeta();
            meta.ID = "s3";
            meta.Type = "image";
            meta.MediaSize = new Size(200, 100);
            meta.RGBSize = new Point(150, 80);

            var source = creator.CreateSourceType(meta);
            var back = creator.CreateSource(source);

            Assert.Equal("s3", source.id);
            Assert.Equal(new Size(200, 100), back.MediaSize);
            Assert.Equal(new Point(150, 80), back.RGBSize);
            // Both values are written as meta-info parameters and none as work parameters. A Point
            // is written in the same "WxH" form the parser reads, here 150 and 80 joined by "x".
            Assert.Empty(source.workparameters);
            Assert.Equal("150x80", source.metainfo.parameter.Single(p => p.name == "rgb-size").Value);
        }
    }

    public class CropControllerTests
    {
        /// <summary>
        /// The argument order differs between the two: this helper takes the window first, while
        /// CropController.Crop takes the media size first. The region runs from position to
        /// farCorner, so its size is farCorner minus position.
        /// </summary>
        private static (Control frame, Control content) Crop(Size window, Size media, Point position, Point farCorner, bool aspect)
        {
            var frame = new Control();
            var content = new Control();
            UITools.CropController.Crop(media, window, position, farCorner, frame, content, aspect);
            return (frame, content);
        }

        [Fact]
        public void LetterboxesTheRegionAndScalesBothAxesAlike()
        {
            // A 400x200 region of an 800x400 picture in an 800x600 window: bars above and below.
            var (frame, content) = Crop(new Size(800, 600), new Size(800, 400), new Point(400, 200), new Point(800, 400), true);
            // Traced: the region is 800-400 by 400-200, which is 400x200. The scale is the smaller
            // of 800/400 and 600/200, which is 2. The frame is therefore 800x400 and sits
            // (600-400)/2 = 100 down. The whole 800x400 picture grows to 1600x800 and shifts by
            // the region start times 2, giving -800 and -400.
            Assert.Equal(new Rectangle(0, 100, 800, 400), frame.Bounds);
            Assert.Equal(new Rectangle(-800, -400, 1600, 800), content.Bounds);

            // A tall region in a wide window: bars left and right.
            (frame, content) = Crop(new Size(800, 600), new Size(200, 300), new Point(0, 0), new Point(200, 300), true);
            // The region is 200x300, and the scale is the smaller of 800/200 and 600/300, which is
            // 2. That gives a 400x600 frame centred at (800-400)/2 = 200. The region starts at the
            // origin, so the content is not shifted.
            Assert.Equal(new Rectangle(200, 0, 400, 600), frame.Bounds);
            Assert.Equal(new Rectangle(0, 0, 400, 600), content.Bounds);
        }

        [Fact]
        public void WithoutAspectTheRegionFillsTheWindow()
        {
            // Each axis gets its own scale. The region is 100x100, so x grows by 8 and y by 6. The
            // picture becomes 200*8 by 100*6, which is 1600x600, shifted left by 100*8 = 800.
            var (frame, content) = Crop(new Size(800, 600), new Size(200, 100), new Point(100, 0), new Point(200, 100), false);
            Assert.Equal(new Rectangle(0, 0, 800, 600), frame.Bounds);
            Assert.Equal(new Rectangle(-800, 0, 1600, 600), content.Bounds);
        }

        [Fact]
        public void AnEmptyRegionOnlyResetsTheOffsets()
        {
            // The far corner has the same x as the position, so the region is 0 wide. The test
            // expects both controls moved back to the origin, with the content left at a new
            // Control's default size and nothing scaled.
            var (frame, content) = Crop(new Size(800, 600), new Size(200, 100), new Point(100, 50), new Point(100, 80), true);
            Assert.Equal(Point.Empty, frame.Location);
            Assert.Equal(Point.Empty, content.Location);
            Assert.Equal(new Control().Size, content.Size);
        }
    }

    public class BasePluginFormTests
    {
        [Fact]
        public void AHeaderTallerThanTheFormLeavesTheWholeFormToTheContent()
        {
            // The header is a tenth of the 1024 screen height, more than this form.
            using (var form = new Plugins.UI.BasePluginForm { Size = new Size(100, 100) })
            {
                // The header is switched on after the size is set. The test expects ControlWidth
                // and ControlHeight to follow both this switch and the later resize.
                form.ShowHeader = true;
                // In a form 100 high the header would leave nothing, so ControlHeight keeps the
                // full form height.
                Assert.Equal(new Size(100, 100), new Size(form.ControlWidth, form.ControlHeight));
                form.Size = new Size(300, 200);
                // At 200 high the header fits. A tenth of 1024 is 102 in whole pixels, which
                // leaves 200 - 102 = 98. The width is never reduced.
                Assert.Equal(new Size(300, 98), new Size(form.ControlWidth, form.ControlHeight));
            }
        }
    }

    public class ConfigurationManagerTests
    {
        [Fact]
        public void TempFilesGetNewNamesWithTheExtensionOfTheUrl()
        {
            // ConfigurationManager is a single process-wide instance, so its temp folder is shared
            // with the other tests.
            var manager = Configuration.ConfigurationManager.Instance;
            var first = manager.GeneratePathToTempFile("http://host/dir/movie.avi?x=1");
            // Asking twice for the same URL still gives two different paths; only the extension
            // comes from the URL.
            var second = manager.GeneratePathToTempFile("http://host/dir/movie.avi?x=1");

            Assert.True(Directory.Exists(manager.GetPathToTempFolder()));
            // The query "?x=1" is not taken as part of the extension.
            Assert.Equal(".avi", Path.GetExtension(first));
            Assert.StartsWith(manager.GetPathToTempFolder(), first);
            Assert.NotEqual(first, second);
            // When the URL path has no extension of its own, the ".png" at the end of the query is
            // taken instead.
            Assert.Equal(".png", Path.GetExtension(manager.GeneratePathToTempFile("http://host/get?name=a.png")));
        }
    }

    public class PersistenceTests
    {
        [Fact]
        public void ACommandSurvivesTheXmlRoundTrip()
        {
            // A command with a nested source, its own work parameters and a drawn line, so every
            // level of the schema types is written and read back.
            var command = new commandType
            {
                name = "SourcesAdd",
                displayid = 2,
                sources = new[] { ImageTests.Source("a", "image", "http://localhost/C/a.png", null, "size", "10x20") },
                workparameters = new System.Collections.Generic.List<parameterType> { new parameterType { name = "png", Value = "x" } },
                line = new[] { new lineType { tool = "marker", thickness = 3, color = "#FF0000", point = new[] { new lineTypePoint { x = 1, y = 2 } } } }
            };

            var xml = XMLTools.Serialization.SerializeToString(command, true);
            commandType back;
            XMLTools.Serialization.DeserializeFromString(xml, out back);

            // The text starts directly with the command element, with no declaration before it.
            // Member names map to hyphenated XML names such as display-id, meta-info, content-url
            // and work-parameters.
            Assert.StartsWith("<command ", xml);
            Assert.Contains("name=\"SourcesAdd\" display-id=\"2\"", xml);
            Assert.Contains("<meta-info content-url=\"http://localhost/C/a.png\"", xml);
            // The source's work parameters are written inside its own element, separate from the
            // command's list. After deserializing, both lists come back in order and are read by
            // index.
            Assert.Contains("<work-parameters><parameter name=\"size\">10x20</parameter></work-parameters>", xml);
            Assert.Equal(2, back.displayid);
            Assert.Equal("10x20", back.sources[0].workparameters[0].Value);
            Assert.Equal("http://localhost/C/a.png", back.sources[0].metainfo.contenturl);
            Assert.Equal("x", back.workparameters[0].Value);
            Assert.Equal(2, back.line[0].point[0].y);
            Assert.Equal("#FF0000", back.line[0].color);
        }
    }
}
