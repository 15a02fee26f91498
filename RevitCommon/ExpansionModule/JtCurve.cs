using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);
    

        /// <summary>The curve as a line between its end points.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));
    

        /// <summary>Whether the two curves have the same end points (either way round), to the tolerance.</summary>
        public static bool IsEqual(this Curve curve1, Curve curve2, double tolerance = 1e-6)
        {
            XYZ a0 = curve1.GetEndPoint(0), a1 = curve1.GetEndPoint(1), b0 = curve2.GetEndPoint(0), b1 = curve2.GetEndPoint(1);
            return (a0.IsAlmostEqualTo(b0, tolerance) && a1.IsAlmostEqualTo(b1, tolerance)) || (a0.IsAlmostEqualTo(b1, tolerance) && a1.IsAlmostEqualTo(b0, tolerance));
        }

        /// <summary>Joins, in place, the collinear lines of the list that touch or overlap (to the tolerance) into single lines.</summary>
        public static void Merge<T>(ref System.Collections.Generic.List<T> curves, double tolerance) where T : Curve
        {
            bool joined = true;
            while (joined)
            {
                joined = false;
                for (int i = 0; i < curves.Count && !joined; i++)
                {
                    for (int j = i + 1; j < curves.Count && !joined; j++)
                    {
                        if (!(curves[i] is Line a) || !(curves[j] is Line b) || !a.IsCollinear(b, tolerance)) continue;
                        var d = a.Direction;
                        var o = a.GetEndPoint(0);
                        double a0 = 0, a1 = (a.GetEndPoint(1) - o).DotProduct(d);
                        double b0 = (b.GetEndPoint(0) - o).DotProduct(d), b1 = (b.GetEndPoint(1) - o).DotProduct(d);
                        double bMin = System.Math.Min(b0, b1), bMax = System.Math.Max(b0, b1);
                        if (bMin > a1 + tolerance || bMax < a0 - tolerance) continue;
                        curves[i] = (T)(Curve)Line.CreateBound(o + d * System.Math.Min(a0, bMin), o + d * System.Math.Max(a1, bMax));
                        curves.RemoveAt(j);
                        joined = true;
                    }
                }
            }
        }
    

        /// <summary>Whether the list holds a curve with the same end points.</summary>
        public static bool IsContains(this System.Collections.Generic.List<Curve> curves, Curve curve, double tolerance = 1e-6) =>
            curves.Exists(c => c.IsEqual(curve, tolerance));
    

        /// <summary>Whether the two curves cross or touch.</summary>
        public static bool IsIntersect(this Curve curve, Curve other) => curve.Intersect(other) == SetComparisonResult.Overlap;

        /// <summary>Whether a curve of the first list crosses a curve of the second.</summary>
        public static bool IsCrocess(this System.Collections.Generic.List<Curve> curves, System.Collections.Generic.List<Curve> others) =>
            curves.Exists(c => others.Exists(o => c.IsIntersect(o)));
    

        /// <summary>
        /// Puts the curves, in place, in head-to-tail order (reversing those that run the wrong
        /// way), starting from the first; curves that touch no chain end are left at the end.
        /// </summary>
        public static void LineGroupSorting(this System.Collections.Generic.List<Curve> curves, System.Text.StringBuilder message = null, double tolerance = 0.001)
        {
            if (curves.Count < 2) return;
            var rest = new System.Collections.Generic.List<Curve>(curves);
            var sorted = new System.Collections.Generic.List<Curve> { rest[0] };
            rest.RemoveAt(0);
            while (rest.Count > 0)
            {
                var end = sorted[sorted.Count - 1].GetEndPoint(1);
                int i = rest.FindIndex(c => c.GetEndPoint(0).DistanceTo(end) <= tolerance || c.GetEndPoint(1).DistanceTo(end) <= tolerance);
                if (i < 0) { message?.AppendLine("曲线不连续"); sorted.AddRange(rest); break; }
                var next = rest[i];
                rest.RemoveAt(i);
                sorted.Add(next.GetEndPoint(0).DistanceTo(end) <= tolerance ? next : next.CreateReversed());
            }
            curves.Clear();
            curves.AddRange(sorted);
        }

        /// <summary>The area (square feet) inside a closed loop of curves, in plan.</summary>
        public static double GetCalculateArea(this System.Collections.Generic.List<Curve> curves)
        {
            double area = 0;
            foreach (var c in curves)
            {
                var pts = c.Tessellate();
                for (int i = 0; i + 1 < pts.Count; i++) area += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y;
            }
            return System.Math.Abs(area) / 2;
        }

        /// <summary>Joins, in place, the collinear lines that touch or overlap within each group.</summary>
        public static void MergeGroups(ref System.Collections.Generic.List<System.Collections.Generic.List<Curve>> groups, double tolerance = 0.001, System.Text.StringBuilder message = null)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                var group = groups[i];
                Merge(ref group, tolerance);
                groups[i] = group;
            }
        }
    

        /// <summary>Copies of the curves moved to height z.</summary>
        public static System.Collections.Generic.List<Curve> UniteZ(this System.Collections.Generic.List<Curve> curves, double z = 0) =>
            curves.ConvertAll(c => c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z))));

        /// <summary>Copies of the curves.</summary>
        public static System.Collections.Generic.List<Curve> CopyCurves(this System.Collections.Generic.List<Curve> curves) => curves.ConvertAll(c => c.Clone());
    }
}
