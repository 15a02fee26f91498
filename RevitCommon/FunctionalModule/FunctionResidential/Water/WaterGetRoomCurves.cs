using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterGetRoomCurves
    {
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
