using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLine
    {
        /// <summary>Moves every curve of the list, in place, to height z.</summary>
        public static void SetCurvesZ<T>(this List<T> curves, double z) where T : Curve
        {
            for (int i = 0; i < curves.Count; i++)
            {
                var dz = z - curves[i].GetEndPoint(0).Z;
                curves[i] = (T)curves[i].CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, dz)));
            }
        }
    

        public static List<Line> GetLinesByCurves(this List<Curve> curves) => curves.Select(c => c as Line ?? Line.CreateBound(c.GetEndPoint(0), c.GetEndPoint(1))).ToList();

        public static List<Curve> GetCurvesByLines(this List<Line> lines) => lines.Cast<Curve>().ToList();

        /// <summary>
        /// The parts of line that cut does not cover (cut lies on line): none, one or two lines.
        /// message is set, and left empty when the cut worked.
        /// </summary>
        public static List<Curve> GetNointersectLines(Line line, Line cut, ref System.Text.StringBuilder message)
        {
            message = new System.Text.StringBuilder();
            var result = new List<Curve>();
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            double len = line.Length;
            double c0 = (cut.GetEndPoint(0) - o).DotProduct(d), c1 = (cut.GetEndPoint(1) - o).DotProduct(d);
            double from = System.Math.Max(0, System.Math.Min(c0, c1)), to = System.Math.Min(len, System.Math.Max(c0, c1));
            if (to <= from)
            {
                message.Append("线段不相交");
                return result;
            }
            if (from > 0.0005233) result.Add(Line.CreateBound(o, o + d * from));
            if (len - to > 0.0005233) result.Add(Line.CreateBound(o + d * to, line.GetEndPoint(1)));
            return result;
        }
    

        /// <summary>A horizontal circle about the point (radius in feet).</summary>
        public static Arc CreateArc(Document document, XYZ center, double radius) =>
            Arc.Create(center, radius, 0, 2 * System.Math.PI, XYZ.BasisX, XYZ.BasisY);

        /// <summary>
        /// Gives the model curve the line style of that name (a subcategory of Lines, made with the
        /// colour when the model has none yet) and returns it.
        /// </summary>
        public static Element SetLineColor(this ModelCurve curve, Document document, string styleName, Color color)
        {
            var style = new FilteredElementCollector(document).OfClass(typeof(GraphicsStyle)).Cast<GraphicsStyle>()
                .FirstOrDefault(s => s.Name == styleName && s.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Lines);
            if (style == null)
            {
                var categories = document.Settings.Categories;
                var sub = categories.NewSubcategory(categories.get_Item(BuiltInCategory.OST_Lines), styleName);
                sub.LineColor = color;
                style = sub.GetGraphicsStyle(GraphicsStyleType.Projection);
            }
            curve.LineStyle = style;
            return curve;
        }
    

        /// <summary>The line of the list nearest to the point.</summary>
        public static Line GetNearLine(XYZ point, List<Line> lines) => lines.OrderBy(l => l.Distance(point)).FirstOrDefault();

        /// <summary>The plan normal of the line that points into the room.</summary>
        public static XYZ GetVectorByRoom(this Line line, Autodesk.Revit.DB.Architecture.Room room)
        {
            var d = line.Direction;
            var normal = new XYZ(-d.Y, d.X, 0).Normalize();
            var mid = line.Evaluate(0.5, true);
            var z = (room.Level?.Elevation ?? mid.Z) + 0.1;
            var probe = new XYZ(mid.X, mid.Y, z) + normal * 0.3;
            return room.IsPointInRoom(probe) ? normal : normal.Negate();
        }
    

        /// <summary>The index of the line in the list (same end points), or -1.</summary>
        public static int GetLineIndex(Line line, List<Line> lines) => lines.FindIndex(l => ObnoRex.RevitCommon.ExpansionModule.JtCurve.IsEqual(l, line, 1e-4));

        /// <summary>The line of the list nearest to the line (by the distance from its midpoint); distance is set.</summary>
        public static Line GetNearLineByLine(Line line, List<Line> lines, ref double distance)
        {
            var mid = line.Evaluate(0.5, true);
            var near = lines.Where(l => !ObnoRex.RevitCommon.ExpansionModule.JtCurve.IsEqual(l, line, 1e-4)).OrderBy(l => l.Distance(mid)).FirstOrDefault();
            distance = near == null ? double.MaxValue : near.Distance(mid);
            return near;
        }

        /// <summary>The stretch two collinear lines share, or null.</summary>
        public static Line GetOverlappingLine2(this Line line1, Line line2) => ObnoRex.RevitCommon.ExpansionModule.JtLine.GetOverlappingLine(line1, line2);

        public static bool IsIntersetLines(List<Line> lines, List<Line> others) => ObnoRex.RevitCommon.ExpansionModule.JtLine.IsIntersetLines(lines, others);
    }
}
