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
}
}
