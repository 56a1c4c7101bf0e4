/*
 * Maps a persisted source record (sourceType) to PDFSourceMeta and back. The Assign* methods read
 * named parameters: "pages-count" and "start-page" from metainfo, and "current-page",
 * "current-zoom" and "scroll-position" from the work parameters. The *Type methods write the same
 * names back. Each read has its own try block, so a missing, blank or malformed parameter leaves
 * only that meta value unset and the other values still load.
 */
using System;
using System.Linq;
using Persistence.XSD;
using Plugins.SourceCreation;
using ConvertingTools;
using Interfaces;
using NLog;

namespace PDF.SourceCreation
{
    public class PDFSourceCreator : SourceCreator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        protected override void AssignAttributes(sourceType source, Interfaces.ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, Interfaces.ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);

            PDFSourceMeta pdfSourceMeta = (PDFSourceMeta)sourceMeta;

            try
            {
                // First throws InvalidOperationException when no parameter has this name, and a
                // null list or Value throws NullReferenceException; these and a non-numeric or
                // out-of-range number are caught below, so PagesCount stays null.
                string pageCount = source.metainfo.parameter.First(a => a.name == "pages-count").Value.Trim();
                pdfSourceMeta.PagesCount = int.Parse(pageCount);
            }
            catch (FormatException)
            { }
            catch (OverflowException)
            { }
            catch (InvalidOperationException)
            { }
            catch (ArgumentNullException)
            { }
            catch (NullReferenceException)
            { }
        }

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            PDFSourceMeta pdfSourceMeta = (PDFSourceMeta)sourceMeta;

            // -1 marks "no start page" and stays in place when the parameter is absent or bad.
            int startPage = -1;
            string startPageStr;
            try
            {
                startPageStr = source.metainfo.parameter.First(a => a.name == "start-page").Value.Trim();
                startPage = int.Parse(startPageStr);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
            try
            {
                // A positive start page from metainfo overrides the saved current page: start-page
                // "5" with current-page "12" gives CurrentPage 5, while a start-page of "0" or
                // none falls back to 12.
                if (startPage <= 0)
                {
                    string currentPage = source.workparameters.First(a => a.name == "current-page").Value.Trim();
                    pdfSourceMeta.CurrentPage = int.Parse(currentPage);
                }
                else
                {
                    pdfSourceMeta.CurrentPage = startPage;
                }
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }

            try
            {
                string currentZoom = source.workparameters.First(a => a.name == "current-zoom").Value.Trim();
                // A failure here leaves CurrentZoom null, whatever happened to the page, because
                // it has its own try block.
                pdfSourceMeta.CurrentZoom = StringToInt.ConvertStringToInt(currentZoom);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }

            string scrollPosition = string.Empty;
            try
            {
                scrollPosition = source.workparameters.First(a => a.name == "scroll-position").Value;
                // Expects the "XxY" text written by ScrollPosition.ToString, so "10x250" splits
                // into "10" and "250"; a part count other than two is logged.
                string[] xy = scrollPosition.Split('x');
                if (xy.Length != 2)
                    logger.Error("Параметр scroll-position неверно сформирован. (" + scrollPosition + ")");
                pdfSourceMeta.ScrollPosition1 = new PDFSourceMeta.ScrollPosition()
                {
                    X = StringToInt.ConvertStringToInt(xy[0].Trim()),
                    Y = StringToInt.ConvertStringToInt(xy[1].Trim())
                };
            }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
            catch (FormatException) { }
            catch (OverflowException) { }
        }

        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new PDFSourceMeta();
        }

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            PDFSourceMeta pdfSourceMeta = (PDFSourceMeta)_sourceMeta;
            if (pdfSourceMeta.CurrentPage.HasValue)
            {
                // Written only when set, so a null page leaves no "current-page" entry and the
                // next load treats it as absent.
                _source.workparameters.Add(new parameterType
                {
                    name = "current-page",
                    Value = pdfSourceMeta.CurrentPage.Value.ToString()
                });
            }
            if (pdfSourceMeta.ScrollPosition1 != null)
            {
                // Uses the "XxY" form that AssignWorkParameters splits on 'x'.
                _source.workparameters.Add(new parameterType
                {
                    name = "scroll-position",
                    Value = pdfSourceMeta.ScrollPosition1.ToString()
                });
            }
            if (pdfSourceMeta.CurrentZoom.HasValue)
            {
                _source.workparameters.Add(new parameterType
                {
                    name = "current-zoom",
                    Value = pdfSourceMeta.CurrentZoom.Value.ToString()
                });
            }
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            PDFSourceMeta pdfSourceMeta = (PDFSourceMeta)_sourceMeta;
            // Adds "pages-count" only when it is known; AssignMetaInfo reads it back with
            // int.Parse.
            if (pdfSourceMeta.PagesCount != null && pdfSourceMeta.PagesCount != null)
            {
                _source.metainfo.parameter.Add(new parameterType
                {
                    name = "pages-count",
                    Value = pdfSourceMeta.PagesCount.Value.ToString()
                });
            }
        }
    }

}
