/*
 * Maps between the persisted source record (sourceType) and PowerPointSourceMeta in both
 * directions. Reading fills SlidesCount from the "slides-count" meta-info parameter, and
 * CurrentSlide and PlayBack from the work parameters, with a positive "start-slide" meta-info
 * value overriding the saved slide. Writing adds "current-slide" and "slides-count" back when they
 * are known. Each override calls its base first, then casts the meta to PowerPointSourceMeta, the
 * type CreateInitialSourceMeta supplies. Missing or malformed parameters are swallowed and leave
 * the property unchanged.
 */
using System;
using System.Linq;
using Interfaces;
using NLog;
using Plugins.Exceptions;
using Plugins.SourceCreation;
using Persistence.XSD;

namespace PowerPointPlugin.SourceCreation
{
    public class PowerPointSourceCreator : SourceCreator
    {
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            var powerPointSourceMeta = (PowerPointSourceMeta) sourceMeta;

            try
            {
                // First throws InvalidOperationException when no parameter has this name.
                // int.Parse throws FormatException for text such as "abc" and OverflowException
                // beyond the int range. A null list or value throws NullReferenceException. All of
                // these are caught, leaving SlidesCount as it was. Example: " 12 " trims to "12"
                // and sets 12.
                string slidesCountMetaValue = source.metainfo.parameter.First(a => a.name == "slides-count").Value.Trim();
                powerPointSourceMeta.SlidesCount = int.Parse(slidesCountMetaValue);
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
            var powerPointSourceMeta = (PowerPointSourceMeta) sourceMeta;
            // -1 marks start-slide as absent. Any parsed value of 0 or below is treated the same
            // way below.
            int startSlide = -1;
            try
            {
                var startSlideStr = source.metainfo.parameter.First(a => a.name == "start-slide").Value.Trim();
                startSlide = int.Parse(startSlideStr);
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
                // A positive start-slide wins over the saved work parameter. Start-slide "3" with
                // current-slide "7" gives 3, while start-slide "0", "x" or missing gives 7. If
                // both are missing, CurrentSlide keeps its previous value.
                if (startSlide <= 0)
                {
                    var currentSlideStr = source.workparameters.First(a => a.name == "current-slide").Value.Trim();
                    powerPointSourceMeta.CurrentSlide = int.Parse(currentSlideStr);
                }
                else
                {
                    powerPointSourceMeta.CurrentSlide = startSlide;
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

            try
            {
                // Kept as trimmed text. Only "prev" and "next" are acted on when the controller
                // applies a source change.
                var playBack = source.workparameters.First(a => a.name.Equals("playback")).Value.Trim();
                powerPointSourceMeta.PlayBack = playBack;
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

        public override ISourceMeta CreateInitialSourceMeta()
        {
            // Every meta this creator works with must be a PowerPointSourceMeta, because the
            // Assign overrides cast to it.
            return new PowerPointSourceMeta();
        }

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            var meta = (PowerPointSourceMeta) _sourceMeta;

            // Only current-slide is written as a work parameter. PlayBack is not added by this
            // override.
            if (meta.CurrentSlide != null)
            {
                _source.workparameters.Add(new parameterType()
                {
                    name = "current-slide",
                    Value = meta.CurrentSlide.Value.ToString()
                });
            }
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            var meta = (PowerPointSourceMeta)_sourceMeta;

            // slides-count is added only when known, so a meta that never read a count writes no
            // such parameter.
            if (meta.SlidesCount != null)
            {
                if (meta.SlidesCount != null)
                {
                    _source.metainfo.parameter.Add(new parameterType()
                    {
                        name = "slides-count",
                        Value = meta.SlidesCount.Value.ToString()
                    });
                }
            }
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }


}
