/*
 * Converts between a source's XML description (sourceType) and a VideoSourceMeta, in both
 * directions. When reading, AssignMetaInfo takes the duration and AssignWorkParameters takes
 * play-range, state, current-play-position, autostart and loop. Each value is read in its own try
 * block, so a missing or bad parameter leaves only that field unset and the rest are still read.
 * When writing, the two Type methods append duration and current-play-position, and only when they
 * are non-null. Each override runs its base step first and then casts the meta to VideoSourceMeta.
 */
using System;
using System.Linq;

using Persistence.XSD;

using Plugins.SourceCreation;

using ConvertingTools;
using Interfaces;

namespace Video.SourceCreation
{
    /// <summary>
    /// Adds the video-specific parameters on top of the generic steps that SourceCreator performs.
    /// </summary>
    public class VideoSourceCreator : SourceCreator
    {
        /// <summary>
        /// Reads the video settings from the XML source description. A missing or malformed
        /// parameter leaves its field null.
        /// </summary>
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);

            // The cast is outside the try block, so passing any other ISourceMeta type throws
            // InvalidCastException to the caller.
            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)sourceMeta;
            try
            {
                // First throws InvalidOperationException when no "duration" parameter exists; that
                // case is caught below.
                String duration = source.metainfo.parameter.First(a => a.name == "duration").Value.Trim();
                // If this conversion throws, Duration is not assigned and keeps whatever value it
                // had before.
                videoSourceMeta.Duration = StringToInt.ConvertStringToInt(duration);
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

            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)sourceMeta;

            // Set here so the value is defined even if First throws before the assignment.
            String playRange = String.Empty;

            try
            {
                playRange = source.workparameters.First(a => a.name == "play-range").Value;
                // Format is STARTxSTOP, e.g. "10x60" gives Start 10 and Stop 60. When there are
                // fewer than two parts the error is logged and the index error is caught; extra
                // parts are ignored.
                String[] playRangeParts = playRange.Split('x');
                if (playRangeParts.Length != 2) logger.Error("Параметр play-range неверно сформирован. (" + playRange + ")");

                // PlayRange is created before either bound is parsed, so a partial range still
                // leaves an object. For example, "10" sets Start to 10, then the index error on
                // part 1 leaves Stop unset.
                videoSourceMeta.PlayRange = new VideoSourceMeta.PlayRangeType();
                videoSourceMeta.PlayRange.Start = StringToInt.ConvertStringToInt(playRangeParts[0].Trim());
                videoSourceMeta.PlayRange.Stop = StringToInt.ConvertStringToInt(playRangeParts[1].Trim());
            }
            catch (InvalidOperationException ex)
            {
            }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException ex)
            {
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }
            catch (IndexOutOfRangeException ex)
            {
            }

            String state = String.Empty;
            try
            {
                // When no "state" parameter exists, First throws InvalidOperationException, which
                // is caught, and State keeps its earlier value.
                state = source.workparameters.First(a => a.name == "state").Value.Trim();
                // An empty value means initial; any other value must match a StateType name
                // exactly, or an ArgumentException is thrown and State stays null.
                videoSourceMeta.State = (state == null || state.CompareTo(String.Empty) == 0) ? VideoSourceMeta.StateType.initial : (VideoSourceMeta.StateType)Enum.Parse(typeof(VideoSourceMeta.StateType), state);
            }
            catch (ArgumentException ex)
            {
            }
            catch (InvalidOperationException ex)
            {
            }
            catch (NullReferenceException ex)
            {
            }

            try
            {
                String currentPlayPosition = source.workparameters.First(a => a.name == "current-play-position").Value.Trim();
                // Read on its own, so a bad position does not affect State, AutoStart or Loop.
                videoSourceMeta.CurretPlayPosition = StringToInt.ConvertStringToInt(currentPlayPosition);
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }
            catch (InvalidOperationException ex)
            {
            }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException ex)
            {
            }

            try
            {
                String autostart = source.workparameters.First(a => a.name == "autostart").Value.Trim();
                // Only "true", in any case, counts as true; every other value gives false and not
                // null.
                videoSourceMeta.AutoStart = autostart.ToLower().Equals("true");
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }
            catch (InvalidOperationException ex)
            {
            }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException ex)
            {
            }

            try
            {
                String loop = source.workparameters.First(a => a.name == "loop").Value.Trim();
                // Same rule as autostart: "True" or "TRUE" gives true, while "1" or "yes" gives
                // false.
                videoSourceMeta.Loop = loop.ToLower().Equals("true");
            }
            catch (FormatException ex)
            {
            }
            catch (OverflowException ex)
            {
            }
            catch (InvalidOperationException ex)
            {
            }
            catch (ArgumentNullException ex)
            {
            }
            catch (NullReferenceException ex)
            {
            }
        }

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            // Video sources add no attributes of their own when writing, so only the base step
            // runs.
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);

            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)_sourceMeta;

            // Only a null Duration is skipped; a Duration of 0 is still written, as "0".
            if (videoSourceMeta.Duration != null)
            {
                // Appended after whatever the base step put into the parameter list.
                _source.metainfo.parameter.Add(new parameterType
                {
                    name = "duration",
                    Value = videoSourceMeta.Duration.Value.ToString(),
                });
            }
        }

        /// <summary>
        /// Only the play position is written back to the work parameters.
        /// </summary>
        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);

            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)_sourceMeta;

            // A null position writes nothing, so a host reading the parameters back finds no
            // current-play-position entry.
            if (videoSourceMeta.CurretPlayPosition != null)
            {
                _source.workparameters.Add(new parameterType
                {
                    name = "current-play-position",
                    Value = videoSourceMeta.CurretPlayPosition.Value.ToString()
                });
            }
        }

        /// <summary>
        /// None of the properties are set, so every field of the new meta keeps its default.
        /// </summary>
        public override Interfaces.ISourceMeta CreateInitialSourceMeta()
        {
            return new VideoSourceMeta
            {
            };
        }
    }
}
