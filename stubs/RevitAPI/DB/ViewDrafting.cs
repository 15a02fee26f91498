// Stand-in for the Revit API (Autodesk.Revit.DB): ViewDrafting, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A drafting view: it shows only what is drawn in it (detail lines, text, annotation).</summary>
    public class ViewDrafting : View
    {
        protected internal ViewDrafting() { ViewType = ViewType.DraftingView; }

        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            var view = document.AddElement(new ViewDrafting());
            view.TypeId = viewFamilyTypeId;
            view.Name = "绘图视图 " + view.Id.IntegerValue;
            return view;
        }

        internal override bool Shows(Element e) => base.Shows(e) && e.ViewSpecific;
    }
}
