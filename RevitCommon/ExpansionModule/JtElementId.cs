using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>The items of the lists, one list after the other.</summary>
        public static List<T> MergeCollection<T>(this List<List<T>> lists) => lists.SelectMany(l => l).ToList();

        /// <summary>Whether the list holds the id.</summary>
        public static bool IsContains(this List<Autodesk.Revit.DB.ElementId> ids, Autodesk.Revit.DB.ElementId id) => ids.Exists(x => x.IntegerValue == id.IntegerValue);
    }
}
