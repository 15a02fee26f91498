using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class CurveRelationUtil
    {
        /// <summary>
        /// For two parallel lines: the unit direction, square to them, from the first line to the
        /// second, and (distance) how far apart they are.
        /// </summary>
        public static XYZ GetDirectionByParallelDoubleLine(Line first, Line second, out double distance)
        {
            XYZ p = second.GetEndPoint(0).UniteZ(first.GetEndPoint(0).Z);
            XYZ v = p - p.GetProject(first);
            distance = v.GetLength();
            return distance < 1e-9 ? XYZ.Zero : v.Normalize();
        }

        /// <summary>Whether the curve meets any of the curves.</summary>
        public static bool IsIntersectCurves(Curve curve, List<Curve> curves) =>
            curves.Any(c => curve.Intersect(c) != SetComparisonResult.Disjoint);
    }
}
