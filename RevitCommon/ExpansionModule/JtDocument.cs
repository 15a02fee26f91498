using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDocument
    {
        /// <summary>A detail curve along the curve in the view, in the line style of that name and colour (in its own transaction when called outside one).</summary>
        public static DetailCurve CreateCurveByLines(Document document, Curve curve, View view, string styleName, Color color, int lineWeight = -1)
        {
            var transaction = document.IsModifiable ? null : new Transaction(document, "创建详图线");
            transaction?.Start();
            var detailCurve = document.Create.NewDetailCurve(view, curve).SetLineColor(document, styleName, color, lineWeight);
            transaction?.Commit();
            return detailCurve;
        }
    }
}
