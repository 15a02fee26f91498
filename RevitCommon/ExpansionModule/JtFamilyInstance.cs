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
    

        /// <summary>The opening of a window (or door) in its wall: a line across its width, through its point, along its hand direction.</summary>
        public static Line GetWinDoorLine(this FamilyInstance instance)
        {
            var width = instance.LookupParameter("宽度")?.AsDouble() ?? instance.Symbol?.LookupParameter("宽度")?.AsDouble() ?? 0;
            var point = ((LocationPoint)instance.Location).Point;
            var half = instance.HandOrientation.Normalize() * (width / 2);
            return Line.CreateBound(point - half, point + half);
        }
    

        /// <summary>The room on one side of a door: the room it opens from (FromRoom) or into (ToRoom).</summary>
        public static Autodesk.Revit.DB.Architecture.Room GetHouseDoorRoom(this FamilyInstance door, ObnoRex.RevitCommon.Entity.RevitEnum.InOutType side) =>
            side == ObnoRex.RevitCommon.Entity.RevitEnum.InOutType.FromRoom ? door.FromRoom : door.ToRoom;
    }
}
