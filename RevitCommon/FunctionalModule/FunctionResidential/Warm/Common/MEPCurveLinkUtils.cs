using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MEPCurveLinkUtils
    {
        /// <summary>
        /// Tees a branch into a main: the main (oldPipe) is split where the branch's nearer end
        /// meets it; oldPipe keeps the first part and newPipe is the second; a tee joins the two
        /// parts and the branch.
        /// </summary>
        public static FamilyInstance NewTeeFitting(Document document, ref MEPCurve oldPipe, MEPCurve branch, ref MEPCurve newPipe)
        {
            var main = (Pipe)oldPipe;
            var mainLine = main.GetCurve().GetLine();
            var branchEnd = branch.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.GetProject(mainLine).DistanceTo(c.Origin)).First();
            var point = branchEnd.Origin.GetProject(mainLine);
            newPipe = WaterPipe.BreakPipe(document, main, point);
            var first = main.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            var second = newPipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            return document.Create.NewTeeFitting(first, second, branchEnd);
        }
    }
}
