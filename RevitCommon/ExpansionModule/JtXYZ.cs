using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);

        public static XYZ UniteX(this XYZ point, double x = 0) => new XYZ(x, point.Y, point.Z);
        public static XYZ UniteY(this XYZ point, double y = 0) => new XYZ(point.X, y, point.Z);

        /// <summary>The point moved by a length along a direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double length) => point + direction.Normalize() * length;

        /// <summary>The unit vector of a direction.</summary>
        public static XYZ GetNormal(this XYZ vector) => vector.Normalize();

        /// <summary>The vector from one point to another.</summary>
        public static XYZ GetVector(this XYZ start, XYZ end) => end - start;

        /// <summary>The foot of the perpendicular from the point to the (unbounded) line.</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            var d = line.Direction.Normalize();
            var o = line.IsBound ? line.GetEndPoint(0) : line.Origin;
            return o + d * (point - o).DotProduct(d);
        }

        /// <summary>The two horizontal directions at right angles to a direction (left, then right).</summary>
        public static List<XYZ> GetVertical(this XYZ direction)
        {
            var left = new XYZ(-direction.Y, direction.X, 0).Normalize();
            return new List<XYZ> { left, left.Negate() };
        }

        public static bool IsEqual(this XYZ a, XYZ b, double tolerance = 1e-6) => a.DistanceTo(b) <= tolerance;

        /// <summary>Whether two vectors point the same way; with isSameDirection false, also when they are opposite.</summary>
        public static bool IsVectorsEqual(this XYZ a, XYZ b, bool isSameDirection = true, double tolerance = 1e-6)
        {
            XYZ u = a.Normalize(), v = b.Normalize();
            return u.IsAlmostEqualTo(v, tolerance) || (!isSameDirection && u.IsAlmostEqualTo(v.Negate(), tolerance));
        }

        /// <summary>The vector turned about Z by an angle (radians): anticlockwise when isAnticlockwise, else clockwise.</summary>
        public static XYZ GetRoteOration(this XYZ vector, double angle, bool isAnticlockwise)
        {
            var a = isAnticlockwise ? angle : -angle;
            return new XYZ(vector.X * Math.Cos(a) - vector.Y * Math.Sin(a), vector.X * Math.Sin(a) + vector.Y * Math.Cos(a), vector.Z);
        }

        /// <summary>Whether the point lies on the curve's line (on the curve itself when isBound).</summary>
        public static bool IsInLine(this XYZ point, Curve curve, bool isBound = false, double tolerance = 1e-6)
        {
            var line = curve.GetLine();
            if (isBound) return line.Distance(point) <= tolerance;
            return point.GetProject(line).DistanceTo(point) <= tolerance;
        }

        /// <summary>Whether the point lies inside a closed polygon in plan (on its edges counts when isOnEdgeInside).</summary>
        public static bool IsInPolygon(this XYZ point, List<Curve> polygon, bool isOnEdgeInside)
        {
            bool inside = false;
            foreach (var c in polygon)
            {
                XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
                if (point.UniteZ(0).IsInLine(Line.CreateBound(a.UniteZ(0), b.UniteZ(0)), true, 1e-6)) return isOnEdgeInside;
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
            }
            return inside;
        }
    }
}
