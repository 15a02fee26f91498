using System;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    /// <summary>Conversions between Revit's internal units (feet, radians) and the drawing's (mm, degrees).</summary>
    public static class JtUnitConversion
    {
        public static double MmToFoot(this double mm) => mm / 304.8;
        public static double MmToFoot(this int mm) => mm / 304.8;
        public static double FootToMm(this double foot) => foot * 304.8;
        public static double AngleToRadian(this double angle) => angle * Math.PI / 180;
        public static double RadianToAngle(this double radian) => radian * 180 / Math.PI;
    }
}
