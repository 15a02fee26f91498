using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle
{
    public static class SplitRectangle
    {
        /// <summary>
        /// Cleans a set of plan lines in place: overlapping collinear lines become one, then every
        /// line is split where another line crosses or ends on it, so that lines meet only at ends.
        /// </summary>
        public static void HandleCurves<T>(this List<T> curves) where T : Curve
        {
            var lines = curves.Select(c => c.GetLine()).ToList();
            JtCurve.Merge(ref lines, 0);
            var split = new List<Curve>();
            foreach (var line in lines)
            {
                var cuts = new List<double> { 0, line.Length };
                foreach (var other in lines)
                {
                    if (other == line || other.IsParallel(line)) continue;
                    XYZ p = line.GetInterPoint(other, false);
                    if (p != null) cuts.Add((p - line.GetEndPoint(0)).DotProduct(line.Direction));
                }
                cuts = cuts.OrderBy(t => t).ToList();
                for (int i = 0; i < cuts.Count - 1; i++)
                    if (cuts[i + 1] - cuts[i] > 0.001)
                        split.Add(Line.CreateBound(line.GetEndPoint(0) + line.Direction * cuts[i], line.GetEndPoint(0) + line.Direction * cuts[i + 1]));
            }
            curves.Clear();
            curves.AddRange(split.Cast<T>());
        }
    }
}
