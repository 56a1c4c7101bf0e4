using Interfaces;
using PDF.SourceCreation;
using PDF.UI;
using Plugins.ProcessCommunication;
using System;
using System.ServiceModel;

namespace PDF.ProcessCommunication
{
    /// <summary>
    /// A single instance with single concurrency, so commands from the controller are handled one
    /// at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class PDFProcessCommunicationController : PluginProcessCommunicateController
    {
        protected override ISourceCreator CreateSourceCreator()
        {
            return new PDFSourceCreator();
        }

        protected override void SourceChange(ISourceMeta sourceMeta)
        {
           
            base.SourceChange(sourceMeta);
            PDFSourceMeta pdfSM = (PDFSourceMeta)sourceMeta;
            PDFFormVisagesoft pdfF = (PDFFormVisagesoft)form;

            if (pdfF.WasError()) return;
            // A page change takes priority; the scroll position is applied only when no page is
            // given.
            if (pdfSM.CurrentPage.HasValue)
            {
                    pdfF.CurrentPage = pdfSM.CurrentPage.Value;
            }
            else
            {
                if (pdfSM.ScrollPosition1 != null)
                    pdfF.ScrollPosition = pdfSM.ScrollPosition1;
            }

            if (pdfSM.CurrentZoom.HasValue)
            {
                    pdfF.CurrentZoom = pdfSM.CurrentZoom.Value;
            }
            // The page is set again after zoom, since changing the zoom can move the viewer to
            // another page.
            if (pdfSM.CurrentPage.HasValue)
            {
                    pdfF.CurrentPage = pdfSM.CurrentPage.Value;
             }
        }
    }
}
