// Stand-in for the Revit API (Autodesk.Revit.DB): DetailCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A curve drawn in one view (its owner view).</summary>
    public class DetailCurve : CurveElement
    {
        protected internal DetailCurve() { CategoryValue = BuiltInCategory.OST_Lines; }
    }
}




