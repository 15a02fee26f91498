using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class CurveRelationUtil
    {
        /// <summary>
        /// Where the two curves' lines cross, taking the first (unbound1) or the second (unbound2) as unbounded;
        /// inPlan compares them in plan (at the first curve's height). False, with point null, when they do not cross.
        /// </summary>
        public static bool IntersectCurve(Curve curve1, Curve curve2, out XYZ point, bool unbound1, bool unbound2 = false, bool inPlan = false)
        {
            Line a = curve1.GetLine(), b = curve2.GetLine();
            var z = a.GetEndPoint(0).Z;
            if (inPlan) b = b.UniteZ(z);
            point = a.GetInterPoint(b, true);
            if (point == null) return false;
            if ((!unbound1 && !point.IsInLine(a)) || (!unbound2 && !point.IsInLine(b)))
            {
                point = null;
                return false;
            }
            return true;
        }
    }
}
