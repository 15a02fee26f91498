using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtRoom
    {
        /// <summary>The placed rooms (those with an area) that the plan shows.</summary>
        public static List<Room> GetRooms(this Document document, ViewPlan viewPlan) =>
            new FilteredElementCollector(document, viewPlan.Id).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();

        /// <summary>The room's boundary loops, each a list of curves.</summary>
        public static List<List<Curve>> GetCurve(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(l => l.Select(s => s.GetCurve()).ToList()).ToList();

        /// <summary>Whether the room is a balcony (its name says 阳台).</summary>
        public static bool IsBalcony(this Room room) => room.Name.Contains("阳台");

        /// <summary>Whether the room is a plumbing shaft (its name says 管井 or 水井).</summary>
        public static bool IsPlumbingWell(this Room room) => room.Name.Contains("管井") || room.Name.Contains("水井");

        /// <summary>Whether the point lies in the room in plan, whatever its height.</summary>
        public static bool IsPointInRoomZ(this Room room, XYZ point) =>
            room.IsPointInRoom(new XYZ(point.X, point.Y, (room.Level?.Elevation ?? 0) + 1 / 304.8));
    }
}
