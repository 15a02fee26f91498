using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo
{
    public static class UseRoomInfoUtil
    {
        /// <summary>
        /// The house types of the model. Rooms are grouped by their building unit ("单元信息") and
        /// house type ("户型信息"); each group on one level is a dwelling, whose entrance door is the
        /// door of that level marked "户型门" = 1 that opens into one of its rooms. Rooms without
        /// house-type information are left out.
        /// </summary>
        public static List<UnitTypeSum> GetRoomInfo(Document document)
        {
            var levels = new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).ToList();
            var doors = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Doors).OfType<FamilyInstance>()
                .Where(d => d.LookupParameter("户型门")?.AsInteger() == 1).ToList();
            var result = new List<UnitTypeSum>();
            var rooms = document.GetRooms().Where(r => !string.IsNullOrEmpty(Text(r, "户型信息")));
            foreach (var houseType in rooms.GroupBy(r => Text(r, "单元信息") + Text(r, "户型信息")).OrderBy(g => g.Key))
            {
                var sum = new UnitTypeSum { unitTypeName = houseType.Key };
                foreach (var dwelling in houseType.GroupBy(r => r.LevelId.IntegerValue))
                {
                    var level = document.GetElement(dwelling.First().LevelId) as Level;
                    var ids = dwelling.Select(r => r.Id).ToList();
                    var door = doors.FirstOrDefault(d => d.LevelId == level.Id && new[] { d.FromRoom, d.ToRoom }.Any(r => r != null && ids.Contains(r.Id)));
                    sum.unitTypes.Add(new UnitType { floor = levels.FindIndex(l => l.Id == level.Id) + 1, level = level, door = door, rooms = dwelling.ToList() });
                }
                result.Add(sum);
            }
            return result;
        }

        private static string Text(Room room, string name) => room.LookupParameter(name)?.AsString() ?? "";

        /// <summary>The rooms reached from the room through the doors.</summary>
        private static List<Room> Reach(Room start, List<FamilyInstance> doors)
        {
            var found = new List<Room> { start };
            for (int i = 0; i < found.Count; i++)
                foreach (var door in doors)
                {
                    Room from = door.FromRoom, to = door.ToRoom;
                    if (from == null || to == null) continue;
                    var next = from.Id == found[i].Id ? to : to.Id == found[i].Id ? from : null;
                    if (next != null && found.All(r => r.Id != next.Id)) found.Add(next);
                }
            return found;
        }
    }
}

