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
    

        /// <summary>The piping system type whose name holds the name, or null.</summary>
        public static PipingSystemType GetMepSystemTypeByName(Document document, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>().FirstOrDefault(t => t.Name.Contains(name));

        /// <summary>The pipe's type.</summary>
        public static MEPCurveType GetMEPCurveType(MEPCurve pipe, Document document) => document.GetElement(pipe.GetTypeId()) as MEPCurveType;

        /// <summary>The pipe's system type.</summary>
        public static MEPSystemType GetMepSystemType(MEPCurve pipe, Document document) =>
            document.GetElement(pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()) as MEPSystemType;

        /// <summary>Sets the pipe's diameter (feet).</summary>
        public static void UpdateMepCurveDiameter(MEPCurve pipe, double diameter) =>
            pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);

        /// <summary>Moves the pipe's end that lies at (or nearest) the point from to the point to.</summary>
        public static void MovePipeCon(MEPCurve pipe, XYZ from, XYZ to)
        {
            var location = (LocationCurve)pipe.Location;
            var curve = location.Curve;
            location.Curve = curve.GetEndPoint(0).DistanceTo(from) <= curve.GetEndPoint(1).DistanceTo(from)
                ? Line.CreateBound(to, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), to);
        }
}
}
