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

        /// <summary>The document's placed rooms (those with an area).</summary>
        public static List<Room> GetRooms(this Document document) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().Where(r => r.Area > 0).ToList();

        /// <summary>The room's name (without its number).</summary>
        public static string GetName(this Room room) => room.Name;

        /// <summary>The walls bounding the room, per boundary loop in boundary order (a wall once per segment).</summary>
        public static List<List<Wall>> GetBoundsIsWall(this Room room, Document document) =>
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
        public static List<Curve> GetMaxBounds(this List<Room> rooms, Document document, ViewPlan viewPlan)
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
        public static List<Room> GetVerticalRooms(this Document document, XYZ point) =>
            new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>()
                .Where(r => r.Level != null && r.IsPointInRoom(point.UniteZ(r.Level.Elevation + 0.01))).ToList();

        /// <summary>Whether the point lies in the room in plan, whatever its height.</summary>
        public static bool IsPointInRoomZ(this Room room, XYZ point) =>
            room.IsPointInRoom(new XYZ(point.X, point.Y, (room.Level?.Elevation ?? 0) + 1 / 304.8));

        public static bool IsKitchen(this Room room) => room.Name.Contains("厨");

        public static bool IsBalcony(this Room room) => room.Name.Contains("阳台");

        /// <summary>The walls that bound the room with the part of the boundary each one gives, one dictionary a boundary loop (the outer loop first).</summary>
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

        /// <summary>The ids of the elements that bound the room (its walls, separation lines ...).</summary>
        public static List<ElementId> GetAllEles(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l).Select(s => s.ElementId)
                .Where(id => id != ElementId.InvalidElementId).Distinct().ToList();

        /// <summary>The ids of the family instances that stand in the room (their point inside it in plan or on its boundary, as a valve on a wall's face, on its level).</summary>
        public static List<ElementId> GetAllElements(this Room room, Document document)
        {
            var boundary = room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l).Select(s => s.GetCurve()).ToList();
            return new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => f.LevelId == room.LevelId && f.Location is LocationPoint lp && (room.IsPointInRoomZ(lp.Point) || boundary.Any(c => c.Distance(lp.Point.UniteZ(c.GetEndPoint(0).Z)) < 1 / 304.8))).Select(f => f.Id).ToList();
        }

        /// <summary>The rooms of the list (ids) that share one of the bounding elements (ids) with the room.</summary>
        public static List<ElementId> GetNearRoom(this Room room, Document document, List<ElementId> roomIds, List<ElementId> boundIds) =>
            roomIds.Where(id => id != room.Id).Select(id => document.GetElement(id) as Room).Where(r => r != null && r.GetAllEles().Any(boundIds.Contains))
                .Select(r => r.Id).ToList();

        /// <summary>The doors and windows in the room's bounding walls that open into it or out of it.</summary>
        public static List<FamilyInstance> GetDoorWindows(this Room room, Document document) =>
            new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Where(f => (f.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Doors || f.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            && new[] { f.FromRoom, f.ToRoom }.Any(r => r != null && r.Id == room.Id)).ToList();

        public static bool IsStaircase(this Room room) => room.Name.Contains("楼梯");

        public static bool IsStoreRoom(this Room room) => room.Name.Contains("储藏") || room.Name.Contains("库房") || room.Name.Contains("储物");

        public static bool IsTubeWell(this Room room) => room.Name.Contains("管井") || room.Name.Contains("水井");

        public static bool IsElevator(this Room room) => room.Name.Contains("电梯") && !room.Name.Contains("前室") && !room.Name.Contains("厅");

        public static bool IsElectricRooms(this Room room) => room.Name.Contains("电井") || room.Name.Contains("强电") || room.Name.Contains("弱电") || room.Name.Contains("配电");

        public static bool IsAisle(this Room room) => room.Name.Contains("过道") || room.Name.Contains("走道");

        public static bool IsCorridor(this Room room) => room.Name.Contains("走廊");

        public static bool IsFrontRoom(this Room room) => room.Name.Contains("前室");

        public static bool IsLobby(this Room room) => room.Name.Contains("大堂") || room.Name.Contains("门厅") || room.Name.Contains("大厅");

        public static bool IsBedroom(this Room room) => room.Name.Contains("卧");

        public static bool IsCloakRoom(this Room room) => room.Name.Contains("衣帽");

        /// <summary>The corners of each boundary loop: where each segment meets the next.</summary>
        public static List<List<XYZ>> GetBoundaryIntersection(Room room, Document document) =>
            GetCurve(room).Select(loop => loop.Select(c => c.GetEndPoint(1)).ToList()).ToList();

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

        /// <summary>Whether the list holds the room.</summary>
        public static bool IsContains(this List<Room> rooms, Room room) => room != null && rooms.Exists(r => r.Id.IntegerValue == room.Id.IntegerValue);
    

        /// <summary>Each boundary loop of the room: its curves that run along walls, with their wall.</summary>
        public static List<Dictionary<Curve, Wall>> GetCurveAndWall(this Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .Select(loop => loop.Where(s => document.GetElement(s.ElementId) is Wall).ToDictionary(s => s.GetCurve(), s => (Wall)document.GetElement(s.ElementId)))
                .ToList();

        private static bool NameHas(string name, params string[] words) => words.Any(w => (name ?? "").Contains(w));

        public static bool IsStaircase(this string name) => NameHas(name, "楼梯");
        public static bool IsCorridor(this string name) => NameHas(name, "走廊", "走道", "过道");
        public static bool IsLobby(this string name) => NameHas(name, "大堂", "门厅", "大厅");
        public static bool IsElevatorHall(this string name) => NameHas(name, "电梯厅", "候梯厅");
        public static bool IsFrontRoom(this string name) => NameHas(name, "前室");
        public static bool IsTubeWell(this string name) => NameHas(name, "管井");
        /// <summary>A shaft for the water pipes (水管井, 给排水管井).</summary>
        public static bool IsPlumbingWell(this string name) => NameHas(name, "水管井", "给排水管井", "给水管井");
        public static bool IsElectricRooms(this string name) => NameHas(name, "配电", "电气室", "变电", "开关站");
        public static bool IsElectricWells(this string name) => NameHas(name, "电井", "强电", "弱电");
        public static bool IsElevatorHall(this Room room) => room.Name.IsElevatorHall();
        public static bool IsPlumbingWell(this Room room) => room.Name.IsPlumbingWell();
        public static bool IsElectricWells(this Room room) => room.Name.IsElectricWells();

        /// <summary>The doors of the list that open from or into the room.</summary>
        public static List<FamilyInstance> GetDoors(this Room room, List<FamilyInstance> doors) =>
            doors.Where(d => d.FromRoom?.Id == room.Id || d.ToRoom?.Id == room.Id).ToList();

        /// <summary>The doors and windows of the list that sit in the room's boundary (either side of it).</summary>
        public static List<FamilyInstance> GetDoorWindows(this Room room, List<FamilyInstance> doorWindows) => GetDoors(room, doorWindows);

        public static bool IsAisle(this string name) => NameHas(name, "通道", "过道");
    

        /// <summary>A stair inside a dwelling (套内楼梯).</summary>
        public static bool IsInTheSetStaircase(this string name) => NameHas(name, "套内楼梯");
        public static bool IsInTheSetStaircase(this Room room) => room.Name.IsInTheSetStaircase();

        /// <summary>A lift shaft (电梯, but not its hall or front room).</summary>
        public static bool IsElevator(this string name) => NameHas(name, "电梯") && !NameHas(name, "厅", "前室");

        /// <summary>The windows of the list that sit in the room's boundary.</summary>
        public static List<FamilyInstance> GetWindows(this Room room, List<FamilyInstance> doorWindows) =>
            GetDoors(room, doorWindows.Where(i => i.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Windows).ToList());

        /// <summary>A room for the heating, ventilation and air-conditioning plant (空调, 暖通, 新风).</summary>
        public static bool IsHVACRooms(this string name) => NameHas(name, "空调", "暖通", "新风");
        public static bool IsHVACRooms(this Room room) => room.Name.IsHVACRooms();

        /// <summary>A wash-up room (盥洗室).</summary>
        public static bool IsGxs(this Room room) => room.Name.Contains("盥洗");

        /// <summary>A kitchen (厨房).</summary>
        public static bool IsCf(this Room room) => room.Name.Contains("厨");

        /// <summary>The ids of the elements bounding the room, per boundary loop in boundary order.</summary>
        public static List<List<ElementId>> GetBoundsId(Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(l => l.Select(s => s.ElementId).ToList()).ToList();

        /// <summary>A store room's name (储藏, 库房, 储物).</summary>
        public static bool IsStoreRoom(this string name) => NameHas(name, "储藏", "库房", "储物");

        /// <summary>A ventilation shaft (风井).</summary>
        public static bool IsWindShaft(this string name) => NameHas(name, "风井");

        /// <summary>A room of the property's own services (物业用房, 物业管理).</summary>
        public static bool IsPropertyMatching(this Room room) => NameHas(room.Name, "物业");

        /// <summary>The model lines (room-separation lines) among the room's boundary segments, per boundary loop.</summary>
        public static List<List<ModelCurve>> GetModelCurve(this Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .Select(l => l.Select(s => document.GetElement(s.ElementId)).OfType<ModelCurve>().ToList()).ToList();
        /// <summary>A patio or light well (天井, 中庭, 庭院), open to the sky.</summary>
        public static bool IsPatio(this string name) => NameHas(name, "天井", "中庭", "庭院");
        public static bool IsPatio(this Room room) => room.Name.IsPatio();

        /// <summary>Whether the point lies in the room (in plan, at the room's height range).</summary>
        public static bool IsPointInRoomZ(this XYZ point, Room room) => room.IsPointInRoomZ(point);
        /// <summary>A plant room (机房).</summary>
        public static bool IsEngineRoom(this Room room) => NameHas(room.Name, "机房");
    }
}
