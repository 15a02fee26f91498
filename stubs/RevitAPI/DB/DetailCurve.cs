// Stand-in for the Revit API (Autodesk.Revit.DB): DetailCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line drawn in one view only (owned by that view).</summary>
    public class DetailCurve : CurveElement
    {
        protected internal DetailCurve() { }
    }
}
