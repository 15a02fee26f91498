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
    }
}
