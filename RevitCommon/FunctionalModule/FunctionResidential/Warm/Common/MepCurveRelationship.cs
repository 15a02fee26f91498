using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using System;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MepCurveRelationship
    {
        /// <summary>Whether two pipes run parallel.</summary>
        public static bool IsParallel(MEPCurve first, MEPCurve second) => first.GetCurve().GetLine().IsParallel(second.GetCurve().GetLine());
        /// <summary>Whether the two pipes run at right angles.</summary>
        public static bool IsVertical(MEPCurve mepCurve1, MEPCurve mepCurve2) =>
            Math.Abs(mepCurve1.GetCurve().GetLine().Direction.DotProduct(mepCurve2.GetCurve().GetLine().Direction)) < 1e-6;
    }
}

