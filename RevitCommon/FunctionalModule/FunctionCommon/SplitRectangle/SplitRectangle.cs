using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle
{
    public static class SplitRectangle
    {
        /// <summary>
        /// Cleans an outline before it is split into rectangles: in place, two lines that are
        /// collinear and share an end point are joined into one, until no such pair remains.
        /// </summary>
        public static void HandleCurves(this List<Curve> curves)
        {
            bool joined = true;
            while (joined)
            {
                joined = false;
                for (int j = 0; j < curves.Count && !joined; j++)
                {
                    for (int k = 0; k < curves.Count && !joined; k++)
                    {
                        if (j == k || !(curves[j] is Line a) || !(curves[k] is Line b)) continue;
                        if (a.Direction.CrossProduct(b.Direction).GetLength() > 1e-6) continue;
                        if (!a.GetEndPoint(1).IsAlmostEqualTo(b.GetEndPoint(0), 1e-4)) continue;
                        curves[j] = Line.CreateBound(a.GetEndPoint(0), b.GetEndPoint(1));
                        curves.RemoveAt(k);
                        joined = true;
                    }
                }
            }
        }
    }
}
