// Stand-in for the Revit API (Autodesk.Revit.DB): Dimension, plain, for running the add-in outside Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A dimension string in a view: its line, the references it measures between, and the value
    /// (for two references: their distance along the line).
    /// </summary>
    public class Dimension : Element
    {
        private List<ElementId> refs = new List<ElementId>();
        private List<double> values = new List<double>();

        protected internal Dimension() { CategoryValue = BuiltInCategory.OST_Dimensions; }

        public Curve Curve => ((LocationCurve)Location).Curve;
        public DimensionType DimensionType { get => Document.GetElement(TypeId) as DimensionType; set => ChangeTypeId(value.Id); }
        public int NumberOfSegments => values.Count > 1 ? values.Count : 0;
        public double? Value => values.Count == 1 ? values[0] : null;
        /// <summary>
        /// Always the value in feet times 304.8, rounded to whole millimetres with no unit,
        /// whatever the model's units or the dimension type; Revit formats ValueString by those.
        /// For example, 0.5 ft becomes 152.4 and then "152".
        /// </summary>
        public string ValueString => Value.HasValue ? Math.Round(Value.Value * 304.8).ToString() : null;

        public ReferenceArray References
        {
            get { var a = new ReferenceArray(); foreach (var id in refs) a.Append(new Reference(id, null)); return a; }
        }

        /// <summary>The segment lengths between successive references, measured along the line.</summary>
        internal void Measure(Line line, ReferenceArray references)
        {
            refs = references.items.Select(r => r.ElementId).ToList();
            var dir = line.Direction;
            // As in Revit, the segments run between the references in their order along the line.
            var ts = references.items.Select(r => PointOf(r).DotProduct(dir)).OrderBy(t => t).ToList();
            values = new List<double>();
            for (int i = 1; i < ts.Count; i++) values.Add(Math.Abs(ts[i] - ts[i - 1]));
        }

        private XYZ PointOf(Reference r)
        {
            if (r.GlobalPoint != null) return r.GlobalPoint;
            var e = Document.GetElement(r.ElementId);
            if (e?.Location is LocationPoint lp) return lp.Point;
            if (e?.Location is LocationCurve lc) return lc.Curve.GetEndPoint(0);
            if (e is Grid g) return g.Curve.GetEndPoint(0);
            var box = e?.get_BoundingBox(null);
            return box == null ? XYZ.Zero : (box.Min + box.Max) / 2;
        }

        private int leader = 1;

        protected internal override void AddBuiltInParameters(List<Parameter> list)
        {
            base.AddBuiltInParameters(list);
            list.Add(new Parameter(this, BuiltInParameter.DIM_LEADER, "引线", StorageType.Integer, () => leader, v => leader = (int)v));
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            refs = ((o["references"] as JArray) ?? new JArray()).Select(i => new ElementId((int)i)).ToList();
            values = ((o["values"] as JArray) ?? new JArray()).Select(v => (double)v).ToList();
            leader = (int?)o["leader"] ?? 1;
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["references"] = new JArray(refs.Select(i => i.IntegerValue));
            o["values"] = new JArray(values);
            if (leader != 1) o["leader"] = leader;
        }

        /// <summary>The segments of a dimension with more than two references (empty otherwise).</summary>
        public DimensionSegmentArray Segments
        {
            get { var a = new DimensionSegmentArray(); if (values.Count > 1) foreach (var v in values) a.items.Add(new DimensionSegment(v)); return a; }
        }
        private readonly List<XYZ> points = new List<XYZ>();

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
    }
}

