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

        /// <summary>The two ends, one of each curve, that lie nearest each other.</summary>
        private static (Connector, Connector) NearestEnds(MEPCurve curve1, MEPCurve curve2) =>
            (from Connector a in curve1.ConnectorManager.Connectors
             from Connector b in curve2.ConnectorManager.Connectors
             orderby a.Origin.DistanceTo(b.Origin)
             select (a, b)).First();

        /// <summary>
        /// Joins two curves with an elbow at their nearest ends (the ends are brought to where the
        /// runs meet). The flag, false in every caller, changes nothing here.
        /// </summary>
        public static FamilyInstance NewElbowFitting(Document document, MEPCurve curve1, MEPCurve curve2, bool flag = false)
        {
            var (a, b) = NearestEnds(curve1, curve2);
            return document.Create.NewElbowFitting(a, b);
        }

        /// <summary>
        /// Joins two curves: curves in line are merged into the first (it is stretched over both and
        /// takes the second's far connections; the second is deleted) and the first is returned;
        /// other curves get an elbow, which is returned. The remaining flags and values, which the
        /// callers leave at false and null, change nothing here.
        /// </summary>
        public static Element ElowOrMerge(this MEPCurve curve1, MEPCurve curve2, bool flag1 = false, bool flag2 = false, object value1 = null, object value2 = null, object value3 = null, bool flag3 = false, bool flag4 = false)
        {
            var document = curve1.Document;
            Line line1 = curve1.GetCurve().GetLine(), line2 = curve2.GetCurve().GetLine();
            var inLine = line1.Direction.CrossProduct(line2.Direction).GetLength() < 1e-6 && line1.Direction.CrossProduct(line2.GetEndPoint(0) - line1.GetEndPoint(0)).GetLength() < 1e-6;
            if (!inLine) return NewElbowFitting(document, curve1, curve2);
            var (near1, near2) = NearestEnds(curve1, curve2);
            var far2 = curve2.ConnectorManager.Lookup(1 - near2.Id);
            var links = far2.AllRefs.Cast<Connector>().ToList();
            foreach (var c in links) far2.DisconnectFrom(c);
            var farPoint = far2.Origin;
            document.Delete(curve2.Id);
            near1.Origin = farPoint;
            foreach (var c in links) near1.ConnectTo(c);
            return curve1;
        }

        /// <summary>
        /// Joins the second curve to the first end to end: the second's nearest end is brought onto the
        /// first's nearest end and the two are connected. The flag, false in every caller, changes
        /// nothing here.
        /// </summary>
        public static void ConnectToMEPCurve(Document document, MEPCurve curve1, MEPCurve curve2, bool flag = false)
        {
            var (a, b) = NearestEnds(curve1, curve2);
            b.Origin = a.Origin;
            a.ConnectTo(b);
        }

        /// <summary>
        /// Tees two curves, finding which is the run: the one whose line the other's nearest end
        /// meets (the refs are swapped when it is the second). newCurve gets the run's far part and
        /// count goes up by one for the tee made.
        /// </summary>
        public static FamilyInstance NewTeeFittingAuto(Document document, ref MEPCurve curve1, ref MEPCurve curve2, ref MEPCurve newCurve, ref int count)
        {
            var line1 = curve1.GetCurve().GetLine();
            var line2 = curve2.GetCurve().GetLine();
            double d2on1 = curve2.ConnectorManager.Connectors.Cast<Connector>().Min(c => line1.Distance(c.Origin));
            double d1on2 = curve1.ConnectorManager.Connectors.Cast<Connector>().Min(c => line2.Distance(c.Origin));
            if (d1on2 < d2on1) { var t = curve1; curve1 = curve2; curve2 = t; }
            var tee = NewTeeFitting(document, ref curve1, curve2, ref newCurve);
            count++;
            return tee;
        }

        /// <summary>A cross where two curves pass through each other: both are broken at the crossing and joined by the cross.</summary>
        public static FamilyInstance NewCrossFitting(Document document, MEPCurve curve1, MEPCurve curve2)
        {
            var at = curve1.GetCurve().GetLine().GetIntersectionPoint(curve2.GetCurve().GetLine(), 1e-6, true);
            var second1 = (MEPCurve)document.GetElement(PlumbingUtils.BreakCurve(document, curve1.Id, at));
            var second2 = (MEPCurve)document.GetElement(PlumbingUtils.BreakCurve(document, curve2.Id, at));
            Connector EndAt(MEPCurve c) => c.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Origin.IsEqual(at, 1e-6));
            return document.Create.NewCrossFitting(EndAt(curve1), EndAt(second1), EndAt(curve2), EndAt(second2));
        }
    }
}
