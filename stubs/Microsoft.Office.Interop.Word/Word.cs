// Stand-in for the Word host (Office interop), with only the members the plugins call: it opens
// a document by path and saves it as PDF by handing the conversion to LibreOffice (headless
// soffice); nothing is shown and there is no COM object behind it.
using System;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat
    {
        wdFormatPDF = 17
    }

    public class Application
    {
        public Application()
        {
            Documents = new Documents();
        }

        public Documents Documents { get; private set; }
        public bool DisplayScrollBars { get; set; }
        public bool DisplayStatusBar { get; set; }
        public bool DisplayScreenTips { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }

        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }

    public class Documents
    {
        /// <summary>
        /// Opens the file named by fileName; the other arguments change nothing here.
        /// </summary>
        public Document OpenNoRepairDialog(ref object fileName, ref object confirmConversions, ref object readOnly,
            ref object addToRecentFiles, ref object passwordDocument, ref object passwordTemplate, ref object revert,
            ref object writePasswordDocument, ref object writePasswordTemplate, ref object format, ref object encoding,
            ref object visible, ref object openAndRepair, ref object documentDirection, ref object noEncodingDialog,
            ref object xmlTransform)
        {
            var path = Path.GetFullPath((string)fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException("The document does not exist.", path);
            return new Document(path);
        }
    }

    public class Document
    {
        private readonly string _path;

        internal Document(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Saves a PDF copy at fileName: soffice converts into a folder of its own (with its own
        /// profile, so conversions may run side by side) and the result is moved there.
        /// </summary>
        public void SaveAs(ref object fileName, ref object fileFormat, ref object lockComments, ref object password,
            ref object addToRecentFiles, ref object writePassword, ref object readOnlyRecommended,
            ref object embedTrueTypeFonts, ref object saveNativePictureFormat, ref object saveFormsData,
            ref object saveAsAoceLetter, ref object encoding, ref object insertLineBreaks, ref object allowSubstitutions,
            ref object lineEnding, ref object addBiDiMarks)
        {
            if (Convert.ToInt32(fileFormat) != (int)WdSaveFormat.wdFormatPDF)
                throw new NotSupportedException("Only saving as PDF is supported.");
            var target = Path.GetFullPath((string)fileName);
            var folder = Path.Combine(Path.GetTempPath(), "soffice-" + Guid.NewGuid());
            try
            {
                var start = new ProcessStartInfo("soffice",
                    "--headless --norestore \"-env:UserInstallation=" + new Uri(Path.Combine(folder, "profile")).AbsoluteUri +
                    "\" --convert-to pdf --outdir \"" + folder + "\" \"" + _path + "\"") { UseShellExecute = false };
                using (var process = Process.Start(start))
                    process.WaitForExit();
                var result = Path.Combine(folder, Path.GetFileNameWithoutExtension(_path) + ".pdf");
                if (!File.Exists(result))
                    throw new IOException("LibreOffice could not convert " + _path + ".");
                if (File.Exists(target))
                    File.Delete(target);
                File.Move(result, target);
            }
            finally
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException)
                {
                }
            }
        }

        public void Close(ref object saveChanges, ref object originalFormat, ref object routeDocument)
        {
        }
    }
}
