using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtElement
    {
        /// <summary>
        /// The plan view of the element's level (the level itself for a Level) whose name holds
        /// viewName; with no name, the first plan of that level. Templates are passed over. Null,
        /// with a note in message, when there is none.
        /// </summary>
        public static ViewPlan GetViewPlan(this Element element, Document document, ViewFamilyType viewFamilyType = null, string viewName = null, StringBuilder message = null)
        {
            var levelId = element is Level ? element.Id : element is Room room ? room.LevelId : element.LevelId;
            var plan = new FilteredElementCollector(document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .Where(v => !v.IsTemplate && v.GenLevel != null && v.GenLevel.Id == levelId)
                .FirstOrDefault(v => viewName == null || v.Name.Contains(viewName));
            if (plan == null) message?.AppendLine("没有找到标高" + document.GetElement(levelId)?.Name + "的视图" + viewName);
            return plan;
        }

        /// <summary>The element's location curve (null for elements placed at a point).</summary>
        public static Curve GetCurve(this Element element) => (element.Location as LocationCurve)?.Curve;

        /// <summary>The element's parameter of that name, or null.</summary>
        public static Parameter GetParameter(this Element element, string name) => element.LookupParameter(name);

        /// <summary>The element's insertion point (its location point).</summary>
        public static XYZ GetPoint(this Element element) => (element.Location as LocationPoint)?.Point;

        /// <summary>The element's height above its level ("偏移"), feet; 0 when it has none.</summary>
        public static double GetElementOffset(this Element element) =>
            (element.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM) ?? element.LookupParameter("偏移"))?.AsDouble() ?? 0;

        /// <summary>Whether the element is still in the document.</summary>
        public static bool IsValid(this Element element, Document document) => element != null && document.GetElement(element.Id) != null;

        /// <summary>The element's built-in parameter.</summary>
        public static Parameter GetParameter(this Element element, BuiltInParameter parameter) => element.get_Parameter(parameter);

        /// <summary>Draws an element's lines in a colour in a view.</summary>
        public static void SetColor(this ElementId elementId, Color color, View view) =>
            view.SetElementOverrides(elementId, new OverrideGraphicSettings().SetProjectionLineColor(color));

        /// <summary>Of the plans given, the first on the element's level (the level itself for a Level); null when none is.</summary>
        public static ViewPlan GetViewPlan(this Element element, Document document, System.Collections.Generic.List<ViewPlan> viewPlans)
        {
            var levelId = element is Level ? element.Id : element.LevelId;
            return viewPlans.FirstOrDefault(v => v.GenLevel != null && v.GenLevel.Id == levelId);
        }

    }
}






