// Stand-in for Spire.Doc (third-party): a table of rows and cells in a section's body.
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Spire.Doc
{
    public class Table : DocumentObject
    {
        private readonly PageSetup pageSetup;
        private readonly bool showBorder;
        private AutoFitBehaviorType? autoFit;

        internal Table(Document document, PageSetup pageSetup, bool showBorder) : base(document)
        {
            this.pageSetup = pageSetup;
            this.showBorder = showBorder;
        }

        public List<TableRow> Rows { get; } = new List<TableRow>();

        public TableCell this[int row, int column]
        {
            get { return Rows[row].Cells[column]; }
        }

        /// <summary>Drops all rows and makes a grid of empty cells.</summary>
        public void ResetCells(int rowsNum, int columnsNum)
        {
            if (rowsNum < 0 || columnsNum < 0)
                throw new ArgumentOutOfRangeException(rowsNum < 0 ? nameof(rowsNum) : nameof(columnsNum));
            Rows.Clear();
            for (int r = 0; r < rowsNum; r++)
            {
                var row = new TableRow(Document);
                for (int c = 0; c < columnsNum; c++)
                    row.Cells.Add(new TableCell(Document));
                Rows.Add(row);
            }
        }

        public void AutoFit(AutoFitBehaviorType behavior)
        {
            autoFit = behavior;
        }

        internal override OpenXmlElement ToOpenXml()
        {
            var props = new W.TableProperties();
            props.Append(autoFit == AutoFitBehaviorType.AutoFitToWindow
                ? new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" }
                : new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" });
            if (showBorder)
            {
                props.Append(new W.TableBorders(
                    new W.TopBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.LeftBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.BottomBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.RightBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4U },
                    new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4U }));
            }
            props.Append(new W.TableLayout { Type = W.TableLayoutValues.Autofit });

            var table = new W.Table(props, BuildGrid());
            foreach (TableRow row in Rows)
                table.Append(row.ToOpenXml());
            return table;
        }

        /// <summary>
        /// Column widths: a column takes the widest width set on its cells; the others share what
        /// is left of the text width between the margins.
        /// </summary>
        private W.TableGrid BuildGrid()
        {
            int columns = Rows.Count == 0 ? 0 : Rows.Max(r => r.Cells.Count);
            var widths = new float[columns];
            foreach (TableRow row in Rows)
                for (int c = 0; c < row.Cells.Count; c++)
                    widths[c] = Math.Max(widths[c], row.Cells[c].Width);
            int unset = widths.Count(w => w <= 0);
            float share = unset == 0 ? 0 : Math.Max(36f, (pageSetup.ClientWidth - widths.Sum()) / unset);
            var grid = new W.TableGrid();
            foreach (float w in widths)
                grid.Append(new W.GridColumn { Width = PageSetup.Twips(w > 0 ? w : share).ToString() });
            return grid;
        }
    }
}
