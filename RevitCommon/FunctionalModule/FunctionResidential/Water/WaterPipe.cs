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

        /// <summary>Moves the pipe's end that lies nearest the point from to the point to.</summary>
        public static void MovePipeCon(this MEPCurve pipe, XYZ from, XYZ to)
        {
            var end = pipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(from)).First();
            end.Origin = to;
        }

        /// <summary>Sets the pipe's diameter (feet).</summary>
        public static void UpdateMepCurveDiameter(this MEPCurve pipe, double diameter) =>
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);

        /// <summary>The abbreviation of the pipe's system type.</summary>
        public static string GetMepSystemAbbreviate(this MEPCurve pipe, Document document) => pipe.GetMepSystemType(document)?.Abbreviation ?? "";

        /// <summary>The piping system type of that name, or null.</summary>
        public static PipingSystemType GetMepSystemTypeByName(Document document, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>().FirstOrDefault(t => t.Name == name);

        /// <summary>The first pipe or hose type whose name holds name (and familyName, when given), or null.</summary>
        public static MEPCurveType GetMEPCurveTypeByName(Document document, string name, string familyName) =>
            new FilteredElementCollector(document).OfClass(typeof(MEPCurveType)).Cast<MEPCurveType>()
                .FirstOrDefault(t => t.Name.Contains(name) && (string.IsNullOrEmpty(familyName) || t.FamilyName.Contains(familyName)));

        /// <summary>Whether the element is still in the document.</summary>
        public static bool IsValid(this Element element, Document document) => element != null && element.IsValidObject && document.GetElement(element.Id) != null;

        /// <summary>
        /// A tee where three pipes end at one point: the two that run in line are the run, the third
        /// is the branch.
        /// </summary>
        public static FamilyInstance NewTeeFitting(Document document, List<MEPCurve> pipes)
        {
            var ends = pipes.Select(p => p.ConnectorManager.Connectors.Cast<Connector>()
                .OrderBy(c => pipes.Where(o => o != p).Min(o => o.GetCurve().Distance(c.Origin))).First()).ToList();
            for (int i = 0; i < 3; i++)
                for (int j = i + 1; j < 3; j++)
                    if (ends[i].CoordinateSystem.BasisZ.CrossProduct(ends[j].CoordinateSystem.BasisZ).GetLength() < 1e-6)
                        return document.Create.NewTeeFitting(ends[i], ends[j], ends[3 - i - j]);
            return null;
        }
    }
}
