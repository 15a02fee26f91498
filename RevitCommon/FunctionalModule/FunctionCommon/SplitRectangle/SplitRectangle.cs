using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle
{
    public class SplitRectangle
    {
        /// <summary>
        /// Tidies a closed outline in place: consecutive straight segments that run on in the same direction
        /// are merged into one, so a rectangle comes out as four curves.
        /// </summary>
        public static void HandleCurves<T>(List<T> curves) where T : Curve
        {
            for (int i = 0; curves.Count > 1 && i < curves.Count; )
            {
                int j = (i + 1) % curves.Count;
                if (curves[i] is Line a && curves[j] is Line b && a.Direction.IsAlmostEqualTo(b.Direction, 1e-6)
                    && a.GetEndPoint(1).IsAlmostEqualTo(b.GetEndPoint(0), 1e-6))
                {
                    curves[i] = (T)(Curve)Line.CreateBound(a.GetEndPoint(0), b.GetEndPoint(1));
                    curves.RemoveAt(j);
                    if (j < i) i--;
                }
                else i++;
            }
        }
    }
}
