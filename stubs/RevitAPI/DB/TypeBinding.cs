// Stand-in for the Revit API (Autodesk.Revit.DB): TypeBinding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null) { }
        public TypeBinding(CategorySet categories) : base(categories) { }
    }
}
