using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>The straight line between the curve's ends.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>Whether the two curves have the same ends (either way round), within the tolerance.</summary>
        public static bool IsEqual(Curve curve1, Curve curve2, double tolerance)
        {
            XYZ a0 = curve1.GetEndPoint(0), a1 = curve1.GetEndPoint(1), b0 = curve2.GetEndPoint(0), b1 = curve2.GetEndPoint(1);
            return a0.DistanceTo(b0) <= tolerance && a1.DistanceTo(b1) <= tolerance || a0.DistanceTo(b1) <= tolerance && a1.DistanceTo(b0) <= tolerance;
        }

        /// <summary>The points where the two curves meet (the lines taken infinite when unbound).</summary>
        public static List<XYZ> GetInsterPoint(Curve curve1, Curve curve2, bool unbound)
        {
            Curve c1 = curve1, c2 = curve2;
            if (unbound && c1 is Line l1) c1 = Line.CreateUnbound(l1.GetEndPoint(0), l1.Direction);
            if (unbound && c2 is Line l2) c2 = Line.CreateUnbound(l2.GetEndPoint(0), l2.Direction);
            var points = new List<XYZ>();
            if (c1.Intersect(c2, out var results) == SetComparisonResult.Overlap && results != null)
                foreach (IntersectionResult r in results) points.Add(r.XYZPoint);
            return points;
        }

        /// <summary>The curve moved to height z.</summary>
        public static Curve UniteCurveZ(this Curve curve, double z) =>
            curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curve.GetEndPoint(0).Z)));
    }
}
