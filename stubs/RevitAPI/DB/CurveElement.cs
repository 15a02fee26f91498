// Stand-in for the Revit API (Autodesk.Revit.DB): CurveElement, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>An element drawn along a curve (detail, model or room-boundary line), with its line style.</summary>
    public class CurveElement : Element
    {
        private ElementId lineStyleId = ElementId.InvalidElementId;

        protected internal CurveElement() { CategoryValue = BuiltInCategory.OST_Lines; }

        public Curve GeometryCurve => (Location as LocationCurve)?.Curve;

        /// <summary>The line style: a GraphicsStyle element.</summary>
        public Element LineStyle
        {
            get => Document?.GetElement(lineStyleId);
            set { Touch(); lineStyleId = value?.Id ?? ElementId.InvalidElementId; }
        }

        internal static T Make<T>(Document document, T element, Curve curve, ElementId ownerViewId) where T : CurveElement
        {
            element.Location = new LocationCurve(element, curve);
            element.OwnerViewId = ownerViewId;
            return document.AddElement(element);
        }

        protected internal override void Read(JObject o) { base.Read(o); lineStyleId = ModelJson.Id(o["lineStyle"]); }
        protected internal override void Write(JObject o) { base.Write(o); if (lineStyleId != ElementId.InvalidElementId) o["lineStyle"] = lineStyleId.IntegerValue; }
    }
}
