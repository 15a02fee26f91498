using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Clipper2Lib;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>
    /// Areas in plan given as their outlines (closed loops of curves, several loops in one list): their intersection,
    /// union and difference (worked out by Clipper2 on the outlines tessellated to 0.1 mm), as outlines again, at the
    /// height of the first curve.
    /// </summary>
    public static class JtCurveBoolean
    {
        private const double Scale = 304.8 * 10;

        /// <summary>The area both outlines enclose (empty when they do not overlap).</summary>
        public static List<Curve> GetAlienIntersection(this List<Curve> curves, List<Curve> others) => Boolean(curves, others, ClipType.Intersection);

        /// <summary>The area either outline encloses.</summary>
        public static List<Curve> GetAlienUnion(this List<Curve> curves, List<Curve> others) => Boolean(curves, others, ClipType.Union);

        /// <summary>The area the first outlines enclose and the others do not.</summary>
        public static List<Curve> GetAllSubtraction(this List<Curve> curves, List<Curve> others) => Boolean(curves, others, ClipType.Difference);

        /// <summary>Whether the two lists hold the same curves (each of one equal to one of the other, within 0.001 ft).</summary>
        public static bool IsEqual(this List<Curve> curves, List<Curve> others) =>
            curves.Count == others.Count && curves.All(c => others.Any(o => c.IsEqual(o))) && others.All(o => curves.Any(c => o.IsEqual(c)));

        /// <summary>The outlines (one a group) with those that overlap or touch joined into one: the outlines of their union.</summary>
        public static List<List<T>> UnionGroups<T>(List<List<T>> groups) where T : Curve
        {
            var z = groups.SelectMany(g => g).Select(c => c.GetEndPoint(0).Z).DefaultIfEmpty(0).First();
            var subject = new Paths64();
            foreach (var group in groups) subject.AddRange(Paths(group.Cast<Curve>().ToList()));
            return Clipper.Union(subject, FillRule.NonZero).Select(path => Lines(path, z).Select(l => (T)(Curve)l).ToList()).Where(g => g.Count > 0).ToList();
        }

        private static List<Curve> Boolean(List<Curve> subject, List<Curve> clip, ClipType clipType)
        {
            var z = subject.Concat(clip).Select(c => c.GetEndPoint(0).Z).DefaultIfEmpty(0).First();
            var solution = Clipper.BooleanOp(clipType, Paths(subject), Paths(clip), FillRule.NonZero);
            return solution.SelectMany(path => Lines(path, z)).Cast<Curve>().ToList();
        }

        private static List<Line> Lines(Path64 path, double z)
        {
            var result = new List<Line>();
            for (int i = 0; i < path.Count; i++)
            {
                XYZ a = Point(path[i], z), b = Point(path[(i + 1) % path.Count], z);
                if (a.DistanceTo(b) > 1e-4) result.Add(Line.CreateBound(a, b));
            }
            return result;
        }

        private static XYZ Point(Point64 p, double z) => new XYZ(p.X / Scale, p.Y / Scale, z);

        /// <summary>The loops of the curves: each chain that runs on, end to start, until it comes back to its beginning.</summary>
        private static Paths64 Paths(List<Curve> curves)
        {
            var paths = new Paths64();
            var rest = curves.ToList();
            while (rest.Count > 0)
            {
                var loop = new List<Curve> { rest[0] };
                rest.RemoveAt(0);
                while (true)
                {
                    var end = loop.Last().GetEndPoint(1);
                    if (end.DistanceTo(loop[0].GetEndPoint(0)) < 1e-4) break;
                    var i = rest.FindIndex(c => c.GetEndPoint(0).DistanceTo(end) < 1e-4);
                    var reversed = false;
                    if (i < 0) { i = rest.FindIndex(c => c.GetEndPoint(1).DistanceTo(end) < 1e-4); reversed = true; }
                    if (i < 0) break;
                    loop.Add(reversed ? rest[i].CreateReversed() : rest[i]);
                    rest.RemoveAt(i);
                }
                var path = new Path64();
                foreach (var c in loop)
                {
                    var points = c.Tessellate();
                    for (int k = 0; k < points.Count - 1; k++) path.Add(new Point64(Math.Round(points[k].X * Scale), Math.Round(points[k].Y * Scale)));
                }
                if (path.Count < 3) continue;
                // Every loop is taken as enclosing its area, whichever way it runs.
                if (Clipper.Area(path) < 0) path.Reverse();
                paths.Add(path);
            }
            return paths;
        }
    }
}
