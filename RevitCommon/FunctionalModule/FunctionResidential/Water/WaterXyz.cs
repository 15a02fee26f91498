using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterXyz
    {
        /// <summary>The unit vector halfway between the two lines' directions (the bisector of the pair).</summary>
        public static XYZ GetVectorByLines(Line line1, Line line2) => (line1.Direction + line2.Direction).Normalize();
    }
}
