using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MEPCurveLinkUtils
    {
        /// <summary>Joins the two pipes with an elbow at their nearest ends.</summary>
        public static FamilyInstance NewElbowFitting(MEPCurve first, MEPCurve second)
        {
            var pair = (from a in first.ConnectorManager.Connectors.Cast<Connector>()
                        from b in second.ConnectorManager.Connectors.Cast<Connector>()
                        orderby a.Origin.DistanceTo(b.Origin)
                        select new { a, b }).First();
            return first.Document.Create.NewElbowFitting(pair.a, pair.b);
        }

        /// <summary>
        /// Joins the branch onto the main pipe with a tee. When second is null the main is first split
        /// where the branch meets its line: the main keeps its start half and second receives the far
        /// half. count is raised by one for each tee made.
        /// </summary>
        public static FamilyInstance NewTeeFittingAuto(Document document, ref MEPCurve branch, ref MEPCurve main, ref MEPCurve second, ref int count)
        {
            var mainLine = (Line)((LocationCurve)main.Location).Curve;
            var branchLine = ((LocationCurve)branch.Location).Curve;
            var unbound = Line.CreateUnbound(mainLine.GetEndPoint(0), mainLine.Direction);
            XYZ branchEnd = new[] { branchLine.GetEndPoint(0), branchLine.GetEndPoint(1) }.OrderBy(p => unbound.Distance(p)).First();
            XYZ at = unbound.Project(branchEnd).XYZPoint;
            if (second == null)
            {
                XYZ far = mainLine.GetEndPoint(1);
                var copyId = ElementTransformUtils.CopyElement(document, main.Id, XYZ.Zero).First();
                second = (MEPCurve)document.GetElement(copyId);
                ((LocationCurve)main.Location).Curve = Line.CreateBound(mainLine.GetEndPoint(0), at);
                ((LocationCurve)second.Location).Curve = Line.CreateBound(at, far);
            }
            Connector c1 = Nearest(main, at), c2 = Nearest(second, at), c3 = Nearest(branch, at);
            var tee = document.Create.NewTeeFitting(c1, c2, c3);
            count++;
            return tee;
        }

        private static Connector Nearest(MEPCurve curve, XYZ point) =>
            curve.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
    }
}
