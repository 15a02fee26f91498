namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Length conversions between Revit's internal feet and millimetres.</summary>
    public static class JtUnitConversion
    {
        public static double MmToFoot(this double mm) => mm / 304.8;

        public static double MmToFoot(this int mm) => mm / 304.8;

        public static double FootToM(double foot) => foot * 0.3048;

        public static double AngleToRadian(this double angle) => angle * System.Math.PI / 180;

        public static double FootToMm(this double foot) => foot * 304.8;
    }
}
