/*
 * Fills stream-video source metadata from a persisted sourceType. Each override lets the base
 * creator do the shared mapping first, and apart from work parameters the overrides just forward
 * to the base. The Assign methods cast to NordeviaStreamVideoSourceMeta, so they rely on
 * CreateInitialSourceMeta having produced that type.
 */
using Interfaces;
using Persistence.XSD;
using System;
using System.Linq;

namespace NordeviaStreamVideoPlugin.SourceCreation
{
    /// <summary>
    /// Maps persisted source XML onto NordeviaStreamVideoSourceMeta. Its only addition is reading
    /// the autostart work parameter.
    /// </summary>
    public class NordeviaStreamVideoSourceCreator : Plugins.SourceCreation.SourceCreator
    {
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            NordeviaStreamVideoSourceMeta nordeviaStreamVideoSourceMeta = (NordeviaStreamVideoSourceMeta)sourceMeta;

        }

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            NordeviaStreamVideoSourceMeta nordeviaStreamVideoSourceMeta = (NordeviaStreamVideoSourceMeta)sourceMeta;
            try
            {
                // First throws InvalidOperationException when no parameter is named exactly
                // autostart. A null list gives ArgumentNullException and a null Value gives
                // NullReferenceException on Trim. Each is swallowed, which leaves AutoStart
                // unchanged, null on a fresh meta.
                string autoStart = source.workparameters.First((parameterType a) => a.name == "autostart").Value.Trim();
                // The comparison ignores case and surrounding spaces: " True " gives true, while
                // "yes" or "1" gives false.
                nordeviaStreamVideoSourceMeta.AutoStart = autoStart.ToLower().Equals("true");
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
        }

        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
        }

        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new NordeviaStreamVideoSourceMeta();
        }
    }
}
