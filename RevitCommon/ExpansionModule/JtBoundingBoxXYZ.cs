using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtBoundingBoxXYZ
    {
        /// <summary>The centre of the box.</summary>
        public static XYZ GetCenterPoint(this BoundingBoxXYZ box) => (box.Min + box.Max) / 2;
    }
}
