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

        /// <summary>The document's elements of the class T in the category.</summary>
        public static IEnumerable<T> GetElementsByClassAndCategory<T>(this Document document, BuiltInCategory category) where T : Element =>
            new FilteredElementCollector(document).OfClass(typeof(T)).OfCategory(category).Cast<T>();
    }
}
