// Stand-in for the Revit API (Autodesk.Revit.DB): DetailCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A line drawn in one view; its curve is its location.</summary>
    public class DetailCurve : Element
    {
        protected internal DetailCurve() { CategoryValue = BuiltInCategory.OST_Lines; }
    }
}
