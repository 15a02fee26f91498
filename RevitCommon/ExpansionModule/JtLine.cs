using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>The angle in degrees (0 to 180) between the two lines' directions.</summary>
        public static double GetAngle(this Line line, Line other) => line.Direction.AngleTo(other.Direction) * 180 / System.Math.PI;

        /// <summary>Whether two lines run the same or the opposite way.</summary>
        public static bool IsParallel(this Line line, Line other) => line.Direction.CrossProduct(other.Direction).GetLength() < 1e-6;

        /// <summary>Whether two lines stand at right angles.</summary>
        public static bool IsVertical(this Line line, Line other) => line.Direction.IsVertical(other.Direction);

        /// <summary>Whether the line runs vertically (along Z).</summary>
        public static bool IsVCurve(this Line line) => line.Direction.CrossProduct(XYZ.BasisZ).GetLength() < 1e-6;

        /// <summary>
        /// Where two lines cross, taken as unbounded unless isBound; null when they are parallel, do
        /// not meet within the tolerance (feet), or (bound) the point lies off either segment.
        /// </summary>
        public static XYZ GetIntersectionPoint(this Line line, Line other, double tolerance, bool isBound)
        {
            if (line.IsParallel(other)) return null;
            XYZ p = line.GetEndPoint(0), u = line.Direction, q = other.GetEndPoint(0), v = other.Direction;
            double uv = u.DotProduct(v), d = 1 - uv * uv;
            var w = p - q;
            double s = (uv * v.DotProduct(w) - u.DotProduct(w)) / d, t = (v.DotProduct(w) - uv * u.DotProduct(w)) / d;
            XYZ a = p + u * s, b = q + v * t;
            if (a.DistanceTo(b) > tolerance + 1e-6) return null;
            if (isBound && (s < -1e-6 || s > line.Length + 1e-6 || t < -1e-6 || t > other.Length + 1e-6)) return null;
            return a;
        }

        /// <summary>Where two lines cross (bounded when isBound), or null.</summary>
        public static XYZ GetInterPoint(this Line line, Line other, bool isBound) => line.GetIntersectionPoint(other, 0, isBound);

        /// <summary>The line with both ends at the height z.</summary>
        public static Line UniteZ(this Line line, double z = 0) => Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));

        /// <summary>The line lengthened by endLength (feet) beyond its end and startLength before its start.</summary>
        public static Line Extend(Line line, double endLength, double startLength) =>
            Line.CreateBound(line.GetEndPoint(0) - line.Direction * startLength, line.GetEndPoint(1) + line.Direction * endLength);

        /// <summary>Turns both lines to start where they meet (as unbounded lines), keeping their far ends; parallel lines are left as they are.</summary>
        public static void UniteInsterLine(ref Line line1, ref Line line2)
        {
            var meet = line1.GetIntersectionPoint(line2, double.MaxValue, false);
            if (meet == null) return;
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
