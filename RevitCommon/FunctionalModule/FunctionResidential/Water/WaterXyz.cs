using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterXyz
    {
        /// <summary>The point of the list farthest from the point.</summary>
        public static XYZ GetFarPointByPoint(this XYZ point, List<XYZ> points) => points.OrderByDescending(p => p.DistanceTo(point)).FirstOrDefault();
    }
}
