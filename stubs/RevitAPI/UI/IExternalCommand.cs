// Stand-in for the Revit API (Autodesk.Revit.UI): IExternalCommand, plain, for running the add-in outside Revit.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
