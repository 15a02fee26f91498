using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLine
    {
        /// <summary>The lines as a list of curves.</summary>
        public static List<Curve> GetCurvesByLines(this List<Line> lines) => lines.Cast<Curve>().ToList();

        /// <summary>The curves as lines (an arc becomes its chord).</summary>
        public static List<Line> GetLinesByCurves(this List<Curve> curves) => curves.Select(c => c.GetLine()).ToList();

        /// <summary>Moves every curve of the list, in place, to the height z.</summary>
        public static void SetCurvesZ<T>(this List<T> curves, double z) where T : Curve
        {
            for (int i = 0; i < curves.Count; i++)
            {
                var c = curves[i];
                curves[i] = (T)c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z)));
            }
        }

        /// <summary>Replaces, in the list, the end of the first line nearer the point with the point's projection on it.</summary>
        public static void SetLinesByFirst(Line startLine, List<Line> lines, XYZ point) => SetEnd(startLine, lines, point);

        /// <summary>Replaces, in the list, the end of the last line nearer the point with the point's projection on it.</summary>
        public static void SetLinesByLast(Line endLine, List<Line> lines, XYZ point) => SetEnd(endLine, lines, point);

        private static void SetEnd(Line line, List<Line> lines, XYZ point)
        {
            int i = lines.IndexOf(line);
            if (i < 0) return;
            XYZ p = point.UniteZ(line.GetEndPoint(0).Z).GetProject(line);
            lines[i] = line.GetEndPoint(0).DistanceTo(point) < line.GetEndPoint(1).DistanceTo(point)
                ? Line.CreateBound(p, line.GetEndPoint(1)) : Line.CreateBound(line.GetEndPoint(0), p);
        }

        /// <summary>
        /// The line of the list nearest to the given one (parallel lines first, distance measured in
        /// plan from the given line's midpoint); distance receives that distance.
        /// </summary>
        public static Line GetNearLineByLine(Line line, List<Line> lines, ref double distance)
        {
            XYZ mid = line.GetEvaluate().UniteZ(0);
            var candidates = lines.Where(l => l.IsParallel(line)).ToList();
            if (candidates.Count == 0) candidates = lines;
            Line near = null;
            double best = double.MaxValue;
            foreach (var l in candidates)
            {
                double d = l.UniteZ(0).Distance(mid);
                if (d < best) { best = d; near = l; }
            }
            distance = best;
            return near;
        }

        /// <summary>Makes the route run from start to end: joining stretches are added at either end where needed.</summary>
        public static void SetLinesFirstAndlast(ref List<Line> lines, XYZ start, XYZ end)
        {
            if (lines.Count == 0) return;
            XYZ first = lines[0].GetEndPoint(0), last = lines[lines.Count - 1].GetEndPoint(1);
            if (start.DistanceTo(first) > 0.001) lines.Insert(0, Line.CreateBound(start, first));
            if (end.DistanceTo(last) > 0.001) lines.Add(Line.CreateBound(last, end));
        }

        /// <summary>
        /// The curves tidied: ends rounded to the given number of decimals (feet), collinear
        /// stretches that meet joined into one.
        /// </summary>
        public static List<Curve> GetNormalCurves(this List<Curve> curves, int digits)
        {
            var lines = curves.Select(c => Round(c.GetLine(), digits)).Where(l => l != null).ToList();
            JtCurve.Merge(ref lines, 0.001);
            return lines.Cast<Curve>().ToList();
        }

        private static Line Round(Line line, int digits)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            a = new XYZ(System.Math.Round(a.X, digits), System.Math.Round(a.Y, digits), System.Math.Round(a.Z, digits));
            b = new XYZ(System.Math.Round(b.X, digits), System.Math.Round(b.Y, digits), System.Math.Round(b.Z, digits));
            return a.DistanceTo(b) > 0.001 ? Line.CreateBound(a, b) : null;
        }
        /// <summary>Puts every curve of the list at the height z, in place.</summary>
        public static List<Curve> SetCurvesZ(this List<Curve> curves, double z)
        {
            for (var i = 0; i < curves.Count; i++) curves[i] = curves[i].UniteZ(z);
            return curves;
        }

        /// <summary>The line of the list nearest to the point in plan.</summary>
        public static Line GetNearLine(this XYZ point, List<Line> curves) =>
            curves.OrderBy(l => l.UniteZ(0).Distance(point.UniteZ(0))).FirstOrDefault();
    

        /// <summary>Puts every line of the list at the height z, in place.</summary>
        public static List<Line> SetCurvesZ(this List<Line> lines, double z)
        {
            for (var i = 0; i < lines.Count; i++) lines[i] = lines[i].UniteZ(z);
            return lines;
        }

        /// <summary>The line of the list nearest to the point in plan, with its place in the list.</summary>
        public static Line GetNearLine(XYZ point, List<Line> lines, ref int index)
        {
            var line = GetNearLine(point, lines);
            index = line == null ? -1 : lines.IndexOf(line);
            return line;
        }

        /// <summary>The runs of a route as lines at height z.</summary>
        public static List<Line> GetAstirsLineLines(List<FunctionCommon.PathAlgorithm.Entity.AstirsLine> path, double z) =>
            path.Where(l => l.Start.UniteZ(z).DistanceTo(l.End.UniteZ(z)) > 1e-6).Select(l => Line.CreateBound(l.Start.UniteZ(z), l.End.UniteZ(z))).ToList();

        /// <summary>Where the line crosses the lines of the list, in plan.</summary>
        public static List<XYZ> GetLineIntersePoints(Line line, List<Line> lines) =>
            lines.Select(l => line.GetInterPoint(l)).Where(p => p != null).ToList();

        /// <summary>Joins, in place, the lines that lie on one line and touch or overlap.</summary>
        public static void MergeLine(ref List<Line> lines) => JtLine.Merge(ref lines);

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

        /// <summary>
        /// The stretch of line2 that faces line1 (the part of it whose projection falls on line1), for two parallel
        /// lines, collinear or apart (a wall's centre line and the room face beside it); null when they do not face
        /// each other.
        /// </summary>
        public static Line GetOverlappingLine2(this Line line1, Line line2)
        {
            if (!line1.IsParallel(line2)) return null;
            XYZ o = line2.GetEndPoint(0), d = line2.Direction;
            double b0 = (line1.GetEndPoint(0) - o).DotProduct(d), b1 = (line1.GetEndPoint(1) - o).DotProduct(d);
            double lo = System.Math.Max(0, System.Math.Min(b0, b1)), hi = System.Math.Min(line2.Length, System.Math.Max(b0, b1));
            return hi - lo < 0.001 ? null : Line.CreateBound(o + d * lo, o + d * hi);
        }

        public static bool IsIntersetLines(List<Line> lines, List<Line> others) => ObnoRex.RevitCommon.ExpansionModule.JtLine.IsIntersetLines(lines, others);

        private static double GetProjectDistance(this XYZ point, Line line)
        {
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            return point.DistanceTo(o + d * (point - o).DotProduct(d));
        }

        /// <summary>
        /// The runs of a route as lines at height z, each straight leg one line: runs that go on in
        /// the same direction are joined.
        /// </summary>
        public static List<Line> GetAstirsLineLines2(List<FunctionCommon.PathAlgorithm.Entity.AstirsLine> path, double z)
        {
            var lines = new List<Line>();
            foreach (var line in GetAstirsLineLines(path, z))
            {
                var last = lines.Count == 0 ? null : lines[lines.Count - 1];
                if (last != null && last.GetEndPoint(1).IsAlmostEqualTo(line.GetEndPoint(0)) && last.Direction.IsAlmostEqualTo(line.Direction))
                    lines[lines.Count - 1] = Line.CreateBound(last.GetEndPoint(0), line.GetEndPoint(1));
                else
                    lines.Add(line);
            }
            return lines;
        }

        /// <summary>Snaps the point onto the nearest of the lines (its projection there, kept within the line); true when there was a line.</summary>
        public static bool IsPointInLine(this List<Line> lines, ref XYZ point)
        {
            if (point == null || lines == null || lines.Count == 0) return false;
            var p = point;
            var projections = lines.Select(l => l.Project(p).XYZPoint).ToList();
            point = projections.OrderBy(x => x.DistanceTo(p)).First();
            return true;
        }

        /// <summary>Where the curve itself (the same object) stands in the list; -1 when it is not there.</summary>
        public static int GetCurveIndex(Curve curve, List<Curve> curves) => curves.IndexOf(curve);

        /// <summary>The line the point lies on (within 0.001 ft), else the one nearest it.</summary>
        public static Line GetLineByPoint(XYZ point, List<Line> lines) =>
            lines.FirstOrDefault(l => l.Distance(point) < 0.001) ?? lines.OrderBy(l => l.Distance(point)).FirstOrDefault();
    }
}
