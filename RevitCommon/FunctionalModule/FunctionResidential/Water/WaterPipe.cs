using System.Text;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using System;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterPipe
    {
        /// <summary>
        /// The pipes the view shows that stand in the room: a pipe counts when a point of its
        /// plan line lies in the room, or within offset (feet) of its boundary.
        /// </summary>
        public static List<Element> GetRoomPipes(this Room room, Document document, View view, double offset)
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
                if (a.IsConnectedTo(b)) a.DisconnectFrom(b);
                return document.Create.NewElbowFitting(a, b);
            }
            catch (System.Exception e)
            {
                catchMessage.AppendLine(e.ExceptionMessage());
                return null;
            }
        }
    

        /// <summary>The piping system type whose name holds the name, or null.</summary>
        public static PipingSystemType GetMepSystemTypeByName(Document document, string name) =>
            new FilteredElementCollector(document).OfClass(typeof(PipingSystemType)).Cast<PipingSystemType>().FirstOrDefault(t => t.Name.Contains(name));

        /// <summary>
        /// Moves the pipe's end that lies at (or nearest) the point from to the point to; the end leaves what
        /// it was joined to (as a riser's top leaves its air valve), so that it can be joined at its new place.
        /// </summary>
        public static void MovePipeCon(this MEPCurve pipe, XYZ from, XYZ to)
        {
            var location = (LocationCurve)pipe.Location;
            var curve = location.Curve;
            var end = pipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(from)).First();
            if (!end.Origin.IsAlmostEqualTo(to)) foreach (var other in end.AllRefs.Cast<Connector>().ToList()) end.DisconnectFrom(other);
            location.Curve = curve.GetEndPoint(0).DistanceTo(from) <= curve.GetEndPoint(1).DistanceTo(from)
                ? Line.CreateBound(to, curve.GetEndPoint(1)) : Line.CreateBound(curve.GetEndPoint(0), to);
        }

        /// <summary>
        /// Splits the pipe at the point (on it): the pipe keeps its start and ends at the point; a
        /// new pipe of its type, system, size and level runs from the point to its old end and takes
        /// over what that end was joined to. The new pipe.
        /// </summary>
        public static Pipe BreakPipe(Document document, Pipe pipe, XYZ point)
        {
            var curve = pipe.GetCurve();
            var end = pipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(curve.GetEndPoint(1))).First();
            var joined = end.AllRefs.Cast<Connector>().ToList();
            foreach (var other in joined) end.DisconnectFrom(other);
            var systemTypeId = pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId();
            var newPipe = Pipe.Create(document, systemTypeId, pipe.GetTypeId(), pipe.LevelId, point, curve.GetEndPoint(1));
            newPipe.Diameter = pipe.Diameter;
            ((LocationCurve)pipe.Location).Curve = Line.CreateBound(curve.GetEndPoint(0), point);
            var newEnd = newPipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(curve.GetEndPoint(1))).First();
            foreach (var other in joined) newEnd.ConnectTo(other);
            return newPipe;
        }

        /// <summary>
        /// The first curve type of the kind ("软管" flexible pipe types, else pipe types) whose name
        /// holds the name (any, when the name is empty), or null.
        /// </summary>
        public static MEPCurveType GetMEPCurveTypeByName(Document document, string kind, string name = "")
        {
            var type = kind.Contains("软管") ? typeof(FlexPipeType) : typeof(PipeType);
            return new FilteredElementCollector(document).OfClass(type).Cast<MEPCurveType>().FirstOrDefault(t => string.IsNullOrEmpty(name) || t.Name.Contains(name));
        }

        /// <summary>The nominal diameters (mm) a supply pipe is sized to, and the flow speed (m/s) each may carry (GB 50015, 3.7.13).</summary>
        private static readonly (int dn, double speed)[] SupplySizes =
            { (15, 1.0), (20, 1.0), (25, 1.2), (32, 1.2), (40, 1.2), (50, 1.5), (65, 1.5), (80, 1.8), (100, 1.8), (150, 1.8) };

        /// <summary>
        /// The nominal diameter (mm) of a dwelling's supply pipe that carries the fixture load
        /// (supply equivalents): the design flow is q = 0.2·U·Ng with U = (1 + αc·(Ng−1)^0.49)/√Ng
        /// (GB 50015, 3.7.4–3.7.5, αc = 0.01512 for an average outflow probability of 2.5 %), and
        /// the pipe is the smallest that carries q within its speed. 0 for no load.
        /// </summary>
        public static int GetSupplyDiameter(double equivalent)
        {
            if (equivalent <= 0) return 0;
            var u = Math.Min(1.0, (1 + 0.01512 * Math.Pow(Math.Max(equivalent - 1, 0), 0.49)) / Math.Sqrt(equivalent));
            var flow = 0.2 * u * equivalent / 1000; // m³/s
            var size = SupplySizes.FirstOrDefault(s => flow <= s.speed * Math.PI / 4 * Math.Pow(s.dn / 1000.0, 2));
            return size.dn == 0 ? SupplySizes.Last().dn : size.dn;
        }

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
        public static bool IsIncludePipe(this Pipe pipe, List<Pipe> pipes, Document document) => pipe != null && pipes.Exists(p => p.Id.IntegerValue == pipe.Id.IntegerValue);


        /// <summary>The pipes the view shows that stand in the room (no allowance beyond its boundary).</summary>
        public static List<Element> GetRoomPipes(Room room, Document document, View view) => GetRoomPipes(room, document, view, 0);

        /// <summary>Whether the pipe is one of the list (by id).</summary>
        public static bool IsExit(Pipe pipe, List<Pipe> pipes) => pipe != null && pipes.Exists(p => p.Id.IntegerValue == pipe.Id.IntegerValue);

        /// <summary>Whether the element is still in the document (not deleted or undone).</summary>
        public static bool IsValid(Element element, Document document) =>
            element != null && element.IsValidObject && document.GetElement(element.Id) != null;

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

        /// <summary>The pipe's end connector nearest to the point.</summary>
        public static Connector GetNearConByPoint(Pipe pipe, XYZ point) =>
            pipe.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End).OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();

        /// <summary>The pipe's end connector nearest to the point.</summary>
        public static Connector GetNearPointCon(this Pipe pipe, XYZ point) => GetNearConByPoint(pipe, point);
        /// <summary>The pipe's end connector nearest the point.</summary>
        public static Connector GetNearPointCon(MEPCurve pipe, XYZ point) =>
            pipe.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End).OrderBy(c => c.Origin.DistanceTo(point)).First();
    }
}
