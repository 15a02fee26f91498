using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDocument
    {
        /// <summary>
        /// Draws the curve as a detail line in the view (the active view when none is given), named after
        /// its line style; the colour and weight (-1: the style's own) go with the style. Inside an open
        /// transaction it draws there, else in one of its own.
        /// </summary>
        public static DetailCurve CreateCurveByLines(this Document document, Curve curve, View view = null, string styleName = null, Color color = null, int weight = -1)
        {
            Transaction t = document.IsModifiable ? null : new Transaction(document, "绘制线");
            t?.Start();
            var line = document.Create.NewDetailCurve(view ?? document.ActiveView, curve);
            if (styleName != null) line.Name = styleName;
            t?.Commit();
            return line;
        }

        /// <summary>Draws each curve as a detail line (see the single-curve form).</summary>
        public static List<DetailCurve> CreateCurveByLines<T>(this Document document, List<T> curves, View view = null, string styleName = null, Color color = null, int weight = -1) where T : Curve =>
            curves.Select(c => document.CreateCurveByLines(c, view, styleName, color, weight)).ToList();
    }
}
