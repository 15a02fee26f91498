using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>The four plan edges of the instance's bounding box, at the box's bottom.</summary>
        public static List<Line> GetBoxLines(this FamilyInstance instance, Document document)
        {
            var box = instance.get_BoundingBox(document.ActiveView);
            double z = box.Min.Z;
            var p = new[] { new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z), new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z) };
            var lines = new List<Line>();
            for (int i = 0; i < 4; i++) lines.Add(Line.CreateBound(p[i], p[(i + 1) % 4]));
            return lines;
        }
    }
}
