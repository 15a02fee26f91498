using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricCreateClass
    {
        /// <summary>
        /// Draws the curves as detail curves of the active view, named after the line style
        /// (styleName, drawn in color). With useTransaction the drawing runs in its own transaction,
        /// else inside the caller's. With inActiveView false nothing is drawn.
        /// </summary>
        public static List<DetailCurve> CreateDetailCurve(Document document, IEnumerable<Curve> curves, string styleName, Color color, bool useTransaction = true, bool inActiveView = true)
        {
            var created = new List<DetailCurve>();
            if (!inActiveView) return created;
            Transaction t = useTransaction ? new Transaction(document, "创建详图线") : null;
            t?.Start();
            foreach (var c in curves)
            {
                var dc = document.Create.NewDetailCurve(document.ActiveView, c);
                dc.Name = styleName;
                created.Add(dc);
            }
            t?.Commit();
            return created;
        }
    }
}
