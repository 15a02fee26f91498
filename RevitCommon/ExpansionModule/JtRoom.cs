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

        /// <summary>The rooms on every level whose plan holds the point (the rooms stacked above and below it).</summary>
        public static List<Room> GetVerticalRooms(this Document document, XYZ point) =>
            new FilteredElementCollector(document).OfClass(typeof(Room)).Cast<Room>()
                .Where(r => r.Level != null && r.IsPointInRoom(new XYZ(point.X, point.Y, r.Level.Elevation + 1 / 304.8)))
                .OrderBy(r => r.Level.Elevation).ToList();

        /// <summary>The room's boundary loops.</summary>
        public static List<List<Curve>> GetCurve(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(l => l.Select(s => s.GetCurve()).ToList()).ToList();

        /// <summary>The doors that open into the room (on its level, with the room on one side).</summary>
        public static List<FamilyInstance> GetDoors(this Room room, Document document) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(d => d.LevelId == room.LevelId && (d.FromRoom?.Id == room.Id || d.ToRoom?.Id == room.Id)).ToList();

        /// <summary>The corners of each boundary loop: where each segment meets the next.</summary>
        public static List<List<XYZ>> GetBoundaryIntersection(Room room, Document document) =>
            GetCurve(room).Select(loop => loop.Select(c => c.GetEndPoint(1)).ToList()).ToList();

        /// <summary>The room's name.</summary>
        public static string GetName(this Room room) => room.Name;

        /// <summary>
        /// The ids of the elements the room holds: the family instances (not drawn in a view) whose point lies
        /// in it.
        /// </summary>
        public static List<ElementId> GetAllElements(this Room room, Document document) =>
            new FilteredElementCollector(document).WhereElementIsNotElementType().Where(e => e is FamilyInstance && !e.ViewSpecific && e.Location != null)
                .Where(e => room.IsPointInRoom(e.GetPoint().UniteZ(room.Level.Elevation + 1 / 304.8))).Select(e => e.Id).ToList();

        /// <summary>The elements that bound the room (mostly walls), each with the boundary segment along it.</summary>
        public static Dictionary<Element, Curve> GetRoomElementAndCurve(this Room room, Document document)
        {
            var result = new Dictionary<Element, Curve>();
            foreach (var loop in room.GetBoundarySegments(new SpatialElementBoundaryOptions()))
                foreach (var s in loop)
                {
                    var e = document.GetElement(s.ElementId);
                    if (e != null && !result.ContainsKey(e)) result.Add(e, s.GetCurve());
                }
            return result;
        }

        /// <summary>Whether the room is a kitchen (its name holds "厨").</summary>
        public static bool IsKitchen(this Room room) => room.Name.IsKitchen();

        /// <summary>Whether the room is a laundry or wash room (its name holds "洗衣" or "盥洗").</summary>
        public static bool IsWashRoom(this Room room) => room.Name.Contains("洗衣") || room.Name.Contains("盥洗");

        /// <summary>Whether the room is a bathroom (its name holds "卫").</summary>
        public static bool IsBathroom(this Room room) => room.Name.IsBathroom();

        /// <summary>Whether the room is a balcony (its name holds "阳台").</summary>
        public static bool IsBalcony(this Room room) => room.Name.IsBalcony();

        /// <summary>Whether the list holds the room.</summary>
        public static bool IsContains(this List<Room> rooms, Room room) => room != null && rooms.Exists(r => r.Id.IntegerValue == room.Id.IntegerValue);

        /// <summary>A wash-up room (盥洗室).</summary>
        public static bool IsGxs(this Room room) => room.Name.Contains("盥洗");

        /// <summary>A kitchen (厨房).</summary>
        public static bool IsCf(this Room room) => room.Name.Contains("厨");

        /// <summary>For each boundary loop, the walls it runs along with the boundary segment of each (the first, if a wall bounds it twice).</summary>
        public static List<Dictionary<Wall, Curve>> GetWallAndCurve(this Room room, Document document)
        {
            var result = new List<Dictionary<Wall, Curve>>();
            foreach (var loop in room.GetBoundarySegments(new SpatialElementBoundaryOptions()))
            {
                var walls = new Dictionary<Wall, Curve>();
                foreach (var segment in loop)
                    if (document.GetElement(segment.ElementId) is Wall wall && !walls.ContainsKey(wall)) walls.Add(wall, segment.GetCurve());
                result.Add(walls);
            }
            return result;
        }

        /// <summary>For each boundary loop, the walls it runs along.</summary>
        public static List<List<Wall>> GetBoundsIsWall(this Room room, Document document) =>
            room.GetWallAndCurve(document).Select(d => d.Keys.ToList()).ToList();
    }
}
