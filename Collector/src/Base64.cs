namespace Collector
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using NLog;

    /// <summary>
    /// Previews of listed files: a JPEG thumbnail of a picture, else the default preview of its type.
    /// </summary>
    public static class Base64
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Dictionary<FileType, byte[]> DefaultPreviews = new Dictionary<FileType, byte[]>();

        /// <summary>
        /// Reads Previews/&lt;type&gt;.jpg beside the executable for each file type; a type without
        /// such a file has an empty default preview.
        /// </summary>
        public static void LoadDefaultPreviewsFromFiles()
        {
            lock (DefaultPreviews)
                foreach (FileType type in Enum.GetValues(typeof(FileType)))
                {
                    var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Previews", type.GetStringValue() + ".jpg");
                    DefaultPreviews[type] = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                }
        }

        /// <summary>
        /// A JPEG of the picture scaled to fit previewSize ("WxH"), or the default preview of the
        /// file's type; never null.
        /// </summary>
        public static byte[] GetShellPreview(string path, string previewSize, int jpegQuality)
        {
            var type = FileType.None;
            try
            {
                type = MetaDataCollector.GetFileType(Path.GetExtension(path));
                if (type == FileType.Image)
                {
                    var size = previewSize.Split('x');
                    using (var image = Image.FromFile(path))
                    {
                        var scale = Math.Min(int.Parse(size[0]) / (double)image.Width, int.Parse(size[1]) / (double)image.Height);
                        using (var thumb = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                        using (var ms = new MemoryStream())
                        {
                            var parameters = new EncoderParameters(1);
                            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)jpegQuality);
                            thumb.Save(ms, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), parameters);
                            return ms.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("При создании превью для файла " + path + " произошла ошибка", ex);
            }
            byte[] preview;
            lock (DefaultPreviews)
                return DefaultPreviews.TryGetValue(type, out preview) ? preview : new byte[0];
        }
    }
}
