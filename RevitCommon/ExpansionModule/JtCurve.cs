using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>The curve as a line (a straight line between its ends when it is not one).</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>Where two curves cross; with isExtend, the lines are taken unbounded.</summary>
        public static List<XYZ> GetInsterPoint(Curve curve1, Curve curve2, bool isExtend)
        {
            var points = new List<XYZ>();
            Curve a = curve1, b = curve2;
            if (isExtend)
            {
                a = Line.CreateUnbound(curve1.GetEndPoint(0), curve1.GetLine().Direction);
                b = Line.CreateUnbound(curve2.GetEndPoint(0), curve2.GetLine().Direction);
            }
            if (a.Intersect(b, out IntersectionResultArray results) == SetComparisonResult.Overlap && results != null)
                for (int i = 0; i < results.Size; i++) points.Add(results[i].XYZPoint);
            return points;
        }

        /// <summary>The curve moved along a direction by a distance in mm.</summary>
        public static Curve OffsetCurve(this Curve curve, XYZ direction, double distanceMm) =>
            curve.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * (distanceMm / 304.8)));
    }
}
