// Stand-in for the Revit API (Autodesk.Revit.DB): ModelCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line in the model on a sketch plane (also a room-separation line).</summary>
    public class ModelCurve : CurveElement
    {
        protected internal ModelCurve() { }
    }
}
