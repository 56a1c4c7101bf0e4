/*
 * Serves the PDF plugin's process communication as one WCF service instance that handles one call
 * at a time. It gives the base controller a PDF source creator and, when the source changes,
 * copies the page, scroll and zoom values from the incoming metadata onto the form being shown.
 */
using Interfaces;
using PDF.SourceCreation;
using PDF.UI;
using Plugins.ProcessCommunication;
using System;
using System.ServiceModel;

namespace PDF.ProcessCommunication
{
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
            PDFSourceMeta pdfSourceMeta = (PDFSourceMeta)sourceMeta;
            // Both casts assume the PDF types; any other meta or form type throws
            // InvalidCastException here.
            PDFFormVisagesoft pdfForm = (PDFFormVisagesoft)form;

            if (pdfForm.WasError()) return;
            // A given page takes priority over scrolling: the scroll position is applied only when
            // the meta carries no page.
            if (pdfSourceMeta.CurrentPage.HasValue)
            {
                    pdfForm.CurrentPage = pdfSourceMeta.CurrentPage.Value;
            }
            else
            {
                if (pdfSourceMeta.ScrollPosition1 != null)
                    pdfForm.ScrollPosition = pdfSourceMeta.ScrollPosition1;
            }

            if (pdfSourceMeta.CurrentZoom.HasValue)
            {
                    pdfForm.CurrentZoom = pdfSourceMeta.CurrentZoom.Value;
            }
            if (pdfSourceMeta.CurrentPage.HasValue)
            {
                    pdfForm.CurrentPage = pdfSourceMeta.CurrentPage.Value;
             }
        }
    }
}
