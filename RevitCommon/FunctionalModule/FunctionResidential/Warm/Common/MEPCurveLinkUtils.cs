using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MEPCurveLinkUtils
    {
        /// <summary>
        /// Tees a branch into a run: the run is broken where the branch's nearest end meets it;
        /// mepCurve keeps the first part, newCurve gets the second, and the tee joins both parts
        /// and the branch.
        /// </summary>
        public static FamilyInstance NewTeeFitting(Document document, ref MEPCurve mepCurve, MEPCurve branch, ref MEPCurve newCurve)
        {
            var line = mepCurve.GetCurve().GetLine();
            var branchEnd = branch.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(c.Origin.GetProject(line))).First();
            var point = branchEnd.Origin.GetProject(line);
            newCurve = document.GetElement(PlumbingUtils.BreakCurve(document, mepCurve.Id, point)) as MEPCurve;
            var first = mepCurve.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.IsEqual(point, 1e-6));
            var second = newCurve.ConnectorManager.Connectors.Cast<Connector>().First(c => c.Origin.IsEqual(point, 1e-6));
            return document.Create.NewTeeFitting(first, second, branchEnd);
        }
    }
}
