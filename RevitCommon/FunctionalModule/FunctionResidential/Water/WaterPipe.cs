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
        public static void UpdateMepCurveDiameter(this MEPCurve mepCurve, double diameter) =>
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

        /// <summary>The piping system type of the pipe.</summary>
        public static MEPSystemType GetMepSystemType(this MEPCurve pipe, Document document) =>
            document.GetElement(pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()) as MEPSystemType;

        /// <summary>The pipe's type.</summary>
        public static MEPCurveType GetMEPCurveType(this MEPCurve pipe, Document document) => document.GetElement(pipe.GetTypeId()) as MEPCurveType;

        /// <summary>The pipe of the list whose plan line crosses the line (null when none does).</summary>
        public static Pipe GetInterPipe(this List<Pipe> pipes, Document document, Line line)
        {
            var flat = line.UniteZ(0);
            return pipes.FirstOrDefault(p => p.GetCurve().GetLine().UniteZ(0).GetInterPoint(flat) != null);
        }

        /// <summary>A pipe of the system and type from start to end (on the level), with the diameter (feet).</summary>
        public static Pipe CreatePipe(Document document, MEPSystemType systemType, MEPCurveType curveType, Level level, XYZ start, XYZ end, double diameter)
        {
            var pipe = Pipe.Create(document, systemType.Id, curveType.Id, level.Id, start, end);
            UpdateMepCurveDiameter(pipe, diameter);
            return pipe;
        }

        /// <summary>A pipe from the connector to the point, connected to it and as wide as it; failures go to cathMessage.</summary>
        public static Pipe CreateFirstPipeByConnector(Document document, MEPSystemType systemType, MEPCurveType curveType, Level level, Connector connector, XYZ end,
            ref System.Text.StringBuilder cathMessage, ref System.Text.StringBuilder userMessage)
        {
            cathMessage = cathMessage ?? new System.Text.StringBuilder();
            userMessage = userMessage ?? new System.Text.StringBuilder();
            try
            {
                var pipe = CreatePipe(document, systemType, curveType, level, connector.Origin, end, connector.Radius * 2);
                pipe.ConnectorManager.Lookup(0).ConnectTo(connector);
                return pipe;
            }
            catch (System.Exception e)
            {
                cathMessage.AppendLine(e.Message);
                return null;
            }
        }

        /// <summary>A pipe from start to end joined to the previous pipe by an elbow; failures go to cathMessage.</summary>
        public static Pipe CreatePipeElbow(Document document, MEPSystemType systemType, MEPCurveType curveType, Level level, XYZ start, XYZ end, Pipe previous, double diameter,
            ref System.Text.StringBuilder cathMessage, ref System.Text.StringBuilder userMessage)
        {
            cathMessage = cathMessage ?? new System.Text.StringBuilder();
            userMessage = userMessage ?? new System.Text.StringBuilder();
            try
            {
                var pipe = CreatePipe(document, systemType, curveType, level, start, end, diameter);
                if (previous != null)
                {
                    CreateElbowInstance(document, previous, pipe, out var error, out var user);
                    cathMessage.Append(error);
                    userMessage.Append(user);
                }
                return pipe;
            }
            catch (System.Exception e)
            {
                cathMessage.AppendLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// A pipe from start to end whose end (atEnd) or start lies on the main pipe, joined to it by a tee;
        /// failures go to cathMessage.
        /// </summary>
        public static Pipe CreatePipeTee(Document document, MEPSystemType systemType, MEPCurveType curveType, Level level, XYZ start, XYZ end, Pipe main, double diameter,
            ref System.Text.StringBuilder cathMessage, ref System.Text.StringBuilder userMessage, bool atEnd)
        {
            cathMessage = cathMessage ?? new System.Text.StringBuilder();
            userMessage = userMessage ?? new System.Text.StringBuilder();
            try
            {
                var pipe = CreatePipe(document, systemType, curveType, level, start, end, diameter);
                MEPCurve mainCurve = main, rest = null;
                FunctionResidential.Warm.Common.MEPCurveLinkUtils.NewTeeFitting(document, ref mainCurve, pipe, ref rest);
                return pipe;
            }
            catch (System.Exception e)
            {
                cathMessage.AppendLine(e.Message);
                return null;
            }
        }

        /// <summary>A pipe from start to end set offset (feet) above the level, with the diameter (feet).</summary>
        public static Pipe CreatePipe(Document document, MEPSystemType systemType, MEPCurveType curveType, Level level, XYZ start, XYZ end, double offset, double diameter) =>
            CreatePipe(document, systemType, curveType, level, start.UniteZ(level.Elevation + offset), end.UniteZ(level.Elevation + offset), diameter);

        /// <summary>Whether the pipe is one of the list.</summary>
        public static bool IsIncludePipe(Pipe pipe, List<Pipe> pipes, Document document) => pipe != null && pipes.Exists(p => p.Id.IntegerValue == pipe.Id.IntegerValue);

        /// <summary>Whether the element is still in the document (not deleted or undone).</summary>
        public static bool IsValid(this Element element, Document document) =>
            element != null && element.IsValidObject && document.GetElement(element.Id) != null;

        /// <summary>Moves the pipe's end that lies at (or nearest) from to the point to.</summary>
        public static void MovePipeCon(this MEPCurve pipe, XYZ from, XYZ to)
        {
            var curve = pipe.GetCurve();
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            ((LocationCurve)pipe.Location).Curve = a.DistanceTo(from) <= b.DistanceTo(from) ? Line.CreateBound(to, b) : Line.CreateBound(a, to);
        }

        /// <summary>The pipes the view shows that stand in the room (no allowance beyond its boundary).</summary>
        public static List<Element> GetRoomPipes(Room room, Document document, View view) => GetRoomPipes(room, document, view, 0);

        /// <summary>Whether the pipe is one of the list (by id).</summary>
        public static bool IsExit(Pipe pipe, List<Pipe> pipes) => pipe != null && pipes.Exists(p => p.Id.IntegerValue == pipe.Id.IntegerValue);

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

        /// <summary>The abbreviation of the pipe's system type.</summary>
        public static string GetMepSystemAbbreviate(this MEPCurve pipe, Document document) => pipe.GetMepSystemType(document)?.Abbreviation ?? "";
    }
}
