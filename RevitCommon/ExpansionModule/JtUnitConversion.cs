/*
 * Extension methods that convert Revit's internal feet to and from millimetres or metres, square
 * feet to square metres, and degrees to and from radians; lengths and areas use 304.8 mm per foot
 * or its metre form 0.3048.
 */
using System;
namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtUnitConversion
    {
        /// <summary>Feet (Revit's internal length) to millimetres.</summary>
        public static double FootToMm(this double foot) => foot * MmPerFoot;
        /// <summary>Millimetres to feet (Revit's internal length unit).</summary>
        public static double MmToFoot(this double mm) => mm / MmPerFoot;

        /// <summary>Millimetres to feet (Revit's internal length unit).</summary>
        public static double MmToFoot(this int mm) => mm / MmPerFoot;

        /// <summary>Degrees to radians.</summary>
        public static double AngleToRadian(this double angle) => angle * Math.PI / 180;
        private const double MmPerFoot = 304.8;

        public static double GetMm2Foot(this int mm) => mm / MmPerFoot;

        public static double FootToM(this double foot) => foot * 0.3048;
    

        /// <summary>
        /// Metres go to millimetres first: 2 m gives 2000 / 304.8 ≈ 6.562 ft.
        /// </summary>
        public static double MToFoot(this double m) => m * 1000 / MmPerFoot;

        public static double MToFoot(this int m) => m * 1000 / MmPerFoot;

        /// <summary>
        /// Area scales by the square of the factor: 10 ft² gives about 0.929 m².
        /// </summary>
        public static double SquareFeetToSquareMeter(this double squareFeet) => squareFeet * 0.3048 * 0.3048;
        public static double RadianToAngle(this double radian) => radian * 180 / Math.PI;

    }
}







