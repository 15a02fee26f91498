using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>A pick filter that lets only elements of the kind be picked.</summary>
        public static ISelectionFilter GetSelectFilter(FilterType filterType) => new KindFilter(filterType);

        private class KindFilter : ISelectionFilter
        {
            private readonly FilterType kind;
            public KindFilter(FilterType kind) { this.kind = kind; }
            public bool AllowElement(Element elem) => kind == FilterType.Room ? elem is Room : elem is Pipe;
            public bool AllowReference(Reference reference, XYZ position) => false;
        }

        /// <summary>The elements of class T and of the category, in the whole document or, given a view, those the view shows.</summary>
        public static List<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category, ElementId viewId = null) where T : Element
        {
            var collector = viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId);
            return collector.OfClass(typeof(T)).OfCategory(category).Cast<T>().ToList();
        }
    }
}
