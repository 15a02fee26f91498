using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class XYZHelp
    {
        /// <summary>The point of the list nearest to the point.</summary>
        public static XYZ GetNearPointByPoint(XYZ point, List<XYZ> points) => points.OrderBy(p => p.DistanceTo(point)).FirstOrDefault();

        /// <summary>The direction a quarter turn to the left (counter-clockwise in plan).</summary>
        public static XYZ LeftDirection(XYZ direction) => new XYZ(-direction.Y, direction.X, 0).Normalize();

        /// <summary>The direction a quarter turn to the right (clockwise in plan).</summary>
        public static XYZ RightDirection(XYZ direction) => new XYZ(direction.Y, -direction.X, 0).Normalize();

        /// <summary>Whether the direction runs along X (either way).</summary>
        public static bool IsXOrNegateX(XYZ direction) => direction.Normalize().IsAlmostEqualTo(XYZ.BasisX, 1e-6) || direction.Normalize().IsAlmostEqualTo(XYZ.BasisX.Negate(), 1e-6);

        /// <summary>Whether the direction runs along Y (either way).</summary>
        public static bool IsYOrNegateY(XYZ direction) => direction.Normalize().IsAlmostEqualTo(XYZ.BasisY, 1e-6) || direction.Normalize().IsAlmostEqualTo(XYZ.BasisY.Negate(), 1e-6);
    }
}
