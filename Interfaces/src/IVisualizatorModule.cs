using System;
using Persistence.XSD;
using Visualization;

namespace Interfaces
{
    /// <summary>
    /// Делегат, определяющий событие потерянного управления.
    /// Создается, когда пользователь закрыват окно приложения.
    /// </summary>
    public delegate void SourceClosedEventHandler(Object sender, EventArgs e);

    /// <summary>
    /// Raised with the id and window handle of a source once its window appears.
    /// </summary>
    public delegate void SourceShownEventHandler(Object sender, SourceShownEventArgs e);

    /// <summary>
    /// Интерфейс визуализатора для создания собственных визуализаторов.
    /// </summary>
    public interface IVisualizatorModule:IDisposable
    {
        /// <summary>
        /// Открытие нового источника на экране.
        /// </summary>
        /// <param name="source">Данные нового источника.</param>
        void ShowSource(sourceType source, ISourceCreator sourceCreator);

        /// <summary>
        /// Closes the source with this id, the same id the other per-id calls take.
        /// </summary>
        void CloseSource(String id);

        /// <summary>
        /// Preview bytes built by the module itself; only used when NeedCustomSourcePreview returns
        /// true.
        /// </summary>
        byte[] GetCustomSourcePreview(string id);

        /// <summary>
        /// Проверка необходимости генерировать превьюху
        /// </summary>
        bool NeedCustomSourcePreview();

        /// <summary>
        /// Определяет событие потерянного управления.
        /// </summary>
        event SourceClosedEventHandler SourceClosedEvent;

        /// <summary>
        /// Event raised when a source window has been shown.
        /// </summary>
        event SourceShownEventHandler SourceShownEvent;

        /// <summary>
        /// Applies changed source data to a source that is already shown.
        /// </summary>
        void SourceChange(sourceType source);

        /// <summary>
        /// Moves the window of the given source above the others.
        /// </summary>
        void BringSourceOnTop(String id);

        /// <summary>
        /// Replaces the factory used to build source descriptions.
        /// </summary>
        void SetSourceCreator(ISourceCreator sourceCreator);

        /// <summary>
        /// Returns the form handle as an int rather than IntPtr.
        /// </summary>
        int GetFormHandle(String id);

        /// <summary>
        /// Prepares the module before sources are shown.
        /// </summary>
        void Init();


        /// <summary>
        /// Returns the description of the shown source with this id.
        /// </summary>
        SourceDescription GetSourceDescription(string id);
    }
}
