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
    }
}
