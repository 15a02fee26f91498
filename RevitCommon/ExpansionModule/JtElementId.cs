using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>Whether the two ids name the same element.</summary>
        public static bool IsEquals(this ElementId id, ElementId other) => other != null && id.IntegerValue == other.IntegerValue;
    

        /// <summary>The lists joined into one.</summary>
        public static List<T> MergeCollection<T>(this List<List<T>> lists) => lists.SelectMany(l => l).ToList();

        /// <summary>A copy of a list that is already one collection.</summary>
        public static List<T> MergeCollection<T>(this List<T> list) => list.ToList();
}
}
