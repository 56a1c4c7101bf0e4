/*
 * Translates between the persisted source record and ExcelSourceMeta. Reading takes the sheet
 * count from meta info, and the current sheet, zoom and scroll position from work parameters. Each
 * read sits in its own try, so a missing or malformed entry leaves just that property null.
 * Writing adds a parameter only for each property that has a value, under the names the reader
 * looks for, so a saved view reads back as it was.
 */
using System.Linq;
namespace ExcelPlugin.SourceCreation
{
    using System;
    
    using Interfaces;
    using NLog;
    using Plugins.SourceCreation;
    using Persistence.XSD;
    using Plugins.Metadata;

    public class ExcelSourceCreator : SourceCreator
    {
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        /// <summary>
        /// Runs the base mapping first, then adds the Excel sheet count.
        /// </summary>
        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            var sm = (ExcelSourceMeta)sourceMeta;

            try
            {
                // First throws InvalidOperationException when no lists-count entry exists and
                // ArgumentNullException when the parameter list is null, and a null Value fails at
                // Trim. Each case is caught below, and ListsCount stays null.
                sm.ListsCount = int.Parse(source.metainfo.parameter.First(a => a.name == "lists-count").Value.Trim());
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (NullReferenceException)
            {
            }
        }

        protected override void AssignWorkParameters(sourceType source,  ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source,  sourceMeta);
            var sm = (ExcelSourceMeta)sourceMeta;            

            
            // -1 marks that no start-list was found; it, and any value of 0 or less, sends the
            // lookup to the saved current page.
            int startList = -1; 

            // Номер страницы документа, которая должна отобразиться при открытии
            try
            {
                // start-list comes from meta info, while the saved page below comes from work
                // parameters.
                var listStr = source.metainfo.parameter.First(a => a.name == "start-list").Value.Trim();
                startList = int.Parse(listStr);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (NullReferenceException)
            {
            }

            // Номер страницы документа, которая должна отобразиться при открытии
            try
            {
                // Example: start-list "3" gives sheet 3 whatever current-page holds. Start-list
                // "0", or none, falls back to current-page, and if that is missing too,
                // CurrentList stays null.
                if (startList <= 0)
                {
                    var currentListStr = source.workparameters.First(a => a.name == "current-page").Value.Trim();
                    sm.CurrentList = int.Parse(currentListStr);
                }
                else
                {
                    sm.CurrentList = startList;
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (NullReferenceException)
            {
            }

            

            // An absent or unparsable zoom leaves CurrentZoom null, so the form keeps its default
            // of 100.
            try
            {
                var currentZoomStr = source.workparameters.First(a => a.name == "current-zoom").Value.Trim();                

                // The value is a zoom percentage, e.g. "100".
                sm.CurrentZoom = ConvertingTools.StringToInt.ConvertStringToInt(currentZoomStr);
            }            
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (NullReferenceException)
            {
            }

            var currentScrollPosition = string.Empty;
            try
            {
                // The whole value is split on 'x' and each part trimmed: "30x120" gives X 30 and Y
                // 120, while "30x120x5" or "30" is logged and leaves ScrollPosition1 null.
                currentScrollPosition = source.workparameters.First(a => a.name == "scroll-position").Value;
                var scroll = currentScrollPosition.Split('x');
                if (scroll.Length != 2)
                    logger.Error("Параметр scroll-position неверно сформирован. (" + currentScrollPosition + ")");
                else
                    sm.ScrollPosition1 = new ExcelSourceMeta.ScrollPosition()
                                             {
                                                 X = ConvertingTools.StringToInt.ConvertStringToInt(scroll[0].Trim()), 
                                                 Y = ConvertingTools.StringToInt.ConvertStringToInt(scroll[1].Trim())
                                             };
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentNullException)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            
        }

        /// <summary>
        /// Returns a meta with every property null.
        /// </summary>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new ExcelSourceMeta();
        }
        
        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {            
            base.AssignAttributeType(_source, _sourceMeta);            
        }

        /// <summary>
        /// Writes the current-page, scroll-position and current-zoom work parameters, each only
        /// when set; these names match the ones AssignWorkParameters reads, and start-list is never
        /// written.
        /// </summary>
        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            var sm = (ExcelSourceMeta)_sourceMeta;
            if (sm.CurrentList.HasValue)
            {
                _source.workparameters.Add(new parameterType { name = "current-page", Value = sm.CurrentList.Value.ToString() });
            }
            if (sm.ScrollPosition1 != null)
            {
                _source.workparameters.Add(new parameterType { name = "scroll-position", Value = sm.ScrollPosition1.ToString() });
            }

            if (sm.CurrentZoom.HasValue)
            {
                _source.workparameters.Add(new parameterType { name = "current-zoom", Value = sm.CurrentZoom.Value.ToString() });
            }
           
        }

        /// <summary>
        /// Adds lists-count to meta info only when the count is known; the nullable's ToString
        /// gives the plain number.
        /// </summary>
        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            var sm = (ExcelSourceMeta)_sourceMeta;

            if (sm.ListsCount.HasValue)
            {
                if (sm.ListsCount.HasValue)
                    _source.metainfo.parameter.Add(new parameterType { name = "lists-count", Value = sm.ListsCount.ToString() });
            }
        }
    }
}
