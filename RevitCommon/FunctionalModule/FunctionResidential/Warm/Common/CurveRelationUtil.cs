using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class CurveRelationUtil
    {
        /// <summary>Whether the curve meets any of the curves.</summary>
        public static bool IsIntersectCurves(Curve curve, List<Curve> curves) =>
            curves.Any(c => curve.Intersect(c) != SetComparisonResult.Disjoint);
        /// <summary>
        /// For two parallel lines: the unit direction, square to them in plan, that leads from the
        /// first to the second, with the distance between them. Null (distance 0) when they lie
        /// on one line.
        /// </summary>
        public static XYZ GetDirectionByParallelDoubleLine(Line line, Line other, ref double distance)
        {
            var start = line.GetEndPoint(0);
            var foot = other.GetEndPoint(0).UniteZ(start.Z).GetProject(line.UniteZ(start.Z));
            var across = other.GetEndPoint(0).UniteZ(start.Z) - foot;
            distance = across.GetLength();
            return distance < 1e-9 ? null : across.Normalize();
        }
    }
}

