using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);

        /// <summary>The point moved length (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double length) => point + direction.Normalize() * length;

        /// <summary>The foot of the perpendicular from the point to the (unbounded) line.</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            return o + d * (point - o).DotProduct(d);
        }

        /// <summary>Whether the list holds a point equal to this one (within Revit's tolerance).</summary>
        public static bool IsContains(this List<XYZ> points, XYZ point) => points.Any(p => p.IsAlmostEqualTo(point));

        /// <summary>
        /// Whether the point lies inside the outline the curves make, in plan (the curves need not
        /// be in order): a horizontal ray from the point crosses the outline an odd number of times.
        /// A point on the outline counts as inside unless edgeIsIn is false.
        /// </summary>
        public static bool IsInPolygon<T>(this XYZ point, List<T> curves, bool edgeIsIn = true) where T : Curve
        {
            var flat = new XYZ(point.X, point.Y, 0);
            foreach (var c in curves)
            {
                var pts = c.Tessellate();
                for (int i = 0; i + 1 < pts.Count; i++)
                    if (pts[i].UniteZ().DistanceTo(pts[i + 1].UniteZ()) > 1e-9 && Line.CreateBound(pts[i].UniteZ(), pts[i + 1].UniteZ()).Distance(flat) < 1e-6) return edgeIsIn;
            }
            bool inside = false;
            foreach (var c in curves)
            {
                var pts = c.Tessellate();
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    XYZ a = pts[i], b = pts[i + 1];
                    if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                        inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>The vector made unit length.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>The unit vector from one point to another.</summary>
        public static XYZ GetVector(XYZ from, XYZ to) => (to - from).Normalize();

        /// <summary>Whether two vectors point the same way (or either way, when opposite counts).</summary>
        public static bool IsVectorsEqual(this XYZ vector1, XYZ vector2, bool oppositeIsEqual = false, double tolerance = 1e-6)
        {
            XYZ a = vector1.Normalize(), b = vector2.Normalize();
            return a.IsAlmostEqualTo(b, tolerance) || oppositeIsEqual && a.IsAlmostEqualTo(b.Negate(), tolerance);
        }

        /// <summary>Whether two points are within the tolerance (feet).</summary>
        public static bool IsEqual(XYZ point1, XYZ point2, double tolerance = 1e-6) => point1.DistanceTo(point2) <= tolerance;

        /// <summary>The two horizontal vectors square to the vector: turned left, then right.</summary>
        public static XYZ[] GetVertical(XYZ vector) => new[] { new XYZ(-vector.Y, vector.X, 0), new XYZ(vector.Y, -vector.X, 0) };

        /// <summary>The vector turned about Z by the angle (radians), anticlockwise unless told otherwise.</summary>
        public static XYZ GetRoteOration(XYZ vector, double angle, bool anticlockwise = true) =>
            Transform.CreateRotation(XYZ.BasisZ, anticlockwise ? angle : -angle).OfVector(vector);

        /// <summary>The axis through the point along the direction.</summary>
        public static Line GetAxisRotation(XYZ point, XYZ direction) => Line.CreateBound(point, point + direction);

        /// <summary>Whether the point lies on the line (on its infinite extension when unbound).</summary>
        public static bool IsInLine(XYZ point, Line line, bool unbound)
        {
            var foot = point.GetProject(line);
            if (foot.DistanceTo(point) > 1e-6) return false;
            if (unbound) return true;
            return (foot - line.GetEndPoint(0)).DotProduct(line.Direction) >= -1e-6 && (foot - line.GetEndPoint(1)).DotProduct(line.Direction) <= 1e-6;
        }
    }
}
