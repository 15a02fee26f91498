using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDocument
    {
        /// <summary>
        /// Draws the curve as a detail line in the view (the active view when none is given), as a guide. The
        /// stand-in keeps no line styles, so the style name, colour and weight only name how it would be drawn.
        /// </summary>
        public static DetailCurve CreateCurveByLines(Document document, Curve curve, View view = null, string styleName = null, Color color = null, int weight = -1)
        {
            if (document.IsModifiable) return document.Create.NewDetailCurve(view ?? document.ActiveView, curve);
            using (var transaction = new Transaction(document, "绘制线"))
            {
                transaction.Start();
                var line = document.Create.NewDetailCurve(view ?? document.ActiveView, curve);
                transaction.Commit();
                return line;
            }
        }

        /// <summary>Marks the point with a short cross of detail lines (100 mm arms) in the active view.</summary>
        public static List<DetailCurve> CreateLineByPoints(Document document, XYZ point)
        {
            var arm = 100 / 304.8;
            return new List<DetailCurve>
            {
                CreateCurveByLines(document, Line.CreateBound(point - XYZ.BasisX * arm, point + XYZ.BasisX * arm)),
                CreateCurveByLines(document, Line.CreateBound(point - XYZ.BasisY * arm, point + XYZ.BasisY * arm)),
            };
        }
    }
}
