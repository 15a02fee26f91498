// Stand-in for the Revit API (Autodesk.Revit.DB): FilledRegion, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A filled region drawn in a view (fire compartments are drawn as such).</summary>
    public class FilledRegion : Element
    {
    }
}
