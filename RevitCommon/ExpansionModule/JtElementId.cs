using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>The lists joined into one, in order.</summary>
        public static List<T> MergeCollection<T>(this List<List<T>> lists) => lists.SelectMany(l => l).ToList();
    

        /// <summary>The ids found in both lists.</summary>
        public static List<ElementId> GetIntersectionIds(this List<ElementId> ids, List<ElementId> others) => ids.Where(others.Contains).Distinct().ToList();

        /// <summary>Whether the two lists hold the same ids, in any order.</summary>
        public static bool IsEquals(this List<ElementId> ids, List<ElementId> others) =>
            ids != null && others != null && ids.Distinct().Count() == others.Distinct().Count() && ids.All(others.Contains);
    

        /// <summary>Whether the list holds the id.</summary>
        public static bool IsContains(this List<ElementId> ids, ElementId id) => ids.Exists(i => i == id);
    

        /// <summary>Whether the two ids are the same element.</summary>
        public static bool IsEquals(this ElementId id, ElementId other) => id == other;
    }
}
