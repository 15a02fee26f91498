// Stand-in for the Revit API (Autodesk.Revit.DB): SaveAsOptions, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }
}
