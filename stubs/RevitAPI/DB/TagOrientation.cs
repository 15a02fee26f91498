// Stand-in for the Revit API (Autodesk.Revit.DB): TagOrientation, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum TagOrientation { Horizontal }
}
