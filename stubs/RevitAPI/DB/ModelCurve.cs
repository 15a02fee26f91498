// Stand-in for the Revit API (Autodesk.Revit.DB): ModelCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A model line or arc.</summary>
    public abstract class ModelCurve : CurveElement
    {
        protected internal ModelCurve() { }
    }
}
