using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity;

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
            JtCurve.SplitCurves(ref lines, 0, false);
            curves.Clear();
            curves.AddRange(lines.Cast<Curve>().Cast<T>());
        }
        /// <summary>Joins the curves of the outline that lie on one line and touch into one line each, in place; returns the list.</summary>
        public static List<Curve> HandleCurves(List<Curve> curves)
        {
            StringBuilder message = null;
            curves?.HandleCurves(ref message);
            return curves;
        }

        /// <summary>
        /// Every rectangle, with sides along the outline's first side and square to it, whose
        /// corners lie on the grid of the outline's corner lines and which lies wholly inside the
        /// outline (at the outline's height).
        /// </summary>
        public static List<RectangleCurves> GetAllPossibilityByCurves(List<Curve> curves)
        {
            var result = new List<RectangleCurves>();
            if (curves == null || curves.Count < 4) return result;
            var z = curves[0].GetEndPoint(0).Z;
            var u = curves[0].GetLine().Direction.UniteZ(0).Normalize();
            var v = XYZ.BasisZ.CrossProduct(u);
            var origin = curves[0].GetEndPoint(0).UniteZ(z);
            var corners = curves.Select(c => c.GetEndPoint(0).UniteZ(z)).ToList();
            var xs = Distinct(corners.Select(p => (p - origin).DotProduct(u)));
            var ys = Distinct(corners.Select(p => (p - origin).DotProduct(v)));
            XYZ At(double x, double y) => origin + u * x + v * y;
            var inside = new bool[xs.Count - 1, ys.Count - 1];
            for (var i = 0; i + 1 < xs.Count; i++)
                for (var j = 0; j + 1 < ys.Count; j++)
                    inside[i, j] = At((xs[i] + xs[i + 1]) / 2, (ys[j] + ys[j + 1]) / 2).IsInPolygon(curves, false);
            for (var i0 = 0; i0 + 1 < xs.Count; i0++)
                for (var i1 = i0 + 1; i1 < xs.Count; i1++)
                    for (var j0 = 0; j0 + 1 < ys.Count; j0++)
                        for (var j1 = j0 + 1; j1 < ys.Count; j1++)
                        {
                            var all = true;
                            for (var i = i0; i < i1 && all; i++)
                                for (var j = j0; j < j1 && all; j++) all = inside[i, j];
                            if (!all) continue;
                            var p = new[] { At(xs[i0], ys[j0]), At(xs[i1], ys[j0]), At(xs[i1], ys[j1]), At(xs[i0], ys[j1]) };
                            result.Add(new RectangleCurves
                            {
                                curves = Enumerable.Range(0, 4).Select(k => (Curve)Line.CreateBound(p[k], p[(k + 1) % 4])).ToList(),
                                area = (xs[i1] - xs[i0]) * (ys[j1] - ys[j0]),
                            });
                        }
            return result;
        }

        /// <summary>The largest of the rectangles, and the others, largest first.</summary>
        public static void GetMaxCurvesAndMatchingCurves(List<RectangleCurves> rectangles, ref RectangleCurves max, ref List<RectangleCurves> others)
        {
            var sorted = rectangles.OrderByDescending(r => r.area).ToList();
            max = sorted.FirstOrDefault();
            others = sorted.Skip(1).ToList();
        }

        /// <summary>Whether one of the lists holds exactly the given curves (in any order).</summary>
        public static bool IsCurvesListFullyContainedCurves(List<List<Curve>> lists, List<Curve> curves) =>
            lists.Any(l => l.Count == curves.Count && curves.All(c => l.Any(x => x.IsEqual(c, 1e-6))));

        private static List<double> Distinct(IEnumerable<double> values)
        {
            var list = new List<double>();
            foreach (var x in values.OrderBy(x => x))
                if (list.Count == 0 || x - list.Last() > 1e-6) list.Add(x);
            return list;
        }

        /// <summary>
        /// The largest rectangle inside the outline and the others, largest first (see
        /// GetAllPossibilityByCurves); false when the outline holds none.
        /// </summary>
        public static bool GetMaxRectangleCurves(List<Curve> curves, ref RectangleCurves max, ref List<RectangleCurves> others)
        {
            GetMaxCurvesAndMatchingCurves(GetAllPossibilityByCurves(curves), ref max, ref others);
            return max != null;
        }
    }
}





