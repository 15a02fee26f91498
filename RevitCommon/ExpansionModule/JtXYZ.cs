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
        public static bool IsEqual(this XYZ point, XYZ other, double coefficient = 0.001) =>
            point != null && other != null && point.DistanceTo(other) <= coefficient;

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
        /// Whether the point lies inside the closed outline, in plan (Z ignored). A point on an edge
        /// counts as inside when onEdgeIsIn is true.
        /// </summary>
        public static bool IsInPolygon<T>(this XYZ point, List<T> polygon, bool onEdgeIsIn = true) where T : Curve =>
            InPolygon(point, polygon, onEdgeIsIn, 0.001);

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
        public static UV GetUV(this XYZ point) => new UV(point.X, point.Y);

        /// <summary>The foot of the point on the line, the line taken without ends.</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            var origin = line.IsBound ? line.GetEndPoint(0) : line.Origin;
            var direction = line.Direction.Normalize();
            return origin + direction * (point - origin).DotProduct(direction);
        }

        /// <summary>The vertical (or given) axis through the point, as a line one foot long.</summary>
        public static Line GetAxisRotation(this XYZ point, XYZ axis) => Line.CreateBound(point, point + axis.Normalize());

        /// <summary>The vector turned by the angle (radians) about +Z: counterclockwise, or clockwise when asked.</summary>
        public static XYZ GetRoteOration(this XYZ vector, double angle, bool clockwise = false) =>
            Transform.CreateRotation(XYZ.BasisZ, clockwise ? -angle : angle).OfVector(vector);

        /// <summary>
        /// Whether the point lies inside the closed outline in plan (heights ignored); a point on
        /// the outline counts as inside unless onEdge is false.
        /// </summary>
        public static bool IsInPolygon(this XYZ point, List<Curve> curves, bool onEdge = true) =>
            InPolygon(point, curves, onEdge, 0.1 / 304.8);

        /// <summary>The crossing test of both IsInPolygon: on an edge (within tolerance, feet) gives onEdge.</summary>
        private static bool InPolygon(XYZ point, IEnumerable<Curve> curves, bool onEdge, double tolerance)
        {
            var flat = point.UniteZ(0);
            if (curves.Any(c => c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -c.GetEndPoint(0).Z))).Distance(flat) <= tolerance)) return onEdge;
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

        /// <summary>The vector turned about Z by angle degrees: counter-clockwise, or clockwise when clockwise is true.</summary>
        public static XYZ RoteOration(this XYZ vector, double angle, bool clockwise)
        {
            var radians = angle * Math.PI / 180 * (clockwise ? -1 : 1);
            return new XYZ(vector.X * Math.Cos(radians) - vector.Y * Math.Sin(radians), vector.X * Math.Sin(radians) + vector.Y * Math.Cos(radians), vector.Z);
        }

        /// <summary>Whether the list holds a point within 1e-6 feet of this one.</summary>
        public static bool IsContains(this XYZ point, List<XYZ> points) => points.Exists(p => p.IsAlmostEqualTo(point, 1e-6));

        /// <summary>The angle in degrees (0 to 360, counter-clockwise in plan) that turns the first direction onto the second; -1 when either is zero.</summary>
        public static double GetAngle(this XYZ from, XYZ to)
        {
            if (from.IsZeroLength() || to.IsZeroLength()) return -1;
            var a = from.AngleOnPlaneTo(to, XYZ.BasisZ) * 180 / System.Math.PI;
            return System.Math.Abs(a - 360) < 1e-9 ? 0 : a;
        }

        /// <summary>Whether the list holds the point, to the tolerance (feet).</summary>
        public static bool IsContains(this System.Collections.Generic.List<XYZ> points, XYZ point, double tolerance = 1e-6) =>
            points.Exists(p => p.IsAlmostEqualTo(point, tolerance));

        /// <summary>The point with its coordinates rounded to that many decimals.</summary>
        public static XYZ SetPrecision(this XYZ point, int digits) =>
            new XYZ(System.Math.Round(point.X, digits), System.Math.Round(point.Y, digits), System.Math.Round(point.Z, digits));

        /// <summary>The unit direction from the point to its foot on the line (made unbound).</summary>
        public static XYZ ToLineVector(this XYZ point, Line line) => (point.GetProject(line) - point).Normalize();

        /// <summary>The point moved the distance along the direction.</summary>
        public static XYZ Move(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;
    

        /// <summary>Whether the point is one of the points, to the tolerance (feet).</summary>
        public static bool IsContains(this XYZ point, System.Collections.Generic.List<XYZ> points, double tolerance = 1e-6) => points.IsContains(point, tolerance);

        public static XYZ UniteX(this XYZ point, double x = 0) => new XYZ(x, point.Y, point.Z);
        public static XYZ UniteY(this XYZ point, double y = 0) => new XYZ(point.X, y, point.Z);

        /// <summary>The vector from one point to another.</summary>
        public static XYZ GetVector(this XYZ start, XYZ end) => end - start;

        /// <summary>Whether the point lies on the curve's line (on the curve itself when isBound).</summary>
        public static bool IsInLine(this XYZ point, Curve curve, bool isBound = false, double tolerance = 1e-6)
        {
            var line = curve.GetLine();
            if (isBound) return line.Distance(point) <= tolerance;
            return point.GetProject(line).DistanceTo(point) <= tolerance;
        }


        /// <summary>The point moved one foot along the direction (a second point of a line that way).</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction) => point.GetExtendPoint(direction, 1);

        /// <summary>The points ordered by X, then by Y (each rounded to that many decimals first); from the greatest when descending.</summary>
        public static List<XYZ> SortByOrderByThenBy(this List<XYZ> points, int digits, bool descending) => descending
            ? points.OrderByDescending(p => Math.Round(p.X, digits)).ThenByDescending(p => Math.Round(p.Y, digits)).ToList()
            : points.OrderBy(p => Math.Round(p.X, digits)).ThenBy(p => Math.Round(p.Y, digits)).ToList();
        /// <summary>The unit vector halfway between two directions (their normalised sum).</summary>
        public static XYZ GetEvaluateVector(this XYZ vector, XYZ other) => (vector.Normalize() + other.Normalize()).Normalize();
        /// <summary>The point brought to the height z (0 when not given), for comparing plan positions.</summary>
        public static XYZ UnifyZ(this XYZ point, double z = 0) => point.UniteZ(z);
    }
}
