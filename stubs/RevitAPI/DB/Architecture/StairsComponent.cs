// Stand-in for the Revit API (Autodesk.Revit.DB): StairsComponent, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A run or landing of a stair: its footprint outline and its walking path (in the model file: "footprint" and "path", lists of curves).</summary>
    public abstract class StairsComponent : Element
    {
        private List<Curve> footprint = new List<Curve>(), path = new List<Curve>();

        protected internal StairsComponent() { CategoryValue = BuiltInCategory.OST_Stairs; }

        public CurveLoop GetFootprintBoundary() => CurveLoop.Create(footprint.ToList());

        public CurveLoop GetStairsPath() => CurveLoop.Create(path.ToList());

        protected internal override BoundingBoxXYZ GetBox()
        {
            var points = footprint.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            if (points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            footprint = (o["footprint"] as JArray)?.Select(ModelJson.Curve).ToList() ?? new List<Curve>();
            path = (o["path"] as JArray)?.Select(ModelJson.Curve).ToList() ?? new List<Curve>();
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            o["footprint"] = new JArray(footprint.Select(ModelJson.Write));
            o["path"] = new JArray(path.Select(ModelJson.Write));
        }
    }
}
