using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);
    

        /// <summary>Whether the point lies inside the closed outline (in plan; on the outline counts as inside when onEdge is true).</summary>
        public static bool IsInPolygon(this XYZ point, System.Collections.Generic.List<Curve> curves, bool onEdge = true)
        {
            bool inside = false;
            foreach (var curve in curves)
            {
                var pts = curve.Tessellate();
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    XYZ a = pts[i], b = pts[i + 1];
                    var seg = b - a;
                    var rel = point - a;
                    var len = System.Math.Sqrt(seg.X * seg.X + seg.Y * seg.Y);
                    if (len > 1e-9 && System.Math.Abs(seg.X * rel.Y - seg.Y * rel.X) / len < 1e-6
                        && rel.X * seg.X + rel.Y * seg.Y >= -1e-9 && rel.X * seg.X + rel.Y * seg.Y <= len * len + 1e-9)
                        return onEdge;
                    if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                        inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>The point projected onto the line made unbound.</summary>
        public static XYZ GetProject(this XYZ point, Curve curve)
        {
            if (curve is Line line)
            {
                var o = line.GetEndPoint(0);
                var d = (line.GetEndPoint(1) - o).Normalize();
                return o + d * (point - o).DotProduct(d);
            }
            return curve.Project(point).XYZPoint;
        }

        /// <summary>Whether the point lies on the bounded line; with withEnds false, its end points do not count.</summary>
        public static bool IsInLine(this XYZ point, Curve curve, bool withEnds = true)
        {
            if (curve.Distance(point) > 1e-6) return false;
            if (withEnds) return true;
            return !point.IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6) && !point.IsAlmostEqualTo(curve.GetEndPoint(1), 1e-6);
        }

        /// <summary>The unit vector of the direction.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>The angle in degrees (0 to 360, counter-clockwise in plan) that turns the first direction onto the second; -1 when either is zero.</summary>
        public static double GetAngle(this XYZ from, XYZ to)
        {
            if (from.IsZeroLength() || to.IsZeroLength()) return -1;
            var a = from.AngleOnPlaneTo(to, XYZ.BasisZ) * 180 / System.Math.PI;
            return System.Math.Abs(a - 360) < 1e-9 ? 0 : a;
        }

        /// <summary>An axis through the point in the given direction, for rotations.</summary>
        public static Line GetAxisRotation(this XYZ point, XYZ direction) => Line.CreateBound(point, point + direction);
    

        /// <summary>The point moved the distance (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;
    

        /// <summary>Whether the two points are the same, to the tolerance (feet).</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance = 1e-6) => point.IsAlmostEqualTo(other, tolerance);

        /// <summary>Whether the list holds the point, to the tolerance (feet).</summary>
        public static bool IsContains(this System.Collections.Generic.List<XYZ> points, XYZ point, double tolerance = 1e-6) =>
            points.Exists(p => p.IsAlmostEqualTo(point, tolerance));
    

        /// <summary>The two plan directions square to the direction: a quarter turn counter-clockwise, then clockwise.</summary>
        public static System.Collections.Generic.List<XYZ> GetVertical(this XYZ vector)
        {
            var left = new XYZ(-vector.Y, vector.X, 0).Normalize();
            return new System.Collections.Generic.List<XYZ> { left, left.Negate() };
        }

        /// <summary>The point with its coordinates rounded to that many decimals.</summary>
        public static XYZ SetPrecision(this XYZ point, int digits) =>
            new XYZ(System.Math.Round(point.X, digits), System.Math.Round(point.Y, digits), System.Math.Round(point.Z, digits));

        /// <summary>Whether two directions are the same (or, with isParallel, also opposite), to the tolerance.</summary>
        public static bool IsVectorsEqual(this XYZ vector, XYZ other, bool isParallel = false, double tolerance = 1e-6)
        {
            XYZ a = vector.Normalize(), b = other.Normalize();
            return a.IsAlmostEqualTo(b, tolerance) || (isParallel && a.IsAlmostEqualTo(b.Negate(), tolerance));
        }

        /// <summary>The point's plan coordinates.</summary>
        public static UV GetUV(this XYZ point) => new UV(point.X, point.Y);

        /// <summary>Whether the two directions are perpendicular.</summary>
        public static bool IsVertical(this XYZ vector, XYZ other) => System.Math.Abs(vector.Normalize().DotProduct(other.Normalize())) < 1e-6;

        /// <summary>The unit direction from the point to its foot on the line (made unbound).</summary>
        public static XYZ ToLineVector(this XYZ point, Line line) => (point.GetProject(line) - point).Normalize();

        /// <summary>The point moved the distance along the direction.</summary>
        public static XYZ Move(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;
    

        /// <summary>Whether the point is one of the points, to the tolerance (feet).</summary>
        public static bool IsContains(this XYZ point, System.Collections.Generic.List<XYZ> points, double tolerance = 1e-6) => points.IsContains(point, tolerance);
    

        /// <summary>The angle between the two directions (0 to 180), in degrees, or in radians when isRadian.</summary>
        public static double GetAngle(this XYZ from, XYZ to, bool isRadian)
        {
            var a = from.AngleTo(to);
            return isRadian ? a : a * 180 / System.Math.PI;
        }
    }
}
