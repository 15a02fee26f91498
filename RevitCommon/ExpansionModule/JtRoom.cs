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

        /// <summary>The document's placed rooms (those with an area).</summary>
        public static List<Room> GetRooms(Document document) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();

        /// <summary>The room's name (without its number).</summary>
        public static string GetName(Room room) => room.Name;

        /// <summary>The walls bounding the room, per boundary loop in boundary order (a wall once per segment).</summary>
        public static List<List<Wall>> GetBoundsIsWall(Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .Select(l => l.Select(s => document.GetElement(s.ElementId)).OfType<Wall>().ToList()).ToList();

        /// <summary>The doors that open from or into the room.</summary>
        public static List<FamilyInstance> GetDoors(this Room room, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Doors).Cast<FamilyInstance>()
                .Where(d => d.FromRoom?.Id == room.Id || d.ToRoom?.Id == room.Id).ToList();

        /// <summary>Whether the room is a living room (客厅 / 起居室).</summary>
        public static bool IsLivingRoom(this Room room) => room.Name.Contains("客厅") || room.Name.Contains("起居");

        /// <summary>The curves of the room's boundary, per loop (the outer loop first).</summary>
        public static List<List<Curve>> GetCurve(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(l => l.Select(s => s.GetCurve()).ToList()).ToList();

        /// <summary>Whether the room is a toilet room (卫生间 / 卫 / 厕所).</summary>
        public static bool IsBathroom(this Room room) => room.Name.Contains("卫") || room.Name.Contains("厕");

        /// <summary>Whether the room is a wash room (盥洗室 / 洗漱间 / 洗手间前室).</summary>
        public static bool IsWashRoom(this Room room) => room.Name.Contains("盥洗") || room.Name.Contains("洗漱") || room.Name.Contains("洗手");

        /// <summary>
        /// The outer outline of a set of rooms: the boundary curves that have one of the rooms on one
        /// side only (tested 0.1 ft either side of their middle).
        /// </summary>
        public static List<Curve> GetMaxBounds(List<Room> rooms, Document document, ViewPlan viewPlan)
        {
            var all = rooms.SelectMany(r => r.GetCurve().MergeCollection()).ToList();
            return all.Where(c =>
            {
                var line = c.GetLine();
                XYZ mid = line.GetEvaluate(), side = line.Direction.GetVertical()[0] * 0.1;
                bool a = rooms.Any(r => r.IsPointInRoom((mid + side).UniteZ(r.Level.Elevation + 0.01)));
                bool b = rooms.Any(r => r.IsPointInRoom((mid - side).UniteZ(r.Level.Elevation + 0.01)));
                return a != b;
            }).ToList();
        }

        /// <summary>The rooms on any level that stand over or under the point (contain it in plan).</summary>
        public static List<Room> GetVerticalRooms(Document document, XYZ point) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>()
                .Where(r => r.Level != null && r.IsPointInRoom(point.UniteZ(r.Level.Elevation + 0.01))).ToList();

        /// <summary>Whether the point lies in the room in plan (tested just above the room's level).</summary>
        public static bool IsPointInRoomZ(this Room room, XYZ point) => room.IsPointInRoom(point.UniteZ(room.Level.Elevation + 0.01));

        /// <summary>The room's boundary segments that are walls, per loop: each wall with its segment's curve (a wall once a loop).</summary>
        public static List<Dictionary<Wall, Curve>> GetWallAndCurve(this Room room, Document document)
        {
            var result = new List<Dictionary<Wall, Curve>>();
            foreach (var loop in room.GetBoundarySegments(new SpatialElementBoundaryOptions()))
            {
                var pairs = new Dictionary<Wall, Curve>();
                foreach (var segment in loop)
                    if (document.GetElement(segment.ElementId) is Wall wall && !pairs.Keys.Any(w => w.Id == wall.Id)) pairs.Add(wall, segment.GetCurve());
                result.Add(pairs);
            }
            return result;
        }

        /// <summary>The ids of the family instances standing in the room (their point inside it).</summary>
        public static List<ElementId> GetAllElements(this Room room, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => f.GetPoint() != null && room.IsPointInRoomZ(f.GetPoint())).Select(f => f.Id).ToList();

        /// <summary>Whether the room is a corridor (走廊 / 走道 / 过道).</summary>
        public static bool IsCorridor(this Room room) => room.Name.Contains("走廊") || room.Name.Contains("走道") || room.Name.Contains("过道");
    }
}
