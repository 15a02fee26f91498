using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class MepCurveCheck
    {
        /// <summary>Whether a pipe runs level: its ends differ in height by less than a millimetre.</summary>
        public static bool IsHorizontal_Kz(this MEPCurve mepCurve)
        {
            var curve = mepCurve.GetCurve();
            return System.Math.Abs(curve.GetEndPoint(0).Z - curve.GetEndPoint(1).Z) < 1 / 304.8;
        }

        /// <summary>Whether the pipe runs vertically (its ends share their plan position).</summary>
        public static bool IsZMepCurve(this MEPCurve mepCurve)
        {
            var c = ((LocationCurve)mepCurve.Location).Curve;
            XYZ a = c.GetEndPoint(0), b = c.GetEndPoint(1);
            return System.Math.Abs(a.X - b.X) < 1e-6 && System.Math.Abs(a.Y - b.Y) < 1e-6;
        }

        /// <summary>Whether a pipe runs level (as IsHorizontal_Kz).</summary>
        public static bool IsHorizontal(MEPCurve mepCurve) => mepCurve.IsHorizontal_Kz();
    }
}


