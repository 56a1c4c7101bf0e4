using System;
using System.Drawing;

namespace Interfaces
{
    public interface ISourceMeta
    {
        /// <summary>
        /// Tells whether the plugin must download the resource before showing it.
        /// </summary>
        bool PluginNeedDownload();


        #region Размеры и положения

        /// <summary>
        /// Размер окна источника
        /// </summary>
        Nullable<Size> Size { get; set; }

        /// <summary>
        /// Положение окна источника
        /// </summary>
        Nullable<Point> XYPosition { get; set; }

        /// <summary>
        /// Соотношение сторон окна источника
        /// </summary>
        string AspectRatio { get; set; }

        /// <summary>
        /// Размер области воспроизвдения
        /// </summary>
        Nullable<Point> RGBSize { get; set; }

        /// <summary>
        /// Положение области воспроизведения
        /// </summary>
        Nullable<Point> RGBXYPosition { get; set; }

        /// <summary>
        /// Nullable like the other layout values, so null means not set.
        /// </summary>
        Nullable<int> Place { get; set; }

        /// <summary>
        /// Stacking order of the source window; null means not set.
        /// </summary>
        Nullable<int> Zindex { get; set; }
        #endregion


        #region Заголовок

        /// <summary>
        /// Text of the window header, shown only when ShowHeader allows it.
        /// </summary>
        string HeaderText { get; set; }

        /// <summary>
        /// Nullable so that an unset value can be told apart from false.
        /// </summary>
        Nullable<bool> ShowHeader { get; set; }

        #endregion


        #region Предпросмотры и иконки

        /// <summary>
        /// Размер ресурса источника (фотографии, видео)
        /// </summary>
        Nullable<Size> MediaSize { get; set; }

        /// <summary>
        /// Иконка источника
        /// </summary>
        Image Icon { get; set; }

        /// <summary>
        /// Предпросмотр источника
        /// </summary>
        Image Preview { get; set; }

        /// <summary>
        /// Комментарий
        /// </summary>
        string Comment { get; set; }
        #endregion


        #region Данные для работы

        /// <summary>
        /// Тип источника
        /// </summary>
        string Type { get; set; }

        /// <summary>
        /// URL ресурса
        /// </summary>
        string ContentURL { get; set; }

        /// <summary>
        /// Имя пользователя для доступа к ресурсу
        /// </summary>
        string ContentURLUsername { get; set; }

        /// <summary>
        /// Пароль для доступа к ресурсу
        /// </summary>
        string ContentURLPassword { get; set; }

        /// <summary>
        /// Playlist files packed into one string.
        /// </summary>
        string PlayListFilesString { get; set; }

        #endregion


        #region Данные для синхронизации

        /// <summary>
        /// Size of the file content, compared with the modified date when syncing; null means
        /// unknown.
        /// </summary>
        Nullable<int> FileContentSize { get; set; }

        /// <summary>
        /// Not nullable, unlike the size, so a value is always present.
        /// </summary>
        DateTime FileContentModifiedDate { get; set; }

        #endregion


        #region Для идентификации и у специфичные

        /// <summary>
        /// Identifier used by the service and agent calls that take a source id.
        /// </summary>
        string ID { get; set; }

        string AttType { get; set; }

        /// <summary>
        /// Where the resource is stored when PluginNeedDownload is true.
        /// </summary>
        string PathToDownload { get; set; }

        #endregion
    }
}
