using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Text;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFamilyInstance
    {
        /// <summary>
        /// The opening of a door or window in plan: a line through its insertion point along its
        /// hand direction, as long as its width (parameter 宽度 of the instance or its type).
        /// </summary>
        public static Line GetWinDoorLine(this FamilyInstance instance)
        {
            var p = instance.LookupParameter("宽度") ?? instance.Symbol?.LookupParameter("宽度");
            double half = (p?.AsDouble() ?? 0) / 2;
            XYZ center = instance.GetPoint(), hand = instance.HandOrientation;
            return Line.CreateBound(center - hand * half, center + hand * half);
        }

        /// <summary>
        /// Connects the pipe's end nearest the point to the instance's connector nearest the point.
        /// </summary>
        public static void PipeConToInstance(this FamilyInstance instance, XYZ point, MEPCurve pipe)
        {
            Connector pipeConnector = pipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();
            Connector instanceConnector = instance.MEPModel?.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();
            if (pipeConnector != null && instanceConnector != null) pipeConnector.ConnectTo(instanceConnector);
        }

        /// <summary>The outline of the instance's bounding box in plan (four lines at its base).</summary>
        public static List<Line> GetBoxLines(this FamilyInstance instance, Document document)
        {
            var box = instance.get_BoundingBox(null);
            double z = box.Min.Z;
            XYZ a = new XYZ(box.Min.X, box.Min.Y, z), b = new XYZ(box.Max.X, box.Min.Y, z), c = new XYZ(box.Max.X, box.Max.Y, z), d = new XYZ(box.Min.X, box.Max.Y, z);
            return new List<Line> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) };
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

        /// <summary>A manifold's connector by number (1 for the first).</summary>
        public static Connector GetManifoldConnector(this FamilyInstance instance, int number) => instance.GetInstanceConnector(number);


        /// <summary>The opening line of a door or window (see the static GetWinDoorLine).</summary>
        public static Line GetWinDoorLine(this FamilyInstance instance, bool inPlan = true) => GetWinDoorLine(instance);
    

        /// <summary>The room on one side of a door: the room it opens from (FromRoom) or into (ToRoom).</summary>
        public static Autodesk.Revit.DB.Architecture.Room GetHouseDoorRoom(this FamilyInstance door, ObnoRex.RevitCommon.Entity.RevitEnum.InOutType side) =>
            side == ObnoRex.RevitCommon.Entity.RevitEnum.InOutType.FromRoom ? door.FromRoom : door.ToRoom;
        /// <summary>The instance's reference of a kind (its family's left, bottom... plane); null, with a note in message, when it has none.</summary>
        public static Reference GetSpecialFamilyReference(Document document, FamilyInstance instance, SpecialReferenceType type, ref StringBuilder message)
        {
            var kind = (FamilyInstanceReferenceType)System.Enum.Parse(typeof(FamilyInstanceReferenceType), type.ToString());
            var reference = instance.GetReferences(kind).FirstOrDefault();
            if (reference == null) (message ?? (message = new StringBuilder())).AppendLine("族实例" + instance.Id + "没有参照" + type);
            return reference;
        }

        /// <summary>
        /// The lines of the instance's geometry (in model coordinates) drawn in the given line styles,
        /// by style name (only the styles found).
        /// </summary>
        public static Dictionary<string, List<Line>> GetFamilyInstanceLineByLineStyleName(Document document, FamilyInstance instance, List<string> lineStyleNames)
        {
            var result = new Dictionary<string, List<Line>>();
            var options = new Options { IncludeNonVisibleObjects = true, ComputeReferences = true };
            GeometryElement geometry = instance.get_Geometry(options);
            if (geometry == null) return result;
            foreach (GeometryObject obj in geometry)
            {
                if (!(obj is GeometryInstance geometryInstance)) continue;
                foreach (GeometryObject obj1 in geometryInstance.GetInstanceGeometry())
                {
                    if (!(obj1 is Line line) || obj1.GraphicsStyleId == ElementId.InvalidElementId) continue;
                    string name = document.GetElement(obj1.GraphicsStyleId)?.Name;
                    if (name == null || !lineStyleNames.Contains(name)) continue;
                    if (!result.ContainsKey(name)) result[name] = new List<Line>();
                    result[name].Add(line);
                }
            }
            return result;
        }

        /// <summary>The named family reference (named references do not depend on the geometry options).</summary>
        public static Reference GetSpecialFamilyReference(Document document, FamilyInstance instance, SpecialReferenceType type, ref StringBuilder message, Options options) =>
            GetSpecialFamilyReference(document, instance, type, ref message);
    }
}
