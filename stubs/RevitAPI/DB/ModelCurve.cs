// Stand-in for the Revit API (Autodesk.Revit.DB): ModelCurve, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB
{
    /// <summary>A model line; room separation lines are model lines of their own category.</summary>
    public class ModelCurve : CurveElement
    {
        protected internal ModelCurve() { CategoryValue = BuiltInCategory.OST_Lines; }
    }
}


