using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterXyz
    {
        /// <summary>
        /// For two lines that meet at a corner: the direction that halves the corner, into the
        /// angle the two lines open (the sum of the unit vectors from the corner along each line).
        /// </summary>
        public static XYZ GetVectorByLines(this Line line, Line other)
        {
            var corner = line.GetIntersectionPoint(other, 0, true) ?? line.GetEndPoint(1);
            var a = Away(line, corner);
            var b = Away(other, corner);
            return (a + b).IsZeroLength() ? a : a + b;
        }

        private static XYZ Away(Line line, XYZ corner)
        {
            var far = line.GetEndPoint(0).DistanceTo(corner) >= line.GetEndPoint(1).DistanceTo(corner) ? line.GetEndPoint(0) : line.GetEndPoint(1);
            return (far - corner).UniteZ(0).Normalize();
        }
        /// <summary>The point of the list farthest from the given point.</summary>
        public static XYZ GetFarPointByPoint(this XYZ point, List<XYZ> points) => points.OrderByDescending(p => p.DistanceTo(point)).FirstOrDefault();
    }
}




