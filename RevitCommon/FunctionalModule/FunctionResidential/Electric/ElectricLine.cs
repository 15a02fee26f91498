using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricLine
    {
        /// <summary>
        /// The closed outline (a chain of straight sides) moved by the distance (feet): into it,
        /// or out of it when outward; each side moves square to itself and the corners are where
        /// the moved sides meet.
        /// </summary>
        public static void CreateViaOffset(List<Curve> curves, double distance, bool outward, ref List<Curve> result)
        {
            var sides = curves.Select(c => c.GetLine()).ToList();
            sides.LineGroupSorting();
            var area = 0.0;
            foreach (var l in sides) area += l.GetEndPoint(0).X * l.GetEndPoint(1).Y - l.GetEndPoint(1).X * l.GetEndPoint(0).Y;
            var leftIsInside = area > 0;
            var moved = sides.Select(l =>
            {
                var left = XYZ.BasisZ.CrossProduct(l.Direction.UniteZ(0)).Normalize();
                var towards = (leftIsInside != outward) ? left : left.Negate();
                return Line.CreateBound(l.GetEndPoint(0) + towards * distance, l.GetEndPoint(1) + towards * distance);
            }).ToList();
            var corners = moved.Select((l, i) => l.GetIntersectionPoint(moved[(i + 1) % moved.Count], 0, true) ?? l.GetEndPoint(1)).ToList();
            result = moved.Select((l, i) => (Curve)Line.CreateBound(corners[(i + moved.Count - 1) % moved.Count], corners[i])).ToList();
        }
    }
}
