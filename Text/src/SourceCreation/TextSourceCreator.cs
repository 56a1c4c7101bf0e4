/*
 * Reads a text source's display settings into a TextSourceMeta. Text, font, size, colours and the
 * ticker flag come from named metainfo parameters. The other Assign steps only defer to the
 * SourceCreator base. The text form renders its page from the values filled in here.
 */
using Plugins.SourceCreation;
using System;
using System.Linq;
using System.Windows.Forms;
using Persistence.XSD;
using Plugins.UI;
using Interfaces;
using Text.UI;
using NLog;

namespace Text.SourceCreation
{
    public class TextSourceCreator : SourceCreator
    {
        protected override void AssignAttributes(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignAttributes(source, sourceMeta);
        }
        protected override void AssignMetaInfo(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignMetaInfo(source, sourceMeta);
            // The cast throws if the meta is not a TextSourceMeta, so the meta given here must
            // come from a text source.
            TextSourceMeta textSourceMeta = (TextSourceMeta)sourceMeta;

            // Parameters are read in a fixed order, and the first failure ends the block with its
            // exception discarded. Fields set before it keep their values and later ones stay
            // null, so a source with no "text-size" parameter still gets TextString and Font.
            try
            {
                // First throws when no parameter has this name, and Trim strips surrounding
                // whitespace, so " Hello " becomes "Hello".
                var textString = source.metainfo.parameter.First(a => a.name == "text-string").Value.Trim();
                textSourceMeta.TextString = textString;
                var font = source.metainfo.parameter.First(a => a.name == "text-font").Value.Trim();
                textSourceMeta.Font = font;
                var size = source.metainfo.parameter.First(a => a.name == "text-size").Value.Trim();
                // int.Parse throws on an empty or non-numeric value, so "24" gives 24 but "24px"
                // leaves Size, Color, Backcolor and Ticker unset.
                textSourceMeta.Size = int.Parse(size);
                var color = source.metainfo.parameter.First(a => a.name == "text-color").Value.Trim();
                textSourceMeta.Color = color;
                var backcolor = source.metainfo.parameter.First(a => a.name == "text-backcolor").Value.Trim();
                textSourceMeta.Backcolor = backcolor;
                var ticker = source.metainfo.parameter.First(a => a.name == "text-ticker").Value.Trim();
                // bool.Parse accepts only "true" or "false" in any letter case, so "1" or "yes"
                // throws and Ticker stays null.
                textSourceMeta.Ticker = bool.Parse(ticker);

            }
            catch (Exception)
            {
            }
        }
        protected override void AssignWorkParameters(sourceType source, ISourceMeta sourceMeta)
        {
            base.AssignWorkParameters(source, sourceMeta);
        }
        /// <summary>
        /// Returns a TextSourceMeta, the type that AssignMetaInfo and the text form cast the meta
        /// to.
        /// </summary>
        public override ISourceMeta CreateInitialSourceMeta()
        {
            return new TextSourceMeta();
        }
        protected override void AssignAttributeType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignAttributeType(_source, _sourceMeta);
        }
        protected override void AssignWorkParametersType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignWorkParametersType(_source, _sourceMeta);
        }
        protected override void AssignMetaInfoType(sourceType _source, ISourceMeta _sourceMeta)
        {
            base.AssignMetaInfoType(_source, _sourceMeta);
        }
    }
}
