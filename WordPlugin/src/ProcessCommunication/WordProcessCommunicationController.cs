using System;
using System.Linq;
using System.ServiceModel;
using Plugins.ProcessCommunication;
using WordPlugin.SourceCreation;
using Plugins.SourceCreation;
using NLog;
using WordPlugin.UI;
using Interfaces;

namespace WordPlugin.ProcessCommunication
{
    /// <summary>
    /// A single instance handles one call at a time, so incoming view changes are applied one after
    /// another.
    /// </summary>
    [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single, // создается единственный экземпляр
    ConcurrencyMode = ConcurrencyMode.Single, // однопоточный режим
    IncludeExceptionDetailInFaults = true)] // чтобы передавалась информация об исключениях сервиса
    public class WordProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override Interfaces.ISourceCreator CreateSourceCreator()
        {
            return new SourceCreation.WordSourceCreator();
        }



        /// <summary>
        /// Applies received view changes to the form: zoom first, then page, then scroll.
        /// </summary>
        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            

            WordSourceMeta _syncData = (WordSourceMeta)sourceMeta;
            WordForm _form = (WordForm)form;


            // Incoming changes are skipped once the form has reported an error.
            if (!_form.WasError())
            {
                if (_syncData.CurrentZoom != null)
                {
                    _form.CurrentZoom = _syncData.CurrentZoom.Value;
                }
                if (_syncData.CurrentPage != null)
                {
                    _form.CurrentPage = _syncData.CurrentPage.Value;
                }
                if (_syncData.ScrollPosition1 != null)
                {
                    // Scroll last, because a page change resets scrolling to 0x0.
                    _form.ScrollPosition = _syncData.ScrollPosition1;
                }
            }
        }
    }
}
