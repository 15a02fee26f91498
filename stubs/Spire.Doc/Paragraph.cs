// Stand-in for Spire.Doc (third-party): a paragraph, an ordered list of text runs, breaks and equations.
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using Spire.Doc.Fields;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc.Documents
{
    public class Paragraph : DocumentObject
    {
        public Paragraph(Document document) : base(document)
        {
        }

        /// <summary>The paragraph's children in order; an equation is added here directly.</summary>
        public List<DocumentObject> Items { get; } = new List<DocumentObject>();

        public TextRange AppendText(string text)
        {
            var range = new TextRange(Document) { Text = text };
            Items.Add(range);
            return range;
        }

        public Break AppendBreak(BreakType breakType)
        {
            var item = new Break(Document, breakType);
            Items.Add(item);
            return item;
        }

        internal override OpenXmlElement ToOpenXml()
        {
            var p = new W.Paragraph();
            foreach (DocumentObject item in Items)
                p.Append(item.ToOpenXml());
            return p;
        }
    }
}
