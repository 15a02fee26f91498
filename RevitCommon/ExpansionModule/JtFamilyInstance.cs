using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>
        /// The opening of a door or window in plan: a line through its point along the wall (its hand
        /// direction), as wide as its type's "宽度" (900 mm when the type has none).
        /// </summary>
        public static Line GetWinDoorLine(FamilyInstance instance)
        {
            var point = instance.GetPoint();
            var width = instance.Symbol?.LookupParameter("宽度")?.AsDouble() ?? 900 / 304.8;
            var hand = instance.HandOrientation;
            return Line.CreateBound(point - hand * (width / 2), point + hand * (width / 2));
        }

        /// <summary>The door's opening line in plan (see GetWinDoorLine).</summary>
        public static Line GetDoorLine(this FamilyInstance door) => GetWinDoorLine(door);

        /// <summary>The instance's connector by number (1 for the first).</summary>
        public static Connector GetInstanceConnector(this FamilyInstance instance, int number) =>
            instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Id).ElementAtOrDefault(number - 1);

        /// <summary>A manifold's connector by number (1 for the first).</summary>
        public static Connector GetManifoldConnector(this FamilyInstance instance, int number) => instance.GetInstanceConnector(number);

        /// <summary>The doors and windows of the list that the wall hosts, or null when there are none.</summary>
        public static List<FamilyInstance> GetDoorWindowsDoorByWall(this Wall wall, List<FamilyInstance> instances)
        {
            var hosted = instances.Where(i => i.Host?.Id == wall.Id).ToList();
            return hosted.Count > 0 ? hosted : null;
        }

        /// <summary>The four sides of the instance's bounding box, in plan at its bottom.</summary>
        public static List<Line> GetBoxLines(this FamilyInstance instance, Document document)
        {
            var box = instance.get_BoundingBox(document.ActiveView);
            var z = box.Min.Z;
            XYZ a = new XYZ(box.Min.X, box.Min.Y, z), b = new XYZ(box.Max.X, box.Min.Y, z), c = new XYZ(box.Max.X, box.Max.Y, z), d = new XYZ(box.Min.X, box.Max.Y, z);
            return new List<Line> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) };
        }

        /// <summary>The opening line of a door or window (see the static GetWinDoorLine).</summary>
        public static Line GetWinDoorLine(this FamilyInstance instance, bool inPlan = true) => GetWinDoorLine(instance);
    }
}
