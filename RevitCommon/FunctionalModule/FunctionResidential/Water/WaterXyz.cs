using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterXyz
    {
        /// <summary>
        /// The direction halfway between the two lines' directions (the bisector of the corner
        /// when both lines start at the corner).
        /// </summary>
        public static XYZ GetVectorByLines(this Line line1, Line line2) => (line1.Direction.Normalize() + line2.Direction.Normalize()).Normalize();

        /// <summary>The point of the list farthest from the given point.</summary>
        public static XYZ GetFarPointByPoint(XYZ point, List<XYZ> points) => points.OrderByDescending(p => p.DistanceTo(point)).FirstOrDefault();
    }
}
