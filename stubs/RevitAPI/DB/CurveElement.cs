// Stand-in for the Revit API (Autodesk.Revit.DB): CurveElement, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line drawn in the model or in a view, along its location curve.</summary>
    public abstract class CurveElement : Element
    {
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
    }
}
