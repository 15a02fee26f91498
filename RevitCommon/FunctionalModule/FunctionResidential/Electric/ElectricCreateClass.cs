using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricCreateClass
    {
        /// <summary>
        /// Draws the lines as detail lines in the active view (a check drawing). The stand-in keeps no line styles,
        /// so the style name and colour only name how they would be drawn.
        /// </summary>
        public static List<DetailCurve> CreateDetailCurve(this Document document, List<Line> lines, string styleName, Color color, bool inTransaction, bool keep)
        {
            var result = new List<DetailCurve>();
            foreach (var line in lines) result.Add(document.Create.NewDetailCurve(document.ActiveView, line));
            return result;
        }
    }
}
