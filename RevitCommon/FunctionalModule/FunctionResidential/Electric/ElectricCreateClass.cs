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
    }
}
