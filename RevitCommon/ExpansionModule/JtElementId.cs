using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>
        /// The list with repeats removed, first occurrence kept: elements are the same when their
        /// ids are, curves when their ends are.
        /// </summary>
        public static List<T> MergeCollection<T>(this List<T> items)
        {
            var result = new List<T>();
            foreach (var item in items)
                if (!result.Any(r => Same(r, item))) result.Add(item);
            return result;
        }

        private static bool Same(object a, object b)
        {
            if (a is Element ea && b is Element eb) return ea.Id == eb.Id;
            if (a is Curve ca && b is Curve cb) return ca.IsEqual(cb);
            return Equals(a, b);
        }
    }
}
