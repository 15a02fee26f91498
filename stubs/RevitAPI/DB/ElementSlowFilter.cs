// Stand-in for the Revit API (Autodesk.Revit.DB): ElementSlowFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public abstract class ElementSlowFilter : ElementFilter { }
}
