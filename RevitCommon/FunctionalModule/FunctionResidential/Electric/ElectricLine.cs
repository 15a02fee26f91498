using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricLine
    {
        /// <summary>
        /// For each group of lines (an outline), whether it lies inside another group's outline
        /// (true) or is an outer one (false). A point on another outline's edge counts as inside
        /// when onEdgeIsIn is true.
        /// </summary>
        public static Dictionary<List<Line>, bool> GetLineExpansionMethod(List<List<Line>> lineGroups, bool onEdgeIsIn)
        {
            var result = new Dictionary<List<Line>, bool>();
            foreach (var group in lineGroups)
            {
                XYZ probe = group.First().GetEvaluate();
                bool inner = lineGroups.Any(o => o != group && probe.IsInPolygon(o.Cast<Curve>().ToList(), onEdgeIsIn));
                result[group] = inner;
            }
            return result;
        }

        /// <summary>
        /// Offsets a closed loop of curves by offset (feet): outward when outward is true, else
        /// inward. The loop is put in order first; result receives the new curves.
        /// </summary>
        public static void CreateViaOffset<T>(List<T> curves, double offset, bool outward, ref List<T> result) where T : Curve
        {
            var loop = curves.Cast<Curve>().ToList();
            loop.LineGroupSorting(null, 0.001);
            double area = 0;
            foreach (var c in loop) { XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1); area += a.X * b.Y - b.X * a.Y; }
            XYZ normal = (area > 0) == outward ? XYZ.BasisZ : XYZ.BasisZ.Negate();
            result = CurveLoop.CreateViaOffset(CurveLoop.Create(loop), offset, normal).Cast<T>().ToList();
        }

        /// <summary>The curves with their ends rounded to the given number of decimals (feet); curves that vanish are dropped.</summary>
        public static List<Curve> LinePrecision(List<Curve> curves, int digits)
        {
            var result = new List<Curve>();
            foreach (var c in curves)
            {
                XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                a = new XYZ(System.Math.Round(a.X, digits), System.Math.Round(a.Y, digits), System.Math.Round(a.Z, digits));
                b = new XYZ(System.Math.Round(b.X, digits), System.Math.Round(b.Y, digits), System.Math.Round(b.Z, digits));
                if (a.DistanceTo(b) > 0.001) result.Add(Line.CreateBound(a, b));
            }
            return result;
        }
        /// <summary>
        /// The closed outline (a chain of straight sides) moved by the distance (feet): into it,
        /// or out of it when outward; each side moves square to itself and the corners are where
        /// the moved sides meet.
        /// </summary>
        public static bool CreateViaOffset(this List<Curve> curves, double distance, bool outward, ref List<Curve> result)
        {
            var sides = curves.Select(c => c.GetLine()).ToList();
            sides.LineGroupSorting();
            var area = 0.0;
            foreach (var l in sides) area += l.GetEndPoint(0).X * l.GetEndPoint(1).Y - l.GetEndPoint(1).X * l.GetEndPoint(0).Y;
            var leftIsInside = area > 0;
            var moved = sides.Select(l =>
            {
                var left = XYZ.BasisZ.CrossProduct(l.Direction.UniteZ(0)).Normalize();
                var towards = (leftIsInside != outward) ? left : left.Negate();
                return Line.CreateBound(l.GetEndPoint(0) + towards * distance, l.GetEndPoint(1) + towards * distance);
            }).ToList();
            var corners = moved.Select((l, i) => l.GetIntersectionPoint(moved[(i + 1) % moved.Count], 0, true) ?? l.GetEndPoint(1)).ToList();
            result = moved.Select((l, i) => (Curve)Line.CreateBound(corners[(i + moved.Count - 1) % moved.Count], corners[i])).ToList();
            return result.Count > 0;
        }

        /// <summary>
        /// The parts of the line that the other line, brought onto it (its ends projected), does
        /// not cover: none, one or two pieces; the whole line when they do not overlap.
        /// </summary>
        public static List<Line> GetNoOverlap(Line line, Line other, ref System.Text.StringBuilder message)
        {
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            double b0 = (other.GetEndPoint(0) - o).DotProduct(d), b1 = (other.GetEndPoint(1) - o).DotProduct(d);
            double lo = System.Math.Max(0, System.Math.Min(b0, b1)), hi = System.Math.Min(line.Length, System.Math.Max(b0, b1));
            if (hi - lo < 0.001) return new List<Line> { line };
            var result = new List<Line>();
            if (lo > 0.001) result.Add(Line.CreateBound(o, o + d * lo));
            if (line.Length - hi > 0.001) result.Add(Line.CreateBound(o + d * hi, line.GetEndPoint(1)));
            return result;
        }
        /// <summary>Joins, in place, the straight curves that lie on one line and touch or overlap.</summary>
        public static void HandleCurves(this List<Curve> curves)
        {
            var message = new System.Text.StringBuilder();
            curves.HandleCurves(ref message);
        }

        /// <summary>
        /// Puts the outline's curves in order end to end, in place, and closes it: when the last
        /// curve does not end where the first starts, a line joins them.
        /// </summary>
        public static void GetCloseCurves(this List<Curve> curves)
        {
            if (curves == null || curves.Count < 2) return;
            curves.LineGroupSorting(null, 0.001);
            XYZ end = curves.Last().GetEndPoint(1), start = curves.First().GetEndPoint(0);
            if (end.DistanceTo(start) > 0.001) curves.Add(Line.CreateBound(end, start));
        }

        /// <summary>
        /// Puts the routes in order, shortest first, and keeps them apart: a middle run of a route that lies on a run of
        /// a route before it is moved aside by gap (feet) times the number of routes already there, and the runs on
        /// either side of it are stretched to meet it again. The first and last runs stay where they are (they leave
        /// from and reach the elements). message receives what could not be done.
        /// </summary>
        public static void GetSortLoopLines(Document document, ref List<entity.LayoutRouteEntity> routes, double gap, ref System.Text.StringBuilder message)
        {
            message = new System.Text.StringBuilder();
            routes = routes.OrderBy(r => r.LoopLines.Sum(l => l.Length)).ToList();
            var placed = new List<Line>();
            foreach (var route in routes)
            {
                var lines = route.LoopLines;
                for (int i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    var left = XYZ.BasisZ.CrossProduct(line.Direction).Normalize();
                    int k = 0;
                    while (placed.Any(p => p.GetOverlappingLine(line) != null) && k <= routes.Count)
                    {
                        k++;
                        line = lines[i].Move(left, gap * k);
                    }
                    if (k == 0) continue;
                    if (k > routes.Count)
                    {
                        message.AppendLine("回路" + route.ElementId + "的第" + (i + 1) + "段无法让开。");
                        continue;
                    }
                    XYZ start = line.GetEndPoint(0), end = line.GetEndPoint(1);
                    if ((i > 0 && lines[i - 1].GetEndPoint(0).DistanceTo(start) < 0.001) || (i < lines.Count - 1 && end.DistanceTo(lines[i + 1].GetEndPoint(1)) < 0.001))
                    {
                        message.AppendLine("回路" + route.ElementId + "的第" + (i + 1) + "段无法让开。");
                        continue;
                    }
                    if (i > 0) lines[i - 1] = Line.CreateBound(lines[i - 1].GetEndPoint(0), start);
                    lines[i] = line;
                    if (i < lines.Count - 1) lines[i + 1] = Line.CreateBound(end, lines[i + 1].GetEndPoint(1));
                }
                placed.AddRange(lines);
            }
        }
    }
}
