using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>
        /// A door's or window's opening as a line in its wall: centred on the instance's point,
        /// along its hand direction, as long as its "宽度" (width, the instance's or else its type's).
        /// </summary>
        public static Line GetWinDoorLine(this FamilyInstance instance)
        {
            var point = ((LocationPoint)instance.Location).Point;
            var width = instance.LookupParameter("宽度") ?? instance.Symbol?.LookupParameter("宽度");
            var half = (width?.AsDouble() ?? 0) / 2;
            var hand = instance.HandOrientation;
            return Line.CreateBound(point - hand * half, point + hand * half);
        }
    

        /// <summary>The door's opening as a line in its wall (see GetWinDoorLine).</summary>
        public static Line GetDoorLine(this FamilyInstance door) => door.GetWinDoorLine();

        /// <summary>The door's width ("宽度", the instance's or else its type's), feet.</summary>
        public static double GetDoorWidth(this FamilyInstance door) =>
            (door.LookupParameter("宽度") ?? door.Symbol?.LookupParameter("宽度"))?.AsDouble() ?? 0;

        /// <summary>The four sides of the instance's box in plan, at its bottom, grown by balance (feet) on every side.</summary>
        public static List<Line> GetBoxLines(this FamilyInstance instance, Document document, double balance = 0)
        {
            var box = instance.get_BoundingBox(null);
            double x0 = box.Min.X - balance, y0 = box.Min.Y - balance, x1 = box.Max.X + balance, y1 = box.Max.Y + balance, z = box.Min.Z;
            var p = new[] { new XYZ(x0, y0, z), new XYZ(x1, y0, z), new XYZ(x1, y1, z), new XYZ(x0, y1, z) };
            return Enumerable.Range(0, 4).Select(i => Line.CreateBound(p[i], p[(i + 1) % 4])).ToList();
        }

        /// <summary>The instance's connector with that id (or, failing that, at that place from 1), or null.</summary>
        public static Connector GetInstanceConnector(this FamilyInstance instance, int index)
        {
            var connectors = instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().ToList();
            if (connectors == null) return null;
            return connectors.FirstOrDefault(c => c.Id == index) ?? (index >= 1 && index <= connectors.Count ? connectors[index - 1] : null);
        }

        /// <summary>
        /// The four sides in plan of the rectangle the instance's own size parameters give (the
        /// first named parameter along its hand direction, the last along its facing), centred on
        /// its point.
        /// </summary>
        public static List<Line> GetBoxLines(this FamilyInstance instance, Document document, string[] sizeParameters)
        {
            double Size(string name) => (instance.LookupParameter(name) ?? instance.Symbol?.LookupParameter(name))?.AsDouble() ?? 0;
            var centre = ((LocationPoint)instance.Location).Point;
            var hand = instance.HandOrientation * (Size(sizeParameters.First()) / 2);
            var facing = instance.FacingOrientation * (Size(sizeParameters.Last()) / 2);
            var p = new[] { centre - hand - facing, centre + hand - facing, centre + hand + facing, centre - hand + facing };
            return Enumerable.Range(0, 4).Select(i => Line.CreateBound(p[i], p[(i + 1) % 4])).ToList();
        }
}
}
