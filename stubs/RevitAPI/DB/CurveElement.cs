// Stand-in for the Revit API (Autodesk.Revit.DB): CurveElement, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
namespace Autodesk.Revit.DB
{
    /// <summary>A line drawn in the model or in a view, along its location curve.</summary>
    public abstract class CurveElement : Element
    {
        public Curve GeometryCurve => ((LocationCurve)Location).Curve;
        private ElementId lineStyleId = ElementId.InvalidElementId;

        protected internal CurveElement() { CategoryValue = BuiltInCategory.OST_Lines; }

        /// <summary>
        /// The line style (a graphics style). The curve carries its style's name; one named but given no style
        /// (see the maker's CreateCurveByLines) answers the graphics style of that name.
        /// </summary>
        public Element LineStyle
        {
            get => lineStyleId != ElementId.InvalidElementId ? Document.GetElement(lineStyleId)
                : Name == null ? null : Document.Elements.OfType<GraphicsStyle>().FirstOrDefault(s => s.Name == Name);
            set
            {
                Touch();
                lineStyleId = value?.Id ?? ElementId.InvalidElementId;
                if (value != null) Name = value.Name;
            }
        }

        protected internal override void Read(JObject o) { base.Read(o); lineStyleId = ModelJson.Id(o["lineStyle"]); }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (lineStyleId != ElementId.InvalidElementId) o["lineStyle"] = lineStyleId.IntegerValue;
        }

        protected internal override BoundingBoxXYZ GetBox()
        {
            XYZ a = GeometryCurve.GetEndPoint(0), b = GeometryCurve.GetEndPoint(1);
            return new BoundingBoxXYZ
            {
                Min = new XYZ(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), System.Math.Min(a.Z, b.Z)),
                Max = new XYZ(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), System.Math.Max(a.Z, b.Z))
            };
        }

        internal static T Make<T>(Document document, T element, Curve curve, ElementId ownerViewId) where T : CurveElement
        {
            element.Location = new LocationCurve(element, curve);
            element.OwnerViewId = ownerViewId;
            return document.AddElement(element);
        }
    }
}




