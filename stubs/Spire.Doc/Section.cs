// Stand-in for Spire.Doc (third-party): a section, holding page setup and body paragraphs and tables in order.
using System.Collections.Generic;
using Spire.Doc.Documents;
using Spire.Doc.Interface;

namespace Spire.Doc
{
    public class Section : IDocumentObject
    {
        internal Section(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public PageSetup PageSetup { get; } = new PageSetup();

        /// <summary>Paragraphs and tables in the order they were added.</summary>
        internal List<DocumentObject> Body { get; } = new List<DocumentObject>();

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(Document);
            Body.Add(paragraph);
            return paragraph;
        }

        public Table AddTable(bool showBorder)
        {
            var table = new Table(Document, PageSetup, showBorder);
            Body.Add(table);
            return table;
        }
    }
}
