// Stand-in for the Revit API (Autodesk.Revit.DB): Dimension, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A linear dimension in one view along a line between references; its value is the span of the referenced points along the line.</summary>
    public class Dimension : Element
    {
        private readonly List<XYZ> points = new List<XYZ>();

        protected internal Dimension() { CategoryValue = BuiltInCategory.OST_Dimensions; }

        public Curve Curve => (Location as LocationCurve)?.Curve;
        public DimensionType DimensionType => Document?.GetElement(TypeId) as DimensionType;

        /// <summary>The distance (feet) between the outermost referenced points, measured along the line.</summary>
        public double? Value
        {
            get
            {
                if (!(Curve is Line line) || points.Count < 2) return null;
                var t = points.Select(p => (p - line.Origin).DotProduct(line.Direction)).ToList();
                return t.Max() - t.Min();
            }
        }

        internal static Dimension Make(Document document, View view, Line line, ReferenceArray references, DimensionType type)
        {
            var d = new Dimension { OwnerViewId = view.Id, TypeId = type?.Id ?? ElementId.InvalidElementId };
            d.Location = new LocationCurve(d, line);
            foreach (Reference r in references)
            {
                var p = r.GlobalPoint ?? (document.GetElement(r.ElementId)?.Location as LocationPoint)?.Point;
                if (p != null) d.points.Add(p);
            }
            return document.AddElement(d);
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            points.Clear();
            foreach (var p in (o["points"] as JArray) ?? new JArray()) points.Add(ModelJson.Point(p));
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["points"] = new JArray(points.Select(ModelJson.Write));
            if (Value != null) o["value"] = Value.Value;
        }
    }
}
