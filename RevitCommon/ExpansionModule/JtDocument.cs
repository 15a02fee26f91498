using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDocument
    {
        /// <summary>A detail curve along the curve in the view, in the line style of that name and colour.</summary>
        public static DetailCurve CreateCurveByLines(Document document, Curve curve, View view, string styleName, Color color, int lineWeight = -1) =>
            document.Create.NewDetailCurve(view, curve).SetLineColor(document, styleName, color, lineWeight);
    }
}
