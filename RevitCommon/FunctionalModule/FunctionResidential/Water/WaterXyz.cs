using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterXyz
    {
        /// <summary>The point of the list farthest from the point.</summary>
        public static XYZ GetFarPointByPoint(this XYZ point, List<XYZ> points) => points.OrderByDescending(p => p.DistanceTo(point)).FirstOrDefault();
    

        /// <summary>The plan direction square to the first line that points towards the second line's midpoint.</summary>
        public static XYZ GetVectorByLines(this Line line, Line other)
        {
            var d = line.Direction;
            var normal = new XYZ(-d.Y, d.X, 0).Normalize();
            var toOther = other.Evaluate(0.5, true) - line.Evaluate(0.5, true);
            return normal.DotProduct(toOther) >= 0 ? normal : normal.Negate();
        }
    }
}
