/*
 * Fills a MatroxSourceMeta from a persisted source description, on top of the base SourceCreator
 * steps. AssignMetaInfo and AssignWorkParameters both look for a parameter named "inputID", parse
 * it as a one-based number and store it zero-based, in MetaInputId and InputId respectively.
 * CreateInitialSourceMeta supplies the MatroxSourceMeta instance that both casts rely on.
 */
using System;
using System.Linq;
using Interfaces;
using Persistence.XSD;
using Plugins.SourceCreation;

namespace Matrox.SourceCreation
{
    public class MatroxSourceCreator : SourceCreator
    {
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            var currentSourceMeta = (MatroxSourceMeta)sourceMeta;
            try
            {
                string value = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();
                // Converts from one-based to zero-based: "3" gives 2 and "0" gives -1. A missing
                // parameter, a null list or value, or a bad number is caught below and leaves the
                // previous value.
                currentSourceMeta.MetaInputId = int.Parse(value) - 1;
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            MatroxSourceMeta currentSourceMeta = (MatroxSourceMeta) sourceMeta;
            try
            {
                string value = source.workparameters.First(a => a.name == "inputID").Value.Trim();
                // Same conversion and fallbacks as for MetaInputId, read from the work parameters
                // instead.
                currentSourceMeta.InputId = int.Parse(value) - 1;

            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }

        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new MatroxSourceMeta();
        }
    }
}
