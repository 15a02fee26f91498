// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture): StairsRun, plain, for running the add-in outside Revit.
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>One run of a stair (model field "stairs": the stair it belongs to), walked along its path line.</summary>
    public class StairsRun : StairsComponent
    {
        internal ElementId StairsId { get; private set; } = ElementId.InvalidElementId;

        protected internal StairsRun() { CategoryValue = BuiltInCategory.OST_StairsRuns; }

        public Stairs GetStairs() => Document.GetElement(StairsId) as Stairs;

        /// <summary>The walk line of the run (its location curve).</summary>
        public CurveLoop GetStairsPath() => CurveLoop.Create(new[] { ((LocationCurve)Location).Curve });

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            StairsId = ModelJson.Id(o["stairs"]);
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (StairsId != ElementId.InvalidElementId) o["stairs"] = StairsId.IntegerValue;
        }

        public double ActualRunWidth => LookupParameter("宽度")?.AsDouble() ?? 0;

        protected internal override BoundingBoxXYZ GetBox()
        {
            if (!(Location is LocationCurve lc)) return null;
            var half = ActualRunWidth / 2;
            var points = lc.Curve.Tessellate();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X) - half, points.Min(p => p.Y) - half, points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X) + half, points.Max(p => p.Y) + half, points.Max(p => p.Z)),
            };
        }
    }
}


