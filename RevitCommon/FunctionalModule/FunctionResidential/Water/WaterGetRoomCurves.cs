using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterGetRoomCurves
    {
        /// <summary>
        /// Closes a ring of straight pieces that do not quite meet (the faces of a building's outer
        /// walls): the pieces are put in a chain, each taken to the next one's end nearest it, and
        /// each pair of neighbours is cut or lengthened to the corner their lines make (pieces on
        /// one line are joined). The closed outline, one line a side.
        /// </summary>
        public static List<Curve> ClosedArea(List<Curve> curves)
        {
            var lines = curves.Select(c => c.GetLine()).ToList();
            if (lines.Count < 3) return lines.Cast<Curve>().ToList();
            var chain = new List<Line> { lines[0] };
            var rest = lines.Skip(1).ToList();
            while (rest.Count > 0)
            {
                var end = chain.Last().GetEndPoint(1);
                var next = rest.OrderBy(l => System.Math.Min(l.GetEndPoint(0).DistanceTo(end), l.GetEndPoint(1).DistanceTo(end))).First();
                rest.Remove(next);
                chain.Add(next.GetEndPoint(0).DistanceTo(end) <= next.GetEndPoint(1).DistanceTo(end) ? next : (Line)next.CreateReversed());
            }
            var sides = new List<Line>();
            foreach (var line in chain)
            {
                if (sides.Count > 0 && sides.Last().IsCollinear(line, 1e-4))
                    sides[sides.Count - 1] = Line.CreateBound(sides.Last().GetEndPoint(0), line.GetEndPoint(1));
                else sides.Add(line);
            }
            if (sides.Count > 1 && sides.Last().IsCollinear(sides[0], 1e-4))
            {
                sides[0] = Line.CreateBound(sides.Last().GetEndPoint(0), sides[0].GetEndPoint(1));
                sides.RemoveAt(sides.Count - 1);
            }
            var corners = sides.Select((l, i) => l.GetIntersectionPoint(sides[(i + 1) % sides.Count], 0, true) ?? l.GetEndPoint(1)).ToList();
            return sides.Select((l, i) => (Curve)Line.CreateBound(corners[(i + sides.Count - 1) % sides.Count], corners[i])).ToList();
        }
    

        /// <summary>
        /// The outline of a dwelling: the boundary pieces of its rooms that no other room of the
        /// list shares (a wall between two of its rooms is inside). The floor is that of the rooms.
        /// </summary>
        public static List<Curve> GetRoomLineList(List<Autodesk.Revit.DB.Architecture.Room> rooms, Document document, int floor, out System.Text.StringBuilder message, out System.Text.StringBuilder errorMessage)
        {
            message = new System.Text.StringBuilder();
            errorMessage = new System.Text.StringBuilder();
            if (rooms == null || rooms.Count == 0)
            {
                errorMessage.AddLine("第" + floor + "层的户型没有房间");
                return new List<Curve>();
            }
            var pieces = rooms.SelectMany(r => r.GetCurve().MergeCollection().Select(c => new { room = r, curve = c })).ToList();
            return pieces.Where(p => !pieces.Any(o => o.room.Id != p.room.Id && o.curve.GetLine().IsCollinear(p.curve.GetLine(), 300 / 304.8)
                                                   && o.curve.GetLine().GetParallelLinesPoint(p.curve.GetLine(), 0) != null))
                         .Select(p => p.curve).ToList();
        }
}
}
