using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MepCurveRelationship
    {
        /// <summary>Whether two pipes run parallel.</summary>
        public static bool IsParallel(MEPCurve first, MEPCurve second) => first.GetCurve().GetLine().IsParallel(second.GetCurve().GetLine());
    }
}
