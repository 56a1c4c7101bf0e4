namespace MatroxNetApi.SourceCreation
{
    using System.Linq;

    using Configuration;

    using Interfaces;

    using Persistence;
    using Persistence.XSD;

    using Plugins.SourceCreation;

    /// <summary>
    /// The matrox net api source creator.
    /// </summary>
    internal class MatroxNetApiSourceCreator : SourceCreator
    {
        /// <summary>
        /// Controls the assign attributes.
        /// </summary>
        /// <param name="source">The source<see cref="sourceType"/>.</param>
        /// <param name="sourceMeta">The sourceMeta<see cref="ISourceMeta"/>.</param>
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        /// <summary>
        /// Controls the assign meta info.
        /// </summary>
        /// <param name="source">The source<see cref="sourceType"/>.</param>
        /// <param name="sourceMeta">The sourceMeta<see cref="ISourceMeta"/>.</param>
        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);

            // The cast holds only for meta made by CreateInitialSourceMeta below.
            var sourceMetaInfo = (MatroxNetApiSourceMeta)sourceMeta;

            try
            {
                // First throws when there is no "inputID" parameter, and int.Parse throws on
                // non-numeric text. Either way InputId stays 0.
                var inputId = source.metainfo.parameter.First(a => a.name == "inputID").Value.Trim();
                sourceMetaInfo.InputId = int.Parse(inputId);
            }
            catch
            {
                // ignored
            }

            try
            {
                // With no "inputName" parameter, InputName stays null and is passed on as the
                // input name to AddWindow and GetInputSource.
                var inputName = source.metainfo.parameter.First(a => a.name == "inputName").Value.Trim();
                sourceMetaInfo.InputName = inputName;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Controls the assign work parameters.
        /// </summary>
        /// <param name="source">The source<see cref="sourceType"/>.</param>
        /// <param name="sourceMeta">The sourceMeta<see cref="ISourceMeta"/>.</param>
        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
        }

        /// <summary>
        /// Creates the initial source meta.
        /// </summary>
        /// <returns>
        /// Result (ISourceMeta).
        /// </returns>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            // Makes the base creator build this type, so the casts in AssignMetaInfo and in the
            // plugin hold.
            return new MatroxNetApiSourceMeta();
        }
    }
}
