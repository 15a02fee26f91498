using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class CurveRelationUtil
    {
        /// <summary>The two ends, one of each line, that lie farthest apart.</summary>
        public static List<XYZ> GetFarPoint(Line line1, Line line2)
        {
            var pairs = from a in new[] { line1.GetEndPoint(0), line1.GetEndPoint(1) }
                        from b in new[] { line2.GetEndPoint(0), line2.GetEndPoint(1) }
                        select new List<XYZ> { a, b };
            return pairs.OrderByDescending(p => p[0].DistanceTo(p[1])).First();
        }
    }
}
