// Stand-in for the Revit API (Autodesk.Revit.DB): StairsLanding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Architecture
{
    public class StairsLanding : StairsComponent
    {
        protected internal StairsLanding() { }
    }
}
