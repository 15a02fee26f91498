using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricLine
    {
        /// <summary>
        /// For each group of lines (an outline), whether it lies inside another group's outline
        /// (true) or is an outer one (false). A point on another outline's edge counts as inside
        /// when onEdgeIsIn is true.
        /// </summary>
        public static Dictionary<List<Line>, bool> GetLineExpansionMethod(List<List<Line>> lineGroups, bool onEdgeIsIn)
        {
            var result = new Dictionary<List<Line>, bool>();
            foreach (var group in lineGroups)
            {
                XYZ probe = group.First().GetEvaluate();
                bool inner = lineGroups.Any(o => o != group && probe.IsInPolygon(o.Cast<Curve>().ToList(), onEdgeIsIn));
                result[group] = inner;
            }
            return result;
        }
    }
}
