using System.Linq;
using System.Collections.Generic;
using System;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>Whether the two lines run the same or the opposite way.</summary>
        public static bool IsParallel(this Line line1, Line line2) => line1.Direction.CrossProduct(line2.Direction).GetLength() < 1e-6;

        /// <summary>The distance between two parallel lines (from the first line's start to the second's unbounded line).</summary>
        public static double GetDistance(this Line line1, Line line2)
        {
            var p = line1.GetEndPoint(0);
            return p.DistanceTo(p.GetProject(line2));
        }

        /// <summary>Whether the two lines have the same ends (in either order), within tolerance (feet).</summary>
        public static bool IsEqual(this Curve line1, Curve line2, double tolerance)
        {
            XYZ a = line1.GetEndPoint(0), b = line1.GetEndPoint(1), c = line2.GetEndPoint(0), d = line2.GetEndPoint(1);
            return (a.IsEqual(c, tolerance) && b.IsEqual(d, tolerance)) || (a.IsEqual(d, tolerance) && b.IsEqual(c, tolerance));
        }

        /// <summary>The line moved to height z.</summary>
        public static Line UniteZ(this Line line, double z) => Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>Whether the two lines lie on one line: parallel, and the second's start within tolerance (feet) of the first's unbounded line.</summary>
        public static bool IsCollinear(this Line line1, Line line2, double tolerance)
        {
            var p = line2.GetEndPoint(0);
            return line1.IsParallel(line2) && p.DistanceTo(p.GetProject(line1)) <= tolerance;
        }

        /// <summary>Where the two lines cross in plan (taken as unbounded when unbound is true, or allowed to miss their ends by tolerance feet), or null.</summary>
        public static XYZ GetInterPoint(this Line line1, Line line2, bool unbound = false, double? tolerance = null)
        {
            XYZ p = line1.GetEndPoint(0), d = line1.GetEndPoint(1) - p, q = line2.GetEndPoint(0), e = line2.GetEndPoint(1) - q;
            var den = d.X * e.Y - d.Y * e.X;
            if (Math.Abs(den) < 1e-12) return null;
            double t = ((q.X - p.X) * e.Y - (q.Y - p.Y) * e.X) / den, u = ((q.X - p.X) * d.Y - (q.Y - p.Y) * d.X) / den;
            var tol = (tolerance ?? 0) / System.Math.Max(1e-9, d.GetLength()) + 1e-9;
            var tol2 = (tolerance ?? 0) / System.Math.Max(1e-9, e.GetLength()) + 1e-9;
            if (!unbound && (t < -tol || t > 1 + tol || u < -tol2 || u > 1 + tol2)) return null;
            return p + d * t;
        }

        /// <summary>The part two collinear lines share, or null when they do not overlap.</summary>
        public static Line GetOverlappingLine(this Line line1, Line line2)
        {
            if (!line1.IsCollinear(line2, 1e-6)) return null;
            var o = line1.GetEndPoint(0);
            var d = line1.Direction;
            double a0 = 0, a1 = line1.Length;
            double b0 = (line2.GetEndPoint(0) - o).DotProduct(d), b1 = (line2.GetEndPoint(1) - o).DotProduct(d);
            double s = Math.Max(a0, Math.Min(b0, b1)), e = Math.Min(a1, Math.Max(b0, b1));
            return e - s > 1e-6 ? Line.CreateBound(o + d * s, o + d * e) : null;
        }

        /// <summary>The vector that carries this line onto the (parallel) other one: perpendicular to it, of length one.</summary>
        public static XYZ ToLineVector(this Line line, Line other)
        {
            var p = line.GetEndPoint(0);
            return (p.GetProject(other) - p).Normalize();
        }

        /// <summary>The line moved by distance (feet) along the direction.</summary>
        public static Line Move(this Line line, XYZ direction, double distance)
        {
            var v = direction.Normalize() * distance;
            return Line.CreateBound(line.GetEndPoint(0) + v, line.GetEndPoint(1) + v);
        }

        /// <summary>
        /// The line cut at the points that lie on it, in order from its start; pieces shorter than minLength (mm)
        /// are dropped.
        /// </summary>
        public static List<Line> SplitLine(this Line line, List<XYZ> points, double minLength)
        {
            var start = line.GetEndPoint(0);
            var cuts = points.Where(p => p != null && p.IsInLine(line)).OrderBy(p => p.DistanceTo(start)).ToList();
            cuts.Insert(0, start);
            cuts.Add(line.GetEndPoint(1));
            var result = new List<Line>();
            for (int i = 1; i < cuts.Count; i++)
                if (cuts[i].DistanceTo(cuts[i - 1]) >= minLength / 304.8) result.Add(Line.CreateBound(cuts[i - 1], cuts[i]));
            return result;
        }

        /// <summary>The vector perpendicular to the line (in plan) that points into the room.</summary>
        public static XYZ GetVectorByRoom(this Line line, Autodesk.Revit.DB.Architecture.Room room)
        {
            var mid = line.Evaluate(0.5, true);
            var normal = new XYZ(-line.Direction.Y, line.Direction.X, 0).Normalize();
            var probe = mid + normal * (100 / 304.8);
            return room.IsPointInRoom(new XYZ(probe.X, probe.Y, room.Level.Elevation + 1 / 304.8)) ? normal : normal.Negate();
        }

        /// <summary>Makes the line of the path that this line is start at the point (the path's first line).</summary>
        public static void SetLinesByFirst(this Line line, List<Line> lines, XYZ point)
        {
            var i = lines.IndexOf(line);
            if (i >= 0 && point.DistanceTo(line.GetEndPoint(1)) > 1e-6) lines[i] = Line.CreateBound(point, line.GetEndPoint(1));
        }

        /// <summary>Makes the line of the path that this line is end at the point (the path's last line).</summary>
        public static void SetLinesByLast(this Line line, List<Line> lines, XYZ point)
        {
            var i = lines.IndexOf(line);
            if (i >= 0 && point.DistanceTo(line.GetEndPoint(0)) > 1e-6) lines[i] = Line.CreateBound(line.GetEndPoint(0), point);
        }

        /// <summary>Joins, in place, the lines that lie on one line and touch or overlap into one.</summary>
        public static void Merge(ref List<Line> lines)
        {
            var curves = lines.Cast<Curve>().ToList();
            JtCurve.Merge(ref curves, 1e-6);
            lines = curves.Select(c => c.GetLine()).ToList();
        }

        /// <summary>Whether the list holds a line with the same ends.</summary>
        public static bool IsContains(this List<Line> lines, Line line) => lines.Exists(l => l.IsEqual(line, 1e-6));

        /// <summary>
        /// The part of this line that lies beside the other (parallel) line: this line cut to the stretch whose
        /// projection falls on the other; null when they do not face each other.
        /// </summary>
        public static Line GetOverlappingLine2(this Line line, Line other)
        {
            if (!line.IsParallel(other)) return null;
            var o = line.GetEndPoint(0);
            var d = line.Direction;
            double b0 = (other.GetEndPoint(0) - o).DotProduct(d), b1 = (other.GetEndPoint(1) - o).DotProduct(d);
            double s = Math.Max(0, Math.Min(b0, b1)), e = Math.Min(line.Length, Math.Max(b0, b1));
            return e - s > 1e-6 ? Line.CreateBound(o + d * s, o + d * e) : null;
        }

        /// <summary>The line of the list nearest to this one (by the distance of their middles); distance gets that distance.</summary>
        public static Line GetNearLineByLine(this Line line, List<Line> lines, ref double distance)
        {
            Line best = null;
            var mid = line.Evaluate(0.5, true);
            foreach (var l in lines)
            {
                var d = l.Distance(mid);
                if (best == null || d < distance) { best = l; distance = d; }
            }
            return best;
        }

        /// <summary>The line lengthened by length (feet) at its start (end 0), its end (end 1) or both (end 2).</summary>
        public static Line Extend(this Line line, double length, int end)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1), d = line.Direction;
            if (end == 0 || end == 2) a -= d * length;
            if (end == 1 || end == 2) b += d * length;
            return Line.CreateBound(a, b);
        }

        /// <summary>Where the two lines cross in plan (unbounded when unbound is true), at height z; null when they do not.</summary>
        public static XYZ GetIntersectionPoint(this Line line1, Line line2, double z, bool unbound = false)
        {
            var p = line1.UniteZ(z).GetInterPoint(line2.UniteZ(z), unbound);
            return p == null ? null : p.UniteZ(z);
        }

        /// <summary>Whether the two lines cross in plan.</summary>
        public static bool IsIntersect(this Line line1, Line line2) => line1.GetInterPoint(line2) != null;

        /// <summary>The part two collinear lines share (see GetOverlappingLine).</summary>
        public static Line GetOverlappingCurve(this Line line1, Line line2) => line1.GetOverlappingLine(line2);

        /// <summary>The angle in degrees (0 to 180) between the two lines' directions.</summary>
        public static double GetAngle(this Line line, Line other) => line.Direction.AngleTo(other.Direction) * 180 / System.Math.PI;

        /// <summary>Whether two lines stand at right angles.</summary>
        public static bool IsVertical(this Line line, Line other) => line.Direction.IsVertical(other.Direction);

        /// <summary>Whether the line runs vertically (along Z).</summary>
        public static bool IsVCurve(this Line line) => line.Direction.CrossProduct(XYZ.BasisZ).GetLength() < 1e-6;

        /// <summary>Turns both lines to start where they meet (as unbounded lines), keeping their far ends; parallel lines are left as they are.</summary>
        public static void UniteInsterLine(ref Line line1, ref Line line2)
        {
            if (line1.IsParallel(line2)) return;
            XYZ p = line1.GetEndPoint(0), u = line1.Direction, q = line2.GetEndPoint(0), v = line2.Direction;
            double uv = u.DotProduct(v), w1 = u.DotProduct(p - q), w2 = v.DotProduct(p - q);
            var meet = p + u * ((uv * w2 - w1) / (1 - uv * uv));
            line1 = FromPoint(line1, meet);
            line2 = FromPoint(line2, meet);
        }

        private static Line FromPoint(Line line, XYZ point)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            var far = a.DistanceTo(point) > b.DistanceTo(point) ? a : b;
            return far.DistanceTo(point) < 1e-6 ? line : Line.CreateBound(point, far);
        }
    }
}
