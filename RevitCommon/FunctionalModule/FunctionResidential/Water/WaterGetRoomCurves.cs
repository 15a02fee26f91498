using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterGetRoomCurves
    {
        /// <summary>
        /// Closes an outline in place: each loose end (an end no other curve shares) is joined by a
        /// new line to the nearest other loose end. Returns the list.
        /// </summary>
        public static List<Curve> ClosedArea(this List<Curve> curves)
        {
            var ends = curves.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            var loose = ends.Where(p => ends.Count(q => q.DistanceTo(p) < 0.001) == 1).ToList();
            var joined = new List<XYZ>();
            foreach (var p in loose)
            {
                if (joined.Contains(p)) continue;
                var partner = loose.Where(q => q != p && !joined.Contains(q) && q.DistanceTo(p) >= 0.001).OrderBy(q => q.DistanceTo(p)).FirstOrDefault();
                if (partner == null) continue;
                curves.Add(Line.CreateBound(p, partner));
                joined.Add(p);
                joined.Add(partner);
            }
            return curves;
        }
    }
}
