// Stand-in for the Revit API (Autodesk.Revit.DB): FilteredElementCollector, plain, for running the add-in outside Revit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Elements of a document (or of what one view shows, or of a set of ids), narrowed by filters.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> items;

        public FilteredElementCollector(Document document) { items = document.Elements.ToList(); }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = (View)document.GetElement(viewId);
            items = document.Elements.Where(view.Shows).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            // An empty id collection gives an empty collector in this stub, whereas Revit throws
            // an ArgumentException for it.
            items = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        public FilteredElementCollector OfClass(Type type) { items = items.Where(type.IsInstanceOfType); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { items = items.Where(e => e.CategoryValue == category && !(e is Family)); return this; }
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => OfCategory((BuiltInCategory)categoryId.IntegerValue);
        public FilteredElementCollector WhereElementIsNotElementType() { items = items.Where(e => !(e is ElementType)); return this; }
        public FilteredElementCollector WhereElementIsElementType() { items = items.Where(e => e is ElementType); return this; }
        public FilteredElementCollector WherePasses(ElementFilter filter) { items = items.Where(filter.Passes); return this; }
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) { items = items.Where(e => !ids.Contains(e.Id)); return this; }

        /// <summary>
        /// These calls return the elements even when no filter has been applied, unlike Revit,
        /// which throws an InvalidOperationException until the collector has a filter.
        /// </summary>
        public IList<Element> ToElements() => items.ToList();
        public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
        public Element FirstElement() => items.FirstOrDefault();
        public ElementId FirstElementId() => items.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => items.Count();

        public IEnumerator<Element> GetEnumerator() => items.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public FilteredElementCollector WhereElementIsViewIndependent() { items = items.Where(e => !e.ViewSpecific); return this; }

        /// <summary>Keeps the elements owned by the view (view-specific elements drawn in it).</summary>
        public FilteredElementCollector OwnedByView(ElementId viewId) { items = items.Where(e => e.OwnerViewId == viewId); return this; }
    }
}

