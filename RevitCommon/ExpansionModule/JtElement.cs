using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;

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

        /// <summary>The outline of the element's bounding box in plan, widened by offset on each side (four lines at its base).</summary>
        public static List<T> GetBoundingBoxCurves<T>(this Element element, View view, double offset) where T : Curve
        {
            var box = element.get_BoundingBox(view);
            double z = box.Min.Z, x0 = box.Min.X - offset, y0 = box.Min.Y - offset, x1 = box.Max.X + offset, y1 = box.Max.Y + offset;
            XYZ a = new XYZ(x0, y0, z), b = new XYZ(x1, y0, z), c = new XYZ(x1, y1, z), d = new XYZ(x0, y1, z);
            return new List<Curve> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) }.OfType<T>().ToList();
        }

    }
}







