// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): RoomLoops, plain, for running the add-in outside Revit (how a placed room finds its boundary).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>
    /// Finds the loop of bounding lines (walls, room separation lines) that encloses a point in plan, past the islands
    /// (loops standing free inside it) that lie between the point and that loop; the islands are not given as holes.
    /// </summary>
    internal static class RoomLoops
    {
        private const double Eps = 1e-6;

        public static List<BoundarySegment> Enclosing(List<(Curve curve, ElementId id)> edges, XYZ point, double z)
        {
            // Flatten to segments, then split every segment where another one crosses or touches it.
            var segs = new List<(XYZ a, XYZ b, ElementId id)>();
            foreach (var (curve, id) in edges)
            {
                var pts = curve.Tessellate().Select(p => new XYZ(p.X, p.Y, 0)).ToList();
                for (int i = 0; i < pts.Count - 1; i++) if (pts[i].DistanceTo(pts[i + 1]) > Eps) segs.Add((pts[i], pts[i + 1], id));
            }
            var pieces = new List<(XYZ a, XYZ b, ElementId id)>();
            foreach (var s in segs)
            {
                var d = s.b - s.a;
                var ts = new List<double> { 0, 1 };
                foreach (var o in segs)
                {
                    if (ReferenceEquals(o.a, s.a) && ReferenceEquals(o.b, s.b)) continue;
                    var e = o.b - o.a;
                    double den = d.X * e.Y - d.Y * e.X;
                    if (Math.Abs(den) < 1e-12) continue;
                    double t = ((o.a.X - s.a.X) * e.Y - (o.a.Y - s.a.Y) * e.X) / den;
                    double u = ((o.a.X - s.a.X) * d.Y - (o.a.Y - s.a.Y) * d.X) / den;
                    if (t > Eps && t < 1 - Eps && u > -Eps && u < 1 + Eps) ts.Add(t);
                }
                ts.Sort();
                for (int i = 0; i < ts.Count - 1; i++)
                    if ((ts[i + 1] - ts[i]) * d.GetLength() > Eps) pieces.Add((s.a + d * ts[i], s.a + d * ts[i + 1], s.id));
            }
            if (pieces.Count == 0) return null;

            // The piece first hit by a ray from the point towards +X bounds the point's face. When that face is
            // walked clockwise, the piece belongs to an island (a loop standing free inside the face), and the ray
            // goes on past it (its loop and what lies inside).
            var p = new XYZ(point.X, point.Y, 0);
            var skip = new HashSet<int>();
            List<(XYZ from, XYZ to, ElementId id)> outer = null;
            while (outer == null)
            {
                int first = -1; double best = double.MaxValue;
                for (int i = 0; i < pieces.Count; i++)
                {
                    if (skip.Contains(i)) continue;
                    var (a, b, _) = pieces[i];
                    if ((a.Y > p.Y) == (b.Y > p.Y)) continue;
                    double x = a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    if (x > p.X && x - p.X < best) { best = x - p.X; first = i; }
                }
                if (first < 0) return null;
                var start = pieces[first];
                var cross = (start.b - start.a).CrossProduct(p - start.a).Z;
                var loop = Walk(pieces, cross > 0 ? (start.a, start.b, start.id) : (start.b, start.a, start.id), out var used);
                if (loop == null) return null;
                var area = Area(loop);
                if (area > 0) outer = loop;
                else if (area < -Eps) Skip(pieces, loop, used, skip);
                else return null;
            }

            return outer.Select(s => new BoundarySegment(Line.CreateBound(new XYZ(s.from.X, s.from.Y, z), new XYZ(s.to.X, s.to.Y, z)), s.id)).ToList();
        }

        private static string Key(XYZ q) => Math.Round(q.X, 5) + "," + Math.Round(q.Y, 5);

        private static bool Same((XYZ from, XYZ to, ElementId id) s, (XYZ a, XYZ b, ElementId id) piece) =>
            Key(s.from) == Key(piece.a) && Key(s.to) == Key(piece.b) || Key(s.from) == Key(piece.b) && Key(s.to) == Key(piece.a);

        /// <summary>Walks the face that lies on the left of each directed piece, turning as sharply right as possible; null when it does not close.</summary>
        private static List<(XYZ from, XYZ to, ElementId id)> Walk(List<(XYZ a, XYZ b, ElementId id)> pieces, (XYZ from, XYZ to, ElementId id) cur, out HashSet<int> used)
        {
            used = new HashSet<int>();
            var loop = new List<(XYZ from, XYZ to, ElementId id)>();
            for (int step = 0; step <= 2 * pieces.Count; step++)
            {
                loop.Add(cur);
                var back = Math.Atan2(cur.from.Y - cur.to.Y, cur.from.X - cur.to.X);
                (XYZ from, XYZ to, ElementId id)? next = null; double turn = double.MaxValue; int nextIndex = -1;
                for (int i = 0; i < pieces.Count; i++)
                {
                    var (a, b, id) = pieces[i];
                    XYZ other = Key(a) == Key(cur.to) ? b : Key(b) == Key(cur.to) ? a : null;
                    if (other == null) continue;
                    var ang = Math.Atan2(other.Y - cur.to.Y, other.X - cur.to.X);
                    var cw = back - ang; while (cw <= Eps) cw += 2 * Math.PI;
                    if (cw < turn) { turn = cw; next = (cur.to, other, id); nextIndex = i; }
                }
                if (next == null) return null;
                used.Add(nextIndex);
                cur = next.Value;
                if (Key(cur.from) == Key(loop[0].from) && Key(cur.to) == Key(loop[0].to)) return loop;
            }
            return loop;
        }

        private static double Area(List<(XYZ from, XYZ to, ElementId id)> loop)
        {
            double area = 0;
            foreach (var s in loop) area += s.from.X * s.to.Y - s.to.X * s.from.Y;
            return area;
        }

        /// <summary>Whether the point lies inside the loop (even-odd rule).</summary>
        private static bool Inside(XYZ p, List<(XYZ from, XYZ to, ElementId id)> loop)
        {
            bool inside = false;
            foreach (var (a, b, _) in loop)
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
            return inside;
        }

        /// <summary>Leaves out the pieces of an island: those of its loop and those inside it.</summary>
        private static void Skip(List<(XYZ a, XYZ b, ElementId id)> pieces, List<(XYZ from, XYZ to, ElementId id)> loop, HashSet<int> used, HashSet<int> skip)
        {
            skip.UnionWith(used);
            for (int i = 0; i < pieces.Count; i++)
                if (loop.Any(s => Same(s, pieces[i])) || Inside((pieces[i].a + pieces[i].b) / 2, loop)) skip.Add(i);
        }
    }
}
