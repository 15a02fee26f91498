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

        /// <summary>A bathroom (卫生间, 主卫, 次卫 ...).</summary>
        public static bool IsBathroom(this Room room) => room.Name.Contains("卫");

        /// <summary>A wash-up room (盥洗室).</summary>
        public static bool IsGxs(this Room room) => room.Name.Contains("盥洗");

        /// <summary>A kitchen (厨房).</summary>
        public static bool IsCf(this Room room) => room.Name.Contains("厨");

        /// <summary>A balcony (阳台).</summary>
        public static bool IsBalcony(this Room room) => room.Name.Contains("阳台");

        /// <summary>A laundry (洗衣房, 洗衣间).</summary>
        public static bool IsWashRoom(this Room room) => room.Name.Contains("洗衣");

        /// <summary>The room's boundary loops, outer first.</summary>
        public static List<List<Curve>> GetCurve(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(l => l.Select(s => s.GetCurve()).ToList()).ToList();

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

        /// <summary>The doors that open from or into the room.</summary>
        public static List<FamilyInstance> GetDoors(this Room room, Document document) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(d => d.FromRoom?.Id == room.Id || d.ToRoom?.Id == room.Id).ToList();

        /// <summary>The family instances standing in the room.</summary>
        public static List<ElementId> GetAllElements(this Room room, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => !f.ViewSpecific && f.Location is LocationPoint && room.IsPointInRoom(f.GetPoint().UniteZ(room.Level.Elevation + 1 / 304.8)))
                .Select(f => f.Id).ToList();

        /// <summary>A kitchen (厨房).</summary>
        public static bool IsKitchen(this Room room) => room.Name.Contains("厨");

        /// <summary>The rooms, on every level, whose outline holds the point in plan.</summary>
        public static List<Room> GetVerticalRooms(Document document, XYZ point) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>()
                .Where(r => r.Area > 0 && r.IsPointInRoom(point.UniteZ(r.Level.Elevation + 1 / 304.8))).ToList();
    }
}
