// Stand-in for the Revit API (Autodesk.Revit.DB): MEPSystem, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class MEPSystem : Element
    {
        protected internal MEPSystem() { }
    }
}
