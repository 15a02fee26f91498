using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>The lists joined into one, in order.</summary>
        public static List<T> MergeCollection<T>(this List<List<T>> lists) => lists.SelectMany(l => l).ToList();

        /// <summary>Whether the list holds the id.</summary>
        public static bool IsContains(List<ElementId> ids, ElementId id) => ids.Any(i => i.IntegerValue == id.IntegerValue);

        /// <summary>Whether the two ids name the same element.</summary>
        public static bool IsEquals(ElementId id1, ElementId id2) => id1 != null && id2 != null && id1.IntegerValue == id2.IntegerValue;
    }
}
