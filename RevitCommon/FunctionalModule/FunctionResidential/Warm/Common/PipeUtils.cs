using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class PipeUtils
    {
        /// <summary>
        /// Puts an in-line valve into the pipe: the pipe is broken where the valve stands, each part is
        /// brought to the valve connector on its side and, when connect, joined to it. Returns the part
        /// beyond the valve (from the valve to the pipe's end).
        /// </summary>
        public static MEPCurve InsertHPipeValve(this Pipe pipe, Document document, FamilyInstance valve, bool connect)
        {
            var line = pipe.GetCurve().GetLine();
            var at = valve.GetPoint().GetProject(line);
            var second = (Pipe)document.GetElement(PlumbingUtils.BreakCurve(document, pipe.Id, at));
            var valveEnds = valve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
            var start = line.GetEndPoint(0);
            var first = valveEnds.OrderBy(c => c.Origin.DistanceTo(start)).First();
            var last = valveEnds.First(c => c != first);
            var pipeEnd = pipe.ConnectorManager.Lookup(1);
            var secondStart = second.ConnectorManager.Lookup(0);
            pipeEnd.Origin = first.Origin;
            secondStart.Origin = last.Origin;
            if (connect)
            {
                pipeEnd.ConnectTo(first);
                secondStart.ConnectTo(last);
            }
            return second;
        }
    }
}
