using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>The elements of a class and category (INVALID: of any category), in the whole document or (with a view id) in what the view shows.</summary>
        public static List<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category, ElementId viewId = null) where T : Element
        {
            var collector = viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId);
            collector.OfClass(typeof(T));
            if (category != BuiltInCategory.INVALID) collector.OfCategory(category);
            return collector.Cast<T>().ToList();
        }

        /// <summary>A selection filter that lets through the elements of one kind.</summary>
        public static ISelectionFilter GetSelectFilter(FilterType filterType) => new KindFilter(filterType);

        private class KindFilter : ISelectionFilter
        {
            private readonly FilterType kind;
            public KindFilter(FilterType kind) { this.kind = kind; }

            public bool AllowElement(Element elem)
            {
                switch (kind)
                {
                    case FilterType.WallFilter: return elem is Wall;
                    default: return true;
                }
            }

            public bool AllowReference(Reference reference, XYZ position) => true;
        }
    }
}
