using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtWall
    {
        /// <summary>The faces of a wall's solids.</summary>
        public static List<Face> GetAllFaces(Wall wall) =>
            wall.get_Geometry(JtOptions.SetOptions(true, false, ViewDetailLevel.Fine, null)).OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).ToList();

        /// <summary>The exterior walls a plan shows: the walls that bound a room on one side only (no room behind them).</summary>
        public static List<ElementId> GetOutWallIds(Document document, ViewPlan viewPlan)
        {
            var rooms = JtRoom.GetRooms(document, viewPlan);
            var result = new List<ElementId>();
            foreach (var wall in new FilteredElementCollector(document, viewPlan.Id).OfClass(typeof(Wall)).Cast<Wall>())
            {
                var c = wall.GetCurve();
                var mid = c.Evaluate(0.5, true);
                var n = wall.Orientation * (wall.Width / 2 + 0.1);
                bool a = rooms.Any(r => r.IsPointInRoomZ(mid + n)), b = rooms.Any(r => r.IsPointInRoomZ(mid - n));
                if (a != b) result.Add(wall.Id);
            }
            return result;
        }
    }
}
