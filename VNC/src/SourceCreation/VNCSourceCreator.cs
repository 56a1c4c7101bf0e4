/*
 * Specializes the shared source creator for VNC sources. Each Assign override first runs the base
 * step, and some then cast the meta to VNCSourceMeta. The only VNC-specific output is the initial
 * meta, a VNCSourceMeta, which reports that no download is needed.
 */
using System.Xml.Serialization;
using VNC;
using Persistence.XSD;
using Interfaces;
using NLog;

using PARAMETERS = Plugins.SourceCreation.SourceCreator.SOURCE_PARAMETERS_NAMES;

namespace VNC.SourceCreation
{
    public class VNCSourceCreator : Plugins.SourceCreation.SourceCreator
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            // The cast throws InvalidCastException for any meta that is not a VNCSourceMeta, so
            // this step accepts only metas such as those from CreateInitialSourceMeta.
            VNCSourceMeta vncSourceMeta = (VNCSourceMeta)sourceMeta;
        }

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            VNCSourceMeta vncSourceMeta = (VNCSourceMeta)sourceMeta;
        }

        /// <summary>
        /// Supplies the meta type that the Assign steps later cast back to, so a different type
        /// here would make those casts fail.
        /// </summary>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new VNCSourceMeta();
        }

        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
            // As in the other overrides, a meta of another type fails the cast after the base step
            // has already run.
            VNCSourceMeta vncSourceMeta = (VNCSourceMeta)_sourceMeta;
        }

        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
            VNCSourceMeta vncSourceMeta = (VNCSourceMeta)_sourceMeta;
        }
    }
}
