using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>Whether the two lines run the same or the opposite way.</summary>
        public static bool IsParallel(Line line1, Line line2) => line1.Direction.CrossProduct(line2.Direction).GetLength() < 1e-6;

        /// <summary>The distance between two parallel lines (from the first line's start to the second's unbounded line).</summary>
        public static double GetDistance(Line line1, Line line2)
        {
            var p = line1.GetEndPoint(0);
            return p.DistanceTo(p.GetProject(line2));
        }

        /// <summary>Whether the two lines have the same ends (in either order), within tolerance (feet).</summary>
        public static bool IsEqual(this Line line1, Line line2, double tolerance)
        {
            XYZ a = line1.GetEndPoint(0), b = line1.GetEndPoint(1), c = line2.GetEndPoint(0), d = line2.GetEndPoint(1);
            return (a.IsEqual(c, tolerance) && b.IsEqual(d, tolerance)) || (a.IsEqual(d, tolerance) && b.IsEqual(c, tolerance));
        }

        /// <summary>The line moved to height z.</summary>
        public static Line UniteZ(this Line line, double z) => Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));
    }
}
