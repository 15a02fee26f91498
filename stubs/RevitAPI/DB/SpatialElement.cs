// Stand-in for the Revit API (Autodesk.Revit.DB): SpatialElement, plain, for running the add-in outside Revit.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>An area bounded by closed loops of segments (each may name the wall it runs along).</summary>
    public class SpatialElement : Element
    {
        internal List<List<BoundarySegment>> Loops { get; } = new List<List<BoundarySegment>>();

        protected internal SpatialElement() { }

        public string Number { get; set; } = "";

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Loops.Select(l => (IList<BoundarySegment>)l.ToList()).ToList();

        /// <summary>The area of the outer loop less the inner loops, in square feet.</summary>
        public double Area => Loops.Select((l, i) => (i == 0 ? 1 : -1) * System.Math.Abs(SignedArea(l))).Sum();

        internal static double SignedArea(List<BoundarySegment> loop)
        {
            double a = 0;
            foreach (var s in loop)
            {
                var pts = s.GetCurve().Tessellate();
                for (int i = 0; i + 1 < pts.Count; i++) a += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y;
            }
            return a / 2;
        }

        /// <summary>Whether a point lies inside the outer loop and outside the inner loops, in plan.</summary>
        internal bool ContainsInPlan(XYZ p)
        {
            bool inside = false;
            for (int k = 0; k < Loops.Count; k++)
            {
                bool inLoop = false;
                var pts = Loops[k].SelectMany(s => s.GetCurve().Tessellate().Take(s.GetCurve().Tessellate().Count - 1)).ToList();
                for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
                    if (OnEdge(p, pts[j], pts[i])) return true;
                    else if ((pts[i].Y > p.Y) != (pts[j].Y > p.Y) && p.X < (pts[j].X - pts[i].X) * (p.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                        inLoop = !inLoop;
                if (k == 0) inside = inLoop; else if (inLoop) inside = false;
            }
            return inside;
        }

        /// <summary>Whether a point lies on an edge in plan, within Revit's vertex tolerance: the boundary belongs to the area.</summary>
        private static bool OnEdge(XYZ p, XYZ a, XYZ b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            double t = len2 == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return ex * ex + ey * ey <= Curve.VertexTolerance * Curve.VertexTolerance;
        }

        protected internal override void Read(JObject o)
        {
            base.Read(o);
            Number = (string)o["number"] ?? "";
            Loops.Clear();
            foreach (JArray loop in (o["boundary"] as JArray) ?? new JArray())
                Loops.Add(loop.Select(s => new BoundarySegment(ModelJson.Curve(s), ModelJson.Id(s["wall"]))).ToList());
        }

        protected internal override void Write(JObject o)
        {
            base.Write(o);
            if (Number != "") o["number"] = Number;
            o["boundary"] = new JArray(Loops.Select(l => new JArray(l.Select(s =>
            {
                var c = ModelJson.Write(s.GetCurve());
                if (s.ElementId != ElementId.InvalidElementId) c["wall"] = s.ElementId.IntegerValue;
                return c;
            }))));
        }
    }
}
