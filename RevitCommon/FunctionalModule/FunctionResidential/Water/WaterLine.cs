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
    }
}
