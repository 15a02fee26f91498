using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using System.Linq;
using System.Collections.Generic;
using System;
using Autodesk.Revit.DB.Plumbing;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>A pick filter that lets only elements of the given kind be selected.</summary>
        public static ISelectionFilter GetSelectFilter(FilterType type) => new KindFilter(type);

        private class KindFilter : ISelectionFilter
        {
            private readonly FilterType type;
            public KindFilter(FilterType type) { this.type = type; }

            public bool AllowElement(Element elem)
            {
                switch (type)
                {
                    case FilterType.Room:
                    case FilterType.JtRoomSelectionFilter: return elem is Room;
                    case FilterType.房间边界墙:
                    case FilterType.WallFilter: return elem is Wall;
                    case FilterType.Pipes: return elem is Pipe;
                    default: return elem is CurveElement;
                }
            }

            public bool AllowReference(Reference reference, XYZ position) => false;
        }

        private class SelectFilter : ISelectionFilter
        {
            private readonly Func<Element, bool> allow;
            public SelectFilter(Func<Element, bool> allow) { this.allow = allow; }
            public bool AllowElement(Element elem) => allow(elem);
            public bool AllowReference(Reference reference, XYZ position) => false;
        }
    

        /// <summary>The elements (not types) of the categories that the view shows.</summary>
        public static List<Element> GetFilter(this Document document, BuiltInCategory[] categories, ElementId viewId) =>
            new FilteredElementCollector(document, viewId).WhereElementIsNotElementType()
                .Where(e => e.Category != null && categories.Any(c => (int)c == e.Category.Id.IntegerValue)).ToList();
        /// <summary>The elements of class T (of the category, unless INVALID), in the view when a view id is given, else in the whole document.</summary>
        public static List<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category= BuiltInCategory.INVALID, ElementId viewId = null) where T : Element
        {
            var collector = viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId);
            if (category != BuiltInCategory.INVALID) collector.OfCategory(category);
            return collector.OfClass(typeof(T)).Cast<T>().ToList();
        }

        /// <summary>The ids of the elements of the class (and category, and view when given).</summary>
        public static List<ElementId> GetElementIdsByClassAndCategory<T>(Document document, BuiltInCategory category = BuiltInCategory.INVALID, ElementId viewId = null) where T : Element =>
            document.GetElementsByClassAndCategory<T>(category, viewId).Select(e => e.Id).ToList();

        /// <summary>The elements of any of the classes (in the view when given).</summary>
        public static List<Element> GetFilter(this Document document, Type[] types, ElementId viewId = null) =>
            (viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId))
                .WhereElementIsNotElementType().Where(e => types.Any(t => t.IsInstanceOfType(e))).ToList();
    }
}
