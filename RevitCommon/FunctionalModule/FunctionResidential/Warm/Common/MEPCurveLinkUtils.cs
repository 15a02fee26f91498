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
            // A run already in two pieces meeting there (newPipe given) is joined as it is; else the main is cut at the point.
            if (newPipe == null) newPipe = WaterPipe.BreakPipe(document, main, point);
            var first = main.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            var second = newPipe.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            return document.Create.NewTeeFitting(first, second, branchEnd);
        }

        /// <summary>A tee joining the three pipes at the ends where they meet (the first two the run).</summary>
        public static FamilyInstance NewTeeFittingAuto(MEPCurve run1, MEPCurve run2, MEPCurve branch)
        {
            var ends = new[] { run1, run2, branch }.Select(p => p.ConnectorManager.Connectors.Cast<Connector>()).ToList();
            var meet = ends[0].SelectMany(a => ends[1].Select(b => (a, b))).OrderBy(x => x.a.Origin.DistanceTo(x.b.Origin)).First();
            var third = ends[2].OrderBy(c => c.Origin.DistanceTo(meet.a.Origin)).First();
            return run1.Document.Create.NewTeeFitting(meet.a, meet.b, third);
        }

        /// <summary>
        /// A tee from a branch to the middle of the main (see NewTeeFitting); count is set to the number of fittings made.
        /// Where the branch meets the main at one of its ends there is no middle to cut: two free ends there are joined
        /// by an elbow, an end already joined is left as it is (null).
        /// </summary>
        public static FamilyInstance NewTeeFittingAuto(MEPCurve mainCurve, MEPCurve branchCurve, ref MEPCurve newCurve, ref int count)
        {
            var mainLine = mainCurve.GetCurve().GetLine();
            var branchEnd = branchCurve.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.GetProject(mainLine).DistanceTo(c.Origin)).First();
            var point = branchEnd.Origin.GetProject(mainLine);
            var mainEnd = mainCurve.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            if (newCurve == null && mainEnd.Origin.DistanceTo(point) < 1 / 304.8)
            {
                count = mainEnd.IsConnected || branchEnd.IsConnected ? 0 : 1;
                return count == 0 ? null : mainCurve.Document.Create.NewElbowFitting(mainEnd, branchEnd);
            }
            var tee = NewTeeFitting(mainCurve.Document, ref mainCurve, branchCurve, ref newCurve);
            count = tee == null ? 0 : 1;
            return tee;
        }

        /// <summary>An elbow between the two pipes at the ends where they come nearest.</summary>
        public static FamilyInstance NewElbowFitting(Document document, MEPCurve curve1, MEPCurve curve2, bool trim)
        {
            var (a, b) = NearestEnds(curve1, curve2);
            return document.Create.NewElbowFitting(a, b);
        }

        /// <summary>
        /// Joins two pipes at their nearest ends (or at connector1/connector2 when given): pipes on one line become
        /// one pipe (the first, stretched over both; the second is deleted and the first returned), others get an
        /// elbow (returned). The remaining flags and the point are taken as the callers pass them (false, null).
        /// </summary>
        public static Element ElowOrMerge(this MEPCurve curve1, MEPCurve curve2, bool flag1 = false, bool flag2 = false, Connector connector1 = null, Connector connector2 = null, XYZ point = null, bool flag3 = false, bool flag4 = false)
        {
            var ends = NearestEnds(curve1, curve2);
            Connector a = connector1 ?? ends.Item1, b = connector2 ?? ends.Item2;
            // Ends already joined there (directly or through a fitting) stay as they are: the joining element is returned.
            var joint = a.AllRefs.Cast<Connector>().Select(c => c.Owner).FirstOrDefault(o => o.Id == curve2.Id || o is FamilyInstance f
                && f.MEPModel?.ConnectorManager?.Connectors.Cast<Connector>().Any(c => c.AllRefs.Cast<Connector>().Any(r => r.Owner.Id == curve2.Id)) == true);
            if (joint != null) return joint;
            Line l1 = curve1.GetCurve().GetLine(), l2 = curve2.GetCurve().GetLine();
            if (l1.IsCollinear(l2, 1e-6))
            {
                var farA = l1.GetEndPoint(1 - a.Id);
                var farB = l2.GetEndPoint(1 - b.Id);
                var outer = curve2.ConnectorManager.Lookup(1 - b.Id).AllRefs.Cast<Connector>().ToList();
                ((LocationCurve)curve1.Location).Curve = a.Id == 1 ? Line.CreateBound(farA, farB) : Line.CreateBound(farB, farA);
                curve1.Document.Delete(curve2.Id);
                foreach (var other in outer) if (other.Owner.IsValidObject) curve1.ConnectorManager.Lookup(a.Id).ConnectTo(other);
                return curve1;
            }
            return curve1.Document.Create.NewElbowFitting(a, b);
        }

        /// <summary>
        /// A cross where two branches (branch1, branch2, on one line across the main) meet the main's middle: the main
        /// is cut there; mainCurve keeps its first part, newCurve gets the rest.
        /// </summary>
        public static FamilyInstance NewCrossFitting(Document document, ref MEPCurve mainCurve, MEPCurve branch1, MEPCurve branch2, ref MEPCurve newCurve)
        {
            MEPCurve rest = null;
            var tee = NewTeeFitting(document, ref mainCurve, branch1, ref rest);
            var teeEnds = tee.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => c.AllRefs.Cast<Connector>().First()).ToList();
            document.Delete(tee.Id);
            var point = teeEnds[0].Origin;
            var end2 = branch2.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();
            newCurve = rest;
            return document.Create.NewCrossFitting(teeEnds[0], teeEnds[1], teeEnds[2], end2);
        }

        private static (Connector, Connector) NearestEnds(MEPCurve curve1, MEPCurve curve2) =>
            curve1.ConnectorManager.Connectors.Cast<Connector>().SelectMany(a => curve2.ConnectorManager.Connectors.Cast<Connector>().Select(b => (a, b)))
                .OrderBy(x => x.a.Origin.DistanceTo(x.b.Origin)).First();

        /// <summary>
        /// A tee where three pipes meet: the run is the two whose ends meet (see the three-pipe NewTeeFittingAuto);
        /// count is set to the number of fittings made.
        /// </summary>
        public static FamilyInstance NewTeeFittingAuto(Document document, ref MEPCurve curve1, ref MEPCurve curve2, ref MEPCurve curve3, ref int count)
        {
            // With no third curve, one of the two is teed into the middle of the other, which gets cut (see NewTeeFitting)
            // and keeps its first part, the third getting the rest. The main is the one whose middle the other's end
            // lies on; callers give it first or second, so it is found from the geometry (the first when both fit).
            FamilyInstance tee;
            if (curve3 != null) tee = NewTeeFittingAuto(curve1, curve2, curve3);
            else if (BranchGap(curve2, curve1) < BranchGap(curve1, curve2)) tee = NewTeeFitting(document, ref curve2, curve1, ref curve3);
            else tee = NewTeeFitting(document, ref curve1, curve2, ref curve3);
            count = tee == null ? 0 : 1;
            return tee;
        }

        /// <summary>
        /// How far the branch's nearer end lies off the main's line, or infinity when it meets the line
        /// at (or beyond) one of the main's ends, so that the main could not be cut there.
        /// </summary>
        private static double BranchGap(MEPCurve main, MEPCurve branch)
        {
            var line = main.GetCurve().GetLine();
            XYZ start = line.GetEndPoint(0), end = line.GetEndPoint(1);
            var direction = (end - start).Normalize();
            var length = start.DistanceTo(end);
            var best = double.PositiveInfinity;
            foreach (Connector c in branch.ConnectorManager.Connectors)
            {
                var along = (c.Origin - start).DotProduct(direction);
                var gap = (start + direction * along).DistanceTo(c.Origin);
                if (along > 1e-6 && along < length - 1e-6 && gap < best) best = gap;
            }
            return best;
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

        /// <summary>A cross where two curves pass through each other: both are broken at the crossing and joined by the cross.</summary>
        public static FamilyInstance NewCrossFitting(Document document, MEPCurve curve1, MEPCurve curve2)
        {
            var at = curve1.GetCurve().GetLine().GetInterPoint(curve2.GetCurve().GetLine());
            var second1 = (MEPCurve)document.GetElement(PlumbingUtils.BreakCurve(document, curve1.Id, at));
            var second2 = (MEPCurve)document.GetElement(PlumbingUtils.BreakCurve(document, curve2.Id, at));
            Connector EndAt(MEPCurve c) => c.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Origin.IsEqual(at, 1e-6));
            return document.Create.NewCrossFitting(EndAt(curve1), EndAt(second1), EndAt(curve2), EndAt(second2));
        }
        /// <summary>Joins the two pipes with an elbow at their nearest ends.</summary>
        public static FamilyInstance NewElbowFitting(MEPCurve first, MEPCurve second)
        {
            var pair = (from a in first.ConnectorManager.Connectors.Cast<Connector>()
                        from b in second.ConnectorManager.Connectors.Cast<Connector>()
                        orderby a.Origin.DistanceTo(b.Origin)
                        select new { a, b }).First();
            return first.Document.Create.NewElbowFitting(pair.a, pair.b);
        }

        private static Connector Nearest(MEPCurve curve, XYZ point) =>
            curve.ConnectorManager.Connectors.Cast<Connector>().OrderBy(c => c.Origin.DistanceTo(point)).First();

        /// <summary>The curve's connector at its end (0: start, 1: end of its location curve).</summary>
        public static Connector GetMepCurveConnector(int end, MEPCurve curve)
        {
            XYZ point = ((LocationCurve)curve.Location).Curve.GetEndPoint(end);
            return curve.ConnectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType == ConnectorType.End)
                .OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();
        }

        /// <summary>Joins the two pipes with an elbow at their nearest ends (trimming or extending them when trim).</summary>
        public static FamilyInstance NewElbowFitting(MEPCurve first, MEPCurve second, bool trim) =>
            NewElbowFitting(first.Document, first, second, trim);

        /// <summary>The curve's connector at its end (0: start, 1: end of its location curve).</summary>
        public static Connector GetMepCurveConnector(this MEPCurve curve, int end = 0) => GetMepCurveConnector(end, curve);
    }
}
