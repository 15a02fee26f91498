// Stand-in for the Revit API (Autodesk.Revit.DB): RoomLoops, helper of the stand-in that finds a room's boundary among room-separation lines.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    internal static class RoomLoops
    {
        /// <summary>The smallest closed loop of the level's room-separation lines that holds the point, or null.</summary>
        public static List<BoundarySegment> Around(Document document, Level level, XYZ point)
        {
            var curves = document.Elements.OfType<CurveElement>()
                .Where(c => c.CategoryValue == BuiltInCategory.OST_RoomSeparationLines && c.LevelId == level.Id)
                .Select(c => c.GeometryCurve).ToList();
            var flat = new XYZ(point.X, point.Y, 0);
            List<BoundarySegment> best = null;
            double bestArea = double.MaxValue;
            var left = new List<Curve>(curves);
            while (left.Count > 0)
            {
                // Chain curves end to start until the loop closes.
                var loop = new List<Curve> { left[0] };
                left.RemoveAt(0);
                bool grown = true;
                while (grown && !Same(loop[0].GetEndPoint(0), loop[loop.Count - 1].GetEndPoint(1)))
                {
                    grown = false;
                    var end = loop[loop.Count - 1].GetEndPoint(1);
                    for (int i = 0; i < left.Count; i++)
                    {
                        if (Same(left[i].GetEndPoint(0), end)) { loop.Add(left[i]); left.RemoveAt(i); grown = true; break; }
                        if (Same(left[i].GetEndPoint(1), end)) { loop.Add(left[i].CreateReversed()); left.RemoveAt(i); grown = true; break; }
                    }
                }
                if (!Same(loop[0].GetEndPoint(0), loop[loop.Count - 1].GetEndPoint(1))) continue;
                var segments = loop.Select(c => new BoundarySegment(c, ElementId.InvalidElementId)).ToList();
                var probe = new Architecture.Room();
                probe.Loops.Add(segments);
                var area = System.Math.Abs(SpatialElement.SignedArea(segments));
                if (probe.ContainsInPlan(flat) && area < bestArea) { best = segments; bestArea = area; }
            }
            return best;
        }

        private static bool Same(XYZ a, XYZ b) => System.Math.Abs(a.X - b.X) < 1e-6 && System.Math.Abs(a.Y - b.Y) < 1e-6;
    }
}
