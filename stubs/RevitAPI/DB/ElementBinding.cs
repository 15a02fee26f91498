// Stand-in for the Revit API (Autodesk.Revit.DB): ElementBinding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public abstract class ElementBinding : Binding
    {
        public CategorySet Categories { get; set; } = new CategorySet();
    }
}
