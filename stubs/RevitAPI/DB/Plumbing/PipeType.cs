// Stand-in for the Revit API (Autodesk.Revit.DB.Plumbing): PipeType, plain, for running the add-in outside Revit.
namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeType : MEPCurveType
    {
        protected internal PipeType() { CategoryValue = BuiltInCategory.OST_PipeCurves; }

        /// <summary>The system family of pipe types, as the Chinese Revit names it.</summary>
        public override string FamilyName => "管道类型";
    }
}
