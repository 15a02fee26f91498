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
        /// </summary>
        public static bool IsInPolygon<T>(this XYZ point, List<T> curves) where T : Curve
        {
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
    }
}
