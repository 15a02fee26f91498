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
        public static XYZ GetIntersectionPoint(this Line line1, Line line2)
        {
            if (line1.Intersect(line2, out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null || results.Size == 0) return null;
            return results[0].XYZPoint;
        }

        /// <summary>The distance between two parallel lines (from line1's start to line2 made unbound).</summary>
        public static double GetDistance(this Line line1, Line line2)
        {
            var unbound = Line.CreateUnbound(line2.GetEndPoint(0), (line2.GetEndPoint(1) - line2.GetEndPoint(0)).Normalize());
            return unbound.Project(line1.GetEndPoint(0)).Distance;
        }
    }
}
