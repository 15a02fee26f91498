using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System.Text;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>The line with both ends moved to the height z.</summary>
        public static Line UniteZ(this Line line, double z = 0) =>
            Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>Whether two lines run in the same or opposite direction.</summary>
        public static bool IsParallel(this Line line, Line other) =>
            line.Direction.CrossProduct(other.Direction).GetLength() < 1e-6;

        /// <summary>Whether two lines are perpendicular.</summary>
        public static bool IsVertical(this Line line, Line other) =>
            Math.Abs(line.Direction.DotProduct(other.Direction)) < 1e-6;

        /// <summary>Whether two lines are parallel and lie on one unbounded line (within the tolerance).</summary>
        public static bool IsCollinear(this Line line, Line other, double tolerance = 0.001) =>
            line.IsParallel(other) && other.GetEndPoint(0).GetProject(line).IsEqual(other.GetEndPoint(0), tolerance);

        /// <summary>
        /// The point where two lines cross, in plan, at the first line's height; null for parallel
        /// lines, or when isUnbound is false and the point is off either segment.
        /// </summary>
        public static XYZ GetInterPoint(this Line line, Line other, bool isUnbound)
        {
            XYZ p = line.GetEndPoint(0), r = line.GetEndPoint(1) - p, q = other.GetEndPoint(0), s = other.GetEndPoint(1) - q;
            double den = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(den) < 1e-9) return null;
            double t = ((q.X - p.X) * s.Y - (q.Y - p.Y) * s.X) / den;
            double u = ((q.X - p.X) * r.Y - (q.Y - p.Y) * r.X) / den;
            const double eps = 1e-6;
            if (!isUnbound && (t < -eps || t > 1 + eps || u < -eps || u > 1 + eps)) return null;
            return p + r * t;
        }

        /// <summary>
        /// Intersects two lines in plan; each is taken as unbounded when its flag is true. Returns
        /// whether they meet, with the point.
        /// </summary>
        public static bool IntersectCurve(this Line line, Line other, out XYZ point, bool lineUnbound, bool otherUnbound)
        {
            point = line.GetInterPoint(other, true);
            if (point == null) return false;
            if (!lineUnbound && !point.IsInLine(line)) { point = null; return false; }
            if (!otherUnbound && !point.UniteZ(other.GetEndPoint(0).Z).IsInLine(other)) { point = null; return false; }
            return true;
        }

        /// <summary>The line lengthened by length (feet) at both ends.</summary>
        public static Line Extend(this Line line, double length)
        {
            XYZ d = line.Direction;
            return Line.CreateBound(line.GetEndPoint(0) - d * length, line.GetEndPoint(1) + d * length);
        }

        /// <summary>The line moved by distance (feet) along the direction.</summary>
        public static Line Move(this Line line, XYZ direction, double distance) =>
            (Line)line.CreateTransformed(Transform.CreateTranslation(direction.Normalize() * distance));

        /// <summary>The stretch two collinear lines share, or null when they do not overlap.</summary>
        public static Line GetOverlappingLine(this Line line, Line other)
        {
            if (!line.IsCollinear(other)) return null;
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            double a0 = 0, a1 = line.Length;
            double b0 = (other.GetEndPoint(0) - o).DotProduct(d), b1 = (other.GetEndPoint(1) - o).DotProduct(d);
            double lo = Math.Max(a0, Math.Min(b0, b1)), hi = Math.Min(a1, Math.Max(b0, b1));
            if (hi - lo < 0.001) return null;
            return Line.CreateBound(o + d * lo, o + d * hi);
        }

        /// <summary>The overlapping stretch of two collinear lines, as the requested curve type.</summary>
        public static T GetOverlappingCurve<T>(this Line line, Line other) where T : Curve => line.GetOverlappingLine(other) as T;

        /// <summary>The parts of the line that the other (collinear) line does not cover.</summary>
        public static List<Line> GetNotOverlappingLine(this Line line, Line other)
        {
            var overlap = line.GetOverlappingLine(other);
            if (overlap == null) return new List<Line> { line };
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            double lo = (overlap.GetEndPoint(0) - o).DotProduct(d), hi = (overlap.GetEndPoint(1) - o).DotProduct(d);
            if (lo > hi) { var t = lo; lo = hi; hi = t; }
            var result = new List<Line>();
            if (lo > 0.001) result.Add(Line.CreateBound(o, o + d * lo));
            if (line.Length - hi > 0.001) result.Add(Line.CreateBound(o + d * hi, line.GetEndPoint(1)));
            return result;
        }

        /// <summary>Whether the list holds a line equal to this one (same ends, either way round).</summary>
        public static bool IsContains(this List<Line> lines, Line line) => lines.Any(l => l.IsEqual(line));

        /// <summary>A new line with the same ends.</summary>
        public static Line Copy(this Line line) => Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1));

        /// <summary>Whether the line runs along X (either way).</summary>
        public static bool IsXOrNegateX(this Line line) => line.Direction.IsAlmostEqualTo(XYZ.BasisX, 1e-6) || line.Direction.IsAlmostEqualTo(XYZ.BasisX.Negate(), 1e-6);

        /// <summary>
        /// For two parallel lines whose extents overlap along their direction (the other one
        /// lengthened by extend feet at each end): the middle of the overlap, on this line. Null
        /// when they are not parallel or do not overlap.
        /// </summary>
        public static XYZ GetParallelLinesPoint(this Line line, Line other, double extend)
        {
            if (!line.IsParallel(other)) return null;
            var start = line.GetEndPoint(0);
            var direction = line.Direction.Normalize();
            double t0 = (other.GetEndPoint(0) - start).DotProduct(direction), t1 = (other.GetEndPoint(1) - start).DotProduct(direction);
            double from = Math.Max(0, Math.Min(t0, t1) - extend), to = Math.Min(line.Length, Math.Max(t0, t1) + extend);
            return to - from > 1e-6 ? start + direction * ((from + to) / 2) : null;
        }

        /// <summary>The distance between two parallel lines (from the other's start to this line taken without ends).</summary>
        public static double GetDistance(this Line line, Line other) => other.GetEndPoint(0).DistanceTo(other.GetEndPoint(0).GetProject(line));

        /// <summary>The line lengthened by length (feet, shortened when negative): at both ends, or at its end (1) or its start (2) only.</summary>
        public static Line Extend(this Line line, double length, int end = 0)
        {
            var d = line.Direction.Normalize();
            var p0 = end == 1 ? line.GetEndPoint(0) : line.GetEndPoint(0) - d * length;
            var p1 = end == 2 ? line.GetEndPoint(1) : line.GetEndPoint(1) + d * length;
            return Line.CreateBound(p0, p1);
        }

        /// <summary>The points where the line meets the lines of the list.</summary>
        public static List<XYZ> GetIntersection(this Line line, List<Line> lines) =>
            lines.Select(l => line.GetIntersectionPoint(l)).Where(p => p != null).ToList();

        /// <summary>
        /// The point where the two lines meet in plan (at this line's height); with extended the
        /// lines are taken without ends. Null when they are parallel or, bound, do not meet
        /// within the tolerance (feet).
        /// </summary>
        public static XYZ GetIntersectionPoint(this Line line, Line other, double tolerance, bool extended= false)
        {
            XYZ p = line.GetEndPoint(0), r = line.Direction.UniteZ(0), q = other.GetEndPoint(0), s = other.Direction.UniteZ(0);
            var cross = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(cross) < 1e-9) return null;
            var t = ((q.X - p.X) * s.Y - (q.Y - p.Y) * s.X) / cross;
            var point = new XYZ(p.X + r.X * t, p.Y + r.Y * t, p.Z);
            if (extended) return point;
            return line.UniteZ(p.Z).Distance(point) <= tolerance + 1e-9 && other.UniteZ(p.Z).Distance(point) <= tolerance + 1e-9 ? point : null;
        }

        /// <summary>The middle of a rectangle given by its sides (the middle of their end points).</summary>
        public static XYZ GetRECCenterPoint(this List<Line> lines)
        {
            var points = lines.SelectMany(l => new[] { l.GetEndPoint(0), l.GetEndPoint(1) }).ToList();
            return new XYZ(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
        }

        /// <summary>
        /// Brings two lines that cross (or would, lengthened) to their corner: each keeps its end
        /// farther from the corner and now ends at it. Parallel lines (a line and itself, or two
        /// in a row) have no crossing: then the corner is the first end they share (this line's
        /// start before its end), and each line is turned to end at it. The corner, or null when
        /// they are parallel and share no end.
        /// </summary>
        public static XYZ UniteInsterLine(ref Line line, ref Line other)
        {
            var corner = line.GetIntersectionPoint(other, 0, true) ?? SharedEnd(line, other);
            if (corner == null) return null;
            line = Line.CreateBound(FarEnd(line, corner), corner);
            other = Line.CreateBound(FarEnd(other, corner), corner);
            return corner;
        }

        private static XYZ SharedEnd(Line line, Line other)
        {
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                    if (line.GetEndPoint(i).IsAlmostEqualTo(other.GetEndPoint(j))) return line.GetEndPoint(i);
            return null;
        }

        private static XYZ FarEnd(Line line, XYZ point) =>
            line.GetEndPoint(0).DistanceTo(point) >= line.GetEndPoint(1).DistanceTo(point) ? line.GetEndPoint(0) : line.GetEndPoint(1);

        /// <summary>The lines of the one list that meet a line of the other.</summary>
        public static List<Line> GetIntersection(this List<Line> lines, List<Line> others) => lines.Where(l => l.GetIntersection(others).Count > 0).ToList();


        /// <summary>The vector that carries this line onto the (parallel) other one: perpendicular to it, of length one.</summary>
        public static XYZ ToLineVector(this Line line, Line other)
        {
            var p = line.GetEndPoint(0);
            return (p.GetProject(other) - p).Normalize();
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
            if (best == null) distance = double.MaxValue;
            return best;
        }

        /// <summary>Whether the two lines cross in plan.</summary>
        public static bool IsIntersect(this Line line1, Line line2) => line1.GetInterPoint(line2) != null;

        /// <summary>The part two collinear lines share (see GetOverlappingLine).</summary>
        public static Line GetOverlappingCurve(this Line line1, Line line2) => line1.GetOverlappingLine(line2);

    

        /// <summary>Turns the line about the vertical through the point by the angle (radians), counter-clockwise unless clockwise.</summary>
        public static Line Rote(this Line line, XYZ point, double angle, bool clockwise) =>
            (Line)line.CreateTransformed(Transform.CreateRotationAtPoint(XYZ.BasisZ, clockwise ? -angle : angle, point));

        private static Line Meet(Line line, XYZ p)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            p = new XYZ(p.X, p.Y, a.Z);
            return a.DistanceTo(p) < b.DistanceTo(p) ? Line.CreateBound(p, b) : Line.CreateBound(a, p);
        }

        /// <summary>Whether a line of the first list crosses a line of the second.</summary>
        public static bool IsIntersetLines(this System.Collections.Generic.List<Line> lines, System.Collections.Generic.List<Line> others) =>
            lines.Exists(l => others.Exists(o => l.GetInterPoint(o) != null));
    

        /// <summary>Copies of the lines moved to height z.</summary>
        public static System.Collections.Generic.List<Line> UniteZ(this System.Collections.Generic.List<Line> lines, double z = 0) => lines.ConvertAll(l => l.UniteZ(z));
    

        /// <summary>Whether the two curves run parallel (either way round).</summary>
        public static bool IsParallel_kz(this Curve curve, Curve other, bool eitherWay = true) =>
            JtCurve.GetLine(curve).IsParallel(JtCurve.GetLine(other));

        /// <summary>The stretch the line shares with the (collinear) curve, or null.</summary>
        public static Line GetOverlappingCurve(this Line line, Curve curve) => line.GetOverlappingLine(JtCurve.GetLine(curve));

        /// <summary>The parts of the line the (collinear) curve does not cover.</summary>
        public static System.Collections.Generic.List<Line> GetNotOverlappingLine(this Line line, Curve curve)
        {
            System.Text.StringBuilder message = null;
            var parts = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetNointersectLines(line, JtCurve.GetLine(curve), ref message);
            return message.Length > 0 ? new System.Collections.Generic.List<Line> { line } : parts.ConvertAll(c => (Line)c);
        }


        private static bool Touch(Line a, Line b)
        {
            foreach (var p in new[] { a.GetEndPoint(0), a.GetEndPoint(1) })
                foreach (var q in new[] { b.GetEndPoint(0), b.GetEndPoint(1) })
                    if (p.IsAlmostEqualTo(q, 1e-4)) return true;
            return false;
        }
        /// <summary>The angle between two lines' directions, in degrees (0 to 180).</summary>
        public static double GetAngle(this Line line1, Line line2) => line1.Direction.AngleTo(line2.Direction) * 180 / Math.PI;

        /// <summary>
        /// The angle from one line to another in degrees, measured in the plane of the view (its
        /// ViewDirection as the normal; the XY plane without a view); with isSigned, clockwise turns are negative.
        /// </summary>
        public static double GetAngle(this Line line1, Line line2, bool isSigned, View view = null)
        {
            var normal = view?.ViewDirection ?? XYZ.BasisZ;
            var angle = line1.Direction.AngleOnPlaneTo(line2.Direction, normal) * 180 / Math.PI;
            if (isSigned && angle > 180) angle -= 360;
            return angle;
        }


        public static Line UniteX(this Line line, double x = 0) => Line.CreateBound(line.GetEndPoint(0).UniteX(x), line.GetEndPoint(1).UniteX(x));
        public static Line UniteY(this Line line, double y = 0) => Line.CreateBound(line.GetEndPoint(0).UniteY(y), line.GetEndPoint(1).UniteY(y));


        /// <summary>
        /// Where the two lines cross in plan (at the first line's start height, or at z); null when they do not.
        /// For lines in one plane this is the point where they meet.
        /// </summary>
        public static XYZ GetIntersectionPoint(this Line line1, Line line2, double z = double.NaN)
        {
            var p = GetInterPoint(line1.UniteZ(0), line2.UniteZ(0), false);
            if (p == null) return null;
            return p.UniteZ(double.IsNaN(z) ? line1.GetEndPoint(0).Z : z);
        }



        /// <summary>Whether the line runs vertically (along Z).</summary>
        public static bool IsVCurve(this Line line) => line.Direction.CrossProduct(XYZ.BasisZ).GetLength() < 1e-6;

        private static Line FromPoint(Line line, XYZ point)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            var far = a.DistanceTo(point) > b.DistanceTo(point) ? a : b;
            return far.DistanceTo(point) < 1e-6 ? line : Line.CreateBound(point, far);
        }

        /// <summary>The angle between the two lines' directions, in degrees (0 to 180; 0 to 90 when acute).</summary>
        public static double GetAngle(Line line1, Line line2, bool acute = false)
        {
            var a = line1.Direction.AngleTo(line2.Direction) * 180 / System.Math.PI;
            return acute && a > 90 ? 180 - a : a;
        }

        /// <summary>
        /// The pieces of the line that the other (collinear) line does not cover (GetNotOverlappingLine);
        /// when they do not overlap the message says so.
        /// </summary>
        public static List<Line> GetNointersectLines(this Line line, Line other, ref StringBuilder message)
        {
            if (line.GetOverlappingLine(other) == null) (message = message ?? new StringBuilder()).AppendLine("线不重叠");
            return line.GetNotOverlappingLine(other);
        }

        /// <summary>The overlapping stretch of two collinear curves (as lines), or null.</summary>
        public static Curve GetOverlappingCurve(this Curve curve, Curve other) => curve.GetLine().GetOverlappingLine(other.GetLine());

        /// <summary>
        /// The outer ends of two collinear lines that touch or overlap (within the tolerance), first
        /// along this line's direction; of two lines that leave from one shared end, their other ends;
        /// none when they do neither.
        /// </summary>
        public static List<XYZ> GetDiffPoints(this Line line, Line other, double tolerance)
        {
            // Two lines that are not collinear but leave from one shared end: their other ends (this line's first).
            var own = new[] { line.GetEndPoint(0), line.GetEndPoint(1) };
            var others = new[] { other.GetEndPoint(0), other.GetEndPoint(1) };
            if (!line.IsCollinear(other, tolerance) && own.Any(p => others.Any(q => q.IsAlmostEqualTo(p, tolerance))))
                return own.Where(p => !others.Any(q => q.IsAlmostEqualTo(p, tolerance))).Concat(others.Where(q => !own.Any(p => p.IsAlmostEqualTo(q, tolerance)))).ToList();
            if (!line.IsCollinear(other, tolerance) || line.GetParallelLinesPoint(other, tolerance) == null) return new List<XYZ>();
            XYZ o = line.GetEndPoint(0), d = line.Direction;
            var ends = new[] { line.GetEndPoint(0), line.GetEndPoint(1), other.GetEndPoint(0), other.GetEndPoint(1) }.OrderBy(p => (p - o).DotProduct(d)).ToList();
            return new List<XYZ> { ends.First(), ends.Last() };
        }

        /// <summary>The two collinear lines that touch or overlap joined into one, or null.</summary>
        public static Line MergeLine(this Line line, Line other, double tolerance)
        {
            var ends = line.GetDiffPoints(other, tolerance);
            return ends.Count == 2 ? Line.CreateBound(ends[0], ends[1]) : null;
        }

        /// <summary>Joins, in place, the lines that continue one another within the gap.</summary>
        public static void Merge(ref List<Line> lines, double gap = 0) => JtCurve.Merge(ref lines, gap);

        /// <summary>The point where the two bounded lines cross, or null.</summary>
        public static XYZ GetInterPoint(this Line line, Line other) => line.GetInterPoint(other, false);

        /// <summary>
        /// Where two lines cross: on the lines extended when isExtend, else on the lines themselves.
        /// With a view, both lines are first flattened onto the view's plane (through the first
        /// line's start). Null when they do not cross.
        /// </summary>
        public static XYZ GetInterPoint(this Line line1, Line line2, bool isExtend, View view)
        {
            Line a = line1, b = line2;
            if (view != null)
            {
                var n = view.ViewDirection.Normalize();
                var o = line1.GetEndPoint(0);
                Func<XYZ, XYZ> flat = p => p - n * (p - o).DotProduct(n);
                a = Line.CreateBound(flat(line1.GetEndPoint(0)), flat(line1.GetEndPoint(1)));
                b = Line.CreateBound(flat(line2.GetEndPoint(0)), flat(line2.GetEndPoint(1)));
            }
            if (isExtend)
            {
                a = Line.CreateUnbound(a.GetEndPoint(0), a.Direction);
                b = Line.CreateUnbound(b.GetEndPoint(0), b.Direction);
            }
            if (a.Intersect(b, out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null || results.Size == 0) return null;
            return results[0].XYZPoint;
        }

        /// <summary>GetDiffPoints at a tolerance of 0.001 ft.</summary>
        public static List<XYZ> GetDiffPoints(this Line line, Line other) => line.GetDiffPoints(other, 0.001);

        /// <summary>Brings the lines to height z and cuts each where another crosses or ends on it, in place.</summary>
        public static void SplitLines(ref List<Line> lines, double z)
        {
            var flat = lines.Select(l => Line.CreateBound(new XYZ(l.GetEndPoint(0).X, l.GetEndPoint(0).Y, z), new XYZ(l.GetEndPoint(1).X, l.GetEndPoint(1).Y, z))).ToList();
            var result = new List<Line>();
            foreach (var line in flat)
            {
                var points = new List<XYZ>();
                foreach (var other in flat)
                {
                    if (ReferenceEquals(other, line)) continue;
                    var p = line.GetInterPoint(other);
                    if (p != null) points.Add(p);
                    points.Add(other.GetEndPoint(0));
                    points.Add(other.GetEndPoint(1));
                }
                result.AddRange(line.SplitLine(points, 1));
            }
            lines = result;
        }

        /// <summary>Brings the lines to height z, drops repeats and joins the collinear ones that touch or overlap, in place.</summary>
        public static void MergeRepairConnectLines(ref List<Line> lines, double z)
        {
            var flat = new List<Line>();
            foreach (var l in lines)
            {
                var line = Line.CreateBound(new XYZ(l.GetEndPoint(0).X, l.GetEndPoint(0).Y, z), new XYZ(l.GetEndPoint(1).X, l.GetEndPoint(1).Y, z));
                if (!flat.IsContains(line)) flat.Add(line);
            }
            JtCurve.Merge(ref flat, 0.001);
            lines = flat;
        }

        /// <summary>The line mirrored about the (unbounded) axis line, in the plane.</summary>
        public static Line Mirror(Line line, Line axis)
        {
            XYZ o = axis.GetEndPoint(0), d = (axis.GetEndPoint(1) - o).Normalize();
            Func<XYZ, XYZ> m = p =>
            {
                double vx = p.X - o.X, vy = p.Y - o.Y, f = vx * d.X + vy * d.Y;
                return new XYZ(o.X + 2 * f * d.X - vx, o.Y + 2 * f * d.Y - vy, p.Z);
            };
            return Line.CreateBound(m(line.GetEndPoint(0)), m(line.GetEndPoint(1)));
        }

        /// <summary>The point where the line meets a curve (null when they do not meet).</summary>
        public static XYZ GetIntersectionPoint(this Line line, Curve curve)
        {
            if (curve is Line other) return line.GetIntersectionPoint(other);
            return line.GetInsterPoint(curve, false).FirstOrDefault();
        }

        /// <summary>Whether the two lists hold the same lines (each line of one equals a line of the other).</summary>
        public static bool IsEqual(this List<Line> lines, List<Line> others) =>
            lines.Count == others.Count && lines.All(l => others.IsContains(l)) && others.All(l => lines.IsContains(l));
        /// <summary>
        /// The lines of the set of that connect type (FrameworkModule.JtRevit.ConnectType), each with its free ends: the
        /// ends that touch no other line of the set (within 1 mm). 递增: lines with one free end; 递减: both ends free.
        /// </summary>
        public static Dictionary<Line, List<XYZ>> GetTypeLines(this List<Line> lines, string connectType)
        {
            var wanted = connectType == FrameworkModule.JtRevit.ConnectType.递减 ? 2 : 1;
            var tolerance = 1 / 304.8;
            var result = new Dictionary<Line, List<XYZ>>();
            foreach (var line in lines)
            {
                var free = new[] { line.GetEndPoint(0), line.GetEndPoint(1) }
                    .Where(p => !lines.Any(o => !ReferenceEquals(o, line) && o.Distance(p) <= tolerance)).ToList();
                if (free.Count == wanted) result.Add(line, free);
            }
            return result;
        }

        /// <summary>
        /// The lines grouped into their joined outlines (CombinationLine): gradualChangeLines the outline spanning the
        /// largest box (the outer one), allCollinearLines the other outlines (the holes inside it), each a group.
        /// </summary>
        public static void GetTypeLinesByGroup(this List<Line> lines, Document document, ViewPlan viewPlan, out List<Line> gradualChangeLines, out List<List<Line>> allCollinearLines)
        {
            // The outer outline spans the largest box.
            double Span(List<Line> g)
            {
                var p = g.SelectMany(l => new[] { l.GetEndPoint(0), l.GetEndPoint(1) }).ToList();
                return (p.Max(q => q.X) - p.Min(q => q.X)) * (p.Max(q => q.Y) - p.Min(q => q.Y));
            }
            var all = lines.CombinationLine().OrderByDescending(Span).ToList();
            gradualChangeLines = all.FirstOrDefault() ?? new List<Line>();
            allCollinearLines = all.Skip(1).ToList();
        }

        /// <summary>The lines in groups of lines joined end to end (each group one chain or outline).</summary>
        public static List<List<Line>> CombinationLine(List<Line> lines) => JtCurve.CombinationLine(lines);

        /// <summary>UniteInsterLine(ref line, ref other), called on a line: brings the two lines to their corner.</summary>
        public static XYZ UniteInsterLine(this Line self, ref Line line, ref Line other) => UniteInsterLine(ref line, ref other);

        /// <summary>A copy of each line.</summary>
        public static List<Line> CopyLines(this List<Line> lines) => lines.Select(l => l.Copy()).ToList();

        /// <summary>
        /// The narrowest clear width (feet) of the outline the lines make: the least distance between two parallel
        /// lines, not on one line, that face each other (their projections overlap).
        /// </summary>
        public static double GetMinClearWidth(this List<Line> lines)
        {
            var min = double.MaxValue;
            for (int i = 0; i < lines.Count; i++)
                for (int j = i + 1; j < lines.Count; j++)
                {
                    Line a = lines[i], b = lines[j];
                    if (!a.IsParallel(b) || a.IsCollinear(b)) continue;
                    var d = a.Direction.Normalize();
                    double b0 = (b.GetEndPoint(0) - a.GetEndPoint(0)).DotProduct(d), b1 = (b.GetEndPoint(1) - a.GetEndPoint(0)).DotProduct(d);
                    if (Math.Min(a.Length, Math.Max(b0, b1)) - Math.Max(0, Math.Min(b0, b1)) <= 1e-6) continue;
                    min = Math.Min(min, a.GetDistance(b));
                }
            return min;
        }

        /// <summary>
        /// The narrowest clear width (feet) of the outline, as the one-argument form, but never more than max (feet), and
        /// max when no two sides face each other; withCollinear also measures sides that lie on one line (as 0 apart).
        /// </summary>
        public static double GetMinClearWidth(List<Line> lines, double max, bool withCollinear)
        {
            if (withCollinear && lines.Any(a => lines.Any(b => !ReferenceEquals(a, b) && a.IsCollinear(b)))) return 0;
            var width = lines.GetMinClearWidth();
            return width == 0 ? max : Math.Min(width, max);
        }
    }
}
