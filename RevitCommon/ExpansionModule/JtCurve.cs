using System.Text;
using System.Linq;
using System.Collections.Generic;
using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);
    

        /// <summary>The curve as a Line (a bound line between its ends when it is not one).</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>Whether the two curves have the same ends (either way round), within the tolerance (feet).</summary>
        public static bool IsEqual(this Curve curve, Curve other, double tolerance)
        {
            XYZ a0 = curve.GetEndPoint(0), a1 = curve.GetEndPoint(1), b0 = other.GetEndPoint(0), b1 = other.GetEndPoint(1);
            return (a0.DistanceTo(b0) <= tolerance && a1.DistanceTo(b1) <= tolerance) || (a0.DistanceTo(b1) <= tolerance && a1.DistanceTo(b0) <= tolerance);
        }

        /// <summary>The lines as curves.</summary>
        public static List<Curve> GetCurvesByLines(this List<Line> lines) => lines.Cast<Curve>().ToList();

        /// <summary>
        /// Joins the straight curves of the list that lie on one line and touch or overlap into
        /// one line each, in place; the first curve's run comes first.
        /// </summary>
        public static void HandleCurves(this List<Curve> curves, ref StringBuilder message)
        {
            try
            {
                for (var i = 0; i < curves.Count; i++)
                    for (var j = i + 1; j < curves.Count; j++)
                    {
                        if (!(curves[i] is Line a) || !(curves[j] is Line b) || !a.IsCollinear(b, 1e-4)) continue;
                        var start = a.GetEndPoint(0);
                        var direction = a.Direction.Normalize();
                        var ts = new[] { a.GetEndPoint(0), a.GetEndPoint(1), b.GetEndPoint(0), b.GetEndPoint(1) }.Select(p => (p - start).DotProduct(direction)).ToList();
                        if (Math.Max(ts[2], ts[3]) < Math.Min(ts[0], ts[1]) - 1e-4 || Math.Min(ts[2], ts[3]) > Math.Max(ts[0], ts[1]) + 1e-4) continue;
                        curves[i] = Line.CreateBound(start + direction * ts.Min(), start + direction * ts.Max());
                        curves.RemoveAt(j);
                        j = i;
                    }
            }
            catch (Exception e)
            {
                (message = message ?? new StringBuilder()).AddLine(e.ExceptionMessage());
            }
        }
}
}
