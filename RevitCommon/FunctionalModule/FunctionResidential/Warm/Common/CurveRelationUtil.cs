using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class CurveRelationUtil
    {
        /// <summary>Whether the curve meets any of the curves.</summary>
        public static bool IsIntersectCurves(Curve curve, List<Curve> curves) =>
            curves.Any(c => curve.Intersect(c) != SetComparisonResult.Disjoint);
        /// <summary>
        /// For two parallel lines: the unit direction, square to them in plan, that leads from the
        /// first to the second, with the distance between them. Null (distance 0) when they lie
        /// on one line.
        /// </summary>
        public static XYZ GetDirectionByParallelDoubleLine(Line line, Line other, ref double distance)
        {
            var start = line.GetEndPoint(0);
            var foot = other.GetEndPoint(0).UniteZ(start.Z).GetProject(line.UniteZ(start.Z));
            var across = other.GetEndPoint(0).UniteZ(start.Z) - foot;
            distance = across.GetLength();
            return distance < 1e-9 ? null : across.Normalize();
        }
        /// <summary>
        /// Where the two curves' lines cross (arcs: where the curves cross), taking the first (unbound1) or the second (unbound2) as unbounded;
        /// inPlan compares them in plan (at the first curve's height). False, with point null, when they do not cross.
        /// </summary>
        public static bool IntersectCurve(this Curve curve1, Curve curve2, out XYZ point, bool unbound1, bool unbound2 = false, bool inPlan = false)
        {
            if (!(curve1 is Line) || !(curve2 is Line))
            {
                // An arc (a pipe's circle) meets the other curve where the curves themselves cross.
                point = curve1.GetInsterPoint(curve2, false).FirstOrDefault();
                return point != null;
            }
            Line a = curve1.GetLine(), b = curve2.GetLine();
            var z = a.GetEndPoint(0).Z;
            if (inPlan) b = b.UniteZ(z);
            point = a.GetInterPoint(b, true);
            if (point == null) return false;
            if ((!unbound1 && !point.IsInLine(a)) || (!unbound2 && !point.IsInLine(b)))
            {
                point = null;
                return false;
            }
            return true;
        }
        /// <summary>The two ends, one of each line, that lie farthest apart.</summary>
        public static List<XYZ> GetFarPoint(Line line1, Line line2)
        {
            var pairs = from a in new[] { line1.GetEndPoint(0), line1.GetEndPoint(1) }
                        from b in new[] { line2.GetEndPoint(0), line2.GetEndPoint(1) }
                        select new List<XYZ> { a, b };
            return pairs.OrderByDescending(p => p[0].DistanceTo(p[1])).First();
        }

        /// <summary>The line nearest the point (in plan); nearPoint becomes the point's projection on it (null when there are no lines).</summary>
        public static Line GetNearLineByXYZ(List<Line> lines, XYZ point, ref XYZ nearPoint)
        {
            Line best = null;
            nearPoint = null;
            double distance = double.MaxValue;
            foreach (var line in lines)
            {
                var flat = Line.CreateBound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, point.Z), new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, point.Z));
                var projected = flat.Project(point).XYZPoint;
                double d = projected.DistanceTo(point);
                if (d < distance) { distance = d; best = line; nearPoint = new XYZ(projected.X, projected.Y, line.GetEndPoint(0).Z); }
            }
            return best;
        }

        /// <summary>Whether the two curves' lines are parallel (eitherWay: also when they run opposite ways).</summary>
        public static bool IsParallel_kz(Curve curve, Curve other, bool eitherWay) => curve.IsParallel_kz(other, eitherWay);

        /// <summary>Whether the line runs along +X (its unit direction within tolerance of it).</summary>
        public static bool IsX(Line line, double tolerance) => line.Direction.Normalize().IsAlmostEqualTo(XYZ.BasisX, tolerance);

        /// <summary>Whether the line runs along -X.</summary>
        public static bool IsNegateX(Line line, double tolerance) => line.Direction.Normalize().IsAlmostEqualTo(XYZ.BasisX.Negate(), tolerance);

        /// <summary>Whether the line runs along +Y.</summary>
        public static bool IsY(Line line, double tolerance) => line.Direction.Normalize().IsAlmostEqualTo(XYZ.BasisY, tolerance);

        /// <summary>Whether the line runs along -Y.</summary>
        public static bool IsNegateY(Line line, double tolerance) => line.Direction.Normalize().IsAlmostEqualTo(XYZ.BasisY.Negate(), tolerance);

        /// <summary>Whether the line runs along X, either way.</summary>
        public static bool IsXOrNegateX(Line line, double tolerance) => IsX(line, tolerance) || IsNegateX(line, tolerance);

        /// <summary>Whether the curve meets any of the curves; inPlan compares them at the curve's height.</summary>
        public static bool IsIntersectCurves(Curve curve, List<Curve> curves, bool inPlan) =>
            !inPlan ? IsIntersectCurves(curve, curves) : curves.Any(c => IntersectCurve(curve, c, out _, false, false, true));

        /// <summary>Where the two curves (both bounded) cross; false, with point null, when they do not.</summary>
        public static bool IntersectCurve(Curve curve1, Curve curve2, out XYZ point) => IntersectCurve(curve1, curve2, out point, false);
    }
}
