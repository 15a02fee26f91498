namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class UnitConversion
    {
        /// <summary>Millimetres to feet.</summary>
        public static double ToFoot(double mm) => mm / 304.8;
    }
}
