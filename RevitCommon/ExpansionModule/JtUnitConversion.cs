using System;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Unit conversions between Revit's internal feet and the millimetres and degrees the add-in works in.</summary>
    public static class JtUnitConversion
    {
        public static double MmToFoot(this double mm) => mm / 304.8;

        public static double MmToFoot(this int mm) => mm / 304.8;

        public static double FootToMm(this double foot) => foot * 304.8;

        public static double AngleToRadian(this double angle) => angle * Math.PI / 180;
    }
}
