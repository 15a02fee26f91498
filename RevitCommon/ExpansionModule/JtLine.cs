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
    }
}
