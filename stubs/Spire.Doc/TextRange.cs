// Stand-in for Spire.Doc (third-party): a run of text with its character format.
using DocumentFormat.OpenXml;
using Spire.Doc.Documents;
using Spire.Doc.Formatting;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Fields
{
    public class TextRange : DocumentObject
    {
        public TextRange(Document document) : base(document)
        {
        }

        public string Text { get; set; } = string.Empty;

        public CharacterFormat CharacterFormat { get; } = new CharacterFormat();

        internal override OpenXmlElement ToOpenXml()
        {
            var run = new W.Run();
            // Only the vertical position is written; Spire.Doc's CharacterFormat also has bold,
            // italic, font name and size, which this stub lacks.
            if (CharacterFormat.SubSuperScript != SubSuperScript.None)
            {
                run.Append(new W.RunProperties(new W.VerticalTextAlignment
                {
                    Val = CharacterFormat.SubSuperScript == SubSuperScript.SubScript
                        ? W.VerticalPositionValues.Subscript
                        : W.VerticalPositionValues.Superscript,
                }));
            }
            // Preserve keeps the leading spaces the callers use for indenting.
            run.Append(new W.Text(Text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
            return run;
        }
    }
}
