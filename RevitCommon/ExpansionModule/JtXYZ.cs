using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtXYZ
    {
        /// <summary>The point with its Z replaced.</summary>
        public static XYZ UniteZ(this XYZ point, double z = 0) => new XYZ(point.X, point.Y, z);

        /// <summary>Whether two points coincide within the tolerance (feet).</summary>
        public static bool IsEqual(this XYZ point, XYZ other, double tolerance = 1e-6) => point.DistanceTo(other) <= tolerance;

        /// <summary>The foot of the perpendicular from the point to the line, taken as unbounded.</summary>
        public static XYZ GetProject(this XYZ point, Line line)
        {
            XYZ start = line.GetEndPoint(0), direction = (line.GetEndPoint(1) - start).Normalize();
            return start + direction * (point - start).DotProduct(direction);
        }

        /// <summary>Whether the point lies on the bounded line: strictly between its ends, or also at them when containsEnds.</summary>
        public static bool IsInLine(this XYZ point, Line line, bool containsEnds = false)
        {
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            if (point.IsEqual(a, 1e-6) || point.IsEqual(b, 1e-6)) return containsEnds;
            return System.Math.Abs(point.DistanceTo(a) + point.DistanceTo(b) - a.DistanceTo(b)) < 1e-6;
        }

        /// <summary>The point moved the distance (feet) along the direction.</summary>
        public static XYZ GetExtendPoint(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;
    }
}
