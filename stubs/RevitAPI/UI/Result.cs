// Stand-in for the Revit API (Autodesk.Revit.UI): Result, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
}
