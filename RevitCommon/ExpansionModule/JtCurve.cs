using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);
    }
}
