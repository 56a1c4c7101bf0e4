/*
 * Acts as the plugin's WCF service: one instance takes calls one at a time and creates Excel
 * source creators. When a source change arrives, it applies the change's scroll position, zoom and
 * current sheet to the open ExcelForm.
 */
using System.Linq;


namespace ExcelPlugin.ProcessCommunication
{
    using Interfaces;
    using Plugins.ProcessCommunication;
    using System.ServiceModel;
    using global::ExcelPlugin.SourceCreation;
    using global::ExcelPlugin.UI;


    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single,
        IncludeExceptionDetailInFaults = true)]
    public class ExcelProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new ExcelSourceCreator();
        }
        
        protected override void SourceChange(ISourceMeta sourceMeta)
        {
            base.SourceChange(sourceMeta);
            // Both casts throw if the base hands over a meta or form of another type.
            var excelSourceMeta = (ExcelSourceMeta)sourceMeta;
            var excelform = (ExcelForm)form;

            if (!excelform.WasError())
            {
                // Only present values are applied, so a change carrying just a zoom leaves the
                // sheet and scroll alone.
                if (excelSourceMeta.ScrollPosition1 != null)
                {
                    excelform.ScrollPosition = excelSourceMeta.ScrollPosition1;
                }
                if (excelSourceMeta.CurrentZoom != null)
                {
                    excelform.CurrentZoom = excelSourceMeta.CurrentZoom.Value;
                }
                if (excelSourceMeta.CurrentList != null)
                {
                    excelform.CurrentList = excelSourceMeta.CurrentList.Value;
                }
            }
        }
    }
}
