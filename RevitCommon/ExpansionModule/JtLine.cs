using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLine
    {
        /// <summary>
        /// The end the two lines share; both lines are turned (by ref) to start at it. Null when
        /// they share no end.
        /// </summary>
        public static XYZ UniteInsterLine(ref Line line1, ref Line line2)
        {
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                    if (line1.GetEndPoint(i).IsAlmostEqualTo(line2.GetEndPoint(j)))
                    {
                        var common = line1.GetEndPoint(i);
                        if (i == 1) line1 = Line.CreateBound(line1.GetEndPoint(1), line1.GetEndPoint(0));
                        if (j == 1) line2 = Line.CreateBound(line2.GetEndPoint(1), line2.GetEndPoint(0));
                        return common;
                    }
            return null;
        }

        /// <summary>The line lengthened by length (feet) at one end (0 the start, 1 the end).</summary>
        public static Line Extend(this Line line, double length, int end)
        {
            XYZ p0 = line.GetEndPoint(0), p1 = line.GetEndPoint(1), d = line.Direction;
            return end == 0 ? Line.CreateBound(p0 - d * length, p1) : Line.CreateBound(p0, p1 + d * length);
        }

        /// <summary>Whether the two lines run the same way or opposite ways.</summary>
        public static bool IsParallel(Line line1, Line line2) => line1.Direction.CrossProduct(line2.Direction).IsZeroLength();

        /// <summary>The distance between two parallel lines (from the first line's start to the second, infinite, line).</summary>
        public static double GetDistance(Line line1, Line line2) => line1.GetEndPoint(0).DistanceTo(line1.GetEndPoint(0).GetProject(line2));

        /// <summary>The line moved the distance along the direction.</summary>
        public static Line Move(Line line, XYZ direction, double distance)
        {
            var d = direction.Normalize() * distance;
            return Line.CreateBound(line.GetEndPoint(0) + d, line.GetEndPoint(1) + d);
        }

        /// <summary>The angle between the two lines' directions, in degrees (0 to 180; 0 to 90 when acute).</summary>
        public static double GetAngle(Line line1, Line line2, bool acute = false)
        {
            var a = line1.Direction.AngleTo(line2.Direction) * 180 / System.Math.PI;
            return acute && a > 90 ? 180 - a : a;
        }
    }
}
