// Stand-in for the Revit API (Autodesk.Revit.DB): StairsRun, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Architecture
{
    public class StairsRun : StairsComponent
    {
        protected internal StairsRun() { }
    }
}
