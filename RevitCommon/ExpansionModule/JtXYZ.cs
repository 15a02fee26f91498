using System.Linq;
using System.Collections.Generic;
using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);
    

        /// <summary>Whether the two points lie within tolerance (feet) of each other.</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance) => point.DistanceTo(other) <= tolerance;

        /// <summary>The vector made unit length.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>The foot of the point on the line, the line taken without ends.</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            var origin = line.IsBound ? line.GetEndPoint(0) : line.Origin;
            var direction = line.Direction.Normalize();
            return origin + direction * (point - origin).DotProduct(direction);
        }

        /// <summary>
        /// The angle in degrees (0 to 360) that turns the vector onto the other, counterclockwise
        /// about +Z; with inPlane the two are first laid flat on the XY plane. -1 when either has
        /// no length.
        /// </summary>
        public static double GetAngle(this XYZ vector, XYZ other, bool inPlane = true)
        {
            var a = inPlane ? vector.UniteZ(0) : vector;
            var b = inPlane ? other.UniteZ(0) : other;
            if (a.IsZeroLength() || b.IsZeroLength()) return -1;
            var angle = a.AngleTo(b) * 180 / Math.PI;
            if (a.CrossProduct(b).Z < -1e-9) angle = 360 - angle;
            return angle >= 360 - 1e-9 ? 0 : angle;
        }

        /// <summary>The vertical (or given) axis through the point, as a line one foot long.</summary>
        public static Line GetAxisRotation(this XYZ point, XYZ axis) => Line.CreateBound(point, point + axis.Normalize());

        /// <summary>The vector turned by the angle (radians) about +Z: counterclockwise, or clockwise when asked.</summary>
        public static XYZ GetRoteOration(this XYZ vector, double angle, bool clockwise = false) =>
            Transform.CreateRotation(XYZ.BasisZ, clockwise ? -angle : angle).OfVector(vector);

        /// <summary>The point moved the distance (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;

        /// <summary>
        /// Whether the point lies on the line within a tenth of a millimetre: on the segment, or,
        /// with extended, anywhere on the line through it.
        /// </summary>
        public static bool IsInLine(this XYZ point, Curve curve, bool extended = false)
        {
            var line = curve.GetLine();
            var foot = point.GetProject(line);
            if (foot.DistanceTo(point) > 0.1 / 304.8) return false;
            if (extended || !line.IsBound) return true;
            var length = line.Length;
            var t = (foot - line.GetEndPoint(0)).DotProduct(line.Direction.Normalize());
            return t >= -0.1 / 304.8 && t <= length + 0.1 / 304.8;
        }

        /// <summary>
        /// Whether the point lies inside the closed outline in plan (heights ignored); a point on
        /// the outline counts as inside unless onEdge is false.
        /// </summary>
        public static bool IsInPolygon(this XYZ point, List<Curve> curves, bool onEdge = true)
        {
            var flat = point.UniteZ(0);
            if (curves.Any(c => c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -c.GetEndPoint(0).Z))).Distance(flat) <= 0.1 / 304.8)) return onEdge;
            var inside = false;
            foreach (var curve in curves)
            {
                var points = curve.Tessellate();
                for (var i = 0; i + 1 < points.Count; i++)
                {
                    XYZ a = points[i], b = points[i + 1];
                    if ((a.Y > flat.Y) != (b.Y > flat.Y) && flat.X < (b.X - a.X) * (flat.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>The point of the list nearest to the point.</summary>
        public static XYZ GetNearPointByPoint(this XYZ point, List<XYZ> points) => points.OrderBy(p => p.DistanceTo(point)).FirstOrDefault();

        /// <summary>
        /// The wall whose curve lies nearest to the point, among the walls and boundary curves of
        /// a room (one dictionary a boundary loop); its curve is handed back too.
        /// </summary>
        public static void GetWallByPoint(this XYZ point, List<Dictionary<Wall, Curve>> wallsCurves, ref Wall wall, ref Curve curve)
        {
            var flat = point.UniteZ(0);
            var nearest = wallsCurves.SelectMany(d => d).OrderBy(p => p.Value.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -p.Value.GetEndPoint(0).Z))).Distance(flat)).FirstOrDefault();
            if (nearest.Key == null) return;
            wall = nearest.Key;
            curve = nearest.Value;
        }

        /// <summary>The point written as text by XYZ.ToString ("(x, y, z)"), or null.</summary>
        public static XYZ CovertXYZ(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var parts = text.Trim().TrimStart('(').TrimEnd(')').Split(',');
            if (parts.Length != 3) return null;
            var n = parts.Select(p => double.Parse(p.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(n[0], n[1], n[2]);
        }

        /// <summary>The two horizontal directions square to the vector (turned a quarter left, then right).</summary>
        public static List<XYZ> GetVertical(this XYZ vector)
        {
            var left = new XYZ(-vector.Y, vector.X, 0).Normalize();
            return new List<XYZ> { left, left.Negate() };
        }

        /// <summary>Whether the two vectors point the same way (or, with orOpposite, the opposite way too), within the tolerance.</summary>
        public static bool IsVectorsEqual(this XYZ vector, XYZ other, bool orOpposite = true, double tolerance = 1e-6)
        {
            var a = vector.Normalize();
            var b = other.Normalize();
            return a.IsAlmostEqualTo(b, tolerance) || (orOpposite && a.IsAlmostEqualTo(b.Negate(), tolerance));
        }

        /// <summary>Whether the two vectors are square to each other.</summary>
        public static bool IsVertical(this XYZ vector, XYZ other) => Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < 1e-6;
}
}
