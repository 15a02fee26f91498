// Stand-in for the Revit API (Autodesk.Revit.DB): Arc, plain geometry for running the add-in outside Revit.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A circular arc: the point at raw parameter t (an angle in radians) is
    /// Center + Radius * (cos t * XDirection + sin t * YDirection); it runs counterclockwise about
    /// Normal = XDirection x YDirection. A full circle is unbound, but still has its end points.
    /// </summary>
    public class Arc : Curve
    {
        private const double TwoPi = 2 * Math.PI;

        private readonly XYZ _center;
        private readonly double _radius;
        private readonly XYZ _xDirection;
        private readonly XYZ _yDirection;

        private Arc(XYZ center, double radius, XYZ xDirection, XYZ yDirection, double startAngle, double endAngle)
        {
            _center = center;
            _radius = radius;
            _xDirection = xDirection;
            _yDirection = yDirection;
            StartParameter = startAngle;
            if (endAngle - startAngle >= TwoPi - 1e-9)
            {
                EndParameter = startAngle + TwoPi;
                Bound = false;
            }
            else
            {
                EndParameter = endAngle;
                Bound = true;
            }
        }

        /// <summary>The arc from <paramref name="end0"/> to <paramref name="end1"/> through <paramref name="pointInside"/>.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointInside)
        {
            if (end0 == null) throw new Exceptions.ArgumentNullException(nameof(end0));
            if (end1 == null) throw new Exceptions.ArgumentNullException(nameof(end1));
            if (pointInside == null) throw new Exceptions.ArgumentNullException(nameof(pointInside));
            if (end0.DistanceTo(end1) < ShortCurveTolerance || end0.DistanceTo(pointInside) < ShortCurveTolerance
                || end1.DistanceTo(pointInside) < ShortCurveTolerance)
                throw new Exceptions.ArgumentsInconsistentException("The points are too close together to define an arc.");
            XYZ a = end0 - pointInside, b = end1 - pointInside;
            XYZ axb = a.CrossProduct(b);
            double area = axb.DotProduct(axb);
            if (Math.Sqrt(area) <= AngleTolerance * a.GetLength() * b.GetLength())
                throw new Exceptions.ArgumentsInconsistentException("The points are collinear and do not define an arc.");
            // Circumcentre of the three points.
            XYZ center = pointInside + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(axb) / (2 * area);
            // Three points met in counterclockwise order make a counterclockwise triangle.
            XYZ normal = (pointInside - end0).CrossProduct(end1 - end0).Normalize();
            double radius = end0.DistanceTo(center);
            XYZ x = (end0 - center) / radius;
            XYZ y = normal.CrossProduct(x);
            double sweep = x.AngleOnPlaneTo(end1 - center, normal);
            return new Arc(center, radius, x, y, 0, sweep);
        }

        /// <summary>
        /// The arc about <paramref name="center"/> from <paramref name="startAngle"/> to <paramref name="endAngle"/>,
        /// angles measured from <paramref name="xAxis"/> toward <paramref name="yAxis"/>; a range of 2 PI gives a circle.
        /// </summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            if (center == null) throw new Exceptions.ArgumentNullException(nameof(center));
            if (xAxis == null) throw new Exceptions.ArgumentNullException(nameof(xAxis));
            if (yAxis == null) throw new Exceptions.ArgumentNullException(nameof(yAxis));
            if (radius <= 0) throw new ArgumentOutOfRangeException(nameof(radius), "The radius must be positive.");
            if (endAngle <= startAngle) throw new Exceptions.ArgumentsInconsistentException("The end angle must be greater than the start angle.");
            if (radius * (endAngle - startAngle) < ShortCurveTolerance)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            XYZ x = xAxis.Normalize(), y = yAxis.Normalize();
            if (x.IsZeroLength() || y.IsZeroLength() || Math.Abs(x.DotProduct(y)) > 1e-9)
                throw new Exceptions.ArgumentsInconsistentException("The x and y axes must be non-zero and perpendicular.");
            return new Arc(center, radius, x, y, startAngle, endAngle);
        }

        public XYZ Center => _center;
        public double Radius => _radius;
        public XYZ XDirection => _xDirection;
        public XYZ YDirection => _yDirection;
        public XYZ Normal => _xDirection.CrossProduct(_yDirection);

        internal bool IsFullCircle => !Bound;
        internal override bool HasEnds => true;

        public override void MakeUnbound()
        {
            Bound = false;
            EndParameter = StartParameter + TwoPi;
        }

        internal override XYZ PointAt(double t) =>
            _center + (_xDirection * Math.Cos(t) + _yDirection * Math.Sin(t)) * _radius;

        internal override double LengthBetween(double t0, double t1) => _radius * Math.Abs(t1 - t0);

        /// <summary>The angle of <paramref name="point"/> about the centre, in [start, start + 2 PI).</summary>
        private double AngleOf(XYZ point)
        {
            XYZ v = point - _center;
            double angle = Math.Atan2(v.DotProduct(_yDirection), v.DotProduct(_xDirection));
            double offset = (angle - StartParameter) % TwoPi;
            if (offset < 0) offset += TwoPi;
            return StartParameter + offset;
        }

        /// <summary>Whether <paramref name="point"/> lies on the arc (within tolerance); gives its raw parameter.</summary>
        internal bool TryAngleOf(XYZ point, out double angle)
        {
            angle = 0;
            XYZ v = point - _center;
            double h = v.DotProduct(Normal);
            double rho = (v - Normal * h).GetLength();
            if (Math.Sqrt(h * h + (rho - _radius) * (rho - _radius)) > 2 * VertexTolerance) return false;
            angle = AngleOf(point);
            if (IsFullCircle) return true;
            double angularTolerance = 2 * VertexTolerance / _radius;
            if (angle <= EndParameter + angularTolerance) { angle = Math.Min(angle, EndParameter); return true; }
            if (angle >= StartParameter + TwoPi - angularTolerance) { angle = StartParameter; return true; }
            return false;
        }

        /// <summary>Whether <paramref name="other"/>, on the same circle, lies wholly on this arc.</summary>
        internal bool Covers(Arc other)
        {
            if (IsFullCircle) return true;
            if (other.IsFullCircle) return false;
            // The end of the other arc with the lower angle in this arc's sense.
            XYZ first = other.Normal.DotProduct(Normal) > 0 ? other.GetEndPoint(0) : other.GetEndPoint(1);
            if (!TryAngleOf(first, out double angle)) return false;
            return angle + (other.EndParameter - other.StartParameter) <= EndParameter + 2 * VertexTolerance / _radius;
        }

        public override IntersectionResult Project(XYZ point)
        {
            XYZ v = point - _center;
            XYZ inPlane = v - Normal * v.DotProduct(Normal);
            double angle = inPlane.GetLength() <= 1e-12 ? StartParameter : AngleOf(point);
            if (!IsFullCircle && angle > EndParameter)
            {
                // Outside the arc: the nearer end point.
                bool start = PointAt(StartParameter).DistanceTo(point) <= PointAt(EndParameter).DistanceTo(point);
                angle = start ? StartParameter : EndParameter;
            }
            XYZ nearest = PointAt(angle);
            return new IntersectionResult { XYZPoint = nearest, Parameter = angle, Distance = nearest.DistanceTo(point) };
        }

        /// <summary>Points along the arc, both ends included, with chords within 1/256 ft of the arc.</summary>
        public override IList<XYZ> Tessellate()
        {
            const double chordTolerance = 1.0 / 256;
            double sweep = EndParameter - StartParameter;
            double step = _radius <= chordTolerance / 2 ? Math.PI : 2 * Math.Acos(1 - chordTolerance / _radius);
            int count = Math.Max(2, (int)Math.Ceiling(sweep / Math.Min(step, Math.PI / 4)));
            var points = new List<XYZ>(count + 1);
            for (int i = 0; i <= count; i++) points.Add(PointAt(StartParameter + sweep * i / count));
            return points;
        }

        public override Curve CreateTransformed(Transform transform)
        {
            XYZ x = transform.OfVector(_xDirection), y = transform.OfVector(_yDirection);
            return new Arc(transform.OfPoint(_center), _radius * x.GetLength(), x.Normalize(), y.Normalize(), StartParameter, EndParameter);
        }

        /// <summary>The same arc run the other way: the Y axis (and so the normal) is flipped.</summary>
        public override Curve CreateReversed() =>
            new Arc(_center, _radius, _xDirection, -_yDirection, -EndParameter, -StartParameter);
    }
}
