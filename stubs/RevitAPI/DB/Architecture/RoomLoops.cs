// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): RoomLoops, plain, for running the add-in outside Revit (how a placed room finds its boundary).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>Finds the loop of bounding lines (walls, room separation lines) that encloses a point in plan.</summary>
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

            // The piece first hit by a ray from the point towards +X bounds the point's face.
            var p = new XYZ(point.X, point.Y, 0);
            int first = -1; double best = double.MaxValue;
            for (int i = 0; i < pieces.Count; i++)
            {
                var (a, b, _) = pieces[i];
                if ((a.Y > p.Y) == (b.Y > p.Y)) continue;
                double x = a.X + (p.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                if (x > p.X && x - p.X < best) { best = x - p.X; first = i; }
            }
            if (first < 0) return null;

            // Walk the face that lies on the left of each directed piece, turning as sharply right as possible.
            Func<XYZ, string> key = q => Math.Round(q.X, 5) + "," + Math.Round(q.Y, 5);
            var start = pieces[first];
            var cross = (start.b - start.a).CrossProduct(p - start.a).Z;
            var cur = cross > 0 ? (from: start.a, to: start.b, id: start.id) : (from: start.b, to: start.a, id: start.id);
            var loop = new List<(XYZ from, XYZ to, ElementId id)>();
            for (int step = 0; step <= 2 * pieces.Count; step++)
            {
                loop.Add(cur);
                var back = Math.Atan2(cur.from.Y - cur.to.Y, cur.from.X - cur.to.X);
                (XYZ from, XYZ to, ElementId id)? next = null; double turn = double.MaxValue;
                foreach (var (a, b, id) in pieces)
                {
                    XYZ other = key(a) == key(cur.to) ? b : key(b) == key(cur.to) ? a : null;
                    if (other == null) continue;
                    var ang = Math.Atan2(other.Y - cur.to.Y, other.X - cur.to.X);
                    var cw = back - ang; while (cw <= Eps) cw += 2 * Math.PI;
                    if (cw < turn) { turn = cw; next = (cur.to, other, id); }
                }
                if (next == null) return null;
                cur = next.Value;
                if (key(cur.from) == key(loop[0].from) && key(cur.to) == key(loop[0].to)) break;
            }
            double area = 0;
            foreach (var s in loop) area += s.from.X * s.to.Y - s.to.X * s.from.Y;
            if (area <= 0) return null;
            return loop.Select(s => new BoundarySegment(Line.CreateBound(new XYZ(s.from.X, s.from.Y, z), new XYZ(s.to.X, s.to.Y, z)), s.id)).ToList();
        }
    }
}
