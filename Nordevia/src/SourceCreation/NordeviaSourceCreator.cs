using System;
using Interfaces;
using Persistence.XSD;
using Plugins.SourceCreation;
using System.Linq;

namespace Nordevia.SourceCreation
{
    internal class NordeviaSourceCreator : SourceCreator
    {
        #region Overrides of SourceCreator

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        /// <summary>
        /// Reads inputID from the descriptor's meta-info. If it is missing or not a number,
        /// meta.InputId keeps its previous value. The caught exceptions cover no match in First, a
        /// null Value and a failed parse. The input file's mute is read after it, as the default
        /// that a work parameter overrides.
        /// </summary>
        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            var meta = (NordeviaSourceMeta) sourceMeta;
            try
            {
                var inputId = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();
                meta.InputId = int.Parse(inputId);
                meta.Mute = source.metainfo.parameter.First(a => a.name == "mute").Value.Trim() == "true";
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

        /// <summary>
        /// The word "mute" counts as muted only when it is lowercase "true" after trimming, and a
        /// missing parameter leaves Mute unchanged. The base call runs after this, so base logic
        /// sees Mute already set.
        /// </summary>
        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            var meta = (NordeviaSourceMeta) sourceMeta;
            try
            {
                var mute = source.workparameters.First(a => a.name == "mute").Value.Trim();
                meta.Mute = mute == "true";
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
            base.AssignWorkParameters(source, sourceMeta);
        }

        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new NordeviaSourceMeta();
        }

        #endregion
    }
}
