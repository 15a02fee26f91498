using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElementId
    {
        /// <summary>
        /// Selects the elements and zooms to them in the plan of the first one's level whose name
        /// holds viewName (made the active view when there is one).
        /// </summary>
        public static void ShowElements(this ICollection<ElementId> elementIds, UIDocument uiDocument, string viewName)
        {
            var ids = elementIds.Where(id => uiDocument.Document.GetElement(id) != null).ToList();
            if (ids.Count == 0) return;
            var plan = uiDocument.Document.GetElement(ids[0]).GetViewPlan(uiDocument.Document, null, viewName);
            if (plan != null) uiDocument.ActiveView = plan;
            uiDocument.Selection.SetElementIds(ids);
            uiDocument.ShowElements(ids);
        }

        /// <summary>One element shown as ShowElements does.</summary>
        public static void ShowElement(this ElementId elementId, UIDocument uiDocument, string viewName) =>
            ShowElements(new List<ElementId> { elementId }, uiDocument, viewName);
        /// <summary>The lists joined into one, in order.</summary>
        public static List<T> MergeCollection<T>(this List<List<T>> lists) => lists.SelectMany(l => l).ToList();
        /// <summary>Whether the two ids name the same element.</summary>
        public static bool IsEquals(this ElementId id, ElementId other) => other != null && id.IntegerValue == other.IntegerValue;

        /// <summary>A copy of a list that is already one collection.</summary>
        public static List<T> MergeCollection<T>(this List<T> list) => list.ToList();

        /// <summary>Whether the list holds the id.</summary>
        public static bool IsContains(this List<Autodesk.Revit.DB.ElementId> ids, Autodesk.Revit.DB.ElementId id) => ids.Exists(x => x.IntegerValue == id.IntegerValue);
    

        /// <summary>The ids found in both lists.</summary>
        public static List<ElementId> GetIntersectionIds(this List<ElementId> ids, List<ElementId> others) => ids.Where(others.Contains).Distinct().ToList();

        /// <summary>Whether the two lists hold the same ids, in any order.</summary>
        public static bool IsEquals(this List<ElementId> ids, List<ElementId> others) =>
            ids != null && others != null && ids.Distinct().Count() == others.Distinct().Count() && ids.All(others.Contains);

        public static void ShowElements(this List<ElementId> elementIds, UIDocument uiDocument, string viewName) =>
            ShowElements((ICollection<ElementId>)elementIds, uiDocument, viewName);

        /// <summary>A new unique id (a GUID's text).</summary>
        public static string GetRandomId() => System.Guid.NewGuid().ToString();
        /// <summary>Whether the list holds any of the other ids.</summary>
        public static bool IsContains(this List<ElementId> ids, List<ElementId> others) => others != null && others.Any(ids.IsContains);
    }
}
