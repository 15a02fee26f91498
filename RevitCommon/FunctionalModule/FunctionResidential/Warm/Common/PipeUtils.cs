using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>
        /// Puts an in-line accessory (valve, gauge ...) into a horizontal pipe: the accessory is
        /// brought onto the pipe's line (at the pipe's height when toPipeHeight), the pipe is split
        /// there, and the accessory's first two connectors join the two parts (the nearer part to
        /// the pipe's start on the first). The pipe keeps its first part.
        /// </summary>
        public static void InsertHPipeValve(Pipe pipe, Document document, FamilyInstance valve, bool toPipeHeight)
        {
            var line = pipe.GetCurve().GetLine();
            var location = (LocationPoint)valve.Location;
            var point = location.Point.GetProject(line);
            if (!toPipeHeight) point = new XYZ(point.X, point.Y, location.Point.Z);
            location.Point = point;
            var newPipe = WaterPipe.BreakPipe(document, pipe, point);
            var connectors = valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Take(2).ToList();
            var first = pipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            var second = newPipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            connectors[0].ConnectTo(first);
            connectors[1].ConnectTo(second);
        }
    }
}
