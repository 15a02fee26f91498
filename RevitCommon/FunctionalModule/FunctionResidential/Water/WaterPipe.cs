using System.Collections.Generic;
using System.Text;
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

        /// <summary>
        /// Joins two pipes with an elbow at the pair of their end connectors that lie nearest each
        /// other. Failures are returned in the messages, and the elbow is then null.
        /// </summary>
        public static FamilyInstance CreateElbowInstance(Document document, MEPCurve pipe1, MEPCurve pipe2, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                var pair = (from Connector a in pipe1.ConnectorManager.Connectors
                            from Connector b in pipe2.ConnectorManager.Connectors
                            orderby a.Origin.DistanceTo(b.Origin)
                            select new { a, b }).First();
                return document.Create.NewElbowFitting(pair.a, pair.b);
            }
            catch (System.Exception ex)
            {
                catchMessage.AddLine(ex.ExceptionMessage());
                userMessage.AddLine("弯头创建失败");
                return null;
            }
        }

        /// <summary>The pipe's type.</summary>
        public static MEPCurveType GetMEPCurveType(this MEPCurve mepCurve, Document document) => document.GetElement(mepCurve.GetTypeId()) as MEPCurveType;

        /// <summary>The pipe's system type.</summary>
        public static MEPSystemType GetMepSystemType(this MEPCurve mepCurve, Document document) =>
            document.GetElement(mepCurve.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()) as MEPSystemType;
    }
}
