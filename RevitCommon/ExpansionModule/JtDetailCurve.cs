using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDetailCurve
    {
        /// <summary>
        /// Draws the detail curve in the line style of that name and colour (made when missing);
        /// a line weight of -1 keeps the style's weight (1 for a new style).
        /// </summary>
        public static DetailCurve SetLineColor(this DetailCurve detailCurve, Document document, string styleName, Color color, int lineWeight = -1)
        {
            detailCurve.LineStyle = TagHelp.GetOrCreateGraphicsStyle(document, styleName, color, lineWeight < 0 ? 1 : lineWeight);
            return detailCurve;
        }
    }
}
