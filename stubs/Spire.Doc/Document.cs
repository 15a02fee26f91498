// Stand-in for Spire.Doc (third-party): the document, a list of sections saved as a .docx file.
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public class Document
    {
        private readonly List<Section> sections = new List<Section>();

        public Section AddSection()
        {
            var section = new Section(this);
            sections.Add(section);
            return section;
        }

        /// <summary>Writes the whole model as an Office Open XML word-processing file (.docx).</summary>
        public void SaveToFile(string fileName)
        {
            var body = new W.Body();
            for (int i = 0; i < sections.Count; i++)
            {
                Section section = sections[i];
                foreach (DocumentObject item in section.Body)
                    body.Append(item.ToOpenXml());
                W.SectionProperties sectPr = section.PageSetup.ToOpenXml();
                if (i < sections.Count - 1)
                {
                    // Every section but the last ends with a paragraph that carries its properties.
                    body.Append(new W.Paragraph(new W.ParagraphProperties(sectPr)));
                }
                else
                {
                    // Word wants a paragraph after a table that ends the document.
                    if (body.LastChild is W.Table)
                        body.Append(new W.Paragraph());
                    body.Append(sectPr);
                }
            }

            using (WordprocessingDocument package = WordprocessingDocument.Create(fileName, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = package.AddMainDocumentPart();
                main.Document = new W.Document(body);
                main.Document.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                main.Document.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
                main.Document.Save();
            }
        }
    }
}
