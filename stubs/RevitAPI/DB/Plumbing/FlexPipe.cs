// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): FlexPipe, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>A flexible pipe (hose), kept as the straight run between its two ends.</summary>
    public class FlexPipe : MEPCurve
    {
        protected internal FlexPipe() { CategoryValue = BuiltInCategory.OST_FlexPipeCurves; }

        public FlexPipeType FlexPipeType => Document.GetElement(TypeId) as FlexPipeType;
    }
}
