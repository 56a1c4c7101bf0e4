using Persistence.XSD;

namespace Interfaces
{
    /// <summary>
    /// Фабрика, создающая по данным источника его описание
    /// </summary>
    public interface ISourceCreator
    {
        /// <summary>
        /// Создает описание источника по его данным
        /// </summary>
        /// <param name="source">данные источника</param>
        /// <returns>описание источника</returns>
        ISourceMeta CreateSource(sourceType source);
        /// <summary>
        /// Creates a description with no source data behind it.
        /// </summary>
        ISourceMeta CreateInitialSourceMeta();
        /// <summary>
        /// Reverse of CreateSource, turning a description back into source data.
        /// </summary>
        sourceType CreateSourceType(ISourceMeta sourceMeta);
    }
}
