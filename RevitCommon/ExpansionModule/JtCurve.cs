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

        /// <summary>The curve as a straight line between its ends.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>The curve as a line.</summary>
        public static Line ToLine(this Curve curve) => curve.GetLine();

        /// <summary>Joins, in place, the straight curves that lie on one line and touch or overlap (within tolerance, feet) into one.</summary>
        public static void Merge(ref List<Curve> curves, double tolerance)
        {
            var result = curves.ToList();
            for (bool merged = true; merged; )
            {
                merged = false;
                for (int i = 0; i < result.Count && !merged; i++)
                    for (int j = i + 1; j < result.Count && !merged; j++)
                    {
                        Line a = result[i].GetLine(), b = result[j].GetLine();
                        if (!a.IsCollinear(b, tolerance)) continue;
                        var o = a.GetEndPoint(0);
                        var d = a.Direction;
                        var ts = new[] { 0, a.Length, (b.GetEndPoint(0) - o).DotProduct(d), (b.GetEndPoint(1) - o).DotProduct(d) };
                        if (Math.Max(ts[2], ts[3]) < -tolerance || Math.Min(ts[2], ts[3]) > a.Length + tolerance) continue;
                        result[i] = Line.CreateBound(o + d * ts.Min(), o + d * ts.Max());
                        result.RemoveAt(j);
                        merged = true;
                    }
            }
            curves = result;
        }

        /// <summary>Moves the curves, in place, to height z.</summary>
        public static void SetCurvesZ<T>(this List<T> curves, double z) where T : Curve
        {
            for (int i = 0; i < curves.Count; i++)
            {
                var c = curves[i];
                curves[i] = (T)c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z)));
            }
        }

        /// <summary>Copies of the curves.</summary>
        public static List<Curve> CopyCurves(this List<Curve> curves) => curves.Select(c => c.Clone()).ToList();

        /// <summary>The curves ordered into a chain, each starting where the one before ends where they touch.</summary>
        public static List<Curve> LineGroupSorting(this List<Curve> curves)
        {
            var rest = curves.ToList();
            var chain = new List<Curve>();
            while (rest.Count > 0)
            {
                var next = chain.Count == 0 ? rest[0] : rest.FirstOrDefault(c => c.GetEndPoint(0).IsAlmostEqualTo(chain.Last().GetEndPoint(1), 1e-6)) ?? rest[0];
                chain.Add(next);
                rest.Remove(next);
            }
            return chain;
        }

        /// <summary>Whether the two curves have the same ends (either way round), within tolerance (feet).</summary>
        public static bool IsEqual(Curve curve1, Curve curve2, double tolerance) => JtLine.IsEqual(curve1, curve2, tolerance);

        /// <summary>Whether two curves cross or touch.</summary>
        public static bool IsIntersect(this Curve curve, Curve other)
        {
            var result = curve.Intersect(other);
            return result == SetComparisonResult.Overlap || result == SetComparisonResult.Subset || result == SetComparisonResult.Superset || result == SetComparisonResult.Equal;
        }
    }
}
