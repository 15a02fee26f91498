// Stand-in for the Revit API (Autodesk.Revit.DB): ModelArc, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A model arc (a circle is drawn as one).</summary>
    public class ModelArc : ModelCurve
    {
        protected internal ModelArc() { }
    }
}
