using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtArc
    {
        /// <summary>A horizontal circle about the point (radius in feet).</summary>
        public static Arc CreateRound(this XYZ center, double radius) => Arc.Create(center, radius, 0, 2 * System.Math.PI, XYZ.BasisX, XYZ.BasisY);
    }
}
