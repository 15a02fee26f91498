// Stand-in for the Revit API (Autodesk.Revit.DB): ElementBinding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }
}
