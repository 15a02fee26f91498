// Stand-in for the Revit API (Autodesk.Revit.DB): ViewDetailLevel, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
}
