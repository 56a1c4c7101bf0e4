/*
 * Converts between the serialized source description (sourceType, with its metainfo parameter list
 * and workparameters list) and ISourceMeta objects, in both directions. A subclass supplies the
 * concrete meta object through CreateInitialSourceMeta, and CreateSource then fills it in a fixed
 * order: attributes, meta information, work parameters, download path. Each parameter is read in
 * its own try block, so a missing or malformed one leaves that property untouched and the others
 * are still read. The reverse direction, CreateSourceType, writes back only id, type, media-size
 * and rgb-size with the base implementations, and it leaves the work parameter list empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ConvertingTools;
using Interfaces;
using Persistence.XSD;
using NLog;
using System.IO;
using System.Web;

namespace Plugins.SourceCreation
{
    /// <summary>
    /// Абстрактный класс, описывающий создание источников.
    /// </summary>
    public abstract class SourceCreator : ISourceCreator
    {
        /// <summary>
        /// Static, so every creator subclass writes to the same class logger.
        /// </summary>
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Names of the parameters this class reads.
        /// </summary>
        public static class SOURCE_PARAMETERS_NAMES
        {
            /// <summary>
            /// These values are the same literal names that AssignMetaInfo and AssignWorkParameters
            /// search for with First or FirstOrDefault.
            /// </summary>
            public const string MEDIA_SIZE = "media-size";
            public const string ICON = "icon";
            public const string PREVIEW = "preview";
            public const string COMMENT = "comment";
            public const string HEADER_TEXT = "headerText";
            public const string SHOW_HEADER = "showHeader";
            public const string ZINDEX = "zindex";
            public const string SIZE = "size";
            public const string XY_POSITION = "xy-position";
            public const string ASPECT_RATIO = "aspect-ratio";
            public const string RGB_SIZE = "rgb-size";
            public const string RGB_XY_POSITION = "rgb-xy-position";
        }
        /// <summary>
        /// Объект предоставляющий возможность синхронизированного с ним доступа.
        /// </summary>
        private object sync = new object();

        /// <summary>
        /// Создает метаданные источника. Является template-методом.
        /// </summary>
        /// <returns>Метаданные источника.</returns>
        public abstract ISourceMeta CreateInitialSourceMeta();

        /// <summary>
        /// Создает источник. Является template-методом.
        /// </summary>
        /// <returns>Источник.</returns>
        public ISourceMeta CreateSource(sourceType source)
        {            
            // The virtual call lets each subclass decide the concrete ISourceMeta type. Every
            // later step only sets properties on this object.
            ISourceMeta createdSource = this.CreateInitialSourceMeta();
            this.AssignAttributes(source, createdSource);
            // This runs before AssignWorkParameters, so a property that both steps set (RGBSize)
            // ends up with the work parameter value whenever that value parses.
            AssignMetaInfo(source, createdSource);
            AssignWorkParameters(source, createdSource);
            // This is copied last and unconditionally, so a null pathToDownload becomes a null
            // PathToDownload.
            createdSource.PathToDownload=source.pathToDownload;
            return createdSource;
        }

        /// <summary>
        /// Создает объект соответствующий источнику.
        /// </summary>
        /// <param name="sourceMeta">Информация об источнике.</param>
        /// <returns>Объект, соответствующий источнику.</returns>
        public sourceType CreateSourceType(ISourceMeta sourceMeta)
        {
            sourceType source = new sourceType();

            // With the base methods, round-tripping through CreateSource restores only ID, Type,
            // AttType, MediaSize and RGBSize. Size, position, z-index and header settings are lost
            // because no work parameters are written.
            AssignMetaInfoType(source, sourceMeta);
            AssignWorkParametersType(source, sourceMeta);
            AssignAttributeType(source, sourceMeta);
            return source;
        }

        /// <summary>
        /// Заполняет метаинформацию.
        /// </summary>
        /// <param name="sourceMeta">Созданный источник.</param>
        /// <returns>Метаданные источника.</returns>
        protected virtual void AssignMetaInfo(sourceType _source, ISourceMeta sourceMeta)
        {
            // This is set even when metainfo is null, so Type is always taken from the source.
            sourceMeta.Type = _source.type;
            // Without a metainfo element, no property below this point is touched.
            if (_source.metainfo != null)
            {
                // Errors from the credential setters are logged and then ignored, and ContentURL
                // is still read afterwards.
                try
                {
                    sourceMeta.ContentURLUsername=_source.metainfo.contenturlusername;
                    sourceMeta.ContentURLPassword=_source.metainfo.contenturlpassword;
                }
                catch (Exception ex)
                {
                    logger.ErrorException("Content url auth.", ex);
                }
               
                try
                {
                    // Exceptions of these three kinds from the ContentURL setter are swallowed.
                    // ContentURL then keeps whatever value the meta object already had.
                    sourceMeta.ContentURL = _source.metainfo.contenturl;
                }
                catch (UriFormatException)
                {
                    if (_source.metainfo.contenturl != null && _source.metainfo.contenturl.CompareTo(string.Empty) != 0)
                    { }
                }
                catch (ArgumentNullException ex)
                {
                }
                catch (NullReferenceException)
                {
                }

                // A zero or negative size counts as absent, and the property keeps its earlier
                // value.
                if (_source.metainfo.filecontentsize>0)
                    sourceMeta.FileContentSize = _source.metainfo.filecontentsize;

                try
                {
                    // A null or empty playlist string is skipped rather than overwriting the
                    // property.
                    if (!string.IsNullOrEmpty(_source.metainfo.playlistfilesstring))
                    {
                        sourceMeta.PlayListFilesString = _source.metainfo.playlistfilesstring;
                    }
                }
                catch
                {//not exist            
                }
                
                string temp = string.Empty;
                try
                {
                    //2010-07-29 11:52:24.832
                    temp = _source.metainfo.filecontentmodifieddate;
                    // Everything from the first '.' onward is cut off, so "2010-07-29
                    // 11:52:24.832" becomes "2010-07-29 11:52:24" and matches the exact pattern
                    // below. A value without fractional seconds passes through unchanged.
                    if (temp.IndexOf('.') >= 0)
                        temp=temp.Substring(0,temp.IndexOf('.'));
                    var info = System.Globalization.CultureInfo.InvariantCulture;
                    // A null date throws NullReferenceException at IndexOf, and any other layout
                    // throws FormatException. Both are swallowed, so FileContentModifiedDate keeps
                    // its default.
                    sourceMeta.FileContentModifiedDate = DateTime.ParseExact(temp, "yyyy-MM-dd HH:mm:ss", info);
                }
                catch (ArgumentNullException ex)
                {
                }
                catch (NullReferenceException)
                {
                }
                catch (FormatException ex)
                {
                }
                
                string tempMediaSize = string.Empty;
                try
                {
                    // First throws InvalidOperationException when no parameter has this name, and
                    // ArgumentNullException when the parameter list is null. Both cases simply
                    // leave MediaSize unset.
                    tempMediaSize = _source.metainfo.parameter.First(item => item.name == "media-size").Value;

                    // The split uses only lowercase 'x'. "640x480" gives ["640", "480"] and
                    // becomes Size(640, 480), while "640X480" gives one piece and is logged as
                    // malformed.
                    var sizes = tempMediaSize.Split('x');

                    if (sizes.Length != 2)
                        logger.Error(@"Параметр media-size неверно сформирован. (" + tempMediaSize + @")");
                    else
                        sourceMeta.MediaSize = new Size(StringToInt.ConvertStringToInt(sizes[0].Trim()), StringToInt.ConvertStringToInt(sizes[1].Trim()));
                }
                catch (InvalidOperationException)
                {
                    //параметр не задан, источнику присвоятся свои значения по умолчанию
                }
                catch (ArgumentNullException ex)
                {
                }
                catch (NullReferenceException)
                {
                }
                catch (FormatException ex)
                {
                }
                catch(OverflowException)
                {}

                try
                {
                    // AssignMetaInfoType writes rgb-size here; a work parameter, read later, wins.
                    var sizes = _source.metainfo.parameter.First(item => item.name == "rgb-size").Value.Split('x');
                    // Unlike media-size, a value with the wrong number of parts is ignored here
                    // without logging.
                    if (sizes.Length == 2)
                        sourceMeta.RGBSize = new Point(StringToInt.ConvertStringToInt(sizes[0].Trim()), StringToInt.ConvertStringToInt(sizes[1].Trim()));
                }
                catch (InvalidOperationException)
                { }
                catch (NullReferenceException)
                { }
                catch (FormatException)
                { }
                catch (OverflowException)
                { }
                string tempContent = string.Empty;
                try
                {
                    // The value is trimmed before conversion. If either conversion throws one of
                    // the caught exceptions, Icon is left as it was.
                    tempContent = _source.metainfo.parameter.First(item => item.name == "icon").Value.Trim();

                    byte[] tempBytes = StringToBytes.ConvertStringToBytes(tempContent);
                    sourceMeta.Icon = BytesToImage.ConvertBytesToImage(tempBytes);
                }
                catch (InvalidOperationException)
                {
                    // Параметр не задан, источнику присвоится значение по умолчанию
                }
                catch (ArgumentNullException ex)
                {
                }
                catch (NullReferenceException)
                {
                }
                catch (FormatException ex)
                {
                }
                catch (ArgumentException ex)
                {
                }
                catch (IOException ex)
                {
                }

                try
                {
                    // This follows the same path as the icon above: trim, convert to bytes, then
                    // convert to an image.
                    string tempPreview = _source.metainfo.parameter.First(item => item.name == "preview").Value.Trim();
                    byte[] tempBytes = StringToBytes.ConvertStringToBytes(tempPreview);
                    sourceMeta.Preview = BytesToImage.ConvertBytesToImage(tempBytes);
                }
                catch (InvalidOperationException)
                {
                    // Параметр не задан, источнику присвоится значение по умолчанию
                }
                catch (ArgumentNullException ex)
                {
                }
                catch (NullReferenceException )
                {
                }
                catch (FormatException ex)
                {
                }
                catch (ArgumentException ex)
                {
                }
                catch (IOException ex)
                {
                }

                
                try
                {
                    // The comment is stored exactly as written, without trimming. A missing
                    // parameter leaves Comment unchanged.
                    sourceMeta.Comment = _source.metainfo.parameter.First(item => item.name == "comment").Value;
                }
                catch(InvalidOperationException)
                {}
                catch (ArgumentNullException ex)
                {
                }
                catch (NullReferenceException)
                {
                }
            }
        }

        /// <summary>
        /// Инициализирует параметры запуска приложения.
        /// </summary>
        /// <param name="source">Источник.</param>
        /// <param name="sourceMeta">Метаданные источника.</param>
        protected virtual void AssignWorkParameters(sourceType _source, ISourceMeta sourceMeta)
        {
            // Every work parameter has its own try block. A null workparameters list makes First
            // or FirstOrDefault throw ArgumentNullException, which is swallowed, so nothing in
            // this method is set.
            try
            {
                // FirstOrDefault is used here, so a missing headerText explicitly sets HeaderText
                // to null instead of leaving it unchanged.
                parameterType headerText = _source.workparameters.FirstOrDefault(item => item.name == "headerText");
                // The value is URL-decoded, so "Main%20hall" or "Main+hall" both become "Main
                // hall".
                sourceMeta.HeaderText = headerText != null ? HttpUtility.UrlDecode(headerText.Value) : null;
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }

            try
            {
                parameterType showHeader = _source.workparameters.FirstOrDefault(item => item.name == "showHeader");
                // A missing or empty value means null, not false. bool.Parse accepts "true" or
                // "False" in any letter case, and anything else throws a FormatException that
                // leaves ShowHeader unchanged.
                if (showHeader == null || string.IsNullOrEmpty(showHeader.Value))
                    sourceMeta.ShowHeader = null;
                else
                    sourceMeta.ShowHeader = bool.Parse(showHeader.Value);
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }

            try
            {
                string temp = _source.workparameters.First(item => item.name == "zindex").Value;
                // The value is trimmed and then parsed, so " 3 " gives 3. "abc" fails with
                // FormatException and "99999999999" fails with OverflowException, and both leave
                // Zindex unchanged.
                sourceMeta.Zindex = Int32.Parse(temp.Trim());
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }


            // The variable is shared by the blocks below. It is reset before most of them, but
            // each block overwrites it before using it.
            string parameterValue = string.Empty;
            try
            {
                parameterValue = _source.workparameters.First(item => item.name == "size").Value;
                
                // "800x600" gives Size(800, 600). A value with any other number of parts is logged
                // and Size is not set.
                var sizes = parameterValue.Split('x');

                if (sizes.Length != 2)
                    logger.Error(@"Параметр size неверно сформирован. (" + parameterValue + @")");
                else
                    sourceMeta.Size = new Size( StringToInt.ConvertStringToInt (sizes[0].Trim()), StringToInt.ConvertStringToInt(sizes[1].Trim())) ;
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }

            parameterValue = string.Empty;
            try
            {
                // "10x20" gives Point(10, 20). The separator is 'x', so a sign such as "-10x20"
                // still splits into two pieces.
                parameterValue = _source.workparameters.First(item => item.name == "xy-position").Value;

                var sizes = parameterValue.Split('x');

                if (sizes.Length != 2)
                    logger.Error(@"Параметр xy-position неверно сформирован. (" + parameterValue + @")");
                else
                    sourceMeta.XYPosition = new Point(StringToInt.ConvertStringToInt(sizes[0].Trim()), StringToInt.ConvertStringToInt(sizes[1].Trim()));
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }

            try
            {
                // The ratio is stored as raw text, for example "4:3", without validation.
                parameterValue = _source.workparameters.First(item => item.name == "aspect-ratio").Value;
                sourceMeta.AspectRatio = parameterValue;
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }

            parameterValue = string.Empty;

            try
            {
                // This value overwrites any RGBSize set from metainfo. Unlike that earlier read, a
                // value with the wrong number of parts is logged here.
                parameterValue = _source.workparameters.First(item => item.name == "rgb-size").Value;

                var sizes = parameterValue.Split('x');

                if (sizes.Length != 2)
                    logger.Error(@"Параметр rgb-size неверно сформирован. (" + parameterValue + @")");
                else
                    sourceMeta.RGBSize = new Point(StringToInt.ConvertStringToInt(sizes[0].Trim()), StringToInt.ConvertStringToInt(sizes[1].Trim()));
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }

            parameterValue = string.Empty;

            try
            {
                // This is parsed the same way as xy-position, into RGBXYPosition.
                parameterValue = _source.workparameters.First(item => item.name == "rgb-xy-position").Value;

                var sizes = parameterValue.Split('x');

                if (sizes.Length != 2)
                    logger.Error(@"Параметр rgb-xy-position неверно сформирован. (" + parameterValue + @")");
                else
                    sourceMeta.RGBXYPosition = new Point(StringToInt.ConvertStringToInt(sizes[0].Trim()), StringToInt.ConvertStringToInt(sizes[1].Trim()));
            }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }
        }


        /// <summary>
        /// Выделяет атрибуты из источника.
        /// </summary>
        /// <param name="_source">Источник.</param>
        /// <param name="sourceMeta">Метаданные источника.</param>
        protected virtual void AssignAttributes(sourceType _source, ISourceMeta sourceMeta)
        {
            // A missing or empty id is only logged. It is still copied below, so the meta object
            // may end up with a null or empty ID.
            if (_source.id == null || _source.id.CompareTo(string.Empty) == 0)
                logger.Error("Отсутствует параметр id");

            sourceMeta.ID = _source.id;
            // AttType comes from the same type field that AssignMetaInfo copies into Type.
            sourceMeta.AttType = _source.type;
        }

        protected virtual void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            // A fresh metainfo is created each time, replacing anything the sourceType already
            // held.
            _source.metainfo = new metaInfoType();
            _source.metainfo.parameter = new List<parameterType>();

            if (_sourceMeta.MediaSize.HasValue && _sourceMeta.MediaSize.HasValue)
            {
                // The value is written as "WxH" with lowercase x, the same form AssignMetaInfo
                // splits, so a Size(640, 480) reads back unchanged.
                _source.metainfo.parameter.Add(
                    new parameterType() { name = "media-size", Value = _sourceMeta.MediaSize.Value.Width + "x" + _sourceMeta.MediaSize.Value.Height }
                    );
            }

            if (_sourceMeta.RGBSize.HasValue && _sourceMeta.RGBSize.HasValue)
            {
                // RGBSize is a Point, so its X and Y are written as the two parts. "1920x1080"
                // reads back as Point(1920, 1080).
                _source.metainfo.parameter.Add(
                    new parameterType() { name = "rgb-size", Value = _sourceMeta.RGBSize.Value.X + "x" + _sourceMeta.RGBSize.Value.Y }
                    );
            }
        }
        
        protected virtual void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            // The list is empty, so reading the result back sets HeaderText and ShowHeader to null
            // and leaves the other work properties untouched.
            _source.workparameters = new List<parameterType>();
        }

        protected virtual void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            // Only id and type are written. AttType is not stored separately, because CreateSource
            // restores it from type.
            _source.id = _sourceMeta.ID;
            _source.type = _sourceMeta.Type;
        }
    }
}
