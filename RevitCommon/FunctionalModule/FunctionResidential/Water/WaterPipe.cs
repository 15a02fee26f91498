using System.Collections.Generic;
using System.Linq;
using System.Text;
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

        /// <summary>The pipe's type.</summary>
        public static MEPCurveType GetMEPCurveType(this MEPCurve pipe, Document document) => document.GetElement(pipe.GetTypeId()) as MEPCurveType;

        /// <summary>The pipe's system type.</summary>
        public static MEPSystemType GetMepSystemType(this MEPCurve pipe, Document document) =>
            document.GetElement(pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()) as MEPSystemType;

        /// <summary>Sets the pipe's diameter (feet).</summary>
        public static void UpdateMepCurveDiameter(this MEPCurve pipe, double diameter) =>
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);

        /// <summary>
        /// An elbow joining the two pipes at their nearest ends; null, with the reason in the
        /// messages, when Revit cannot make it.
        /// </summary>
        public static FamilyInstance CreateElbowInstance(Document document, MEPCurve pipe1, MEPCurve pipe2, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            Connector best1 = null, best2 = null;
            double distance = double.MaxValue;
            foreach (Connector c1 in pipe1.ConnectorManager.Connectors)
                foreach (Connector c2 in pipe2.ConnectorManager.Connectors)
                    if (c1.Origin.DistanceTo(c2.Origin) < distance) { distance = c1.Origin.DistanceTo(c2.Origin); best1 = c1; best2 = c2; }
            try
            {
                return document.Create.NewElbowFitting(best1, best2);
            }
            catch (System.Exception e)
            {
                catchMessage.AppendLine(e.ToString());
                userMessage.AppendLine("管道" + pipe1.Id + "与管道" + pipe2.Id + "之间无法生成弯头");
                return null;
            }
        }
    }
}
