// Stand-in for the Revit API (Autodesk.Revit.DB): InstanceBinding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>Binds a parameter to the instances of some categories.</summary>
    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() { }
        public InstanceBinding(CategorySet categories) { Categories = categories; }
    }
}
