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
    }
}
