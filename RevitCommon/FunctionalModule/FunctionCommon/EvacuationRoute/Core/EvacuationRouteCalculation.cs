using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.EvacuationRoute.Core
{
    public static class EvacuationRouteCalculation
    {
        /// <summary>
        /// The evacuation routes of the plan, merged: the axis of each corridor the view shows (the
        /// line midway between its two longest parallel sides), joined where they continue one another.
        /// A corridor without two parallel sides is noted in message.
        /// </summary>
        public static List<Line> GetMergeRouteLines(ExternalCommandData commandData, Document document, ViewPlan view, out StringBuilder message)
        {
            message = new StringBuilder();
            var routes = new List<Line>();
            foreach (var room in JtRoom.GetRooms(document, view).Where(r => r.IsCorridor()))
            {
                var sides = room.GetCurve().First().Select(c => c.GetLine()).OrderByDescending(l => l.Length).ToList();
                var first = sides.First();
                var second = sides.Skip(1).FirstOrDefault(l => l.Direction.IsVectorsEqual(first.Direction, true, 1e-6) && l.GetDistance(first) > 1e-6);
                if (second == null) { message.AppendLine(room.Name + ": 没有平行边"); continue; }
                var half = first.ToLineVector(second) * (first.GetDistance(second) / 2);
                routes.Add(Line.CreateBound(first.GetEndPoint(0) + half, first.GetEndPoint(1) + half));
            }
            JtCurve.Merge(ref routes, 0);
            return routes;
        }
    }
}
