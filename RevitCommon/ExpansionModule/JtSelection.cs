/*
 * Extension methods that set the Revit UI selection to the given elements and by default zoom to
 * them; the single-element overload wraps its element in a list.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtSelection
    {
        /// <summary>Selects elements in the UI; with isShow, also zooms to them.</summary>
        public static void SelectionElements(this List<Element> elements, UIDocument uiDocument, bool isShow = true)
        {
            var ids = elements.Select(e => e.Id).ToList();
            uiDocument.Selection.SetElementIds(ids);
            // An empty list only clears the selection, because ShowElements is skipped.
            if (isShow && ids.Count > 0) uiDocument.ShowElements(ids);
        }

        public static void SelectionElements(this Element element, UIDocument uiDocument, bool isShow = true) =>
            SelectionElements(new List<Element> { element }, uiDocument, isShow);
    }
}
