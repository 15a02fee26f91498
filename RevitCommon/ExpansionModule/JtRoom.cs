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
    

        /// <summary>All placed rooms (those with an area) of the document.</summary>
        public static List<Room> GetRooms(this Document document) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();

        /// <summary>The rooms of every level that hold the point in plan, lowest level first.</summary>
        public static List<Room> GetVerticalRooms(this Document document, XYZ point) =>
            document.GetRooms().Where(r => r.IsPointInRoomZ(point)).OrderBy(r => r.Level?.Elevation ?? 0).ToList();

        /// <summary>Whether the point lies in the room in plan, whatever its height.</summary>
        public static bool IsPointInRoomZ(this Room room, XYZ point) =>
            room.IsPointInRoom(new XYZ(point.X, point.Y, (room.Level?.Elevation ?? 0) + 1 / 304.8));

        public static bool IsKitchen(this Room room) => room.Name.Contains("厨");

        public static bool IsBalcony(this Room room) => room.Name.Contains("阳台");

        public static bool IsBathroom(this Room room) => room.Name.Contains("卫");
}
}
