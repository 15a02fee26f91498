namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtUnitConversion
    {
        /// <summary>Millimetres to feet (Revit's internal length).</summary>
        public static double MmToFoot(this double mm) => mm / 304.8;

        /// <summary>Feet to millimetres.</summary>
        public static double FootToMm(this double foot) => foot * 304.8;

        /// <summary>Degrees to radians.</summary>
        public static double AngleToRadian(this double angle) => angle * System.Math.PI / 180;
    }
}
