using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>The line with both ends moved to the height z.</summary>
        public static Line UniteZ(this Line line, double z = 0) =>
            Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>Whether two lines run in the same or opposite direction.</summary>
        public static bool IsParallel(this Line line, Line other) =>
            line.Direction.CrossProduct(other.Direction).GetLength() < 1e-6;

        /// <summary>Whether two lines are perpendicular.</summary>
        public static bool IsVertical(this Line line, Line other) =>
            Math.Abs(line.Direction.DotProduct(other.Direction)) < 1e-6;

        /// <summary>Whether two lines are parallel and lie on one unbounded line (within the tolerance).</summary>
        public static bool IsCollinear(this Line line, Line other, double tolerance = 0.001) =>
            line.IsParallel(other) && other.GetEndPoint(0).GetProject(line).IsEqual(other.GetEndPoint(0), tolerance);

        /// <summary>
        /// The point where two lines cross, in plan, at the first line's height; null for parallel
        /// lines, or when isUnbound is false and the point is off either segment.
        /// </summary>
        public static XYZ GetInterPoint(this Line line, Line other, bool isUnbound)
        {
            XYZ p = line.GetEndPoint(0), r = line.GetEndPoint(1) - p, q = other.GetEndPoint(0), s = other.GetEndPoint(1) - q;
            double den = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(den) < 1e-9) return null;
            double t = ((q.X - p.X) * s.Y - (q.Y - p.Y) * s.X) / den;
            double u = ((q.X - p.X) * r.Y - (q.Y - p.Y) * r.X) / den;
            const double eps = 1e-6;
            if (!isUnbound && (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps)) return null;
            return p + r * t;
        }

        /// <summary>
        /// Intersects two lines in plan; each is taken as unbounded when its flag is true. Returns
        /// whether they meet, with the point.
        /// </summary>
        public static bool IntersectCurve(this Line line, Line other, out XYZ point, bool lineUnbound, bool otherUnbound)
        {
            point = line.GetInterPoint(other, true);
            if (point == null) return false;
            if (!lineUnbound && !point.IsInLine(line)) { point = null; return false; }
            if (!otherUnbound && !point.UniteZ(other.GetEndPoint(0).Z).IsInLine(other)) { point = null; return false; }
            return true;
        }

        /// <summary>The line lengthened by length (feet) at both ends.</summary>
        public static Line Extend(this Line line, double length)
        {
            XYZ d = line.Direction;
            return Line.CreateBound(line.GetEndPoint(0) - d * length, line.GetEndPoint(1) + d * length);
        }

        /// <summary>The line moved by distance (feet) along the direction.</summary>
        public static Line Move(this Line line, XYZ direction, double distance) =>
            (Line)line.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * distance));

        /// <summary>The stretch two collinear lines share, or null when they do not overlap.</summary>
        public static Line GetOverlappingLine(this Line line, Line other)
        {
            if (!line.IsCollinear(other)) return null;
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            double a0 = 0, a1 = line.Length;
            double b0 = (other.GetEndPoint(0) - o).DotProduct(d), b1 = (other.GetEndPoint(1) - o).DotProduct(d);
            double lo = Math.Max(a0, Math.Min(b0, b1)), hi = Math.Min(a1, Math.Max(b0, b1));
            if (hi - lo < 0.001) return null;
            return Line.CreateBound(o + d * lo, o + d * hi);
        }

        /// <summary>The overlapping stretch of two collinear lines, as the requested curve type.</summary>
        public static T GetOverlappingCurve<T>(this Line line, Line other) where T : Curve => line.GetOverlappingLine(other) as T;

        /// <summary>The parts of the line that the other (collinear) line does not cover.</summary>
        public static List<Line> GetNotOverlappingLine(this Line line, Line other)
        {
            var overlap = line.GetOverlappingLine(other);
            if (overlap == null) return new List<Line> { line };
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            double lo = (overlap.GetEndPoint(0) - o).DotProduct(d), hi = (overlap.GetEndPoint(1) - o).DotProduct(d);
            if (lo > hi) { var t = lo; lo = hi; hi = t; }
            var result = new List<Line>();
            if (lo > 0.001) result.Add(Line.CreateBound(o, o + d * lo));
            if (line.Length - hi > 0.001) result.Add(Line.CreateBound(o + d * hi, line.GetEndPoint(1)));
            return result;
        }

        /// <summary>Whether the list holds a line equal to this one (same ends, either way round).</summary>
        public static bool IsContains(this List<Line> lines, Line line) => lines.Any(l => l.IsEqual(line));

        /// <summary>A new line with the same ends.</summary>
        public static Line Copy(this Line line) => Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1));

        /// <summary>Whether the line runs along X (either way).</summary>
        public static bool IsXOrNegateX(this Line line) => line.Direction.IsAlmostEqualTo(XYZ.BasisX, 1e-6) || line.Direction.IsAlmostEqualTo(XYZ.BasisX.Negate(), 1e-6);

        /// <summary>The line lengthened by length at one end (0: its start, 1: its end).</summary>
        public static Line Extend(this Line line, double length, int end)
        {
            XYZ p0 = line.GetEndPoint(0), p1 = line.GetEndPoint(1), d = line.Direction;
            return end == 0 ? Line.CreateBound(p0 - d * length, p1) : Line.CreateBound(p0, p1 + d * length);
        }

        /// <summary>
        /// The pieces of the line that the other (collinear) line does not cover (GetNotOverlappingLine);
        /// when they do not overlap the message says so.
        /// </summary>
        public static List<Line> GetNointersectLines(this Line line, Line other, ref StringBuilder message)
        {
            if (line.GetOverlappingLine(other) == null) (message = message ?? new StringBuilder()).AppendLine("线不重叠");
            return line.GetNotOverlappingLine(other);
        }

        /// <summary>The distance from the other line's middle to this line's unbounded line (for parallel lines: the gap between them).</summary>
        public static double GetDistance(this Line line, Line other) =>
            Line.CreateUnbound(line.GetEndPoint(0), line.Direction).Distance(other.Evaluate(0.5, true));

        /// <summary>An end of either line that lies on the other (within the tolerance), or null when they do not touch.</summary>
        public static XYZ GetParallelLinesPoint(this Line line, Line other, double tolerance) =>
            new[] { other.GetEndPoint(0), other.GetEndPoint(1) }.FirstOrDefault(p => line.Distance(p) <= tolerance + 1e-6)
            ?? new[] { line.GetEndPoint(0), line.GetEndPoint(1) }.FirstOrDefault(p => other.Distance(p) <= tolerance + 1e-6);

        /// <summary>The angle from this line's direction to the other's, counter-clockwise in degrees [0, 360).</summary>
        public static double GetAngle(this Line line, Line other) => line.Direction.GetAngle(other.Direction, true);

        /// <summary>The overlapping stretch of two collinear curves (as lines), or null.</summary>
        public static Curve GetOverlappingCurve(this Curve curve, Curve other) => curve.GetLine().GetOverlappingLine(other.GetLine());

        /// <summary>The unit vector square to this line pointing to the other (parallel) line.</summary>
        public static XYZ ToLineVector(this Line line, Line other)
        {
            XYZ p = other.GetEndPoint(0);
            return (p - Line.CreateUnbound(line.GetEndPoint(0), line.Direction).Project(p).XYZPoint).Normalize();
        }

        /// <summary>
        /// The outer ends of two collinear lines that touch or overlap (within the tolerance), first
        /// along this line's direction; none when they do not.
        /// </summary>
        public static List<XYZ> GetDiffPoints(this Line line, Line other, double tolerance)
        {
            if (!line.IsCollinear(other, tolerance) || line.GetParallelLinesPoint(other, tolerance) == null) return new List<XYZ>();
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            var ends = new[] { line.GetEndPoint(0), line.GetEndPoint(1), other.GetEndPoint(0), other.GetEndPoint(1) }.OrderBy(p => (p - o).DotProduct(d)).ToList();
            return new List<XYZ> { ends.First(), ends.Last() };
        }

        /// <summary>The two collinear lines that touch or overlap joined into one, or null.</summary>
        public static Line MergeLine(this Line line, Line other, double tolerance)
        {
            var ends = line.GetDiffPoints(other, tolerance);
            return ends.Count == 2 ? Line.CreateBound(ends[0], ends[1]) : null;
        }

        /// <summary>Joins, in place, the lines that continue one another within the gap.</summary>
        public static void Merge(ref List<Line> lines, double gap = 0) => JtCurve.Merge(ref lines, gap);

        /// <summary>The point where the two bounded lines cross (ends within the tolerance count), or null.</summary>
        public static XYZ GetIntersectionPoint(Line line, Line other, double tolerance)
        {
            XYZ p = line.GetInterPoint(other, true);
            return p != null && line.Distance(p) <= tolerance + 1e-6 && other.Distance(p) <= tolerance + 1e-6 ? p : null;
        }

        /// <summary>The point where the two bounded lines cross, or null.</summary>
        public static XYZ GetInterPoint(this Line line, Line other) => line.GetInterPoint(other, false);

        /// <summary>The point where the lines cross (as unbounded lines when isUnbound), or null; a failure is noted in message.</summary>
        public static XYZ GetInterPoint(this Line line, Line other, bool isUnbound, StringBuilder message)
        {
            try { return line.GetInterPoint(other, isUnbound); }
            catch (Exception e) { message?.AppendLine(e.Message); return null; }
        }
    }
}
