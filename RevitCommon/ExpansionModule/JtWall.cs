using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWall
    {
        /// <summary>
        /// The exterior walls the plan shows, by their location curve: a wall is exterior when,
        /// from its midpoint, one side of it meets no other wall.
        /// </summary>
        public static Dictionary<Curve, ElementId> GetCurvesAndOutWallId(this Document document, ViewPlan viewPlan)
        {
            var walls = new FilteredElementCollector(document, viewPlan.Id).OfClass(typeof(Wall)).Cast<Wall>()
                .Where(w => w.Location is LocationCurve).ToList();
            var result = new Dictionary<Curve, ElementId>();
            foreach (var wall in walls)
            {
                var curve = ((LocationCurve)wall.Location).Curve;
                XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1), mid = (a + b) / 2;
                var d = (b - a).Normalize();
                var normal = new XYZ(-d.Y, d.X, 0);
                bool Open(XYZ dir) => !walls.Where(o => o.Id != wall.Id).Any(o =>
                {
                    var c = ((LocationCurve)o.Location).Curve;
                    var start = new XYZ(mid.X, mid.Y, 0) + dir * (wall.Width / 2);
                    var ray = Line.CreateBound(start, start + dir * 10000);
                    var flat = Line.CreateBound(c.GetEndPoint(0).UniteZ(), c.GetEndPoint(1).UniteZ());
                    return ray.Intersect(flat) == SetComparisonResult.Overlap;
                });
                if (Open(normal) || Open(normal.Negate())) result[curve] = wall.Id;
            }
            return result;
        }
    }
}
