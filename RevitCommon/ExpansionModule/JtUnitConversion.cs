namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtUnitConversion
    {
        /// <summary>Millimetres to feet (Revit's internal length unit).</summary>
        public static double MmToFoot(this double mm) => mm / 304.8;

        public static double MmToFoot(this int mm) => mm / 304.8;

        /// <summary>Degrees to radians.</summary>
        public static double AngleToRadian(this double angle) => angle * System.Math.PI / 180;
    }
}
