using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtFilter
    {
        /// <summary>A pick filter that lets through only the elements of the given kind.</summary>
        public static ISelectionFilter GetSelectFilter(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.Room: return new SelectFilter(e => e is Room);
                default: throw new ArgumentOutOfRangeException(nameof(filterType));
            }
        }

        private class SelectFilter : ISelectionFilter
        {
            private readonly Func<Element, bool> allow;
            public SelectFilter(Func<Element, bool> allow) { this.allow = allow; }
            public bool AllowElement(Element elem) => allow(elem);
            public bool AllowReference(Reference reference, XYZ position) => false;
        }
    }
}
