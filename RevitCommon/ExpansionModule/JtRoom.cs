using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtRoom
    {
        /// <summary>The placed rooms (those with an area) that the plan shows.</summary>
        public static List<Room> GetRooms(Document document, ViewPlan viewPlan) =>
            new FilteredElementCollector(document, viewPlan.Id).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();

        /// <summary>Whether a room is a pipe shaft (管井), by its name.</summary>
        public static bool IsPlumbingWell(this Room room) => room.Name.Contains("管井");

        /// <summary>The room's boundary loops, as curves.</summary>
        public static List<List<Curve>> GetCurve(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(l => l.Select(s => s.GetCurve()).ToList()).ToList();

        /// <summary>The walls that bound the room, loop by loop (each wall once a loop).</summary>
        public static List<List<Wall>> GetBoundsIsWall(this Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .Select(l => l.Select(s => document.GetElement(s.ElementId) as Wall).Where(w => w != null).Distinct().ToList()).ToList();

        /// <summary>Whether a point stands in the room in plan, whatever its height.</summary>
        public static bool IsPointInRoomZ(this Room room, XYZ point)
        {
            var z = room.Level?.Elevation ?? 0;
            return room.IsPointInRoom(new XYZ(point.X, point.Y, z + 1e-3));
        }
    }
}
