// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): FlexPipe, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    public class FlexPipe : MEPCurve
    {
        protected internal FlexPipe() { CategoryValue = BuiltInCategory.OST_FlexPipeCurves; }
    }
}
