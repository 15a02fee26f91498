using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>The angle between two lines' directions, in degrees (0 to 180).</summary>
        public static double GetAngle(this Line line1, Line line2) => line1.Direction.AngleTo(line2.Direction) * 180 / Math.PI;

        /// <summary>
        /// The angle from one line to another in degrees, measured in the plane of the view (its
        /// ViewDirection as the normal; the XY plane without a view); with isSigned, clockwise turns are negative.
        /// </summary>
        public static double GetAngle(this Line line1, Line line2, bool isSigned, View view = null)
        {
            var normal = view?.ViewDirection ?? XYZ.BasisZ;
            var angle = line1.Direction.AngleOnPlaneTo(line2.Direction, normal) * 180 / Math.PI;
            if (isSigned && angle > 180) angle -= 360;
            return angle;
        }

        public static bool IsParallel(this Line line1, Line line2) => line1.Direction.CrossProduct(line2.Direction).IsZeroLength();

        /// <summary>
        /// Where two lines cross: on the lines extended when isExtend, else on the lines themselves.
        /// With a view, both lines are first flattened onto the view's plane (through the first
        /// line's start). Null when they do not cross.
        /// </summary>
        public static XYZ GetInterPoint(this Line line1, Line line2, bool isExtend = false, View view = null)
        {
            Line a = line1, b = line2;
            if (view != null)
            {
                var n = view.ViewDirection.Normalize();
                var o = line1.GetEndPoint(0);
                Func<XYZ, XYZ> flat = p => p - n * (p - o).DotProduct(n);
                a = Line.CreateBound(flat(line1.GetEndPoint(0)), flat(line1.GetEndPoint(1)));
                b = Line.CreateBound(flat(line2.GetEndPoint(0)), flat(line2.GetEndPoint(1)));
            }
            if (isExtend)
            {
                a = Line.CreateUnbound(a.GetEndPoint(0), a.Direction);
                b = Line.CreateUnbound(b.GetEndPoint(0), b.Direction);
            }
            if (a.Intersect(b, out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null || results.Size == 0) return null;
            return results[0].XYZPoint;
        }

        /// <summary>The line moved along a direction by a length (feet).</summary>
        public static Line Move(this Line line, XYZ direction, double length) =>
            (Line)line.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * length));

        public static Line UniteX(this Line line, double x = 0) => Line.CreateBound(line.GetEndPoint(0).UniteX(x), line.GetEndPoint(1).UniteX(x));
        public static Line UniteY(this Line line, double y = 0) => Line.CreateBound(line.GetEndPoint(0).UniteY(y), line.GetEndPoint(1).UniteY(y));
        public static Line UniteZ(this Line line, double z = 0) => Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>Whether two lines have the same ends (in either order).</summary>
        public static bool IsEqual(this Line line1, Line line2, double tolerance = 1e-6)
        {
            XYZ a0 = line1.GetEndPoint(0), a1 = line1.GetEndPoint(1), b0 = line2.GetEndPoint(0), b1 = line2.GetEndPoint(1);
            return (a0.IsEqual(b0, tolerance) && a1.IsEqual(b1, tolerance)) || (a0.IsEqual(b1, tolerance) && a1.IsEqual(b0, tolerance));
        }

        /// <summary>Where the two lines cross in plan (at the first line's start height, or at z); null when they do not.</summary>
        public static XYZ GetIntersectionPoint(this Line line1, Line line2, double z = double.NaN)
        {
            var p = GetInterPoint(line1.UniteZ(0), line2.UniteZ(0), false);
            if (p == null) return null;
            return p.UniteZ(double.IsNaN(z) ? line1.GetEndPoint(0).Z : z);
        }

        /// <summary>The distance between two parallel lines (from the second's start to the first, extended).</summary>
        public static double GetDistance(this Line line1, Line line2)
        {
            var p = line2.GetEndPoint(0);
            return p.DistanceTo(p.GetProject(line1));
        }
    }
}
