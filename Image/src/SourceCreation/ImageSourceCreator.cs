/*
 * Builds source descriptions for images on top of the shared SourceCreator. The only
 * image-specific step is creating ImageSourceMeta as the initial metadata. The Assign overrides
 * below all just call their base versions.
 */
using Plugins.SourceCreation;
using Persistence.XSD;
using Interfaces;
using NLog;
using Plugins.ProcessCommunication;
using System.ServiceModel;
using Plugins.UI;
using Plugins;
using System.ComponentModel.Composition;
using Plugins.Metadata;

using System.Drawing;
using System.Windows.Forms;


namespace Image.SourceCreation
{
    public class ImageSourceCreator : SourceCreator
    {
        /// <summary>
        /// Each Assign override only forwards to the base class, so image sources get their
        /// sourceType attributes, meta info and work parameters filled in the same way as any other
        /// source.
        /// </summary>
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
        }

        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
        }



        /// <summary>
        /// Starting from ImageSourceMeta means that later steps receive image metadata, whose
        /// download check returns true.
        /// </summary>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new ImageSourceMeta();
        }


        protected override void AssignAttributeType(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributeType(source, sourceMeta);
        }

        protected override void AssignWorkParametersType(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParametersType(source, sourceMeta);
        }

        protected override void AssignMetaInfoType(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfoType(source, sourceMeta);
        }
    }
}
