// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): PipingSystem, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    public class PipingSystem : MEPSystem
    {
        protected internal PipingSystem() { }
    }
}
