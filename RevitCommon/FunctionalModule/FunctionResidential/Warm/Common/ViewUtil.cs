using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public class ViewUtil
    {
        /// <summary>
        /// A new drafting view of that scale and name (numbered when the name is taken), filed in
        /// the project browser under the parent and child groups ("视图-父", "视图-子").
        /// </summary>
        public static ViewDrafting ViewDraftingCreate(Document document, int scale, string name, string parent, string child)
        {
            var type = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                .FirstOrDefault(t => t.ViewFamily == ViewFamily.Drafting);
            var names = new FilteredElementCollector(document).OfClass(typeof(View)).Select(v => v.Name).ToList();
            var unique = name;
            for (int i = 1; names.Contains(unique); i++) unique = name + "(" + i + ")";
            // Opens its own transaction when called outside one.
            var transaction = document.IsModifiable ? null : new Transaction(document, "创建绘图视图");
            transaction?.Start();
            var view = ViewDrafting.Create(document, type?.Id ?? ElementId.InvalidElementId);
            view.Name = unique;
            view.Scale = scale;
            view.LookupParameter("视图-父")?.Set(parent);
            view.LookupParameter("视图-子")?.Set(child);
            transaction?.Commit();
            return view;
        }
    }
}
