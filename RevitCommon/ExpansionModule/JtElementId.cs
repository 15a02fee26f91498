using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>
        /// Shows elements: in the active view when it shows them all, else in the first plan whose
        /// name holds viewName (made the active view).
        /// </summary>
        public static void ShowElements(this ICollection<ElementId> elementIds, UIDocument uiDocument, string viewName)
        {
            var doc = uiDocument.Document;
            var shown = new FilteredElementCollector(doc, uiDocument.ActiveView.Id).ToElementIds();
            if (!elementIds.All(id => shown.Contains(id)))
            {
                var view = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                    .FirstOrDefault(v => !v.IsTemplate && v.Name.Contains(viewName));
                if (view != null) uiDocument.ActiveView = view;
            }
            uiDocument.ShowElements(elementIds);
        }

        public static void ShowElements(this List<ElementId> elementIds, UIDocument uiDocument, string viewName) =>
            ShowElements((ICollection<ElementId>)elementIds, uiDocument, viewName);

        /// <summary>The lists joined into one, in order.</summary>
        public static List<T> MergeCollection<T>(this List<List<T>> lists) => lists.SelectMany(l => l).ToList();
    }
}
