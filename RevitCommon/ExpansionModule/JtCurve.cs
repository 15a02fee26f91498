using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>The curve as a line: a line itself, else the line between its ends.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>Whether two curves have the same ends (in either order) within the tolerance (feet).</summary>
        public static bool IsEqual(this Curve curve, Curve other, double tolerance = 1e-6)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1), c = other.GetEndPoint(0), d = other.GetEndPoint(1);
            return a.IsEqual(c, tolerance) && b.IsEqual(d, tolerance) || a.IsEqual(d, tolerance) && b.IsEqual(c, tolerance);
        }

        /// <summary>Whether two curves cross or touch.</summary>
        public static bool IsIntersect(this Curve curve, Curve other)
        {
            var result = curve.Intersect(other);
            return result == SetComparisonResult.Overlap || result == SetComparisonResult.Subset || result == SetComparisonResult.Superset || result == SetComparisonResult.Equal;
        }
    }
}
