using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>The straight line between the curve's ends.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));
    }
}
