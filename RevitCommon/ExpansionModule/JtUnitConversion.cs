namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtUnitConversion
    {
        /// <summary>Feet (Revit's internal length) to millimetres.</summary>
        public static double FootToMm(double foot) => foot * 304.8;
    }
}
