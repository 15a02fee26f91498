// Stand-in for the Revit API (Autodesk.Revit.DB): CurveElement, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A line drawn in the model or a view, along its curve, with a line style.</summary>
    public abstract class CurveElement : Element
    {
        private ElementId lineStyleId = ElementId.InvalidElementId;

        protected internal CurveElement() { CategoryValue = BuiltInCategory.OST_Lines; }

        public Curve GeometryCurve => (Location as LocationCurve)?.Curve;

        public Element LineStyle
        {
            get => Document.GetElement(lineStyleId);
            set { Touch(); lineStyleId = value?.Id ?? ElementId.InvalidElementId; }
        }

        protected internal override void Read(JObject o) { base.Read(o); lineStyleId = ModelJson.Id(o["lineStyle"]); }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (lineStyleId != ElementId.InvalidElementId) o["lineStyle"] = lineStyleId.IntegerValue;
        }
    }
}
