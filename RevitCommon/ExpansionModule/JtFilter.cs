using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>
        /// The elements of class T (of the category, unless INVALID), in the view when a view id
        /// is given, else in the whole document.
        /// </summary>
        public static List<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category = BuiltInCategory.INVALID, ElementId viewId = null) where T : Element
        {
            var collector = viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId);
            if (category != BuiltInCategory.INVALID) collector.OfCategory(category);
            return collector.OfClass(typeof(T)).Cast<T>().ToList();
        }
    }
}
