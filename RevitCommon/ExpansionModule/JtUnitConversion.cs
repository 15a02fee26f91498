namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Length conversions between Revit's internal feet and millimetres.</summary>
    public static class JtUnitConversion
    {
        public static double MmToFoot(double mm) => mm / 304.8;
    }
}
