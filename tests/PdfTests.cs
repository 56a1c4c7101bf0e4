/*
 * Drives the PDF plugin's visualizator module end to end. Each test builds a source for a
 * generated document, shows it at a screen position, then waits for the commands the plugin
 * reports to the host and for colours at chosen screen points. The documents come from Docx, a
 * hand-written two-page package, which ProtectedPdf converts once per process into a
 * password-protected PDF.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using PDF;
using Persistence.XSD;
using Persistence.XSD.Command;
using Xunit;

namespace Tests
{
    public class PdfTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own host,
        /// which Dispose releases.
        /// </summary>
        private readonly MainProcessHost _host = new MainProcessHost();

        /// <summary>
        /// A .docx of two letter pages, the first mostly red, the second mostly blue.
        /// </summary>
        private static string Docx()
        {
            // A fresh GUID name on every call, so the two calls in the ms-word test give two
            // separate files.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            // w:sz counts half-points, so 1000 is a 500-point dot. That is tall enough for each
            // shaded paragraph to fill most of a page, which pushes the second band onto page two;
            // {0} takes the fill colour.
            const string band = "<w:p><w:pPr><w:shd w:val=\"clear\" w:fill=\"{0}\"/></w:pPr><w:r><w:rPr><w:sz w:val=\"1000\"/></w:rPr><w:t>.</w:t></w:r></w:p>";
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                // Disposing the writer closes each entry before the next is created, which
                // ZipArchive in Create mode requires.
                Action<string, string> part = (name, text) =>
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write(text);
                };
                // These three parts are the least a WordprocessingML package needs: the content
                // types, the package relationship to the main part, and the document itself.
                part("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                part("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                part("word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                    string.Format(band, "FF0000") + string.Format(band, "0000FF") + "</w:body></w:document>");
            }
            return path;
        }

        /// <summary>
        /// The two-page document as a PDF that opens only with the password "pw".
        /// </summary>
        private static readonly Lazy<string> ProtectedPdf = new Lazy<string>(() =>
        {
            // Lazy converts only once per process, when a test first reads Value. soffice gets its
            // own profile under the fresh folder, and the export options ask for an encrypted file
            // with open password pw.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var docx = Docx();
            using (var soffice = Process.Start(new ProcessStartInfo("soffice", "--headless \"-env:UserInstallation=file://" + folder +
                "/profile\" --convert-to 'pdf:writer_pdf_Export:{\"EncryptFile\":{\"type\":\"boolean\",\"value\":\"true\"},\"DocumentOpenPassword\":{\"type\":\"string\",\"value\":\"pw\"}}' --outdir " +
                folder + " " + docx) { UseShellExecute = false, RedirectStandardOutput = true }))
                soffice.WaitForExit();
            // Only the profile is removed; the returned path assumes the PDF keeps the docx file's
            // name.
            Directory.Delete(Path.Combine(folder, "profile"), true);
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(docx) + ".pdf");
        });

        /// <summary>
        /// The trailing strings go on as work parameters in name, value order; the password is set
        /// on metainfo after the source is built.
        /// </summary>
        private static sourceType Source(string id, string type, string file, string password, params string[] workParameters)
        {
            var url = "http://localhost/C" + file;
            var source = ImageTests.Source(id, type, url, HTTPTools.HTTPTools.UrlToFilepath(new Uri(url)), workParameters);
            source.metainfo.contenturlpassword = password;
            return source;
        }

        /// <summary>
        /// Looks in metainfo parameters and work parameters alike, so a value matches whichever
        /// list the plugin reports it in.
        /// </summary>
        private static Func<commandType, bool> Reported(string id, string name, string value)
        {
            return c => c.source.id == id && c.source.metainfo.parameter.Concat(c.source.workparameters).Any(p => p.name == name && p.Value == value);
        }

        // A letter page fitted to a 300x200 window is 147x190 in the middle; its coloured band
        // covers about x 94..206 and y 22..161, and the error picture the 25x25 square in the middle.
        [Fact]
        public void AcrobatReaderShowsTheStartPageOfAProtectedPdfAndReportsIt()
        {
            var plugin = new PDFPlugin();
            var source = Source("pdf1", "acrobat-reader", ProtectedPdf.Value, "pw", "size", "300x200", "xy-position", "50x60", "current-page", "1");
            // The start-page here is 2 while the work parameter current-page is 1; the assert
            // below expects page 2.
            source.metainfo.parameter.Add(new parameterType { name = "start-page", Value = "2" });
            plugin.VisualizatorModule.ShowSource(source, plugin.SourceCreator);

            // Both values must come in one command, hence one predicate rather than two waits.
            Assert.NotNull(_host.WaitForCommand(c => Reported("pdf1", "pages-count", "2")(c) && Reported("pdf1", "current-page", "2")(c)));
            // In the window, 170,50 lies in the band (x 94..206, y 22..161), so it shows blue. The
            // page starts near x 76 ((300 - 147) / 2), so 20,100 is left of it and black.
            Assert.Equal("blue", Screen.WaitForColor(50 + 170, 60 + 50, "blue"));
            Assert.Equal("black", Screen.WaitForColor(50 + 20, 60 + 100, "black"));
            plugin.VisualizatorModule.CloseSource("pdf1");
        }

        [Fact]
        public void AcrobatReaderClampsThePageZoomsAndRefitsOnResize()
        {
            var plugin = new PDFPlugin();
            var module = plugin.VisualizatorModule;
            // Fitted to 400x400 the page is 302x391 (zoom 37), its band y 39..324.
            module.ShowSource(Source("pdf2", "acrobat-reader", ProtectedPdf.Value, "pw", "size", "400x400", "xy-position", "50x60"), plugin.SourceCreator);
            Assert.Equal("red", Screen.WaitForColor(50 + 200, 60 + 60, "red"));

            // Page 9 is past the end and comes back as 2.
            module.SourceChange(ImageTests.Source("pdf2", "acrobat-reader", null, null, "current-page", "9"));
            Assert.NotNull(_host.WaitForCommand(Reported("pdf2", "current-page", "2")));
            Assert.Equal("blue", Screen.WaitForColor(50 + 200, 60 + 60, "blue"));
            // Zoom 50 of the fitted one: 147x190 in the middle, its band y 122..261.
            module.SourceChange(ImageTests.Source("pdf2", "acrobat-reader", null, null, "current-zoom", "50"));
            // At zoom 50 the page spans y 105..295 ((400 - 190) / 2), so y 60 is above it while y
            // 200 is in the band.
            Assert.Equal("black", Screen.WaitForColor(50 + 200, 60 + 60, "black"));
            Assert.Equal("blue", Screen.WaitForColor(50 + 200, 60 + 200, "blue"));
            // Page 0 comes back as 1, so the red first page shows at the same zoom.
            module.SourceChange(ImageTests.Source("pdf2", "acrobat-reader", null, null, "current-page", "0"));
            Assert.NotNull(_host.WaitForCommand(Reported("pdf2", "current-page", "1")));
            Assert.Equal("red", Screen.WaitForColor(50 + 200, 60 + 200, "red"));

            // 400x200 fits the page to the new height again (band y 22..161) and reports zoom 100.
            module.SourceChange(ImageTests.Source("pdf2", "acrobat-reader", null, null, "size", "400x200"));
            // The resize drops the earlier zoom 50; 200,100 falls in the refitted band.
            Assert.NotNull(_host.WaitForCommand(Reported("pdf2", "current-zoom", "100")));
            Assert.Equal("red", Screen.WaitForColor(50 + 200, 60 + 100, "red"));
            module.CloseSource("pdf2");
        }

        [Fact]
        public void AcrobatReaderShowsTheErrorPictureForAWrongPasswordOrAFileThatIsNoPdf()
        {
            var plugin = new PDFPlugin();
            var notPdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllText(notPdf, "no pdf");
            // pdf3 has the right file but the wrong password; pdf4 has a .pdf name but holds plain
            // text.
            plugin.VisualizatorModule.ShowSource(Source("pdf3", "acrobat-reader", ProtectedPdf.Value, "wrong", "size", "300x200", "xy-position", "50x60"), plugin.SourceCreator);
            plugin.VisualizatorModule.ShowSource(Source("pdf4", "acrobat-reader", notPdf, null, "size", "300x200", "xy-position", "400x60"), plugin.SourceCreator);
            // The middle of each window, 150,100, must show red, while 170,50, off the 25x25
            // square, stays black.
            foreach (var left in new[] { 50, 400 })
            {
                Assert.Equal("red", Screen.WaitForColor(left + 150, 60 + 100, "red"));
                Assert.Equal("black", Screen.WaitForColor(left + 170, 60 + 50, "black"));
            }
            plugin.VisualizatorModule.CloseSource("pdf3");
            plugin.VisualizatorModule.CloseSource("pdf4");
        }

        [Fact]
        public void MsWordConvertsADocumentShowsItAndDeletesTheConvertedFileOnClose()
        {
            var plugin = new PDFPlugin();
            var temp = Configuration.ConfigurationManager.Instance.GetPathToTempFolder();
            // Only the change from before is checked, since the temp folder may already hold PDFs.
            Func<int> converted = () => Directory.Exists(temp) ? Directory.GetFiles(temp, "*.pdf").Length : 0;
            var before = converted();
            // The extension's case does not matter.
            var upperCase = Path.ChangeExtension(Docx(), ".DOCX");
            File.Move(Path.ChangeExtension(upperCase, ".docx"), upperCase);
            plugin.VisualizatorModule.ShowSource(Source("word1", "ms-word", Docx(), null, "size", "300x200", "xy-position", "50x60"), plugin.SourceCreator);
            plugin.VisualizatorModule.ShowSource(Source("word2", "ms-word", upperCase, null, "size", "300x200", "xy-position", "400x60"), plugin.SourceCreator);

            // Conversion is slow, hence the 60-second timeout.
            Assert.NotNull(_host.WaitForCommand(Reported("word1", "pages-count", "2"), 60000));
            Assert.NotNull(_host.WaitForCommand(Reported("word2", "pages-count", "2"), 60000));
            Assert.Equal(before + 2, converted());
            Assert.Equal("red", Screen.WaitForColor(50 + 170, 60 + 50, "red"));
            Assert.Equal("red", Screen.WaitForColor(400 + 170, 60 + 50, "red"));
            plugin.VisualizatorModule.CloseSource("word1");
            plugin.VisualizatorModule.CloseSource("word2");
            // Closing each source deletes its converted PDF, bringing the count back.
            Assert.Equal(before, converted());
        }

        public void Dispose()
        {
            _host.Dispose();
        }
    }
}
