// Stand-in for the Revit API (Autodesk.Revit.DB): ViewDuplicateOption, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }
}
