using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtDetailCurve
    {
        /// <summary>Gives a detail line the line style of that name (when the document has it) and draws it in a colour in its view.</summary>
        public static DetailCurve SetLineColor(this DetailCurve detailCurve, Document document, string lineStyleName, Color color, int lineWeight = -1)
        {
            var style = new FilteredElementCollector(document).OfClass(typeof(GraphicsStyle)).FirstOrDefault(s => s.Name == lineStyleName);
            if (style != null) detailCurve.LineStyle = style;
            var view = document.GetElement(detailCurve.OwnerViewId) as View;
            view?.SetElementOverrides(detailCurve.Id, new OverrideGraphicSettings().SetProjectionLineColor(color));
            return detailCurve;
        }
    }
}

