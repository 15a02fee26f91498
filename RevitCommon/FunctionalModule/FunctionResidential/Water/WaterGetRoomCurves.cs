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
        /// <summary>The boundary curves of the rooms, moved to height z; rooms without a boundary are named in userMessage.</summary>
        public static List<Curve> GetRoomLineList(List<Room> rooms, Document document, double z, out StringBuilder cmdMessage, out StringBuilder userMessage)
        {
            cmdMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var result = new List<Curve>();
            foreach (var room in rooms)
            {
                var loops = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
                if (loops.Count == 0) userMessage.AppendLine(room.Name + ":房间没有边界");
                foreach (var c in loops.SelectMany(l => l).Select(s => s.GetCurve()))
                    result.Add(c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z))));
            }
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



