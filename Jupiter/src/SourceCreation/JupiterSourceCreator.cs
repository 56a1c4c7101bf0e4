/*
 * Extends the base source creator so its metadata objects are JupiterSourceMeta and carry an input
 * id. After the base handling, both the meta-info and work-parameter steps look for a parameter
 * named inputID and parse it into InputId. A missing parameter, null collections or an unparsable
 * value are swallowed, so InputId keeps its previous value, which is 0 on a fresh object.
 */
using System;
using System.Linq;
using Interfaces;
using Persistence.XSD;
using Plugins.SourceCreation;

namespace Jupiter.SourceCreation
{
    internal class JupiterSourceCreator: SourceCreator
    {
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            // The cast assumes the metadata is a JupiterSourceMeta, the type
            // CreateInitialSourceMeta returns.
            var jsourceMeta = (JupiterSourceMeta)sourceMeta;
            try
            {
                // First throws InvalidOperationException when no parameter matches, and a null
                // metainfo or parameter list throws NullReferenceException. Both are caught below.
                var strInputId = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();
                jsourceMeta.InputId = int.Parse(strInputId);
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
            var jsourceMeta = (JupiterSourceMeta)sourceMeta;
            try
            {
                // Same lookup as in AssignMetaInfo, but over the work parameters.
                var strInputId = source.workparameters.First(a => a.name == "inputID").Value.Trim();
                jsourceMeta.InputId = int.Parse(strInputId);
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
            return new JupiterSourceMeta();
        }
    }
}
