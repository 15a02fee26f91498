using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtBoundingBoxXYZ
    {
        /// <summary>The box's centre in plan, at a height.</summary>
        public static XYZ GetCenterPoint(this BoundingBoxXYZ box, double z) => new XYZ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, z);
    }
}
