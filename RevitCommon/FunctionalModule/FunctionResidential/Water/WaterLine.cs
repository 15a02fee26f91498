using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterLine
    {
        /// <summary>Puts every curve of the list at the height z, in place.</summary>
        public static List<Curve> SetCurvesZ(this List<Curve> curves, double z)
        {
            for (var i = 0; i < curves.Count; i++) curves[i] = curves[i].UniteZ(z);
            return curves;
        }

        /// <summary>The curves as lines (each curve's chord when it is not a line).</summary>
        public static List<Line> GetLinesByCurves(List<Curve> curves) => curves.Select(c => c.GetLine()).ToList();

        /// <summary>The lines as curves.</summary>
        public static List<Curve> GetCurvesByLines(List<Line> lines) => lines.Cast<Curve>().ToList();

        /// <summary>The line of the list nearest to the point in plan.</summary>
        public static Line GetNearLine(XYZ point, List<Line> lines) =>
            lines.OrderBy(l => l.UniteZ(0).Distance(point.UniteZ(0))).FirstOrDefault();

        /// <summary>The line of the list, parallel to the line, nearest to it; its distance is handed back.</summary>
        public static Line GetNearLineByLine(Line line, List<Line> lines, ref double distance)
        {
            var nearest = lines.Where(l => l.IsParallel(line)).OrderBy(l => line.UniteZ(0).GetDistance(l.UniteZ(0))).FirstOrDefault();
            if (nearest != null) distance = line.UniteZ(0).GetDistance(nearest.UniteZ(0));
            return nearest;
        }
    

        /// <summary>Puts every line of the list at the height z, in place.</summary>
        public static List<Line> SetCurvesZ(this List<Line> lines, double z)
        {
            for (var i = 0; i < lines.Count; i++) lines[i] = lines[i].UniteZ(z);
            return lines;
        }

        /// <summary>The line of the list nearest to the point in plan, with its place in the list.</summary>
        public static Line GetNearLine(XYZ point, List<Line> lines, ref int index)
        {
            var line = GetNearLine(point, lines);
            index = line == null ? -1 : lines.IndexOf(line);
            return line;
        }

        /// <summary>Makes the first line of the chain start at the point (the line given is that first line).</summary>
        public static void SetLinesByFirst(Line first, List<Line> lines, XYZ point)
        {
            var i = lines.IndexOf(first);
            lines[i < 0 ? 0 : i] = Line.CreateBound(point, first.GetEndPoint(1));
        }

        /// <summary>Makes the last line of the chain end at the point (the line given is that last line).</summary>
        public static void SetLinesByLast(Line last, List<Line> lines, XYZ point)
        {
            var i = lines.LastIndexOf(last);
            lines[i < 0 ? lines.Count - 1 : i] = Line.CreateBound(last.GetEndPoint(0), point);
        }
}
}
