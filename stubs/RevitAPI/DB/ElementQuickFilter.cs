// Stand-in for the Revit API (Autodesk.Revit.DB): ElementQuickFilter, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public abstract class ElementQuickFilter : ElementFilter { }
}
