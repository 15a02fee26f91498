using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLine
    {
        /// <summary>The curves as straight lines.</summary>
        public static List<Line> GetLinesByCurves(this List<Curve> curves) => curves.Select(c => c.GetLine()).ToList();

        /// <summary>
        /// Makes a path of lines start at first and end at last: the first line's start and the last line's end
        /// are moved there.
        /// </summary>
        public static void SetLinesFirstAndlast(ref List<Line> lines, XYZ first, XYZ last)
        {
            if (lines.Count == 0) return;
            lines.First().SetLinesByFirst(lines, first);
            lines.Last().SetLinesByLast(lines, last);
        }

        /// <summary>The lines as curves.</summary>
        public static List<Curve> GetCurvesByLines(List<Line> lines) => lines.Cast<Curve>().ToList();

        /// <summary>The runs of a route as lines at height z.</summary>
        public static List<Line> GetAstirsLineLines(List<FunctionCommon.PathAlgorithm.Entity.AstirsLine> path, double z) =>
            path.Where(l => l.Start.UniteZ(z).DistanceTo(l.End.UniteZ(z)) > 1e-6).Select(l => Line.CreateBound(l.Start.UniteZ(z), l.End.UniteZ(z))).ToList();

        /// <summary>Where the line crosses the lines of the list, in plan.</summary>
        public static List<XYZ> GetLineIntersePoints(Line line, List<Line> lines) =>
            lines.Select(l => line.GetInterPoint(l)).Where(p => p != null).ToList();

        /// <summary>The line of the list nearest to the point.</summary>
        public static Line GetNearLine(XYZ point, List<Line> curves) => curves.OrderBy(l => l.Distance(point)).FirstOrDefault();

        /// <summary>The line of the list nearest to the point; index gets its place in the list.</summary>
        public static Line GetNearLine(XYZ point, List<Line> curves, ref int index)
        {
            var line = GetNearLine(point, curves);
            index = curves.IndexOf(line);
            return line;
        }

        /// <summary>The line of the list nearest to the given one; distance gets that distance.</summary>
        public static Line GetNearLineByLine(Line line, List<Line> lines, ref double distance) => line.GetNearLineByLine(lines, ref distance);

        /// <summary>Joins, in place, the lines that lie on one line and touch or overlap.</summary>
        public static void MergeLine(ref List<Line> lines) => JtLine.Merge(ref lines);

        /// <summary>Moves the curves, in place, to height z.</summary>
        public static void SetCurvesZ<T>(List<T> curves, double z) where T : Curve => curves.SetCurvesZ(z);

        /// <summary>Makes the path's line start at the point (see JtLine.SetLinesByFirst).</summary>
        public static void SetLinesByFirst(Line line, List<Line> lines, XYZ point) => line.SetLinesByFirst(lines, point);
    }
}
