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

        /// <summary>Whether the two pipes run parallel; with sameDirection false the opposite direction counts too.</summary>
        public static bool IsParallel(this MEPCurve first, MEPCurve second, bool sameDirection)
        {
            var a = first.GetCurve().GetLine().Direction;
            var b = second.GetCurve().GetLine().Direction;
            return sameDirection ? IsParallel(first, second) : a.CrossProduct(b).GetLength() < 1e-6;
        }
    }
}
