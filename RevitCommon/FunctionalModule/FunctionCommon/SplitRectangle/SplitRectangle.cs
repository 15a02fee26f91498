using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle
{
    public static class SplitRectangle
    {
        /// <summary>
        /// Merges, in place, straight curves that lie on one line and share an end, until no such
        /// pair is left. Returns the list.
        /// </summary>
        public static List<T> HandleCurves<T>(this List<T> curves) where T : Curve
        {
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < curves.Count && !merged; i++)
                    for (int j = i + 1; j < curves.Count && !merged; j++)
                    {
                        if (!(curves[i] is Line a) || !(curves[j] is Line b)) continue;
                        if (!a.Direction.CrossProduct(b.Direction).IsZeroLength()) continue;
                        XYZ a0 = a.GetEndPoint(0), a1 = a.GetEndPoint(1), b0 = b.GetEndPoint(0), b1 = b.GetEndPoint(1);
                        XYZ from = null, to = null;
                        if (a1.IsAlmostEqualTo(b0)) { from = a0; to = b1; }
                        else if (a1.IsAlmostEqualTo(b1)) { from = a0; to = b0; }
                        else if (a0.IsAlmostEqualTo(b0)) { from = a1; to = b1; }
                        else if (a0.IsAlmostEqualTo(b1)) { from = a1; to = b0; }
                        if (from == null || from.IsAlmostEqualTo(to)) continue;
                        curves[i] = (T)(Curve)Line.CreateBound(from, to);
                        curves.RemoveAt(j);
                        merged = true;
                    }
            }
            return curves;
        }
    }
}
