using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Entity.RevitEnum;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDocument
    {
        /// <summary>
        /// Draws the curve as a detail line in the view (the active view when none is given), as a guide, named after
        /// its line style (when one is given); the colour and weight (-1: the style's own) go with the style. Inside an
        /// open transaction it draws there, else in one of its own.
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

        /// <summary>Marks the point with a short cross of detail lines (100 mm arms) in the active view.</summary>
        public static List<DetailCurve> CreateLineByPoints(this Document document, XYZ point)
        {
            var arm = 100 / 304.8;
            return new List<DetailCurve>
            {
                CreateCurveByLines(document, Line.CreateBound(point - XYZ.BasisX * arm, point + XYZ.BasisX * arm)),
                CreateCurveByLines(document, Line.CreateBound(point - XYZ.BasisY * arm, point + XYZ.BasisY * arm)),
            };
        }
        /// <summary>
        /// A detail line in a view, in the named line style and colour (lineWeight -1: the style's
        /// own), made in a transaction of its own when none is open.
        /// </summary>
        public static DetailCurve CreateCurveByLines(Document document, Line line, View view, string lineStyleName, Color color, int lineWeight)
        {
            Transaction t = document.IsModifiable ? null : new Transaction(document, "创建详图线");
            t?.Start();
            var curve = document.Create.NewDetailCurve(view, line).SetLineColor(document, lineStyleName, color);
            t?.Commit();
            return curve;
        }

        /// <summary>The drawing text type of a height (mm) and font (see JtText.DFTextNode).</summary>
        public static TextNoteType DFTextNode(this Document document, out StringBuilder message, double textHeight = 3.5, FontType fontType = FontType.宋体) =>
            JtText.DFTextNode(document, out message, textHeight, fontType);

        /// <summary>Draws each curve as a detail line (see the single-curve form).</summary>
        public static List<DetailCurve> CreateCurveByLines<T>(this Document document, List<T> curves, View view = null, string styleName = null, Color color = null, int weight = -1) where T : Curve =>
            curves.Select(c => document.CreateCurveByLines(c, view, styleName, color, weight)).ToList();

    }
}



