// Stand-in for the Revit API (Autodesk.Revit.DB): InstanceBinding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null) { }
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }
}
