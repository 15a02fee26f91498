using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>The elements of class T and of the category, in the whole document or, given a view, those the view shows.</summary>
        public static List<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category, ElementId viewId = null) where T : Element
        {
            var collector = viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId);
            return collector.OfClass(typeof(T)).OfCategory(category).Cast<T>().ToList();
        }
    }
}
