// Stand-in for the Revit API (Autodesk.Revit.DB): CurveLoop, plain geometry for running the add-in outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A chain of bound curves, each starting where the previous one ends; closed when the last ends at the first.</summary>
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (Curve curve in curves) loop.Append(curve);
            return loop;
        }

        /// <summary>Adds a curve at the end; it must start where the last curve ends.</summary>
        public void Append(Curve curve)
        {
            if (curve == null) throw new Exceptions.ArgumentNullException(nameof(curve));
            if (!curve.IsBound && !(curve is Arc)) throw new Exceptions.ArgumentException("The curve must be bound.");
            if (_curves.Count > 0 && _curves[_curves.Count - 1].GetEndPoint(1).DistanceTo(curve.GetEndPoint(0)) > Curve.VertexTolerance)
                throw new Exceptions.ArgumentsInconsistentException("This curve will make the loop not contiguous.");
            _curves.Add(curve);
        }

        public int NumberOfCurves() => _curves.Count;

        /// <summary>True unless the last curve ends where the first one starts.</summary>
        public bool IsOpen() =>
            _curves.Count == 0
            || _curves[_curves.Count - 1].GetEndPoint(1).DistanceTo(_curves[0].GetEndPoint(0)) > Curve.VertexTolerance;

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// A loop of lines and arcs moved sideways by <paramref name="offsetDist"/>, each toward
        /// (tangent x <paramref name="normal"/>): with normal +Z a counterclockwise loop grows for a
        /// positive distance and shrinks for a negative one. Neighbouring offset curves are extended
        /// or trimmed to meet at new corners; the free ends of an open loop are just moved.
        /// </summary>
        public static CurveLoop CreateViaOffset(CurveLoop original, double offsetDist, XYZ normal)
        {
            if (original == null) throw new Exceptions.ArgumentNullException(nameof(original));
            if (normal == null) throw new Exceptions.ArgumentNullException(nameof(normal));
            XYZ n = normal.Normalize();
            if (n.IsZeroLength()) throw new Exceptions.ArgumentException("The normal must not be zero length.");
            List<Curve> curves = original._curves;
            int count = curves.Count;
            if (count == 0) throw new Exceptions.ArgumentException("The curve loop is empty.");
            bool closed = !original.IsOpen();

            // New corner i is where new curve i starts and new curve i-1 ends.
            var starts = new XYZ[count];
            var ends = new XYZ[count];
            for (int i = 0; i < count; i++)
            {
                int previous = (i + count - 1) % count;
                XYZ corner = !closed && i == 0
                    ? MovedEnd(curves[0], 0, offsetDist, n)
                    : Corner(curves[previous], curves[i], offsetDist, n);
                starts[i] = corner;
                ends[previous] = corner;
            }
            if (!closed) ends[count - 1] = MovedEnd(curves[count - 1], 1, offsetDist, n);

            var result = new CurveLoop();
            for (int i = 0; i < count; i++)
                result._curves.Add(OffsetPiece(curves[i], starts[i], ends[i], offsetDist, n));
            return result;
        }

        /// <summary>The unit tangent of a line or arc at its start (0) or end (1).</summary>
        private static XYZ Tangent(Curve curve, int end)
        {
            if (curve is Line line) return line.Direction;
            if (curve is Arc arc)
            {
                double t = arc.GetEndParameter(end);
                return (arc.YDirection * Math.Cos(t) - arc.XDirection * Math.Sin(t)).Normalize();
            }
            throw new NotSupportedException("CreateViaOffset supports lines and arcs only.");
        }

        private static XYZ MovedEnd(Curve curve, int end, double distance, XYZ n) =>
            curve.GetEndPoint(end) + Tangent(curve, end).CrossProduct(n).Normalize() * distance;

        /// <summary>The whole offset line or circle, unbound, for finding corners.</summary>
        private static Curve OffsetSupport(Curve curve, double distance, XYZ n)
        {
            if (curve is Line line)
                return Line.CreateUnbound(line.Origin + line.Direction.CrossProduct(n).Normalize() * distance, line.Direction);
            var arc = (Arc)curve;
            return Arc.Create(arc.Center, OffsetRadius(arc, distance, n), 0, 2 * Math.PI, arc.XDirection, arc.YDirection);
        }

        private static double OffsetRadius(Arc arc, double distance, XYZ n)
        {
            double radius = arc.Radius + distance * Math.Sign(arc.Normal.DotProduct(n));
            if (radius < Curve.ShortCurveTolerance)
                throw new Exceptions.InvalidOperationException("The offset distance is too large for an arc of the loop.");
            return radius;
        }

        private static XYZ Corner(Curve before, Curve after, double distance, XYZ n)
        {
            XYZ fromBefore = MovedEnd(before, 1, distance, n);
            XYZ fromAfter = MovedEnd(after, 0, distance, n);
            // Smooth joint: both offsets give the same point.
            if (fromBefore.DistanceTo(fromAfter) <= Curve.VertexTolerance) return fromBefore;

            Curve a = OffsetSupport(before, distance, n), b = OffsetSupport(after, distance, n);
            if (a.Intersect(b, out IntersectionResultArray hits) == SetComparisonResult.Disjoint || hits == null)
                throw new Exceptions.InvalidOperationException("The offset curves of two neighbouring curves do not meet.");
            // Of several meeting points (arcs), the one nearest the original corner.
            XYZ vertex = before.GetEndPoint(1);
            XYZ best = null;
            foreach (IntersectionResult hit in hits)
                if (best == null || hit.XYZPoint.DistanceTo(vertex) < best.DistanceTo(vertex)) best = hit.XYZPoint;
            return best;
        }

        private static Curve OffsetPiece(Curve curve, XYZ start, XYZ end, double distance, XYZ n)
        {
            if (curve is Line line)
            {
                if ((end - start).DotProduct(line.Direction) <= 0)
                    throw new Exceptions.InvalidOperationException("The offset distance is too large: an edge of the loop vanishes.");
                return Line.CreateBound(start, end);
            }
            var arc = (Arc)curve;
            double radius = OffsetRadius(arc, distance, n);
            XYZ c = arc.Center, x = arc.XDirection, y = arc.YDirection;
            double startAngle = Math.Atan2((start - c).DotProduct(y), (start - c).DotProduct(x));
            double endAngle = Math.Atan2((end - c).DotProduct(y), (end - c).DotProduct(x));
            double sweep = endAngle - startAngle;
            while (sweep <= 1e-9) sweep += 2 * Math.PI;
            return Arc.Create(c, radius, startAngle, startAngle + sweep, x, y);
        }
    }
}
