using System;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class JtMath
    {
        /// <summary>The value rounded to that many decimals.</summary>
        public static double SubDouble(double value, int digits) => Math.Round(value, digits);

        /// <summary>Whether the two values are equal once rounded to that many decimals.</summary>
        public static bool IsEquals(this double a, double b, int digits) => Math.Round(a, digits) == Math.Round(b, digits);
    }
}
