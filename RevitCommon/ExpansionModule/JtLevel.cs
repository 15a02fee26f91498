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

        /// <summary>The storeys: levels at the same elevation (within 1 mm) together, lowest first, keyed by the first one's name.</summary>
        public static Dictionary<string, List<Level>> GetEntityLevels(Document document)
        {
            var result = new Dictionary<string, List<Level>>();
            List<Level> current = null;
            foreach (Level level in GetLevels(document))
            {
                if (current == null || System.Math.Abs(level.Elevation - current[0].Elevation) > 1 / 304.8)
                {
                    current = new List<Level>();
                    result[level.Name] = current;
                }
                current.Add(level);
            }
            return result;
        }

        /// <summary>The next level above a level (null for the top one).</summary>
        public static Level GetTopLevel(Level level, Document document) =>
            GetLevels(document).Cast<Level>().FirstOrDefault(l => l.Elevation > level.Elevation + 1e-6);
    }
}
