using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Persistence.XSD;
using Persistence.XSD.Command;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Office plugins show documents made here, each through its own module and exe, in the
    /// Office stand-ins.
    /// </summary>
    public class OfficeTests : IDisposable
    {
        private readonly MainProcessHost _host = new MainProcessHost();

        public OfficeTests()
        {
            // Mono's registry with the machine keys an Office installation makes (PowerPoint edits them).
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        /// <summary>
        /// An Office package holding the named parts, each followed by its text.
        /// </summary>
        private static string Document(string extension, params string[] parts)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            using (var package = ZipFile.Open(path, ZipArchiveMode.Create))
                for (var i = 0; i < parts.Length; i += 2)
                    using (var writer = new StreamWriter(package.CreateEntry(parts[i]).Open()))
                        writer.Write(parts[i + 1]);
            return path;
        }

        private static sourceType Source(string id, string type, string path, string[] metaInfo, params string[] workParameters)
        {
            var url = "http://localhost/C" + path;
            var source = ImageTests.Source(id, type, url, HTTPTools.HTTPTools.UrlToFilepath(new Uri(url)), workParameters);
            for (var i = 0; i < metaInfo.Length; i += 2)
                source.metainfo.parameter.Add(new parameterType { name = metaInfo[i], Value = metaInfo[i + 1] });
            return source;
        }

        private static string Parameter(List<parameterType> parameters, string name)
        {
            var parameter = parameters == null ? null : parameters.FirstOrDefault(p => p.name == name);
            return parameter == null ? null : parameter.Value;
        }

        /// <summary>
        /// The first command for id, after the first `after` ones, that carries name = value.
        /// </summary>
        private commandType Reported(int after, string id, string name, string value)
        {
            return _host.WaitForCommand(c => _host.Commands.IndexOf(c) >= after && c.source.id == id &&
                (Parameter(c.source.workparameters, name) ?? Parameter(c.source.metainfo.parameter, name)) == value);
        }

        /// <summary>
        /// How many pixels of the screen's rectangle are dark: the text a viewer stand-in paints.
        /// </summary>
        private static int Ink(int left, int top, int width, int height)
        {
            var ink = 0;
            for (var x = left; x < left + width; x++)
                for (var y = top; y < top + height; y++)
                    if (Screen.PixelAt(x, y).GetBrightness() < 0.5) ink++;
            return ink;
        }

        [Fact]
        public void ExcelPluginShowsTheWorkbookOnItsStartSheetAndHandsChangesToTheViewer()
        {
            var workbook = Document(".xlsx", "xl/worksheets/sheet1.xml", "", "xl/worksheets/sheet2.xml", "", "xl/worksheets/sheet3.xml", "");
            var plugin = new ExcelPlugin.ExcelPlugin();
            var module = plugin.VisualizatorModule;
            module.ShowSource(Source("xl1", "ms-excel", workbook, new[] { "start-list", "2" },
                "size", "300x200", "xy-position", "50x60", "current-page", "1", "current-zoom", "150", "scroll-position", "0x120"), plugin.SourceCreator);

            // The sheet count comes back with the start sheet, which beats the saved page.
            var report = Reported(0, "xl1", "lists-count", "3");
            Assert.NotNull(report);
            Assert.Equal("2", Parameter(report.source.workparameters, "current-page"));
            Assert.Equal("white", Screen.WaitForColor(50 + 290, 60 + 190, "white"));

            // Scroll, zoom and sheet reach the viewer: values it refuses bring back those it took.
            var count = _host.Commands.Count;
            module.SourceChange(Source("xl1", "ms-excel", workbook, new string[0], "scroll-position", "20x130", "current-zoom", "200", "current-page", "3"));
            module.SourceChange(Source("xl1", "ms-excel", workbook, new string[0], "current-zoom", "1000", "current-page", "9"));
            Assert.NotNull(Reported(count, "xl1", "current-zoom", "200"));
            Assert.NotNull(Reported(count, "xl1", "current-page", "3"));
            module.CloseSource("xl1");
        }

        [Fact]
        public void WordPluginFitsTheDocumentThenGoesToItsPageAndReportsThePageCount()
        {
            var document = Document(".docx", "word/document.xml",
                "<w:document><w:body><w:p><w:r><w:br w:type=\"page\"/><w:br w:type=\"page\"/></w:r></w:p></w:body></w:document>");
            var plugin = new WordPlugin.WordPlugin();
            var module = plugin.VisualizatorModule;
            module.ShowSource(Source("wd1", "ms-word", document, new[] { "start-page", "9" },
                "size", "300x200", "xy-position", "50x60", "current-page", "2", "current-zoom", "50", "scroll-position", "0x40"), plugin.SourceCreator);

            // The page count comes back at once. Once the document is drawn, the start page, which
            // beats the saved one, is clamped to the last page, shown from its top, then scrolled
            // to the saved position.
            Assert.NotNull(Reported(0, "wd1", "pages-count", "3"));
            Assert.NotNull(Reported(0, "wd1", "current-page", "3"));
            var top = Reported(0, "wd1", "scroll-position", "0x0");
            Assert.NotNull(top);
            Assert.NotNull(Reported(_host.Commands.IndexOf(top) + 1, "wd1", "scroll-position", "0x40"));
            Assert.Equal("white", Screen.WaitForColor(50 + 290, 60 + 190, "white"));

            var count = _host.Commands.Count;
            module.SourceChange(Source("wd1", "ms-word", document, new string[0], "current-page", "0"));
            Assert.NotNull(Reported(count, "wd1", "current-page", "1"));
            Assert.NotNull(Reported(count, "wd1", "scroll-position", "0x0"));
            // A page and a scroll position that come together: the page is shown scrolled, so the
            // viewer's text changes from "Scrolled 0 lines" to "Scrolled 1 lines".
            int unscrolled;
            do
            {
                unscrolled = Ink(50, 60, 300, 100);
                System.Threading.Thread.Sleep(500);
            } while (Ink(50, 60, 300, 100) != unscrolled);
            module.SourceChange(Source("wd1", "ms-word", document, new string[0], "current-page", "1", "scroll-position", "0x10"));
            MatroxTests.WaitUntil(() => Ink(50, 60, 300, 100) != unscrolled);
            module.CloseSource("wd1");
        }

        [Fact]
        public void OfficeViewerShowsTheErrorPictureForAMissingDocument()
        {
            var excel = new ExcelPlugin.ExcelPlugin();
            excel.VisualizatorModule.ShowSource(Source("xl2", "ms-excel", "/tmp/" + Guid.NewGuid() + ".xlsx", new string[0],
                "size", "300x200", "xy-position", "50x60"), excel.SourceCreator);
            var word = new WordPlugin.WordPlugin();
            word.VisualizatorModule.ShowSource(Source("wd2", "ms-word", "/tmp/" + Guid.NewGuid() + ".docx", new string[0],
                "size", "300x200", "xy-position", "400x60"), word.SourceCreator);
            Assert.Equal("red", Screen.WaitForColor(50 + 150, 60 + 100, "red"));
            Assert.Equal("red", Screen.WaitForColor(400 + 150, 60 + 100, "red"));
            excel.VisualizatorModule.CloseSource("xl2");
            word.VisualizatorModule.CloseSource("wd2");
        }

        [Fact]
        public void OfficeSourceCreatorsFallBackToTheSavedPageAndDropAMalformedScroll()
        {
            // A start sheet or page that is not positive leaves the saved one.
            var excel = (ExcelPlugin.ExcelSourceMeta)new ExcelPlugin.SourceCreation.ExcelSourceCreator().CreateSource(
                Source("xl3", "ms-excel", "/tmp/a.xlsx", new[] { "start-list", "0" }, "current-page", "4", "scroll-position", "30x120"));
            Assert.Equal(4, excel.CurrentList);
            Assert.Equal(30, excel.ScrollPosition1.X);
            Assert.Equal(120, excel.ScrollPosition1.Y);

            var word = (WordPlugin.WordSourceMeta)new WordPlugin.SourceCreation.WordSourceCreator().CreateSource(
                Source("wd3", "ms-word", "/tmp/a.docx", new[] { "start-page", "-1" }, "current-page", "4", "scroll-position", "30", "current-zoom", "150"));
            Assert.Equal(4, word.CurrentPage);
            Assert.Null(word.ScrollPosition1);
            Assert.Equal(150, word.CurrentZoom);
        }

        [Fact]
        public void PowerPointPluginRunsALoopingShowInTheSourceWindowAndFollowsPlayback()
        {
            var presentation = Document(".pptx", "ppt/slides/slide1.xml", "", "ppt/slides/slide2.xml", "", "ppt/slides/slide3.xml", "");
            var plugin = new PowerPointPlugin.PowerPointPlugin();
            var module = plugin.VisualizatorModule;
            module.ShowSource(Source("pp1", "ms-powerpoint", presentation, new[] { "start-slide", "9" },
                "size", "300x200", "xy-position", "650x260", "current-slide", "2"), plugin.SourceCreator);

            // The start slide beats the saved one and is clamped to the last; the count comes with it.
            var report = Reported(0, "pp1", "slides-count", "3");
            Assert.NotNull(report);
            Assert.Equal("3", Parameter(report.source.workparameters, "current-slide"));
            // The slide show fills the source window, corner to corner.
            Assert.Equal("white", Screen.WaitForColor(650 + 5, 260 + 5, "white"));
            Assert.Equal("white", Screen.WaitForColor(650 + 290, 260 + 190, "white"));

            // The show loops: next from the last slide is the first, and previous goes back to it.
            var count = _host.Commands.Count;
            module.SourceChange(Source("pp1", "ms-powerpoint", presentation, new string[0], "playback", "next"));
            Assert.NotNull(Reported(count, "pp1", "current-slide", "1"));
            count = _host.Commands.Count;
            module.SourceChange(Source("pp1", "ms-powerpoint", presentation, new string[0], "playback", "prev"));
            Assert.NotNull(Reported(count, "pp1", "current-slide", "3"));
            count = _host.Commands.Count;
            module.SourceChange(Source("pp1", "ms-powerpoint", presentation, new string[0], "current-slide", "0"));
            Assert.NotNull(Reported(count, "pp1", "current-slide", "1"));
            module.CloseSource("pp1");

            // A file PowerPoint cannot open leaves nothing waiting for its show: once it has been
            // tried (after its copy into the temp folder), the plugin ends as soon as it is closed,
            // not when the Visualizer's 5 s wait for it runs out.
            var broken = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pptx");
            File.WriteAllText(broken, "no presentation");
            var temp = Configuration.ConfigurationManager.Instance.GetPathToTempFolder();
            var copies = Directory.GetFiles(temp, "*.pptx").Length;
            module.ShowSource(Source("pp2", "ms-powerpoint", broken, new string[0], "size", "300x200", "xy-position", "650x260"), plugin.SourceCreator);
            MatroxTests.WaitUntil(() => Directory.GetFiles(temp, "*.pptx").Length > copies);
            System.Threading.Thread.Sleep(1000);
            var closing = System.Diagnostics.Stopwatch.StartNew();
            module.CloseSource("pp2");
            Assert.InRange(closing.ElapsedMilliseconds, 0, 4000);
        }

        public void Dispose()
        {
            _host.Dispose();
        }
    }
}
