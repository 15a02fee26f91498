// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): FlexPipeType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    public class FlexPipeType : MEPCurveType
    {
        protected internal FlexPipeType() { CategoryValue = BuiltInCategory.OST_FlexPipeCurves; }
    }
}


