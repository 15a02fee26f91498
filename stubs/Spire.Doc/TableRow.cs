// Stand-in for Spire.Doc (third-party): a table row with its height and cells.
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public class TableRow : DocumentObject
    {
        public TableRow(Document document) : base(document)
        {
        }

        /// <summary>Least height of the row in points; 0 leaves it to the contents.</summary>
        public float Height { get; set; }

        public List<TableCell> Cells { get; } = new List<TableCell>();

        internal override OpenXmlElement ToOpenXml()
        {
            var row = new W.TableRow();
            if (Height > 0)
            {
                row.Append(new W.TableRowProperties(new W.TableRowHeight
                {
                    Val = (uint)PageSetup.Twips(Height),
                    HeightType = W.HeightRuleValues.AtLeast,
                }));
            }
            foreach (TableCell cell in Cells)
                row.Append(cell.ToOpenXml());
            return row;
        }
    }
}
