using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>Whether the two lines run the same or the opposite way.</summary>
        public static bool IsParallel(this Line line1, Line line2)
        {
            var d1 = (line1.GetEndPoint(1) - line1.GetEndPoint(0)).Normalize();
            var d2 = (line2.GetEndPoint(1) - line2.GetEndPoint(0)).Normalize();
            return d1.CrossProduct(d2).GetLength() < 1e-6;
        }

        /// <summary>The point where the two bounded lines cross, or null when they do not.</summary>
        public static XYZ GetIntersectionPoint(this Line line1, Line line2, double tolerance = 0, bool isUnbound = false)
        {
            if (isUnbound) return line1.GetInterPoint(line2, true);
            if (line1.Intersect(line2, out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null || results.Size == 0) return null;
            return results[0].XYZPoint;
        }

        /// <summary>The distance between two parallel lines (from line1's start to line2 made unbound).</summary>
        public static double GetDistance(this Line line1, Line line2)
        {
            var unbound = Line.CreateUnbound(line2.GetEndPoint(0), (line2.GetEndPoint(1) - line2.GetEndPoint(0)).Normalize());
            return unbound.Project(line1.GetEndPoint(0)).Distance;
        }
    

        /// <summary>Whether the two lines lie on one straight line, to the tolerance (feet).</summary>
        public static bool IsCollinear(this Line line1, Line line2, double tolerance = 1e-6)
        {
            var unbound = Line.CreateUnbound(line1.GetEndPoint(0), (line1.GetEndPoint(1) - line1.GetEndPoint(0)).Normalize());
            return unbound.Project(line2.GetEndPoint(0)).Distance <= tolerance && unbound.Project(line2.GetEndPoint(1)).Distance <= tolerance;
        }

        /// <summary>The line moved to height z.</summary>
        public static Line UniteZ(this Line line, double z = 0) =>
            Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>Where the two lines cross (bounded, or made unbound when isUnbound), or null.</summary>
        public static XYZ GetInterPoint(this Line line1, Line line2, bool isUnbound = false, System.Text.StringBuilder message = null)
        {
            XYZ p = line1.GetEndPoint(0), r = line1.GetEndPoint(1) - p;
            XYZ q = line2.GetEndPoint(0), s = line2.GetEndPoint(1) - q;
            double den = r.X * s.Y - r.Y * s.X;
            if (System.Math.Abs(den) < 1e-12) return null;
            double t = ((q.X - p.X) * s.Y - (q.Y - p.Y) * s.X) / den;
            double u = ((q.X - p.X) * r.Y - (q.Y - p.Y) * r.X) / den;
            if (!isUnbound && (t < -1e-9 || t > 1 + 1e-9 || u < -1e-9 || u > 1 + 1e-9)) return null;
            return p + r * t;
        }
    

        /// <summary>A copy of the line.</summary>
        public static Line Copy(this Line line) => Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1));

        /// <summary>The line moved the distance along the direction.</summary>
        public static Line Move(this Line line, XYZ direction, double distance) =>
            (Line)line.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * distance));

        /// <summary>Whether the two lines are perpendicular.</summary>
        public static bool IsVertical(this Line line, Line other) => System.Math.Abs(line.Direction.DotProduct(other.Direction)) < 1e-6;
    

        /// <summary>Turns the line about the vertical through the point by the angle (radians), counter-clockwise unless clockwise.</summary>
        public static Line Rote(this Line line, XYZ point, double angle, bool clockwise) =>
            (Line)line.CreateTransformed(Transform.CreateRotationAtPoint(XYZ.BasisZ, clockwise ? -angle : angle, point));

        /// <summary>
        /// Extends or trims both lines, in place, so that they meet where they cross (made
        /// unbound), and returns that point; null, with the lines unchanged, when they are parallel.
        /// </summary>
        public static XYZ UniteInsterLine(ref Line line1, ref Line line2)
        {
            var p = line1.GetInterPoint(line2, true);
            if (p == null) return null;
            line1 = Meet(line1, p);
            line2 = Meet(line2, p);
            return p;
        }

        private static Line Meet(Line line, XYZ p)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            p = new XYZ(p.X, p.Y, a.Z);
            return a.DistanceTo(p) < b.DistanceTo(p) ? Line.CreateBound(p, b) : Line.CreateBound(a, p);
        }
    

        /// <summary>The stretch two collinear lines share, or null when they are not collinear or do not overlap.</summary>
        public static Line GetOverlappingLine(this Line line1, Line line2)
        {
            if (!line1.IsCollinear(line2, 1e-4)) return null;
            XYZ o = line1.GetEndPoint(0), d = line1.Direction;
            double a1 = line1.Length;
            double b0 = (line2.GetEndPoint(0) - o).DotProduct(d), b1 = (line2.GetEndPoint(1) - o).DotProduct(d);
            double from = System.Math.Max(0, System.Math.Min(b0, b1)), to = System.Math.Min(a1, System.Math.Max(b0, b1));
            if (to - from < 0.0026) return null;
            return Line.CreateBound(o + d * from, o + d * to);
        }

        /// <summary>Whether a line of the first list crosses a line of the second.</summary>
        public static bool IsIntersetLines(this System.Collections.Generic.List<Line> lines, System.Collections.Generic.List<Line> others) =>
            lines.Exists(l => others.Exists(o => l.GetInterPoint(o) != null));
    

        /// <summary>Copies of the lines moved to height z.</summary>
        public static System.Collections.Generic.List<Line> UniteZ(this System.Collections.Generic.List<Line> lines, double z = 0) => lines.ConvertAll(l => l.UniteZ(z));
    

        /// <summary>Whether the two curves run parallel (either way round).</summary>
        public static bool IsParallel_kz(this Curve curve, Curve other, bool eitherWay = true) =>
            JtCurve.GetLine(curve).IsParallel(JtCurve.GetLine(other));

        /// <summary>The stretch the line shares with the (collinear) curve, or null.</summary>
        public static Line GetOverlappingCurve(this Line line, Curve curve) => line.GetOverlappingLine(JtCurve.GetLine(curve));

        /// <summary>The parts of the line the (collinear) curve does not cover.</summary>
        public static System.Collections.Generic.List<Line> GetNotOverlappingLine(this Line line, Curve curve)
        {
            System.Text.StringBuilder message = null;
            var parts = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetNointersectLines(line, JtCurve.GetLine(curve), ref message);
            return message.Length > 0 ? new System.Collections.Generic.List<Line> { line } : parts.ConvertAll(c => (Line)c);
        }

        /// <summary>The plan direction square to the line that points towards the other line.</summary>
        public static XYZ ToLineVector(this Line line, Line other) =>
            ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterXyz.GetVectorByLines(line, other);

        /// <summary>The lines in groups that touch end to end (each group a connected run).</summary>
        public static System.Collections.Generic.List<System.Collections.Generic.List<Line>> CombinationLine(this System.Collections.Generic.List<Line> lines)
        {
            var groups = new System.Collections.Generic.List<System.Collections.Generic.List<Line>>();
            var rest = new System.Collections.Generic.List<Line>(lines);
            while (rest.Count > 0)
            {
                var group = new System.Collections.Generic.List<Line> { rest[0] };
                rest.RemoveAt(0);
                for (int i = 0; i < group.Count; i++)
                {
                    var touching = rest.FindAll(l => Touch(l, group[i]));
                    rest.RemoveAll(touching.Contains);
                    group.AddRange(touching);
                }
                groups.Add(group);
            }
            return groups;
        }

        private static bool Touch(Line a, Line b)
        {
            foreach (var p in new[] { a.GetEndPoint(0), a.GetEndPoint(1) })
                foreach (var q in new[] { b.GetEndPoint(0), b.GetEndPoint(1) })
                    if (p.IsAlmostEqualTo(q, 1e-4)) return true;
            return false;
        }
    }
}
