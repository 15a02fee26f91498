using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);

        /// <summary>Whether two points coincide within the tolerance (feet).</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance = 1e-6) => point.DistanceTo(other) <= tolerance;

        /// <summary>The foot of the perpendicular from the point to the line, taken as unbounded.</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            XYZ start = line.GetEndPoint(0), direction = (line.GetEndPoint(1) - start).Normalize();
            return start + direction * (point - start).DotProduct(direction);
        }

        /// <summary>Whether the point lies on the bounded line (a curve is taken as the line between its ends): strictly between its ends, or also at them when containsEnds.</summary>
        public static bool IsInLine(this XYZ point, Curve line, bool containsEnds = false)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            if (point.IsEqual(a, 1e-6) || point.IsEqual(b, 1e-6)) return containsEnds;
            return System.Math.Abs(point.DistanceTo(a) + point.DistanceTo(b) - a.DistanceTo(b)) < 1e-6;
        }

        /// <summary>The point moved the distance (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;

        /// <summary>The vector made unit length.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>The unit vector from the point to the other.</summary>
        public static XYZ GetVector(this XYZ point, XYZ other) => (other - point).Normalize();

        /// <summary>Whether two vectors stand at right angles.</summary>
        public static bool IsVertical(this XYZ vector, XYZ other) => System.Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < 1e-6;

        /// <summary>The two horizontal unit vectors at right angles to the vector (for a vertical vector, ±X).</summary>
        public static List<XYZ> GetVertical(this XYZ vector)
        {
            var v = XYZ.BasisZ.CrossProduct(vector);
            v = v.GetLength() < 1e-9 ? XYZ.BasisX : v.Normalize();
            return new List<XYZ> { v, v.Negate() };
        }

        /// <summary>
        /// Whether the point lies inside the closed outline in plan (heights are ignored); a point on
        /// the outline counts as inside when containsBorder.
        /// </summary>
        public static bool IsInPolygon<T>(XYZ point, List<T> curves, bool containsBorder) where T : Curve
        {
            var p = point.UniteZ(0);
            var edges = curves.Select(c => Line.CreateBound(c.GetEndPoint(0).UniteZ(0), c.GetEndPoint(1).UniteZ(0))).ToList();
            if (edges.Any(e => e.Distance(p) < 1e-6)) return containsBorder;
            var inside = false;
            foreach (var e in edges)
            {
                XYZ a = e.GetEndPoint(0), b = e.GetEndPoint(1);
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }

        /// <summary>Whether two vectors point the same way (or, when containsOpposite, also opposite ways).</summary>
        public static bool IsVectorsEqual(this XYZ vector, XYZ other, bool containsOpposite = false)
        {
            XYZ a = vector.Normalize(), b = other.Normalize();
            return a.IsAlmostEqualTo(b, 1e-6) || containsOpposite && a.IsAlmostEqualTo(b.Negate(), 1e-6);
        }

        /// <summary>The angle in degrees (0 to 360) turning from the first horizontal vector to the second, counterclockwise, or clockwise when isCK.</summary>
        public static double GetAngle(XYZ from, XYZ to, bool isCK)
        {
            var angle = (System.Math.Atan2(to.Y, to.X) - System.Math.Atan2(from.Y, from.X)) * 180 / System.Math.PI;
            angle = (angle % 360 + 360) % 360;
            return isCK ? (360 - angle) % 360 : angle;
        }
    }
}
