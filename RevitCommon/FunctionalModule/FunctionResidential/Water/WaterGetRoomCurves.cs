using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Text;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterGetRoomCurves
    {
        /// <summary>
        /// The curves that bound closed areas: curves with an end that no other curve meets are
        /// dropped, repeatedly, until every end is shared.
        /// </summary>
        public static List<Curve> ClosedArea(this List<Curve> curves)
        {
            var rest = curves.ToList();
            bool removed = true;
            while (removed)
            {
                removed = false;
                foreach (var c in rest.ToList())
                {
                    for (int i = 0; i < 2; i++)
                    {
                        XYZ end = c.GetEndPoint(i);
                        if (!rest.Any(o => o != c && (o.GetEndPoint(0).IsEqual(end) || o.GetEndPoint(1).IsEqual(end))))
                        {
                            rest.Remove(c);
                            removed = true;
                            break;
                        }
                    }
                }
            }
            return rest;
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
        /// <summary>
        /// The boundary curves of the rooms, moved to height z: their walls, with the opening of each door between
        /// two of the rooms cut out (joined to the door's line), so that a path map built on them passes from room
        /// to room through the doors only; a room-separation line that two of the rooms share is no obstacle and is
        /// left out. Rooms without a boundary are named in userMessage.
        /// </summary>
        public static List<Curve> GetRoomLineList(List<Room> rooms, Document document, double z, out StringBuilder cmdMessage, out StringBuilder userMessage)
        {
            cmdMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var ids = rooms.Select(r => r.Id).ToList();
            var segments = rooms.Select(r => r.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l).ToList()).ToList();
            var doors = rooms.SelectMany(r => r.GetDoors(document)).GroupBy(d => d.Id).Select(g => g.First())
                .Where(d => d.FromRoom != null && d.ToRoom != null && ids.Contains(d.FromRoom.Id) && ids.Contains(d.ToRoom.Id) && d.Host != null).ToList();
            var result = new List<Curve>();
            for (int i = 0; i < rooms.Count; i++)
            {
                if (segments[i].Count == 0) userMessage.AppendLine(rooms[i].Name + ":房间没有边界");
                foreach (var s in segments[i])
                {
                    if (!(document.GetElement(s.ElementId) is Wall) && s.ElementId != ElementId.InvalidElementId
                        && segments.Where((o, k) => k != i).Any(o => o.Any(t => t.ElementId == s.ElementId))) continue;
                    var pieces = new List<Curve> { s.GetCurve() };
                    foreach (var door in doors.Where(d => d.Host.Id == s.ElementId))
                        pieces = pieces.SelectMany(c => CutOpening(c, door.GetWinDoorLine())).ToList();
                    foreach (var c in pieces)
                        result.Add(c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z))));
                }
            }
            return result;
        }

        /// <summary>
        /// A wall's boundary line with a door's opening cut out: the parts on either side, and the short lines from
        /// them to the opening's ends (the jambs, where the boundary lies on the wall's face). The curve itself when
        /// the opening does not lie within it.
        /// </summary>
        private static List<Curve> CutOpening(Curve curve, Line opening)
        {
            if (!(curve is Line line) || !line.IsParallel(opening)) return new List<Curve> { curve };
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1), d = line.Direction.Normalize();
            XYZ o0 = opening.GetEndPoint(0), o1 = opening.GetEndPoint(1);
            double t0 = (o0 - a).DotProduct(d), t1 = (o1 - a).DotProduct(d);
            if (t0 > t1) { var t = t0; t0 = t1; t1 = t; var o = o0; o0 = o1; o1 = o; }
            if (t0 <= 1e-6 || t1 >= line.Length - 1e-6) return new List<Curve> { curve };
            XYZ p0 = a + d * t0, p1 = a + d * t1;
            var result = new List<Curve> { Line.CreateBound(a, p0), Line.CreateBound(p1, b) };
            XYZ j0 = new XYZ(o0.X, o0.Y, p0.Z), j1 = new XYZ(o1.X, o1.Y, p1.Z);
            if (p0.DistanceTo(j0) > 1 / 304.8) result.Add(Line.CreateBound(p0, j0));
            if (p1.DistanceTo(j1) > 1 / 304.8) result.Add(Line.CreateBound(p1, j1));
            return result;
        }

        /// <summary>The rooms' outline offset outward by offset (feet), as lines at height z.</summary>
        public static List<Line> GetRoomLines(Document document, List<Room> rooms, double z, double offset, out StringBuilder cmdMessage, out StringBuilder userMessage)
        {
            var curves = GetRoomLineList(rooms, document, z, out cmdMessage, out userMessage);
            if (curves.Count == 0) return new List<Line>();
            var offsetCurves = curves;
            Electric.ElectricLine.CreateViaOffset(curves, offset, true, ref offsetCurves);
            return offsetCurves.Select(c => (Line)c).ToList();
        }
    }
}



