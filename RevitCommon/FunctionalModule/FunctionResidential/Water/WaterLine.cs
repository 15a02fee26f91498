using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLine
    {
        /// <summary>Moves every curve of the list, in place, to height z (feet).</summary>
        public static List<Curve> SetCurvesZ(this List<Curve> curves, double z)
        {
            for (int i = 0; i < curves.Count; i++)
                curves[i] = curves[i].CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curves[i].GetEndPoint(0).Z)));
            return curves;
        }

        /// <summary>The straight lines between the curves' ends.</summary>
        public static List<Line> GetLinesByCurves(this List<Curve> curves) =>
            curves.Select(c => c as Line ?? Line.CreateBound(c.GetEndPoint(0), c.GetEndPoint(1))).ToList();

        /// <summary>The line nearest to the point.</summary>
        public static Line GetNearLine(this XYZ point, List<Line> lines) => lines.OrderBy(l => l.Distance(point)).FirstOrDefault();

        /// <summary>The piece two collinear lines share, or null when they do not overlap.</summary>
        public static Line GetOverlappingLine2(Line line1, Line line2)
        {
            if (!line1.Direction.CrossProduct(line2.Direction).IsZeroLength() || line2.GetEndPoint(0).GetProjectDistance(line1) > 1e-6) return null;
            XYZ o = line1.GetEndPoint(0), d = line1.Direction;
            double a0 = 0, a1 = line1.Length;
            double b0 = (line2.GetEndPoint(0) - o).DotProduct(d), b1 = (line2.GetEndPoint(1) - o).DotProduct(d);
            double from = System.Math.Max(a0, System.Math.Min(b0, b1)), to = System.Math.Min(a1, System.Math.Max(b0, b1));
            return to - from > 1e-6 ? Line.CreateBound(o + d * from, o + d * to) : null;
        }

        private static double GetProjectDistance(this XYZ point, Line line)
        {
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            return point.DistanceTo(o + d * (point - o).DotProduct(d));
        }
    }
}
