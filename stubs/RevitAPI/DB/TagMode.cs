// Stand-in for the Revit API (Autodesk.Revit.DB): TagMode, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public enum TagMode { TM_ADDBY_CATEGORY }
}
