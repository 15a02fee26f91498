using System.Text;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>The curve as a line: itself when it is one, else the chord between its ends.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>Whether two curves have the same ends (either way round), within the tolerance.</summary>
        public static bool IsEqual(this Curve curve, Curve other, double tolerance = 0.001)
        {
            if (curve == null || other == null) return false;
            XYZ a0 = curve.GetEndPoint(0), a1 = curve.GetEndPoint(1), b0 = other.GetEndPoint(0), b1 = other.GetEndPoint(1);
            bool ends = (a0.IsEqual(b0, tolerance) && a1.IsEqual(b1, tolerance)) || (a0.IsEqual(b1, tolerance) && a1.IsEqual(b0, tolerance));
            return ends && curve.GetEvaluate().IsEqual(other.GetEvaluate(), tolerance);
        }

        /// <summary>The curve moved by distance (feet) along the direction.</summary>
        public static Curve MoveCurve(this Curve curve, XYZ direction, double distance) =>
            curve.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * distance));

        /// <summary>
        /// Orders the curves in place into one chain, end to start, reversing curves as needed;
        /// the chain starts at the curve touching startPoint when one is given. Returns whether every
        /// curve joined the chain.
        /// </summary>
        public static bool LineGroupSorting<T>(this List<T> curves, XYZ startPoint = null, double tolerance = 0.001) where T : Curve
        {
            if (curves.Count == 0) return true;
            var rest = curves.ToList();
            T first = startPoint == null ? rest[0] : rest.FirstOrDefault(c => c.GetEndPoint(0).IsEqual(startPoint, tolerance) || c.GetEndPoint(1).IsEqual(startPoint, tolerance)) ?? rest[0];
            if (startPoint != null && first.GetEndPoint(1).IsEqual(startPoint, tolerance)) first = (T)first.CreateReversed();
            rest.Remove(rest.First(c => c.IsEqual(first, tolerance)));
            var chain = new List<T> { first };
            while (rest.Count > 0)
            {
                XYZ end = chain.Last().GetEndPoint(1);
                T next = rest.FirstOrDefault(c => c.GetEndPoint(0).IsEqual(end, tolerance) || c.GetEndPoint(1).IsEqual(end, tolerance));
                if (next == null) break;
                rest.Remove(next);
                chain.Add(next.GetEndPoint(0).IsEqual(end, tolerance) ? next : (T)next.CreateReversed());
            }
            bool all = rest.Count == 0;
            chain.AddRange(rest);
            curves.Clear();
            curves.AddRange(chain);
            return all;
        }

        /// <summary>Splits the lines into groups that touch each other (end within gap feet of an end), transitively.</summary>
        public static List<List<Line>> CombinationGrouping(this List<Line> lines, double gap)
        {
            var groups = new List<List<Line>>();
            var rest = lines.ToList();
            while (rest.Count > 0)
            {
                var group = new List<Line> { rest[0] };
                rest.RemoveAt(0);
                for (int i = 0; i < group.Count; i++)
                {
                    var touching = rest.Where(l => Touch(group[i], l, gap)).ToList();
                    foreach (var t in touching) { rest.Remove(t); group.Add(t); }
                }
                groups.Add(group);
            }
            return groups;
        }

        /// <summary>Splits the lines into groups joined end to end.</summary>
        public static List<List<Line>> CombinationLine(this List<Line> lines) => CombinationGrouping(lines, 0.001);

        private static bool Touch(Line a, Line b, double gap)
        {
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                    if (a.GetEndPoint(i).DistanceTo(b.GetEndPoint(j)) <= gap) return true;
            return false;
        }

        /// <summary>
        /// Joins, in place, collinear lines whose facing ends are at most gap (feet) apart into one
        /// line spanning both, until no pair joins.
        /// </summary>
        public static void Merge(ref List<Line> lines, double gap)
        {
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < lines.Count && !merged; i++)
                    for (int j = i + 1; j < lines.Count && !merged; j++)
                    {
                        Line a = lines[i], b = lines[j];
                        if (!a.IsCollinear(b) || !Touch(a, b, gap) && a.GetOverlappingLine(b) == null) continue;
                        XYZ o = a.GetEndPoint(0), d = a.Direction;
                        var ts = new[] { 0, a.Length, (b.GetEndPoint(0) - o).DotProduct(d), (b.GetEndPoint(1) - o).DotProduct(d) };
                        lines[i] = Line.CreateBound(o + d * ts.Min(), o + d * ts.Max());
                        lines.RemoveAt(j);
                        merged = true;
                    }
            }
        }

        /// <summary>The curve moved to the height z (by its start point).</summary>
        public static Curve UniteCurveZ(this Curve curve, double z = 0) =>
            curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curve.GetEndPoint(0).Z)));

        /// <summary>
        /// The points where two curves meet (for lines taken as unbounded when isUnbound is true).
        /// </summary>
        public static List<XYZ> GetInsterPoint(this Curve curve, Curve other, bool isUnbound)
        {
            Curve a = curve, b = other;
            if (isUnbound && a is Line la) a = Line.CreateUnbound(la.GetEndPoint(0), la.Direction);
            if (isUnbound && b is Line lb) b = Line.CreateUnbound(lb.GetEndPoint(0), lb.Direction);
            var points = new List<XYZ>();
            if (a.Intersect(b, out IntersectionResultArray results) == SetComparisonResult.Overlap && results != null)
                foreach (IntersectionResult r in results) points.Add(r.XYZPoint);
            return points;
        }

        /// <summary>
        /// Splits the curves (lines), in place, wherever another one crosses or ends on them; with
        /// removeRepeats, pieces that repeat another are dropped. z is the height the curves lie at (the
        /// callers pass their first curve's height, or 0), not a length: only pieces shorter than 0.001 ft are left out.
        /// </summary>
        public static void SplitCurves<T>(ref List<T> curves, double z, bool removeRepeats) where T : Curve
        {
            var lines = curves.Select(c => c.GetLine()).ToList();
            var result = new List<T>();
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
                {
                    if (cuts[i + 1] - cuts[i] <= 0.001) continue;
                    var piece = Line.CreateBound(line.GetEndPoint(0) + line.Direction * cuts[i], line.GetEndPoint(0) + line.Direction * cuts[i + 1]);
                    if (removeRepeats && result.Any(r => r.IsEqual(piece))) continue;
                    result.Add((T)(Curve)piece);
                }
            }
            curves = result;
        }

        /// <summary>The curves moved by distance (feet) along the direction.</summary>
        public static List<T> MoveCurves<T>(this List<T> curves, XYZ direction, double distance) where T : Curve =>
            curves.Select(c => (T)c.MoveCurve(direction, distance)).ToList();

        /// <summary>
        /// Joins, in place, the outlines (closed loops, one a group) that overlap or touch into one outline of their
        /// union (see JtCurveBoolean.UnionGroups); collinear sides come out joined.
        /// </summary>
        public static void MergeGroups<T>(ref List<List<T>> groups, double tolerance, StringBuilder message) where T : Curve
        {
            groups = JtCurveBoolean.UnionGroups(groups);
        }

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

        /// <summary>Whether a curve of the one list meets a curve of the other.</summary>
        public static bool IsCrocess(this List<Curve> curves, List<Curve> others) =>
            curves.Any(c => others.Any(o => c.Intersect(o) == SetComparisonResult.Overlap));

        /// <summary>The curve with both ends at the height z.</summary>
        public static Curve UniteZ(this Curve curve, double z) =>
            curve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - curve.GetEndPoint(0).Z)));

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

        /// <summary>Joins, in place, the outlines that overlap or touch into the outline of their union (as the generic form).</summary>
        public static void MergeGroups(ref System.Collections.Generic.List<System.Collections.Generic.List<Curve>> groups, double tolerance = 0.001, System.Text.StringBuilder message = null)
        {
            groups = JtCurveBoolean.UnionGroups(groups);
        }
    

        /// <summary>Copies of the curves moved to height z.</summary>
        public static System.Collections.Generic.List<Curve> UniteZ(this System.Collections.Generic.List<Curve> curves, double z = 0) =>
            curves.ConvertAll(c => c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z))));

        /// <summary>The curve moved along a direction by a distance in mm.</summary>
        public static Curve OffsetCurve(this Curve curve, XYZ direction, double distanceMm) =>
            curve.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * (distanceMm / 304.8)));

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

        /// <summary>The points where two curves meet, as bounded curves.</summary>
        public static List<XYZ> GetInsterPoint(this Curve curve, Curve other) => GetInsterPoint(curve, other, false);

        /// <summary>Whether the list holds a curve equal to this one.</summary>
        public static bool IsContains(this List<Curve> curves, Curve curve) => curves.Any(c => c.IsEqual(curve));

        /// <summary>The part two (line) curves share, or null (JtLine.GetOverlappingCurve, called as JtCurve's).</summary>
        public static Curve GetOverlappingCurve(Curve curve, Curve other) => JtLine.GetOverlappingCurve(curve, other);
        /// <summary>Splits the curves into groups joined end to end (ends within gap).</summary>
        public static List<List<Curve>> CombinationGrouping(this List<Curve> curves, double gap = 0.001) =>
            curves.Select(c => c.GetLine()).ToList().CombinationGrouping(gap).Select(g => g.Cast<Curve>().ToList()).ToList();

        /// <summary>Joins, in place, the outlines that overlap or touch into the outline of their union (as the generic form).</summary>
        public static void MergeGroups(ref List<List<Line>> groups) => MergeGroups(ref groups, 0.001, null);

        /// <summary>A copy of each curve, as the list's type.</summary>
        public static List<T> CopyCurves<T>(this List<T> curves) where T : Curve => curves.Select(c => (T)c.Clone()).ToList();

        /// <summary>The index of the curve in the list (the first equal one), or -1.</summary>
        public static int GetCurveIndex<T>(Curve curve, List<T> curves) where T : Curve => curves.FindIndex(c => c.IsEqual(curve));
    }
}
