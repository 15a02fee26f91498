// Stand-in for the Revit API (Autodesk.Revit.UI): RibbonPanel, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.UI
{
    /// <summary>A panel of the ribbon; outside Revit there is no ribbon, so it holds nothing.</summary>
    public class RibbonPanel
    {
    }
}
