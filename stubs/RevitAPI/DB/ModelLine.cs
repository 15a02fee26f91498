// Stand-in for the Revit API (Autodesk.Revit.DB): ModelLine, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A straight model line; its line is its location curve.</summary>
    public class ModelLine : ModelCurve
    {
        protected internal ModelLine() { }
    }
}

