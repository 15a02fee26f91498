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

        /// <summary>Whether a pipe runs vertically: its ends differ in plan by less than a millimetre.</summary>
        public static bool IsZMepCurve(MEPCurve mepCurve)
        {
            var curve = mepCurve.GetCurve();
            return curve.GetEndPoint(0).UniteZ(0).DistanceTo(curve.GetEndPoint(1).UniteZ(0)) < 1 / 304.8;
        }
    }
}
