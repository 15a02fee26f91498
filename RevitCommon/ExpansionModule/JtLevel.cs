using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtLevel
    {
        /// <summary>The document's levels, lowest first.</summary>
        public static List<Element> GetLevels(this Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).Cast<Element>().ToList();

        /// <summary>The level next above the given one (the lowest of those higher), or null for the top level.</summary>
        public static Level GetTopLevel(this Level level, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().Where(l => l.Elevation > level.Elevation + 1e-6).OrderBy(l => l.Elevation).FirstOrDefault();
    

        /// <summary>The level just below this one, or the level itself when it is the lowest.</summary>
        public static Level GetBottomLevel(this Level level, Document document) =>
            GetLevels(document).Cast<Level>().Where(l => l.Elevation < level.Elevation - 1e-9).LastOrDefault() ?? level;

        /// <summary>
        /// The levels in groups of repeated (standard) floors: going up, a level joins the group of
        /// the level below when both have the same storey height. The key is the level's name, or
        /// "first~last" for a group of several levels.
        /// </summary>
        public static Dictionary<string, List<Level>> GetEntityLevels(this Document document)
        {
            var levels = GetLevels(document).Cast<Level>().ToList();
            var groups = new List<List<Level>>();
            for (int i = 0; i < levels.Count; i++)
            {
                double height = i + 1 < levels.Count ? levels[i + 1].Elevation - levels[i].Elevation : -1;
                var last = groups.LastOrDefault();
                if (last != null && height > 0 && levels[i].Elevation >= 0 && last.Last().Elevation >= 0)
                {
                    int j = levels.IndexOf(last.Last());
                    if (System.Math.Abs(levels[j + 1].Elevation - levels[j].Elevation - height) < 1 / 304.8)
                    {
                        last.Add(levels[i]);
                        continue;
                    }
                }
                groups.Add(new List<Level> { levels[i] });
            }
            return groups.ToDictionary(g => g.Count == 1 ? g[0].Name : g.First().Name + "~" + g.Last().Name, g => g);
        }

        /// <summary>The level of the list just below this one, or null when none is lower.</summary>
        public static Level GetBottomLevel(this Level level, List<Level> levels) =>
            levels.Where(l => l.Elevation < level.Elevation - 1e-9).OrderBy(l => l.Elevation).LastOrDefault();
    }
}








