using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);

        /// <summary>Whether two points lie within the tolerance (feet) of each other.</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance = 0.001) =>
            point != null && other != null && point.DistanceTo(other) <= tolerance;

        /// <summary>The foot of the perpendicular from the point to the line, taken as unbounded.</summary>
        public static XYZ GetProject(this XYZ point, Curve curve)
        {
            if (curve is Line line)
            {
                XYZ origin = line.IsBound ? line.GetEndPoint(0) : line.Origin, dir = line.Direction;
                return origin + dir * (point - origin).DotProduct(dir);
            }
            return curve.Project(point).XYZPoint;
        }

        /// <summary>
        /// Whether the point lies on the line (within 0.001 ft): on the segment, or anywhere on
        /// its unbounded extension when isUnbound is true.
        /// </summary>
        public static bool IsInLine(this XYZ point, Curve curve, bool isUnbound = false)
        {
            if (isUnbound) return point.GetProject(curve).IsEqual(point);
            return curve.Distance(point) <= 0.001;
        }

        /// <summary>
        /// Whether the point lies inside the closed outline, in plan (Z ignored). A point on an edge
        /// counts as inside when onEdgeIsIn is true.
        /// </summary>
        public static bool IsInPolygon<T>(this XYZ point, List<T> polygon, bool onEdgeIsIn = true) where T : Curve
        {
            XYZ p = point.UniteZ(0);
            foreach (var c in polygon)
            {
                var flat = c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -c.GetEndPoint(0).Z)));
                if (flat.Distance(p) <= 0.001) return onEdgeIsIn;
            }
            bool inside = false;
            foreach (var c in polygon)
            {
                var pts = c.Tessellate();
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    XYZ a = pts[i], b = pts[i + 1];
                    if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>The two horizontal directions perpendicular to this one.</summary>
        public static List<XYZ> GetVertical(this XYZ direction)
        {
            var v = new XYZ(-direction.Y, direction.X, 0).Normalize();
            return new List<XYZ> { v, v.Negate() };
        }

        /// <summary>The unit vector.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>Whether two directions are perpendicular.</summary>
        public static bool IsVertical(this XYZ direction, XYZ other) =>
            Math.Abs(direction.Normalize().DotProduct(other.Normalize())) < 1e-6;

        /// <summary>The point moved by length (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double length) => point + direction.Normalize() * length;

        /// <summary>Whether the list holds a point equal to this one.</summary>
        public static bool IsContains(this List<XYZ> points, XYZ point) => points.Any(p => p.IsEqual(point));

        /// <summary>
        /// The angle from this direction to the other, in degrees: counter-clockwise about Z in
        /// [0, 360) when fullCircle is true, else the plain angle in [0, 180].
        /// </summary>
        public static double GetAngle(this XYZ direction, XYZ other, bool fullCircle = false)
        {
            double angle = fullCircle ? direction.AngleOnPlaneTo(other, XYZ.BasisZ) : direction.AngleTo(other);
            return angle * 180 / Math.PI;
        }

        /// <summary>
        /// Whether two directions are the same within the precision; with isAbs true a vector
        /// and its opposite also count as the same.
        /// </summary>
        public static bool IsVectorsEqual(this XYZ vector, XYZ other, bool isAbs = true, double precision = 1e-6)
        {
            XYZ a = vector.Normalize(), b = other.Normalize();
            return a.IsAlmostEqualTo(b, precision) || isAbs && a.IsAlmostEqualTo(b.Negate(), precision);
        }

        /// <summary>The point's plan coordinates.</summary>
        public static UV GetUV(XYZ point) => new UV(point.X, point.Y);

        /// <summary>The line nearest the point in plan.</summary>
        public static Line GetNearLine(this XYZ point, List<Line> lines) =>
            lines.OrderBy(l => l.Distance(new XYZ(point.X, point.Y, l.GetEndPoint(0).Z))).FirstOrDefault();

        /// <summary>The unit vector from this point to the other.</summary>
        public static XYZ GetVector(this XYZ from, XYZ to) => (to - from).Normalize();

        /// <summary>The point moved one foot along the direction (a second point of a line that way).</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction) => point.GetExtendPoint(direction, 1);
    }
}
