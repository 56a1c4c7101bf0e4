using System;
using System.Linq;
using Persistence.XSD;

namespace MatroxStreamVideoPlugin.SourceCreation
{
    /// <summary>
    /// Source Creator for stream video source plugin.
    /// </summary>
    public class MatroxStreamVideoSourceCreator : Plugins.SourceCreation.SourceCreator
    {

        /// <summary>
        /// Assigns the attributes.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceMeta">The source meta.</param>
        protected override void AssignAttributes(sourceType source, Interfaces.ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }

        /// <summary>
        /// Assigns the meta info.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceMeta">The source meta.</param>
        protected override void AssignMetaInfo(sourceType source, Interfaces.ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            var sourceDataMeta = (MatroxStreamVideoSourceMeta)sourceMeta;
        }

        /// <summary>
        /// Assigns the work parameters.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="sourceMeta">The source meta.</param>
        protected override void AssignWorkParameters(sourceType source, Interfaces.ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
            var sourceDataMeta = (MatroxStreamVideoSourceMeta)sourceMeta;
            try
            {
                // A missing "autostart" parameter makes First throw InvalidOperationException;
                // that is caught below and AutoStart keeps its earlier value.
                var autoStart = source.workparameters.First(a => a.name == "autostart").Value.Trim();
                // Only "true", in any case and with spaces trimmed, enables auto-start; any other
                // text sets it to false.
                sourceDataMeta.AutoStart = autoStart.ToLower().Equals("true");
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            catch (InvalidOperationException) { }
            catch (ArgumentNullException) { }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// Assigns the attribute type.
        /// </summary>
        /// <param name="_source">The _source.</param>
        /// <param name="_sourceMeta">The _source meta.</param>
        protected override void AssignAttributeType(sourceType _source, Interfaces.ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }

        /// <summary>
        /// Assigns the meta info type.
        /// </summary>
        /// <param name="_source">The _source.</param>
        /// <param name="_sourceMeta">The _source meta.</param>
        protected override void AssignMetaInfoType(sourceType _source, Interfaces.ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
        }

        /// <summary>
        /// Assigns the work parameters type.
        /// </summary>
        /// <param name="_source">The _source.</param>
        /// <param name="_sourceMeta">The _source meta.</param>
        protected override void AssignWorkParametersType(sourceType _source, Interfaces.ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
        }

        /// <summary>
        /// Creates the initial source meta.
        /// </summary>
        /// <returns>ISourceMeta.</returns>
        public override Interfaces.ISourceMeta CreateInitialSourceMeta()
        {
            // Ties this creator to MatroxStreamVideoSourceMeta; the casts in the Assign methods
            // rely on it.
            return new MatroxStreamVideoSourceMeta();
        }
    }
}
