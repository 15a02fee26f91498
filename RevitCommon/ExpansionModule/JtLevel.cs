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

        /// <summary>The level next above the given one (the lowest of those higher), or null for the top level.</summary>
        public static Level GetTopLevel(this Level level, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().Where(l => l.Elevation > level.Elevation + 1e-6).OrderBy(l => l.Elevation).FirstOrDefault();
    }
}

