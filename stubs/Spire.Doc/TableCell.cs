// Stand-in for Spire.Doc (third-party): a table cell holding paragraphs.
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using Spire.Doc.Documents;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public class TableCell : DocumentObject
    {
        private readonly List<Paragraph> paragraphs = new List<Paragraph>();

        public TableCell(Document document) : base(document)
        {
        }

        /// <summary>Preferred width in points; 0 leaves it to the table.</summary>
        public float Width { get; set; }

        public Paragraph AddParagraph()
        {
            var paragraph = new Paragraph(Document);
            paragraphs.Add(paragraph);
            return paragraph;
        }

        internal override OpenXmlElement ToOpenXml()
        {
            var cell = new W.TableCell();
            if (Width > 0)
            {
                cell.Append(new W.TableCellProperties(new W.TableCellWidth
                {
                    Type = W.TableWidthUnitValues.Dxa,
                    Width = PageSetup.Twips(Width).ToString(),
                }));
            }
            foreach (Paragraph paragraph in paragraphs)
                cell.Append(paragraph.ToOpenXml());
            // A cell must hold at least one paragraph.
            if (paragraphs.Count == 0)
                cell.Append(new W.Paragraph());
            return cell;
        }
    }
}
