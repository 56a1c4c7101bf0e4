/*
 * Maps between the XML source description and VideoSourceMeta in both directions. Reading fills
 * duration from metainfo, and play range, state, position, autostart and loop from workparameters,
 * each after the base class has done its part. Every value is read in its own try block, so a
 * missing or malformed parameter leaves only that property null. Writing adds just duration and
 * current-play-position after the base output.
 */
using System;
using System.Linq;
using Persistence.XSD;
using Interfaces;
using ConvertingTools;

namespace PlayList.SourceCreation
{
    public class VideoSourceCreator : Plugins.SourceCreation.SourceCreator
    {
        protected override void AssignAttributes(Persistence.XSD.sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(Persistence.XSD.sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)sourceMeta;
            try
            {
                // A missing parameter makes First throw InvalidOperationException, a null list
                // throws ArgumentNullException, and a null value throws NullReferenceException on
                // Trim. All of these are swallowed and Duration stays null.
                string duration = source.metainfo.parameter.First(a => a.name == "duration").Value.Trim();
                videoSourceMeta.Duration = StringToInt.ConvertStringToInt(duration);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }

        protected override void AssignWorkParameters(Persistence.XSD.sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            VideoSourceMeta videoSourceMeta = (VideoSourceMeta)sourceMeta;
            string playRange = string.Empty;
            try
            {
                playRange = source.workparameters.First(a => a.name == "play-range").Value;
                // A value such as "10 x 20" splits into "10 " and " 20", which are trimmed to "10"
                // and "20" before conversion.
                string[] range = playRange.Split('x');
                // A part count other than two is only logged. With three parts the first two are
                // still used. With one part, reading range[1] throws IndexOutOfRangeException,
                // which the catches below swallow.
                if (range.Length != 2)
                    logger.Error("Параметр play-range неверно сформирован. (" + playRange + ")");
                videoSourceMeta.PlayRange = new VideoSourceMeta.PlayRangeType();
                videoSourceMeta.PlayRange.Start = StringToInt.ConvertStringToInt(range[0].Trim());
                videoSourceMeta.PlayRange.Stop = StringToInt.ConvertStringToInt(range[1].Trim());
            }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (IndexOutOfRangeException) { }

            string state = string.Empty;
            try
            {
                state = source.workparameters.First(a => a.name == "state").Value.Trim();
                VideoSourceMeta.StateType value;
                // An empty value after trimming means initial. Any other text must match an enum
                // name exactly, including case (initial, stop, start), or Enum.Parse throws
                // ArgumentException and State stays null.
                if (state == null || state.CompareTo(string.Empty) == 0)
                    value = VideoSourceMeta.StateType.initial;
                else
                    value = (VideoSourceMeta.StateType)Enum.Parse(typeof(VideoSourceMeta.StateType), state);
                videoSourceMeta.State = value;
            }
            catch (ArgumentException) { }
            catch (InvalidOperationException) { }
            catch (NullReferenceException) { }

            try
            {
                string curretPlayPos = source.workparameters.First(a => a.name == "current-play-position").Value.Trim();
                videoSourceMeta.CurretPlayPosition = StringToInt.ConvertStringToInt(curretPlayPos);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }

            try
            {
                string autoStart = source.workparameters.First(a => a.name == "autostart").Value.Trim();
                // Only "true", in any letter case, gives true. Any other present value gives
                // false, while a missing parameter leaves AutoStart null.
                videoSourceMeta.AutoStart = autoStart.ToLower().Equals("true");
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }

            try
            {
                string loop = source.workparameters.First(a => a.name == "loop").Value.Trim();
                // Same rule as autostart: a missing parameter keeps Loop null.
                videoSourceMeta.Loop = loop.ToLower().Equals("true");
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }

        protected override void AssignAttributeType(Persistence.XSD.sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignMetaInfoType(Persistence.XSD.sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            VideoSourceMeta sourceMeta = (VideoSourceMeta)_sourceMeta;
            if (sourceMeta.Duration.HasValue)
            {
                // Duration is written only when known, as its ToString text, and appended after
                // whatever the base added.
                _source.metainfo.parameter.Add(new parameterType() { name = "duration", Value = sourceMeta.Duration.Value.ToString() });
            }
        }

        protected override void AssignWorkParametersType(Persistence.XSD.sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            VideoSourceMeta sourceMeta = (VideoSourceMeta)_sourceMeta;
            if (sourceMeta.CurretPlayPosition.HasValue)
            {
                // Among the work parameters only the position is written back; play range, state,
                // autostart and loop are read but not serialised here.
                _source.workparameters.Add(new parameterType() { name = "current-play-position", Value = sourceMeta.CurretPlayPosition.Value.ToString() });
            }
        }

        public override ISourceMeta CreateInitialSourceMeta()
        {
            // A fresh VideoSourceMeta has all its nullable video fields unset.
            return new VideoSourceMeta();
        }
    }
}
