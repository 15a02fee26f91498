using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>The pipe's first end that is not connected, or null.</summary>
        public static Connector GetNoConnectedCon(MEPCurve pipe) => pipe.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(c => !c.IsConnected);

        /// <summary>The pipe type new heating pipes take: the first pipe type of the document.</summary>
        public static Autodesk.Revit.DB.Plumbing.PipeType GetDefaultPipeType(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Autodesk.Revit.DB.Plumbing.PipeType)).Cast<Autodesk.Revit.DB.Plumbing.PipeType>().FirstOrDefault();

        /// <summary>
        /// Cuts the valve (a family instance with two connectors, placed on the pipe) into the pipe: the pipe is
        /// cut at the valve's connectors, its first part joined to the connector nearer its start, a new pipe (of
        /// the same type, system and size) from the other connector to the old end joined to the other. Returns the
        /// new pipe. connectEnds false leaves the parts unconnected.
        /// </summary>
        public static MEPCurve InsertHPipeValve(this MEPCurve pipe, Document document, FamilyInstance valve, bool connectEnds)
        {
            var curve = ((LocationCurve)pipe.Location).Curve;
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            var ends = valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(a)).ToList();
            var far = pipe.ConnectorManager.Lookup(1);
            var outer = far.AllRefs.Cast<Connector>().ToList();
            foreach (var o in outer) far.DisconnectFrom(o);
            var pipeType = (Autodesk.Revit.DB.Plumbing.Pipe)pipe;
            var rest = Autodesk.Revit.DB.Plumbing.Pipe.Create(document, pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId(),
                pipeType.PipeType.Id, pipe.LevelId, ends[ends.Count - 1].Origin, b);
            rest.Diameter = pipe.Diameter;
            ((LocationCurve)pipe.Location).Curve = Line.CreateBound(a, ends[0].Origin);
            foreach (var o in outer) rest.ConnectorManager.Lookup(1).ConnectTo(o);
            if (connectEnds)
            {
                pipe.ConnectorManager.Lookup(1).ConnectTo(ends[0]);
                rest.ConnectorManager.Lookup(0).ConnectTo(ends[ends.Count - 1]);
            }
            return rest;
        }
        /// <summary>The id of the pipe's piping system type.</summary>
        public static ElementId GetPipingSystemType(Pipe pipe) => pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId();

        /// <summary>Sets the pipe's diameter (feet).</summary>
        public static void SetPipeDiameter(MEPCurve pipe, double diameter) => pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(diameter);
    }
}
