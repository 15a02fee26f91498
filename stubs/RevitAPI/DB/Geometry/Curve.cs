// Stand-in for the Revit API (Autodesk.Revit.DB): Curve, plain geometry for running the add-in outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A parametric curve: a point at raw parameter t, bound to [start, end] or unbound.
    /// Lines are parameterised by length from their origin, arcs by angle in radians.
    /// </summary>
    public abstract class Curve : GeometryObject
    {
        /// <summary>Revit's shortest allowed curve, 1/256 ft.</summary>
        internal const double ShortCurveTolerance = 1.0 / 256;
        /// <summary>Revit's vertex tolerance (about 0.16 mm): points closer than this are the same point.</summary>
        internal const double VertexTolerance = 0.0005233;
        /// <summary>Below this |sin| two directions are taken as parallel.</summary>
        internal const double AngleTolerance = 1e-9;

        protected double StartParameter;
        protected double EndParameter;
        protected bool Bound;

        public bool IsBound => Bound;

        /// <summary>The reference to this curve when it comes from an element's geometry; null for a curve made in code.</summary>
        public Reference Reference { get; set; }

        /// <summary>True when the curve has end points to give: bound curves, and full circles.</summary>
        internal virtual bool HasEnds => Bound;

        /// <summary>The point at raw parameter <paramref name="t"/>.</summary>
        internal abstract XYZ PointAt(double t);

        /// <summary>The length between two raw parameters.</summary>
        internal abstract double LengthBetween(double t0, double t1);

        public double GetEndParameter(int index)
        {
            RequireEnds(index);
            return index == 0 ? StartParameter : EndParameter;
        }

        public XYZ GetEndPoint(int index)
        {
            RequireEnds(index);
            return PointAt(index == 0 ? StartParameter : EndParameter);
        }

        private void RequireEnds(int index)
        {
            if (index != 0 && index != 1) throw new ArgumentOutOfRangeException(nameof(index), "The index must be 0 or 1.");
            if (!HasEnds) throw new Exceptions.InvalidOperationException("The curve is unbound.");
        }

        /// <summary>The point at <paramref name="parameter"/>: raw, or normalized (0 = start, 1 = end).</summary>
        public XYZ Evaluate(double parameter, bool normalized)
        {
            if (!normalized) return PointAt(parameter);
            if (!HasEnds) throw new Exceptions.InvalidOperationException("A normalized parameter needs a bound curve.");
            return PointAt(StartParameter + parameter * (EndParameter - StartParameter));
        }

        /// <summary>The exact length; infinite for an unbound line.</summary>
        public double Length => HasEnds ? LengthBetween(StartParameter, EndParameter) : double.PositiveInfinity;

        public double ApproximateLength => Length;

        public void MakeBound(double startParameter, double endParameter)
        {
            if (endParameter <= startParameter)
                throw new Exceptions.ArgumentsInconsistentException("The end parameter must be greater than the start parameter.");
            if (LengthBetween(startParameter, endParameter) < ShortCurveTolerance)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            StartParameter = startParameter;
            EndParameter = endParameter;
            Bound = true;
        }

        public virtual void MakeUnbound() => Bound = false;

        /// <summary>A copy of this curve, not tied to any element (its XYZ members are immutable, so they are shared).</summary>
        public Curve Clone()
        {
            var copy = (Curve)MemberwiseClone();
            copy.Reference = null;
            return copy;
        }

        /// <summary>The nearest point of the curve (within its bounds when bound).</summary>
        public abstract IntersectionResult Project(XYZ point);

        public double Distance(XYZ point) => Project(point).Distance;

        /// <summary>Points along the curve, ends included: the two ends of a line, chords for an arc.</summary>
        public abstract IList<XYZ> Tessellate();

        public abstract Curve CreateTransformed(Transform transform);

        public abstract Curve CreateReversed();

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        /// <summary>
        /// Compares with another curve. Disjoint (results null) when they do not meet; Overlap with
        /// the meeting points when they cross or touch, or when collinear/co-circular pieces overlap
        /// in part (the results are then the ends of the shared piece); Subset, Superset or Equal
        /// when one coincides with part of, or all of, the other. Unbound lines are infinite.
        /// </summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            if (curve == null) throw new Exceptions.ArgumentNullException(nameof(curve));
            var hits = new List<Hit>();
            SetComparisonResult result;
            if (this is Line l1 && curve is Line l2) result = LineLine(l1, l2, hits);
            else if (this is Line l && curve is Arc a) result = LineArc(l, a, hits, false);
            else if (this is Arc a2 && curve is Line l3) result = LineArc(l3, a2, hits, true);
            else if (this is Arc a3 && curve is Arc a4) result = ArcArc(a3, a4, hits);
            else throw new NotSupportedException("Intersect supports lines and arcs only.");

            resultArray = null;
            if (result == SetComparisonResult.Disjoint || hits.Count == 0) return result;
            resultArray = new IntersectionResultArray();
            foreach (Hit hit in hits)
                resultArray.Append(new IntersectionResult { XYZPoint = hit.Point, UVPoint = new UV(hit.U, hit.V), Parameter = hit.U });
            return result;
        }

        private struct Hit
        {
            public XYZ Point;
            public double U, V;
        }

        private static void AddHit(List<Hit> hits, XYZ point, double u, double v)
        {
            foreach (Hit h in hits)
                if (h.Point.DistanceTo(point) <= VertexTolerance) return;
            hits.Add(new Hit { Point = point, U = u, V = v });
        }

        // ---- line / line ----

        private static SetComparisonResult LineLine(Line a, Line b, List<Hit> hits)
        {
            XYZ oa = a.Origin, da = a.Direction, ob = b.Origin, db = b.Direction;
            double cross = da.CrossProduct(db).GetLength();
            if (cross <= AngleTolerance)
            {
                // Parallel: collinear or nothing.
                XYZ w = ob - oa;
                if ((w - da * w.DotProduct(da)).GetLength() > VertexTolerance) return SetComparisonResult.Disjoint;
                return Collinear(a, b, hits);
            }
            // Nearly parallel, with one of them lying along the other within tolerance: collinear too.
            if (cross <= 1e-6 && (LiesAlong(b, a) || LiesAlong(a, b))) return Collinear(a, b, hits);

            // Closest points of the two infinite lines.
            XYZ w0 = oa - ob;
            double c = da.DotProduct(db), d = da.DotProduct(w0), e = db.DotProduct(w0);
            double denom = 1 - c * c;
            double s = (c * e - d) / denom, t = (e - c * d) / denom;
            XYZ pa = oa + da * s, pb = ob + db * t;
            if (pa.DistanceTo(pb) > VertexTolerance) return SetComparisonResult.Disjoint;
            if (!a.ContainsParameter(s) || !b.ContainsParameter(t)) return SetComparisonResult.Disjoint;
            AddHit(hits, pa, s, t);
            return SetComparisonResult.Overlap;
        }

        /// <summary>Whether bound <paramref name="piece"/> has both ends on the infinite <paramref name="line"/>, within tolerance.</summary>
        private static bool LiesAlong(Line piece, Line line)
        {
            if (!piece.Bound) return false;
            for (int i = 0; i < 2; i++)
            {
                XYZ w = piece.GetEndPoint(i) - line.Origin;
                if ((w - line.Direction * w.DotProduct(line.Direction)).GetLength() > VertexTolerance) return false;
            }
            return true;
        }

        private static SetComparisonResult Collinear(Line a, Line b, List<Hit> hits)
        {
            double a0 = a.Bound ? a.StartParameter : double.NegativeInfinity;
            double a1 = a.Bound ? a.EndParameter : double.PositiveInfinity;
            double b0 = double.NegativeInfinity, b1 = double.PositiveInfinity;
            if (b.Bound)
            {
                b0 = a.ParameterOf(b.GetEndPoint(0));
                b1 = a.ParameterOf(b.GetEndPoint(1));
                if (b0 > b1) { double tmp = b0; b0 = b1; b1 = tmp; }
            }
            double lo = Math.Max(a0, b0), hi = Math.Min(a1, b1);
            if (hi < lo - VertexTolerance) return SetComparisonResult.Disjoint;
            if (hi - lo <= VertexTolerance)
            {
                // They only touch end to end.
                double s = (lo + hi) / 2;
                XYZ p = a.PointAt(s);
                AddHit(hits, p, s, b.ParameterOf(p));
                return SetComparisonResult.Overlap;
            }
            foreach (double s in new[] { lo, hi })
            {
                if (double.IsInfinity(s)) continue;
                XYZ p = a.PointAt(s);
                AddHit(hits, p, s, b.ParameterOf(p));
            }
            bool aInB = a0 >= b0 - VertexTolerance && a1 <= b1 + VertexTolerance;
            bool bInA = b0 >= a0 - VertexTolerance && b1 <= a1 + VertexTolerance;
            if (aInB && bInA) return SetComparisonResult.Equal;
            if (aInB) return SetComparisonResult.Subset;
            if (bInA) return SetComparisonResult.Superset;
            return SetComparisonResult.Overlap;
        }

        // ---- line / arc ----

        private static SetComparisonResult LineArc(Line line, Arc arc, List<Hit> hits, bool arcFirst)
        {
            foreach (double s in LineCircleParameters(line.Origin, line.Direction, arc))
            {
                if (!line.ContainsParameter(s)) continue;
                XYZ p = line.PointAt(s);
                if (!arc.TryAngleOf(p, out double angle)) continue;
                if (arcFirst) AddHit(hits, p, angle, s);
                else AddHit(hits, p, s, angle);
            }
            return hits.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        /// <summary>Parameters along the infinite line (origin o, unit direction d) where it meets the arc's full circle.</summary>
        private static List<double> LineCircleParameters(XYZ o, XYZ d, Arc arc)
        {
            var result = new List<double>();
            XYZ n = arc.Normal, c = arc.Center;
            double r = arc.Radius;
            double dn = d.DotProduct(n), h = (o - c).DotProduct(n);
            if (Math.Abs(dn) <= AngleTolerance)
            {
                // The line is parallel to the arc's plane: it must lie in it.
                if (Math.Abs(h) > VertexTolerance) return result;
                XYZ w = o - n * h - c;
                double b = w.DotProduct(d);
                double dist = Math.Sqrt(Math.Max(0, w.DotProduct(w) - b * b));
                if (dist > r + VertexTolerance) return result;
                if (Math.Abs(dist - r) <= VertexTolerance) { result.Add(-b); return result; }
                double root = Math.Sqrt(r * r - dist * dist);
                result.Add(-b - root);
                result.Add(-b + root);
                return result;
            }
            // The line crosses the plane at one point, which must be on the circle.
            double s = -h / dn;
            if (Math.Abs((o + d * s).DistanceTo(c) - r) <= VertexTolerance) result.Add(s);
            return result;
        }

        // ---- arc / arc ----

        private static SetComparisonResult ArcArc(Arc a, Arc b, List<Hit> hits)
        {
            XYZ n1 = a.Normal, n2 = b.Normal;
            bool parallelPlanes = n1.CrossProduct(n2).GetLength() <= AngleTolerance;
            if (parallelPlanes)
            {
                if (Math.Abs((b.Center - a.Center).DotProduct(n1)) > VertexTolerance) return SetComparisonResult.Disjoint;
                if (a.Center.DistanceTo(b.Center) <= VertexTolerance && Math.Abs(a.Radius - b.Radius) <= VertexTolerance)
                    return CoCircular(a, b, hits);
                // Two circles in one plane.
                XYZ between = b.Center - a.Center;
                double dist = between.GetLength(), r1 = a.Radius, r2 = b.Radius;
                if (dist < VertexTolerance || dist > r1 + r2 + VertexTolerance || dist < Math.Abs(r1 - r2) - VertexTolerance)
                    return SetComparisonResult.Disjoint;
                XYZ u = between / dist, v = n1.CrossProduct(u);
                double along = (r1 * r1 - r2 * r2 + dist * dist) / (2 * dist);
                double half = Math.Sqrt(Math.Max(0, r1 * r1 - along * along));
                var candidates = new List<XYZ> { a.Center + u * along + v * half };
                if (half > VertexTolerance) candidates.Add(a.Center + u * along - v * half);
                foreach (XYZ p in candidates)
                    if (a.TryAngleOf(p, out double ta) && b.TryAngleOf(p, out double tb)) AddHit(hits, p, ta, tb);
            }
            else
            {
                // The line where the two planes meet, then its points on both circles.
                XYZ dir = n1.CrossProduct(n2).Normalize();
                double h1 = n1.DotProduct(a.Center), h2 = n2.DotProduct(b.Center), cos = n1.DotProduct(n2);
                double det = 1 - cos * cos;
                XYZ o = n1 * ((h1 - h2 * cos) / det) + n2 * ((h2 - h1 * cos) / det);
                foreach (double s in LineCircleParameters(o, dir, a))
                {
                    XYZ p = o + dir * s;
                    if (a.TryAngleOf(p, out double ta) && b.TryAngleOf(p, out double tb)) AddHit(hits, p, ta, tb);
                }
            }
            return hits.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        private static SetComparisonResult CoCircular(Arc a, Arc b, List<Hit> hits)
        {
            bool bInA = a.Covers(b), aInB = b.Covers(a);
            if (aInB && bInA) return SetComparisonResult.Equal;
            // The ends of each arc that lie on the other are the ends of the shared pieces.
            foreach (Arc arc in new[] { a, b })
            {
                if (!arc.HasEnds || arc.IsFullCircle) continue;
                for (int i = 0; i < 2; i++)
                {
                    XYZ p = arc.GetEndPoint(i);
                    if (a.TryAngleOf(p, out double ta) && b.TryAngleOf(p, out double tb)) AddHit(hits, p, ta, tb);
                }
            }
            if (aInB) return SetComparisonResult.Subset;
            if (bInA) return SetComparisonResult.Superset;
            return hits.Count > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }
    }
}
