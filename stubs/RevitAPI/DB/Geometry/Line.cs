// Stand-in for the Revit API (Autodesk.Revit.DB): Line, plain geometry for running the add-in outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A straight line: the point at raw parameter t is Origin + t * Direction. A bound line made by
    /// CreateBound has its origin at the start point and runs from 0 to its length.
    /// </summary>
    public class Line : Curve
    {
        private readonly XYZ _origin;
        private readonly XYZ _direction;

        private Line(XYZ origin, XYZ direction)
        {
            _origin = origin;
            _direction = direction;
        }

        /// <summary>The line from <paramref name="endpoint1"/> to <paramref name="endpoint2"/>.</summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null) throw new Exceptions.ArgumentNullException(nameof(endpoint1));
            if (endpoint2 == null) throw new Exceptions.ArgumentNullException(nameof(endpoint2));
            double length = endpoint1.DistanceTo(endpoint2);
            if (length < ShortCurveTolerance)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (identical points).");
            return new Line(endpoint1, (endpoint2 - endpoint1) / length)
            {
                StartParameter = 0,
                EndParameter = length,
                Bound = true,
            };
        }

        /// <summary>The infinite line through <paramref name="origin"/> along <paramref name="direction"/>.</summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            if (origin == null) throw new Exceptions.ArgumentNullException(nameof(origin));
            if (direction == null) throw new Exceptions.ArgumentNullException(nameof(direction));
            if (direction.IsZeroLength()) throw new Exceptions.ArgumentException("The direction must not be zero length.");
            return new Line(origin, direction.Normalize());
        }

        /// <summary>The unit direction of the line.</summary>
        public XYZ Direction => _direction;

        /// <summary>The origin: the start point for a line made by CreateBound.</summary>
        public XYZ Origin => _origin;

        internal override XYZ PointAt(double t) => _origin + _direction * t;

        internal override double LengthBetween(double t0, double t1) => Math.Abs(t1 - t0);

        /// <summary>The raw parameter of the foot of <paramref name="point"/> on the infinite line.</summary>
        internal double ParameterOf(XYZ point) => (point - _origin).DotProduct(_direction);

        /// <summary>Whether raw parameter <paramref name="t"/> lies on the line, within the vertex tolerance of its ends.</summary>
        internal bool ContainsParameter(double t) =>
            !Bound || (t >= StartParameter - VertexTolerance && t <= EndParameter + VertexTolerance);

        public override IntersectionResult Project(XYZ point)
        {
            double t = ParameterOf(point);
            if (Bound) t = Math.Max(StartParameter, Math.Min(EndParameter, t));
            XYZ foot = PointAt(t);
            return new IntersectionResult { XYZPoint = foot, Parameter = t, Distance = foot.DistanceTo(point) };
        }

        public override IList<XYZ> Tessellate()
        {
            if (!Bound) throw new Exceptions.InvalidOperationException("The curve is unbound.");
            return new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
        }

        public override Curve CreateTransformed(Transform transform)
        {
            if (Bound) return CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)));
            return CreateUnbound(transform.OfPoint(_origin), transform.OfVector(_direction));
        }

        public override Curve CreateReversed()
        {
            if (!Bound) return CreateUnbound(_origin, -_direction);
            return CreateBound(GetEndPoint(1), GetEndPoint(0));
        }
    }
}
