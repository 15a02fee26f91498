namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Millimetres to Revit's internal feet and back.</summary>
    public static class UnitConversion
    {
        public static double ToFoot(double mm) => mm / 304.8;

        public static double ToMm(double foot) => foot * 304.8;
    }
}
