using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLevel
    {
        /// <summary>The document's levels, lowest first.</summary>
        public static List<Element> GetLevels(Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).Cast<Element>().ToList();

        /// <summary>
        /// The levels in groups of like storeys, lowest first: consecutive levels with the same
        /// storey height (to the next level) form one group, keyed by its first and last names.
        /// </summary>
        public static Dictionary<string, List<Level>> GetEntityLevels(Document document)
        {
            var levels = GetLevels(document).Cast<Level>().ToList();
            var groups = new Dictionary<string, List<Level>>();
            var group = new List<Level>();
            double height = double.NaN;
            for (int i = 0; i < levels.Count; i++)
            {
                // The top level keeps the storey height of the level below it.
                double h = i + 1 < levels.Count ? levels[i + 1].Elevation - levels[i].Elevation : height;
                if (group.Count > 0 && !(System.Math.Abs(h - height) <= 1e-6))
                {
                    groups[group.First().Name + "-" + group.Last().Name] = group;
                    group = new List<Level>();
                }
                group.Add(levels[i]);
                height = h;
            }
            if (group.Count > 0) groups[group.First().Name + "-" + group.Last().Name] = group;
            return groups;
        }
    }
}
