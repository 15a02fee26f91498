using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtBoundingBoxXYZ
    {
        /// <summary>The box's outline in plan at the height z: four lines, counter-clockwise.</summary>
        public static List<Line> GetBoxBounds(this BoundingBoxXYZ box, double z)
        {
            XYZ a = new XYZ(box.Min.X, box.Min.Y, z), b = new XYZ(box.Max.X, box.Min.Y, z), c = new XYZ(box.Max.X, box.Max.Y, z), d = new XYZ(box.Min.X, box.Max.Y, z);
            return new List<Line> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) };
        }

        /// <summary>The box's centre.</summary>
        public static XYZ GetCenterPoint(this BoundingBoxXYZ box) => (box.Min + box.Max) / 2;
        /// <summary>The box's centre in plan, at a height.</summary>
        public static XYZ GetCenterPoint(this BoundingBoxXYZ box, double z) => new XYZ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, z);

        /// <summary>The box (in plan) round all the curves: Min and Max corners, at the lowest and highest height they reach.</summary>
        public static BoundingBoxXYZ GetBoundingBoxCorner(this List<Curve> curves)
        {
            var points = curves.SelectMany(c => c.Tessellate()).ToList();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        /// <summary>The outline in plan, at the height z, of the box with these two corners.</summary>
        public static List<Line> GetBoxBounds(this XYZ min, XYZ max, double z) => new BoundingBoxXYZ { Min = min, Max = max }.GetBoxBounds(z);
    }
}
