using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLine
    {
        /// <summary>Moves every curve of the list, in place, to height z.</summary>
        public static void SetCurvesZ<T>(this List<T> curves, double z) where T : Curve
        {
            for (int i = 0; i < curves.Count; i++)
            {
                var dz = z - curves[i].GetEndPoint(0).Z;
                curves[i] = (T)curves[i].CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, dz)));
            }
        }
    }
}
