using System.Text;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterPipe
    {
        /// <summary>
        /// The pipes the view shows that stand in the room: a pipe counts when a point of its
        /// plan line lies in the room, or within offset (feet) of its boundary.
        /// </summary>
        public static List<Element> GetRoomPipes(Room room, Document document, View view, double offset)
        {
            var boundary = room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l).Select(s => s.GetCurve()).ToList();
            return new FilteredElementCollector(document, view.Id).OfClass(typeof(Pipe)).Where(p =>
            {
                var c = p.GetCurve();
                return new[] { c.GetEndPoint(0), c.GetEvaluate(), c.GetEndPoint(1) }.Select(x => x.UniteZ(0)).Any(x =>
                    room.IsPointInRoom(x.UniteZ(room.Level.Elevation + 1 / 304.8)) || boundary.Any(b => b.UniteCurveZ0().Distance(x) <= offset));
            }).ToList();
        }

        private static Curve UniteCurveZ0(this Curve curve) =>
            curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -curve.GetEndPoint(0).Z)));

        /// <summary>The curve's type (pipe type).</summary>
        public static MEPCurveType GetMEPCurveType(this MEPCurve curve, Document document) => document.GetElement(curve.GetTypeId()) as MEPCurveType;

        /// <summary>The curve's system type (parameter 系统类型).</summary>
        public static MEPSystemType GetMepSystemType(this MEPCurve curve, Document document) =>
            document.GetElement(curve.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()) as MEPSystemType;

        /// <summary>Sets the curve's diameter (feet).</summary>
        public static void UpdateMepCurveDiameter(this MEPCurve curve, double diameter) =>
            curve.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);

        /// <summary>
        /// Joins two pipes with an elbow at their nearest ends; a failure is written to
        /// catchMessage and gives null.
        /// </summary>
        public static FamilyInstance CreateElbowInstance(Document document, MEPCurve first, MEPCurve second, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                Connector a = null, b = null;
                double best = double.MaxValue;
                foreach (Connector c1 in first.ConnectorManager.Connectors)
                    foreach (Connector c2 in second.ConnectorManager.Connectors)
                    {
                        double d = c1.Origin.DistanceTo(c2.Origin);
                        if (d < best) { best = d; a = c1; b = c2; }
                    }
                return document.Create.NewElbowFitting(a, b);
            }
            catch (System.Exception e)
            {
                catchMessage.AppendLine(e.ExceptionMessage());
                return null;
            }
        }

        /// <summary>Moves the pipe's end that lies at the point "from" to the point "to" (the other end stays).</summary>
        public static void MovePipeCon(this MEPCurve pipe, XYZ from, XYZ to)
        {
            var location = (LocationCurve)pipe.Location;
            XYZ p0 = location.Curve.GetEndPoint(0), p1 = location.Curve.GetEndPoint(1);
            location.Curve = p0.DistanceTo(from) <= p1.DistanceTo(from) ? Line.CreateBound(to, p1) : Line.CreateBound(p0, to);
        }
    }
}
