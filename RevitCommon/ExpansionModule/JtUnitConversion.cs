using System;
namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtUnitConversion
    {
        /// <summary>Feet (Revit's internal length) to millimetres.</summary>
        public static double FootToMm(this double foot) => foot * 304.8;
        /// <summary>Millimetres to feet (Revit's internal length unit).</summary>
        public static double MmToFoot(this double mm) => mm / 304.8;

        /// <summary>Millimetres to feet (Revit's internal length unit).</summary>
        public static double MmToFoot(this int mm) => mm / 304.8;

        /// <summary>Degrees to radians.</summary>
        public static double AngleToRadian(this double angle) => angle * Math.PI / 180;
        private const double MmPerFoot = 304.8;

        public static double GetMm2Foot(this int mm) => mm / MmPerFoot;

        public static double FootToM(this double foot) => foot * 0.3048;
    

        public static double MToFoot(this double m) => m * 1000 / 304.8;

        public static double MToFoot(this int m) => m * 1000 / 304.8;

        public static double SquareFeetToSquareMeter(this double squareFeet) => squareFeet * 0.3048 * 0.3048;
        public static double RadianToAngle(this double radian) => radian * 180 / Math.PI;

    }
}







