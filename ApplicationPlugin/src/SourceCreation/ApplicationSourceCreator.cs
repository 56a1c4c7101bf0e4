/*
 * Source creator for the application plugin, where a newly added source starts from a default
 * SourceMeta and all other creation behavior comes from SourceCreator.
 */
using Interfaces;
using Plugins;
using Plugins.SourceCreation;

namespace ApplicationPlugin.SourceCreation
{
    public class ApplicationSourceCreator : SourceCreator
    {
        #region Public override methods

        /// <summary>
        /// Создание начальной модели при добавлении в панель указанного источника
        /// </summary>
        /// <returns>Модель источника</returns>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new SourceMeta();
        }

        #endregion Public override methods
    }
}
