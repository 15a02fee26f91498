// Stand-in for Spire.Doc (third-party): a line, page or column break inside a paragraph.
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Documents
{
    public class Break : DocumentObject
    {
        public Break(Document document, BreakType breakType) : base(document)
        {
            BreakType = breakType;
        }

        public BreakType BreakType { get; }

        internal override OpenXmlElement ToOpenXml()
        {
            var br = new W.Break();
            if (BreakType == BreakType.PageBreak)
                br.Type = W.BreakValues.Page;
            else if (BreakType == BreakType.ColumnBreak)
                br.Type = W.BreakValues.Column;
            return new W.Run(br);
        }
    }
}
