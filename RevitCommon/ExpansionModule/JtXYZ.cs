using System.Collections.Generic;
using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);

        /// <summary>Whether the two points are within tolerance (feet) of each other.</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance = 1e-6) => point.DistanceTo(other) <= tolerance;

        /// <summary>The foot of the perpendicular from the point to the line (taken as unbounded).</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            var origin = line.GetEndPoint(0);
            var direction = (line.GetEndPoint(1) - origin).Normalize();
            return origin + direction * (point - origin).DotProduct(direction);
        }

        /// <summary>
        /// Whether the point lies on the line: on the segment between its ends, or with unbound anywhere on its
        /// unbounded line.
        /// </summary>
        public static bool IsInLine(this XYZ point, Line line, bool unbound = false)
        {
            if (point.DistanceTo(point.GetProject(line)) > 1e-6) return false;
            if (unbound) return true;
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            return Math.Abs(point.DistanceTo(a) + point.DistanceTo(b) - a.DistanceTo(b)) <= 1e-6;
        }

        /// <summary>
        /// Whether the point lies inside the closed outline of the curves, in plan (a ray from it crosses the
        /// outline an odd number of times); a point on the outline counts as inside when onEdge is true.
        /// </summary>
        public static bool IsInPolygon<T>(this XYZ point, List<T> curves, bool onEdge = false) where T : Curve
        {
            var inside = false;
            foreach (var curve in curves)
            {
                var t = curve.Tessellate();
                for (int i = 0; i + 1 < t.Count; i++)
                {
                    XYZ a = t[i], b = t[i + 1];
                    var flat = Line.CreateBound(a.UniteZ(point.Z), b.UniteZ(point.Z));
                    if (point.IsInLine(flat, false)) return onEdge;
                    if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>The vector scaled to length one.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>The point moved by distance (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;

        /// <summary>Whether two directions are the same (within tolerance); with orOpposite, opposite ones count too.</summary>
        public static bool IsVectorsEqual(this XYZ vector, XYZ other, bool orOpposite = false, double tolerance = 1e-6)
        {
            XYZ a = vector.Normalize(), b = other.Normalize();
            return a.IsAlmostEqualTo(b, tolerance) || (orOpposite && a.IsAlmostEqualTo(b.Negate(), tolerance));
        }

        /// <summary>The vector turned about Z by angle degrees: counter-clockwise, or clockwise when clockwise is true.</summary>
        public static XYZ RoteOration(this XYZ vector, double angle, bool clockwise)
        {
            var radians = angle * Math.PI / 180 * (clockwise ? -1 : 1);
            return new XYZ(vector.X * Math.Cos(radians) - vector.Y * Math.Sin(radians), vector.X * Math.Sin(radians) + vector.Y * Math.Cos(radians), vector.Z);
        }

        /// <summary>The point of the list nearest to this one.</summary>
        public static XYZ GetNearPointByPoint(this XYZ point, List<XYZ> points)
        {
            XYZ best = null;
            foreach (var p in points) if (best == null || p.DistanceTo(point) < best.DistanceTo(point)) best = p;
            return best;
        }

        /// <summary>Whether the list holds a point within 1e-6 feet of this one.</summary>
        public static bool IsContains(this XYZ point, List<XYZ> points) => points.Exists(p => p.IsAlmostEqualTo(point, 1e-6));

        /// <summary>The two directions perpendicular to this one in plan: a quarter turn left, then right.</summary>
        public static List<XYZ> GetVertical(this XYZ vector) =>
            new List<XYZ> { new XYZ(-vector.Y, vector.X, 0).Normalize(), new XYZ(vector.Y, -vector.X, 0).Normalize() };

        /// <summary>Whether the list holds the point (within 1e-6 feet).</summary>
        public static bool IsContains(this List<XYZ> points, XYZ point) => point.IsContains(points);

        /// <summary>
        /// The angle in plan, in degrees (0 to 360), turning from this vector to the other: counter-clockwise, or
        /// clockwise when clockwise is true; -1 when either has no length in plan.
        /// </summary>
        public static double GetAngle(this XYZ from, XYZ to, bool clockwise = false)
        {
            if (from.UniteZ(0).GetLength() < 1e-9 || to.UniteZ(0).GetLength() < 1e-9) return -1;
            var angle = (Math.Atan2(to.Y, to.X) - Math.Atan2(from.Y, from.X)) * 180 / Math.PI * (clockwise ? -1 : 1);
            return (angle % 360 + 360) % 360;
        }

        /// <summary>The axis through the point along the direction (to turn an element about).</summary>
        public static Line GetAxisRotation(this XYZ point, XYZ direction) => Line.CreateBound(point, point + direction.Normalize());

        /// <summary>As IsInLine, for a curve taken as the line between its ends.</summary>
        public static bool IsInLine(this XYZ point, Curve curve, bool unbound = false) =>
            point.IsInLine(Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1)), unbound);

        /// <summary>The unit vector from the point to the other.</summary>
        public static XYZ GetVector(this XYZ point, XYZ other) => (other - point).Normalize();

        /// <summary>Whether two vectors stand at right angles.</summary>
        public static bool IsVertical(this XYZ vector, XYZ other) => Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < 1e-6;
    }
}
