using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MEPCurveLinkUtils
    {
        /// <summary>
        /// Joins a branch to the middle of a main with a tee: the main is cut where the branch's nearer end
        /// meets it; mainCurve keeps the part from its start, newCurve gets the rest (a new pipe of the same
        /// type, system and size), and the tee joins the two parts and the branch.
        /// </summary>
        public static FamilyInstance NewTeeFitting(Document document, ref MEPCurve mainCurve, MEPCurve branchCurve, ref MEPCurve newCurve)
        {
            var main = ((LocationCurve)mainCurve.Location).Curve;
            XYZ a = main.GetEndPoint(0), b = main.GetEndPoint(1);
            var branch = ((LocationCurve)branchCurve.Location).Curve;
            var mainLine = Line.CreateBound(a, b);
            var end = new[] { branch.GetEndPoint(0), branch.GetEndPoint(1) }.OrderBy(p => mainLine.Distance(p)).First();
            var direction = (b - a).Normalize();
            var cut = a + direction * (end - a).DotProduct(direction);
            var pipe = (Pipe)mainCurve;
            var systemTypeId = pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId();
            var rest = Pipe.Create(document, systemTypeId, pipe.PipeType.Id, pipe.LevelId, cut, b);
            rest.Diameter = pipe.Diameter;
            var far = pipe.ConnectorManager.Lookup(1);
            foreach (Connector other in far.AllRefs.Cast<Connector>().ToList())
            {
                far.DisconnectFrom(other);
                rest.ConnectorManager.Lookup(1).ConnectTo(other);
            }
            ((LocationCurve)pipe.Location).Curve = Line.CreateBound(a, cut);
            newCurve = rest;
            var branchEnd = branchCurve.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(end)).First();
            return document.Create.NewTeeFitting(pipe.ConnectorManager.Lookup(1), rest.ConnectorManager.Lookup(0), branchEnd);
        }

        /// <summary>A tee joining the three pipes at the ends where they meet (the first two the run).</summary>
        public static FamilyInstance NewTeeFittingAuto(MEPCurve run1, MEPCurve run2, MEPCurve branch)
        {
            var ends = new[] { run1, run2, branch }.Select(p => p.ConnectorManager.Connectors.Cast<Connector>()).ToList();
            var meet = ends[0].SelectMany(a => ends[1].Select(b => (a, b))).OrderBy(x => x.a.Origin.DistanceTo(x.b.Origin)).First();
            var third = ends[2].OrderBy(c => c.Origin.DistanceTo(meet.a.Origin)).First();
            return run1.Document.Create.NewTeeFitting(meet.a, meet.b, third);
        }
    }
}
