using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil.Entity;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.GridUtil
{
    /// <summary>Grid dimensions of a plan.</summary>
    public static class RArchGridUtil
    {
        /// <summary>
        /// Dimensions the grids seen in the plan, row by row as asked (the first row outermost),
        /// below the grids running up and left of the grids running across; with allSides also
        /// above and to the right. Made in a transaction of its own when none is open.
        /// </summary>
        public static void CretateGridMark(this Document document, View view, DimensionType dimensionType, List<LabelingLevelType> labelingTypes, out StringBuilder message, bool allSides = false)
        {
            message = new StringBuilder();
            List<Grid> grids = new FilteredElementCollector(document, view.Id).OfClass(typeof(Grid)).Cast<Grid>()
                .Where(g => g.Curve is Line).ToList();
            if (grids.Count == 0) { message.AppendLine("视图中没有轴网"); return; }
            double scale = view.Scale > 0 ? view.Scale : 100;
            double gap = 8.0.MmToFoot() * scale;
            Transaction t = document.IsModifiable ? null : new Transaction(document, "轴网标注");
            t?.Start();
            // Grids running along Y are measured along X, and grids running along X along Y.
            foreach (bool alongY in new[] { true, false })
            {
                List<Grid> row = grids.Where(g => System.Math.Abs(((Line)g.Curve).Direction.Normalize().Y) > 0.99 == alongY)
                    .OrderBy(g => alongY ? g.Curve.GetEndPoint(0).X : g.Curve.GetEndPoint(0).Y).ToList();
                if (row.Count < 2) continue;
                var ends = row.SelectMany(g => new[] { g.Curve.GetEndPoint(0), g.Curve.GetEndPoint(1) }).ToList();
                double low = alongY ? ends.Min(p => p.Y) : ends.Min(p => p.X);
                double high = alongY ? ends.Max(p => p.Y) : ends.Max(p => p.X);
                double first = alongY ? row.First().Curve.GetEndPoint(0).X : row.First().Curve.GetEndPoint(0).Y;
                double last = alongY ? row.Last().Curve.GetEndPoint(0).X : row.Last().Curve.GetEndPoint(0).Y;
                foreach (int side in allSides ? new[] { -1, 1 } : new[] { -1 })
                {
                    double edge = side < 0 ? low : high;
                    for (int k = 0; k < labelingTypes.Count; k++)
                    {
                        bool overall = labelingTypes[k] == LabelingLevelType.One || labelingTypes[k] == LabelingLevelType.Grading_First;
                        // The first row asked is the outermost one.
                        double at = edge + side * gap * (labelingTypes.Count - k);
                        Line line = alongY ? Line.CreateBound(new XYZ(first, at, 0), new XYZ(last, at, 0)) : Line.CreateBound(new XYZ(at, first, 0), new XYZ(at, last, 0));
                        var references = new ReferenceArray();
                        foreach (Grid grid in overall ? new List<Grid> { row.First(), row.Last() } : row)
                            references.Append(new Reference(grid));
                        Dimension dimension = document.Create.NewDimension(view, line, references);
                        if (dimension != null && dimensionType != null) dimension.DimensionType = dimensionType;
                    }
                }
            }
            t?.Commit();
        }
    }
}
