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

        /// <summary>The next level above this one, or null for the top level.</summary>
        public static Level GetTopLevel(Level level, Document document) =>
            GetLevels(document).Cast<Level>().FirstOrDefault(l => l.Elevation > level.Elevation + 1e-9);

        /// <summary>The building's levels by floor, lowest first: each level under its own name.</summary>
        public static Dictionary<string, List<Level>> GetEntityLevels(this Document document) =>
            GetLevels(document).Cast<Level>().ToDictionary(l => l.Name, l => new List<Level> { l });

        /// <summary>The level next below the level, or null for the lowest.</summary>
        public static Level GetBottomLevel(Level level, Document document) =>
            GetLevels(document).Cast<Level>().LastOrDefault(l => l.Elevation < level.Elevation - 1e-6);
    }
}
