using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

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
    }
}
