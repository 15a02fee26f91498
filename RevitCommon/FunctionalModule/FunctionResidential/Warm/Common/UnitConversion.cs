namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    /// <summary>Millimetres to Revit's internal feet.</summary>
    public static class UnitConversion
    {
        public static double ToFoot(double mm) => mm / 304.8;

        public static double MmToFoot(double mm) => mm / 304.8;
    }
}
