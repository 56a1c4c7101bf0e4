/*
 * Translates between the stored source record and a WordSourceMeta in both directions. Reading
 * fills PagesCount from the meta info, and CurrentPage, CurrentZoom and ScrollPosition1 from the
 * work parameters; writing adds a name/value parameter for each of those that is set. Every
 * override calls its base method first and then casts the meta to WordSourceMeta, so any other
 * meta type fails with InvalidCastException. Each value is read in its own try block, so a missing
 * or bad entry leaves only that property unassigned while the others are still read.
 */
using System.Linq;
using Interfaces;
using NLog;
using Persistence.XSD;
using Plugins.SourceCreation;

namespace WordPlugin.SourceCreation
{
    public class WordSourceCreator : SourceCreator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region Source to SourceMeta

        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        /// <summary>
        /// A missing or unparsable "pages-count" leaves PagesCount null.
        /// </summary>
        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);

            WordSourceMeta _sourceMeta = (WordSourceMeta)sourceMeta;

            try
            {
                // First throws InvalidOperationException when no parameter has this name, and a
                // null parameter list or Value gives NullReferenceException; both are caught
                // below. " 12 " trims to "12" and parses to 12.
                string sPagesCount = source.metainfo.parameter.First(a => a.name == "pages-count").Value.Trim();
                _sourceMeta.PagesCount = int.Parse(sPagesCount);
            }
            catch (System.FormatException) { }
            catch (System.OverflowException) { }
            catch (System.InvalidOperationException) { }
            catch (System.ArgumentNullException) { }
            catch (System.NullReferenceException) { }
        }

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            WordSourceMeta _sourcemeta = (WordSourceMeta)sourceMeta;

            // A positive "start-page" from the meta info takes precedence over the saved
            // "current-page".
            int startPage = -1;
            // Unlike the other blocks, this one also catches System.Exception, so any failure
            // while reading start-page leaves startPage at -1.
            try
            {
                string _startPage = source.metainfo.parameter.First(a => a.name == "start-page").Value.Trim();
                startPage = int.Parse(_startPage);
            }
            catch (System.FormatException) { }
            catch (System.OverflowException) { }
            catch (System.InvalidOperationException) { }
            catch (System.ArgumentNullException) { }
            catch (System.NullReferenceException) { }
            catch (System.Exception) { }

            try
            {
                // The default -1, or a parsed 0 or negative value, falls back to current-page:
                // start-page "3" with current-page "7" gives 3, while start-page "0" gives 7. If
                // neither can be read, CurrentPage is not assigned.
                if (startPage <= 0)
                {
                    string _currentPage = source.workparameters.First(a => a.name == "current-page").Value.Trim();
                    _sourcemeta.CurrentPage = int.Parse(_currentPage);
                }
                else
                {
                    _sourcemeta.CurrentPage = startPage;
                }
            }
            catch (System.FormatException) { }
            catch (System.OverflowException) { }
            catch (System.InvalidOperationException) { }
            catch (System.ArgumentNullException) { }
            catch (System.NullReferenceException) { }

            // A missing or unreadable zoom leaves CurrentZoom null, so receivers keep their own
            // zoom.
            try
            {
                string _currentZoom = source.workparameters.First(a => a.name == "current-zoom").Value.Trim();
                // This is the shared zoom value rather than a Word percentage; the forms'
                // CurrentZoom setters scale it against their own fitted zoom.
                _sourcemeta.CurrentZoom = ConvertingTools.StringToInt.ConvertStringToInt(_currentZoom);
            }
            catch (System.FormatException) { }
            catch (System.OverflowException) { }
            catch (System.InvalidOperationException) { }
            catch (System.ArgumentNullException) { }
            catch (System.NullReferenceException) { }

            string _scrollPosition = string.Empty;
            try
            {
                _scrollPosition = source.workparameters.First(a => a.name == "scroll-position").Value;
                // "120x45" splits into X 120 and Y 45; the split is on lowercase x only, so
                // "120X45" yields one part and is logged as malformed.
                string[] position = _scrollPosition.Split(new char[] { 'x' });
                // A malformed value is only logged, and ScrollPosition1 stays null.
                if (position.Length != 2) logger.Error("Параметр scroll-position неверно сформирован. (" + _scrollPosition + ")");
                else _sourcemeta.ScrollPosition1 = new WordSourceMeta.ScrollPosition { X = ConvertingTools.StringToInt.ConvertStringToInt(position[0].Trim()), Y = ConvertingTools.StringToInt.ConvertStringToInt(position[1].Trim()) };
            }
            catch (System.InvalidOperationException) { }
            catch (System.ArgumentNullException) { }
            catch (System.NullReferenceException) { }
            catch (System.FormatException) { }
            catch (System.OverflowException) { }
        }
        #endregion

        #region SourceMeta to Source

        public override ISourceMeta CreateInitialSourceMeta()
        {
            // The Assign methods cast to WordSourceMeta, which this instance satisfies.
            return new WordSourceMeta();
        }

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        /// <summary>
        /// Only values that are set are written, so the receiver changes only those.
        /// </summary>
        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            WordSourceMeta _sourcemeta = (WordSourceMeta)_sourceMeta;
            if (_sourcemeta.CurrentPage != null)
            {
                _source.workparameters.Add(new parameterType { name = "current-page", Value = _sourcemeta.CurrentPage.Value.ToString() });
            }
            if (_sourcemeta.ScrollPosition1 != null)
            {
                // Reading splits this value on 'x' into two numbers, so the text written here must
                // have that form to be read back.
                _source.workparameters.Add(new parameterType { name = "scroll-position", Value = _sourcemeta.ScrollPosition1.ToString() });
            }
            if (_sourcemeta.CurrentZoom != null)
            {
                _source.workparameters.Add(new parameterType { name = "current-zoom", Value = _sourcemeta.CurrentZoom.Value.ToString() });
            }
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            WordSourceMeta _sourcemeta = (WordSourceMeta)_sourceMeta;
            if (_sourcemeta.PagesCount != null && _sourcemeta.PagesCount != null)
            {
                // The page count goes into the meta info rather than the work parameters, the same
                // place AssignMetaInfo reads it from.
                _source.metainfo.parameter.Add(new parameterType { name = "pages-count", Value = _sourcemeta.PagesCount.ToString() });
            }
        }
        #endregion

    }
}
