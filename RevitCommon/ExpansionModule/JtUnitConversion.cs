namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtUnitConversion
    {
        /// <summary>Millimetres to feet (Revit's internal length).</summary>
        public static double MmToFoot(double mm) => mm / 304.8;

        /// <summary>Feet to millimetres.</summary>
        public static double FootToMm(double foot) => foot * 304.8;
    }
}
