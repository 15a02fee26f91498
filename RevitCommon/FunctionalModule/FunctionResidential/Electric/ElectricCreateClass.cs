using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricCreateClass
    {
        /// <summary>
        /// Draws the curves as detail curves of the active view, named after their line style
        /// (styleName, in color), regenerating the document afterwards when regenerate is true. With
        /// useTransaction the drawing runs in its own transaction, else inside the caller's.
        /// </summary>
        public static List<DetailCurve> CreateDetailCurve(Document document, IEnumerable<Curve> curves, string styleName, Color color, bool regenerate = false, bool useTransaction = true)
        {
            var created = new List<DetailCurve>();
            Transaction t = useTransaction ? new Transaction(document, "创建详图线") : null;
            t?.Start();
            foreach (var c in curves)
            {
                var dc = document.Create.NewDetailCurve(document.ActiveView, c);
                dc.Name = styleName;
                created.Add(dc);
            }
            if (regenerate) document.Regenerate();
            t?.Commit();
            return created;
        }
        /// <summary>
        /// Draws the lines as detail lines in the active view (a check drawing). The stand-in keeps no line styles,
        /// so the style name and colour only name how they would be drawn. Unless inTransaction, the drawing runs in its
        /// own transaction, committed when keep, else rolled back.
        /// </summary>
        public static List<DetailCurve> CreateDetailCurve(this Document document, List<Line> lines, string styleName, Color color, bool inTransaction, bool keep)
        {
            var result = new List<DetailCurve>();
            Transaction t = inTransaction ? null : new Transaction(document, "创建详图线");
            t?.Start();
            foreach (var line in lines) result.Add(document.Create.NewDetailCurve(document.ActiveView, line));
            if (keep) t?.Commit(); else t?.RollBack();
            return result;
        }
    }
}

