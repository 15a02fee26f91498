using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class XYZHelp
    {
        /// <summary>The point of the list nearest to the point.</summary>
        public static XYZ GetNearPointByPoint(XYZ point, List<XYZ> points) => points.OrderBy(p => p.DistanceTo(point)).FirstOrDefault();
    }
}
