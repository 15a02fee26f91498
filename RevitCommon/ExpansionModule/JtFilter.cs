using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>The elements of class T and the category, in the view when a view id is given, else in the whole document.</summary>
        public static List<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category, ElementId viewId = null) where T : Element
        {
            var collector = viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId);
            return collector.OfCategory(category).OfClass(typeof(T)).Cast<T>().ToList();
        }
    

        /// <summary>The elements (not types) of the categories that the view shows.</summary>
        public static List<Element> GetFilter(this Document document, BuiltInCategory[] categories, ElementId viewId) =>
            new FilteredElementCollector(document, viewId).WhereElementIsNotElementType().Where(e => categories.Any(c => e.Category?.Id.IntegerValue == (int)c)).ToList();
    }
}
