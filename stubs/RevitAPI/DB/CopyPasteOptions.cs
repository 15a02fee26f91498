// Stand-in for the Revit API (Autodesk.Revit.DB): CopyPasteOptions, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class CopyPasteOptions
    {
    }
}
