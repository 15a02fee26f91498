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

        /// <summary>
        /// Orders the curves into a chain, each starting where the one before ends (reversed where
        /// needed), beginning with the curve that starts at start (else the first); in place.
        /// </summary>
        public static List<T> LineGroupSorting<T>(this List<T> curves, XYZ start = null, double tolerance = 0.001) where T : Curve
        {
            if (curves == null || curves.Count == 0) return curves;
            var rest = curves.ToList();
            var first = start == null ? rest[0] : rest.FirstOrDefault(c => c.GetEndPoint(0).DistanceTo(start) <= tolerance || c.GetEndPoint(1).DistanceTo(start) <= tolerance) ?? rest[0];
            rest.Remove(first);
            if (start != null && first.GetEndPoint(1).DistanceTo(start) <= tolerance) first = (T)first.CreateReversed();
            var sorted = new List<T> { first };
            while (rest.Count > 0)
            {
                var end = sorted.Last().GetEndPoint(1);
                var next = rest.OrderBy(c => Math.Min(c.GetEndPoint(0).DistanceTo(end), c.GetEndPoint(1).DistanceTo(end))).First();
                rest.Remove(next);
                sorted.Add(next.GetEndPoint(0).DistanceTo(end) <= next.GetEndPoint(1).DistanceTo(end) ? next : (T)next.CreateReversed());
            }
            curves.Clear();
            curves.AddRange(sorted);
            return curves;
        }

        /// <summary>Whether a curve of the one list meets a curve of the other.</summary>
        public static bool IsCrocess(List<Curve> curves, List<Curve> others) =>
            curves.Any(c => others.Any(o => c.Intersect(o) == SetComparisonResult.Overlap));

        /// <summary>The curve with both ends at the height z.</summary>
        public static Curve UniteZ(this Curve curve, double z) =>
            curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curve.GetEndPoint(0).Z)));
}
}
