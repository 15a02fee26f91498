/*
 * Converts lengths between millimetres and Revit's feet, at 304.8 mm per foot.
 */
namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class UnitConversion
    {
        /// <summary>Millimetres to feet (Revit's internal length unit).</summary>
        public static double ToFoot(this double mm) => mm / 304.8;

        /// <summary>
        /// Example: 0.5 foot gives 152.4 mm.
        /// </summary>
        public static double ToMm(double foot) => foot * 304.8;

        /// <summary>
        /// Same result as ToFoot, called as a plain static method.
        /// </summary>
        public static double MmToFoot(double mm) => mm / 304.8;
    }
}



