using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;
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

        /// <summary>A pick filter that accepts the elements of the kind.</summary>
        public static ISelectionFilter GetSelectFilter(FilterType filterType) => new KindFilter(filterType);

        private class KindFilter : ISelectionFilter
        {
            private readonly FilterType kind;
            public KindFilter(FilterType kind) { this.kind = kind; }
            public bool AllowElement(Element elem) => kind == FilterType.Room && elem is Room;
            public bool AllowReference(Reference reference, XYZ position) => false;
        }
    }
}
