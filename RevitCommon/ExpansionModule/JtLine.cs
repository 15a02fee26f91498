using System.Linq;
using System.Collections.Generic;
using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>The point where the two lines meet, or null when they do not.</summary>
        public static XYZ GetIntersectionPoint(this Line line, Line other)
        {
            if (line.Intersect(other, out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null || results.Size == 0) return null;
            return results[0].XYZPoint;
        }
    

        /// <summary>Whether the two lines run the same or the opposite way.</summary>
        public static bool IsParallel(this Line line, Line other) =>
            line.Direction.Normalize().CrossProduct(other.Direction.Normalize()).GetLength() < 1e-6;

        /// <summary>Whether the two lines are parallel and lie on one line, within the tolerance (feet).</summary>
        public static bool IsCollinear(this Line line, Line other, double tolerance = 1e-6) =>
            line.IsParallel(other) && other.GetEndPoint(0).GetProject(line).DistanceTo(other.GetEndPoint(0)) <= tolerance;

        /// <summary>
        /// For two parallel lines whose extents overlap along their direction (the other one
        /// lengthened by extend feet at each end): the middle of the overlap, on this line. Null
        /// when they are not parallel or do not overlap.
        /// </summary>
        public static XYZ GetParallelLinesPoint(this Line line, Line other, double extend)
        {
            if (!line.IsParallel(other)) return null;
            var start = line.GetEndPoint(0);
            var direction = line.Direction.Normalize();
            double t0 = (other.GetEndPoint(0) - start).DotProduct(direction), t1 = (other.GetEndPoint(1) - start).DotProduct(direction);
            double from = Math.Max(0, Math.Min(t0, t1) - extend), to = Math.Min(line.Length, Math.Max(t0, t1) + extend);
            return to - from > 1e-6 ? start + direction * ((from + to) / 2) : null;
        }

        /// <summary>Whether the two lines are square to each other.</summary>
        public static bool IsVertical(this Line line, Line other) => Math.Abs(line.Direction.Normalize().DotProduct(other.Direction.Normalize())) < 1e-6;

        /// <summary>The distance between two parallel lines (from the other's start to this line taken without ends).</summary>
        public static double GetDistance(this Line line, Line other) => other.GetEndPoint(0).DistanceTo(other.GetEndPoint(0).GetProject(line));

        /// <summary>The line lengthened by length (feet, shortened when negative): at both ends, or at its end (1) or its start (2) only.</summary>
        public static Line Extend(this Line line, double length, int end = 0)
        {
            var d = line.Direction.Normalize();
            var p0 = end == 1 ? line.GetEndPoint(0) : line.GetEndPoint(0) - d * length;
            var p1 = end == 2 ? line.GetEndPoint(1) : line.GetEndPoint(1) + d * length;
            return Line.CreateBound(p0, p1);
        }

        /// <summary>The points where the line meets the lines of the list.</summary>
        public static List<XYZ> GetIntersection(this Line line, List<Line> lines) =>
            lines.Select(l => line.GetIntersectionPoint(l)).Where(p => p != null).ToList();

        /// <summary>The line with both ends at the height z.</summary>
        public static Line UniteZ(this Line line, double z) => Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>
        /// The point where the two lines meet in plan (at this line's height); with extended the
        /// lines are taken without ends. Null when they are parallel or, bound, do not meet
        /// within the tolerance (feet).
        /// </summary>
        public static XYZ GetIntersectionPoint(this Line line, Line other, double tolerance, bool extended)
        {
            XYZ p = line.GetEndPoint(0), r = line.Direction.UniteZ(0), q = other.GetEndPoint(0), s = other.Direction.UniteZ(0);
            var cross = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(cross) < 1e-9) return null;
            var t = ((q.X - p.X) * s.Y - (q.Y - p.Y) * s.X) / cross;
            var point = new XYZ(p.X + r.X * t, p.Y + r.Y * t, p.Z);
            if (extended) return point;
            return line.UniteZ(p.Z).Distance(point) <= tolerance + 1e-9 && other.UniteZ(p.Z).Distance(point) <= tolerance + 1e-9 ? point : null;
        }

        /// <summary>The middle of a rectangle given by its sides (the middle of their end points).</summary>
        public static XYZ GetRECCenterPoint(this List<Line> lines)
        {
            var points = lines.SelectMany(l => new[] { l.GetEndPoint(0), l.GetEndPoint(1) }).ToList();
            return new XYZ(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
        }

        /// <summary>
        /// Brings two lines that cross (or would, lengthened) to their corner: each keeps its end
        /// farther from the corner and now ends at it. The corner, or null when they are parallel.
        /// </summary>
        public static XYZ UniteInsterLine(ref Line line, ref Line other)
        {
            var corner = line.GetIntersectionPoint(other, 0, true);
            if (corner == null) return null;
            line = Line.CreateBound(FarEnd(line, corner), corner);
            other = Line.CreateBound(FarEnd(other, corner), corner);
            return corner;
        }

        private static XYZ FarEnd(Line line, XYZ point) =>
            line.GetEndPoint(0).DistanceTo(point) >= line.GetEndPoint(1).DistanceTo(point) ? line.GetEndPoint(0) : line.GetEndPoint(1);

        /// <summary>The points where a line of the one list meets a line of the other.</summary>
        public static List<XYZ> GetIntersection(this List<Line> lines, List<Line> others) => lines.SelectMany(l => l.GetIntersection(others)).ToList();
}
}
