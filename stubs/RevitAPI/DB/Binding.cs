// Stand-in for the Revit API (Autodesk.Revit.DB): Binding, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    public abstract class Binding { }
}
