using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWall
    {
        /// <summary>The four plan edges of the wall's bounding box, at its bottom.</summary>
        public static List<Line> GetBoundingBoxLines(this Wall wall, ExternalCommandData commandData, Document document)
        {
            var box = wall.get_BoundingBox(document.ActiveView);
            double z = box.Min.Z;
            var p = new[] { new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z), new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z) };
            var lines = new List<Line>();
            for (int i = 0; i < 4; i++) lines.Add(Line.CreateBound(p[i], p[(i + 1) % 4]));
            return lines;
        }
    }
}
