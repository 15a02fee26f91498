using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtCurve
    {
        /// <summary>The curve's midpoint.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>The curve as a line: a line itself, else the line between its ends.</summary>
        public static Line GetLine(this Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        /// <summary>The line with both ends at the height z.</summary>
        public static Line UniteZ(this Line line, double z = 0) => Line.CreateBound(line.GetEndPoint(0).UniteZ(z), line.GetEndPoint(1).UniteZ(z));
    }
}
