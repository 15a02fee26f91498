using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricXYZ
    {
        /// <summary>The centre of the rectangle the curves span in plan (the middle of their ends' extent), at their lowest Z.</summary>
        public static XYZ GetRectangleCenter(this List<Curve> curves)
        {
            var points = curves.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            return new XYZ((points.Min(p => p.X) + points.Max(p => p.X)) / 2, (points.Min(p => p.Y) + points.Max(p => p.Y)) / 2, points.Min(p => p.Z));
        }
    }
}
