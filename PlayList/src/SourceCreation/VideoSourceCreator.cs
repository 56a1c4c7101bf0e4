/*
 * Converts between the XML source record (sourceType) and PlaylistSourceMeta by extending the base
 * SourceCreator hooks. Reading fills Duration from the metainfo "duration" parameter, and fills
 * PlayRange, State, CurretPlayPosition, GoNext, GoPrevious, AutoStart and Loop from named work
 * parameters. Each parameter is read in its own try block, so a missing or malformed one leaves
 * only its own field unset. Writing back adds just "duration" and "current-play-position". Every
 * hook calls its base version first, and each cast assumes the meta object came from
 * CreateInitialSourceMeta.
 */
using System;
using System.Linq;
using Plugins.SourceCreation;
using Interfaces;
using Persistence.XSD;
using ConvertingTools;

namespace PlayList.SourceCreation
{
    public class VideoSourceCreator : SourceCreator
    {
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            // The cast throws InvalidCastException for any other ISourceMeta, and that exception
            // is not caught here.
            var meta = (PlaylistSourceMeta)sourceMeta;
            // продолжительность (параметр meta)
            try
            {
                // First throws InvalidOperationException when no "duration" parameter exists. A
                // null metainfo, parameter list or Value gives NullReferenceException instead.
                // Both are caught below, and Duration keeps its previous value.
                var duration = source.metainfo.parameter.First(a => a.name == "duration").Value.Trim();
                meta.Duration = StringToInt.ConvertStringToInt(duration);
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

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            var meta = (PlaylistSourceMeta)sourceMeta;

            // интервал воспроизвдения (play-range)(рабочий параметр)
            string interval = string.Empty;
            try
            {
                // The expected form is start, then x, then stop. For example "1500x9000" gives
                // Start 1500 and Stop 9000, with spaces around each part trimmed.
                interval = source.workparameters.First(a => a.name == "play-range").Value;
                string[] intervals = interval.Split('x');

                // This check only logs. With three or more parts the first two are still used, so
                // "1x2x3" gives 1 and 2. With one part, intervals[1] throws
                // IndexOutOfRangeException, which is caught below after PlayRange was already
                // created and Start set.
                if (intervals.Length != 2) logger.Error("Параметр play-range неверно сформирован. (" + interval + ")");

                meta.PlayRange = new PlaylistSourceMeta.PlayRangeType();
                meta.PlayRange.Start = StringToInt.ConvertStringToInt(intervals[0].Trim());
                meta.PlayRange.Stop = StringToInt.ConvertStringToInt(intervals[1].Trim());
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
            catch (IndexOutOfRangeException)
            {
            }
            // текущий статус (state)(рабочий параметр)
            string status = string.Empty;
            try
            {
                // Trim runs before the null test, so a null Value ends in the
                // NullReferenceException handler rather than mapping to initial.
                status = source.workparameters.First(a => a.name == "state").Value.Trim();
                PlaylistSourceMeta.StateType state;
                // An empty or whitespace-only value means initial. Any other text must match a
                // StateType name with the same letter case, or Enum.Parse throws ArgumentException
                // and State stays unchanged.
                if (status == null || status.CompareTo(string.Empty) == 0) state = PlaylistSourceMeta.StateType.initial;
                else state = (PlaylistSourceMeta.StateType)Enum.Parse(typeof(PlaylistSourceMeta.StateType), status);

                meta.State = state;
            }
            catch (ArgumentException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (NullReferenceException)
            {
            }
            // текущая позиция воспроизведения (current-play-position)(рабочий параметр)
            string currentPlayPosition = string.Empty;
            try
            {
                currentPlayPosition = source.workparameters.First(a => a.name == "current-play-position").Value.Trim();
                meta.CurretPlayPosition = StringToInt.ConvertStringToInt(currentPlayPosition);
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
            // переход к следующему или предыдущему

            try
            {
                var goToNext = source.workparameters.First(a => a.name == "go-to-next").Value.Trim();
                // Only "true" in any letter case gives true, while "yes" or "1" give false. A
                // missing go-to-next parameter leaves GoNext untouched, because First's
                // InvalidOperationException is caught.
                meta.GoNext = goToNext.ToLower().Equals("true");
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

            try
            {
                var goPrev = source.workparameters.First(a => a.name == "go-prev").Value.Trim();
                // Same rule as go-to-next: case-insensitive "true", and the field is left as it
                // was when the parameter is absent.
                meta.GoPrevious = goPrev.ToLower().Equals("true");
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

            // автостарт (autostart)(рабочий параметр)
            try
            {
                var autostart = source.workparameters.First(a => a.name == "autostart").Value.Trim();
                // Parsed the same way as go-to-next, so "TRUE" starts playback and any other text
                // disables it.
                meta.AutoStart = autostart.ToLower().Equals("true");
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
            // loop воспроизведения

            try
            {
                var loop = source.workparameters.First(a => a.name == "loop").Value.Trim();
                meta.Loop = loop.ToLower().Equals("true");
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

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            var meta = (PlaylistSourceMeta)_sourceMeta;
            //Duration
            if (meta.Duration.HasValue)
            {
                // Written only when Duration has a value. Add requires _source.metainfo.parameter
                // to be non-null once the base call returns.
                _source.metainfo.parameter.Add(new parameterType { name = "duration", Value = meta.Duration.Value.ToString() });
            }
        }

        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            var meta = (PlaylistSourceMeta)_sourceMeta;
            // Only current-play-position is written here; the other work parameters read above are
            // not added by this override.
            if (meta.CurretPlayPosition != null)
            {
                _source.workparameters.Add(new parameterType { name = "current-play-position", Value = meta.CurretPlayPosition.Value.ToString() });
            }
        }

        #region ISourceCreator Members

        public override ISourceMeta CreateInitialSourceMeta()
        {
            // The casts in every Assign hook depend on the meta being a PlaylistSourceMeta, which
            // this factory supplies.
            return new PlaylistSourceMeta();
        }



        #endregion
    }
}
