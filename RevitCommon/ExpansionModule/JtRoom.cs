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
    

        /// <summary>The room's boundary loops (the outer one first), as curves.</summary>
        public static List<List<Curve>> GetCurve(this Room room) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(loop => loop.Select(s => s.GetCurve()).ToList()).ToList();
    

        /// <summary>Each boundary loop of the room: its curves that run along walls, with their wall.</summary>
        public static List<Dictionary<Curve, Wall>> GetCurveAndWall(this Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .Select(loop => loop.Where(s => document.GetElement(s.ElementId) is Wall).ToDictionary(s => s.GetCurve(), s => (Wall)document.GetElement(s.ElementId)))
                .ToList();

        /// <summary>The walls that bound the room, per boundary loop (each wall once).</summary>
        public static List<List<Wall>> GetBoundsIsWall(this Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .Select(loop => loop.Select(s => document.GetElement(s.ElementId)).OfType<Wall>().Distinct().ToList())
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

        public static bool IsStaircase(this Room room) => room.Name.IsStaircase();
        public static bool IsCorridor(this Room room) => room.Name.IsCorridor();
        public static bool IsLobby(this Room room) => room.Name.IsLobby();
        public static bool IsElevatorHall(this Room room) => room.Name.IsElevatorHall();
        public static bool IsFrontRoom(this Room room) => room.Name.IsFrontRoom();
        public static bool IsTubeWell(this Room room) => room.Name.IsTubeWell();
        public static bool IsPlumbingWell(this Room room) => room.Name.IsPlumbingWell();
        public static bool IsElectricRooms(this Room room) => room.Name.IsElectricRooms();
        public static bool IsElectricWells(this Room room) => room.Name.IsElectricWells();
    

        /// <summary>The room's name without its number.</summary>
        public static string GetName(this Room room) => room.Name;

        /// <summary>The doors of the model that open from or into the room.</summary>
        public static List<FamilyInstance> GetDoors(this Room room, Document document) =>
            GetDoors(room, new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList());

        /// <summary>The doors of the list that open from or into the room.</summary>
        public static List<FamilyInstance> GetDoors(this Room room, List<FamilyInstance> doors) =>
            doors.Where(d => d.FromRoom?.Id == room.Id || d.ToRoom?.Id == room.Id).ToList();

        /// <summary>The doors and windows of the list that sit in the room's boundary (either side of it).</summary>
        public static List<FamilyInstance> GetDoorWindows(this Room room, List<FamilyInstance> doorWindows) => GetDoors(room, doorWindows);
    

        /// <summary>Each boundary loop of the room: its walls, with the first curve each bounds it by.</summary>
        public static List<Dictionary<Wall, Curve>> GetWallAndCurve(this Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).Select(loop =>
            {
                var map = new Dictionary<Wall, Curve>();
                foreach (var s in loop)
                    if (document.GetElement(s.ElementId) is Wall wall && !map.ContainsKey(wall)) map[wall] = s.GetCurve();
                return map;
            }).ToList();

        /// <summary>Whether the point, taken at the room's level, lies in the room in plan.</summary>
        public static bool IsPointInRoomZ(this Room room, XYZ point) => room.IsPointInRoom(new XYZ(point.X, point.Y, (room.Level?.Elevation ?? 0) + 0.1));

        public static bool IsAisle(this string name) => NameHas(name, "通道", "过道");
        public static bool IsAisle(this Room room) => room.Name.IsAisle();
    

        /// <summary>A stair inside a dwelling (套内楼梯).</summary>
        public static bool IsInTheSetStaircase(this string name) => NameHas(name, "套内楼梯");
        public static bool IsInTheSetStaircase(this Room room) => room.Name.IsInTheSetStaircase();

        /// <summary>A lift shaft (电梯, but not its hall or front room).</summary>
        public static bool IsElevator(this string name) => NameHas(name, "电梯") && !NameHas(name, "厅", "前室");
        public static bool IsElevator(this Room room) => room.Name.IsElevator();
    

        /// <summary>The elements that bound the room (walls, separation lines ...), each with the boundary curve it gives.</summary>
        public static Dictionary<Element, Curve> GetRoomElementAndCurve(this Room room, Document document)
        {
            var map = new Dictionary<Element, Curve>();
            foreach (var loop in room.GetBoundarySegments(new SpatialElementBoundaryOptions()))
                foreach (var s in loop)
                    if (document.GetElement(s.ElementId) is Element e && !map.ContainsKey(e)) map[e] = s.GetCurve();
            return map;
        }

        /// <summary>The windows of the list that sit in the room's boundary.</summary>
        public static List<FamilyInstance> GetWindows(this Room room, List<FamilyInstance> doorWindows) =>
            GetDoors(room, doorWindows.Where(i => i.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Windows).ToList());

        /// <summary>A room for the heating, ventilation and air-conditioning plant (空调, 暖通, 新风).</summary>
        public static bool IsHVACRooms(this string name) => NameHas(name, "空调", "暖通", "新风");
        public static bool IsHVACRooms(this Room room) => room.Name.IsHVACRooms();
    }
}
