using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtBoundingBoxXYZ
    {
        /// <summary>The box's centre in plan, at a height.</summary>
        public static XYZ GetCenterPoint(this BoundingBoxXYZ box, double z) => new XYZ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, z);

        /// <summary>The four edges of the box's rectangle in plan, at a height.</summary>
        public static List<Line> GetBoxBounds(this BoundingBoxXYZ box, double z)
        {
            var p = new[] { new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z), new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z) };
            return Enumerable.Range(0, 4).Select(i => Line.CreateBound(p[i], p[(i + 1) % 4])).ToList();
        }
    }
}
