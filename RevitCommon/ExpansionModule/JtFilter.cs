using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;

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

            public bool AllowElement(Element elem) => type == FilterType.Room ? elem is Room : elem is CurveElement;

            public bool AllowReference(Reference reference, XYZ position) => false;
        }

        /// <summary>The elements of the class T in the category (any category for INVALID), of the view when one is given, else of the document.</summary>
        public static IEnumerable<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category, ElementId viewId = null) where T : Element
        {
            var collector = (viewId == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, viewId)).OfClass(typeof(T));
            return (category == BuiltInCategory.INVALID ? collector : collector.OfCategory(category)).Cast<T>();
        }
    }
}
