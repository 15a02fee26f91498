// Stand-in for the Revit API (Autodesk.Revit.DB): HorizontalTextAlignment, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum HorizontalTextAlignment { Left, Center, Right }
}
