using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtArc
    {
        /// <summary>The full circle of the radius (feet) about the centre, in plan.</summary>
        public static Arc CreateRound(XYZ center, double radius) => Arc.Create(center, radius, 0, 2 * System.Math.PI, XYZ.BasisX, XYZ.BasisY);
    }
}
