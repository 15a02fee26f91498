namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Unit conversions between millimetres and Revit's internal feet.</summary>
    public static class JtUnitConversion
    {
        private const double MmPerFoot = 304.8;

        public static double MmToFoot(this double mm) => mm / MmPerFoot;

        public static double MmToFoot(this int mm) => mm / MmPerFoot;

        public static double FootToMm(this double foot) => foot * MmPerFoot;
    

        public static double AngleToRadian(this double angle) => angle * System.Math.PI / 180;

        public static double GetMm2Foot(this int mm) => mm / MmPerFoot;

        public static double ToFoot(this double mm) => mm / MmPerFoot;
}
}
