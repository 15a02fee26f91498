using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterXyz
    {
        /// <summary>The point of the list farthest from the given point.</summary>
        public static XYZ GetFarPointByPoint(XYZ point, List<XYZ> points) => points.OrderByDescending(p => p.DistanceTo(point)).FirstOrDefault();

        /// <summary>The unit vector halfway between the two lines' directions (the bisector of the pair).</summary>
        public static XYZ GetVectorByLines(Line line1, Line line2) => (line1.Direction + line2.Direction).Normalize();
    }
}
