/*
 * Runs in the plugin process as a WCF service with one shared instance that handles one call at a
 * time. It supplies the application source creator to the base controller and reports the main
 * form's window handle.
 */
using System.ServiceModel;
using Interfaces;
using Plugins.ProcessCommunication;
using ApplicationPlugin.SourceCreation;
using ApplicationPlugin.UI;

namespace ApplicationPlugin.ProcessComunnication
{
    /// <summary>
    /// Контроллер взаимодействия формы плагина с внешними процессами
    /// </summary>
    /// <remarks>Используется в процессе плагина</remarks>    
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                            ConcurrencyMode = ConcurrencyMode.Single,
                            IncludeExceptionDetailInFaults = true)]
    internal class ApplicationProcessComunnicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new ApplicationSourceCreator();
        }

        /// <summary>
        /// This only delegates to the base implementation.
        /// </summary>
        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
        }


        public override int GetFormHandle()
        {
            // The form must be a MainForm, or the cast throws InvalidCastException.
            return ((MainForm)form).AppWindowHandle.ToInt32();
        }

    }
}
