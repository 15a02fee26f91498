// Stand-in for the Revit API (Autodesk.Revit.DB): ViewSection, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A section view: looks along ViewDirection from its Origin.</summary>
    public class ViewSection : View
    {
        protected internal ViewSection() { ViewType = ViewType.Section; }
    }
}
