// Stand-in for the Revit API (Autodesk.Revit.DB): CopyPasteOptions, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>How copying handles duplicate type names; the stand-in copies elements only, so it holds nothing.</summary>
    public class CopyPasteOptions
    {
    }
}

