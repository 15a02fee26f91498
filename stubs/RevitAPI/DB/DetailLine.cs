// Stand-in for the Revit API (Autodesk.Revit.DB): DetailLine, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A straight detail curve.</summary>
    public class DetailLine : DetailCurve
    {
        protected internal DetailLine() { }
    }
}
