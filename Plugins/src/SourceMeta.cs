using System;
using System.Drawing;
using System.Runtime.Serialization;
using Interfaces;
using NLog;
using NetTools;
using HTTPTools;

namespace Plugins
{
    /// <summary>
    /// Объект содержащий метаданные приложения.
    /// </summary>
    [DataContract]
    public class SourceMeta : ISourceMeta
    {
        /// <summary>
        /// Создает объект источника.
        /// </summary>
        public SourceMeta()
        {
        }

        /// <summary>
        /// Credentials for reaching the content address, read from the stored meta info.
        /// </summary>
        [DataMember]
        public string ContentURLUsername
        {
            get { return _contentURLUsername; }
            set { _contentURLUsername = value; }
        }
        [DataMember]
        public string ContentURLPassword
        {
            get { return _contentURLPassword; }
            set { _contentURLPassword = value; }
        }
        [DataMember]
        public string PlayListFilesString
        {
            get { return _playListFilesString; }
            set { _playListFilesString = value; }
        }
        [DataMember]
        public string PathToDownload
        {
            get { return _pathToDownload; }
            set { _pathToDownload = value; }
        }
        
        /// <summary>
        /// Template-метод определяющий когда необходимо загрузить файл с
        /// указанной ссылки для последующего воспроизведения.
        /// </summary>
        /// <returns>True если нужно загрузить файл с указанной ссылки.</returns>
        public virtual bool PluginNeedDownload()
        {
            // By default nothing is downloaded before playback.
            return false;
        }

        /// <summary>
        /// Размер.
        /// </summary>
        [DataMember]
        public System.Drawing.Size? Size
        {
            get { return _size; }
            set { _size = value; }
        }
        private System.Drawing.Size? _size;

        /// <summary>
        /// Позиция.
        /// </summary>
        [DataMember]
        public System.Drawing.Point? XYPosition
        {
            get { return _xyPosition; }
            set { _xyPosition = value; }
        }
        private System.Drawing.Point? _xyPosition;

        /// <summary>
        /// Задает соотношение сторон отображаемого контента. (напр.: 4:3)
        /// </summary>
        [DataMember]
        public string AspectRatio
        {
            get { return _aspectRatio; }
            set { _aspectRatio = value; }
        }
        private string _aspectRatio;

        [DataMember]
        public System.Drawing.Point? RGBSize
        {
            get { return _rgbSize; }
            set { _rgbSize = value; }
        }
        private System.Drawing.Point? _rgbSize;

        [DataMember]
        public System.Drawing.Point? RGBXYPosition
        {
            get { return _rgbXYPosition; }
            set { _rgbXYPosition = value; }
        }
        private System.Drawing.Point? _rgbXYPosition;

        /// <summary>
        /// Not filled in by SourceCreator.
        /// </summary>
        [DataMember]
        public int? Place
        {
            get { return _place; }
            set { _place = value; }
        }
        private int? _place;

        /// <summary>
        /// Null means the header setting was not given; this property is not a DataMember, so it is
        /// not serialized.
        /// </summary>
        public bool? ShowHeader { get; set; }
        
        /// <summary>
        /// Размер медиа-программы.
        /// </summary>
        [DataMember]
        public System.Drawing.Size? MediaSize
        {
            get { return _mediaSize; }
            set { _mediaSize = value; }
        }
        private System.Drawing.Size? _mediaSize;

        /// <summary>
        /// Иконка, отображаемая в списке источников.
        /// </summary>
        [DataMember]
        public System.Drawing.Image Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        private System.Drawing.Image _icon;

        /// <summary>
        /// Иконка, отображаемая после нажатия на нее в списке источников.
        /// </summary>
        [DataMember]
        public System.Drawing.Image Preview
        {
            get { return _preview; }
            set { _preview = value; }
        }
        private System.Drawing.Image _preview;

        /// <summary>
        /// Комментарии к источнику.
        /// </summary>
        [DataMember]
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        private string _comment;
        
        /// <summary>
        /// Тип источника.
        /// </summary>
        [DataMember]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        private string _type;

        /// <summary>
        /// Адрес источника видеопотока.
        /// </summary>
        [DataMember]
        public string ContentURL
        {
            get { return _contentURL; }
            set { _contentURL = value; }
        }
        
        private string _contentURL;
        private string _contentURLUsername;
        private string _contentURLPassword;
        private string _playListFilesString;

        /// <summary>
        /// Размер файла.
        /// </summary>
        [DataMember]
        public int? FileContentSize
        {
            get { return _fileContentSize; }
            set { _fileContentSize = value; }
        }
        private int? _fileContentSize;

        /// <summary>
        /// Дата модификации.
        /// </summary>
        [DataMember]
        public DateTime FileContentModifiedDate
        {
            get { return _fileContentModifiedDate; }
            set { _fileContentModifiedDate = value; }
        }
        private DateTime _fileContentModifiedDate;

        /// <summary>
        /// Уникальный идентификатор.
        /// </summary>
        [DataMember]
        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }
        private string _id;

        /// <summary>
        /// Тип источнкиа.
        /// </summary>
        [DataMember]
        public string AttType
        {
            get { return _attType; }
            set { _attType = value; }
        }
        private string _attType;

        /// <summary>
        /// Позиция источника по оси Z.
        /// </summary>
        [DataMember]
        public int? Zindex
        {
            get { return _zindex; }
            set { _zindex = value; }
        }
        private int? _zindex;

        /// <summary>
        /// Заменять ли верхние источники при запуске.
        /// </summary>
        private bool? _sendToTop;
        
        /// <summary>
        /// Путь для закачки источника.
        /// </summary>
        private string _pathToDownload;

        /// <summary>
        /// Holds already URL-decoded text.
        /// </summary>
        [DataMember]
        public string HeaderText { get; set; }
    }
}
