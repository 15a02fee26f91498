using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>The elements with repeats (same id) removed, first occurrence kept.</summary>
        public static List<T> MergeCollection<T>(List<T> elements) where T : Element =>
            elements.GroupBy(e => e.Id.IntegerValue).Select(g => g.First()).ToList();
    }
}
