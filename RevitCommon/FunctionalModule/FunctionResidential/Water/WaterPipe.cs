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

        /// <summary>The piping system type of that name, or null.</summary>
        public static MEPSystemType GetMepSystemTypeByName(Document document, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<MEPSystemType>().FirstOrDefault(t => t.Name == name);

        /// <summary>The pipe or duct type of that family ("管道类型" for pipe types) and name, or null.</summary>
        public static MEPCurveType GetMEPCurveTypeByName(Document document, string familyName, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(MEPCurveType)).Cast<MEPCurveType>().FirstOrDefault(t => t.FamilyName == familyName && t.Name == name);

        /// <summary>Sets the diameter (feet) of a pipe.</summary>
        public static void UpdateMepCurveDiameter(MEPCurve mepCurve, double diameter) =>
            mepCurve.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);

        private static Curve UniteCurveZ0(this Curve curve) =>
            curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -curve.GetEndPoint(0).Z)));
        /// <summary>
        /// An elbow between the two pipes at the ends where they come nearest; a failure is written to
        /// errorMessage.
        /// </summary>
        public static FamilyInstance CreateElbowInstance(Document document, MEPCurve pipe1, MEPCurve pipe2, out System.Text.StringBuilder errorMessage, out System.Text.StringBuilder userMessage)
        {
            errorMessage = new System.Text.StringBuilder();
            userMessage = new System.Text.StringBuilder();
            Connector best1 = null, best2 = null;
            var best = double.MaxValue;
            foreach (Connector c1 in pipe1.ConnectorManager.Connectors)
                foreach (Connector c2 in pipe2.ConnectorManager.Connectors)
                    if (c1.Origin.DistanceTo(c2.Origin) < best) { best = c1.Origin.DistanceTo(c2.Origin); best1 = c1; best2 = c2; }
            try
            {
                return document.Create.NewElbowFitting(best1, best2);
            }
            catch (System.Exception e)
            {
                errorMessage.AppendLine(pipe1.Id + "," + pipe2.Id + ":创建弯头失败 " + e.Message);
                return null;
            }
        }

    }
}
