using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo
{
    public static class UseRoomInfoUtil
    {
        /// <summary>
        /// The dwellings of the model, by type. A dwelling starts at an entry door (a door with a "所属户型" value, its
        /// type); its rooms are those reached from the door's inner side through the other doors (those without a
        /// type). The inner side is the one whose rooms reach no other entry door; where that does not decide it, the
        /// room the door faces.
        /// </summary>
        public static List<UnitTypeSum> GetRoomInfo(Document document)
        {
            var doors = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList();
            var entries = doors.Where(d => !string.IsNullOrEmpty(d.LookupParameter("所属户型")?.AsString())).ToList();
            var inner = doors.Except(entries).ToList();
            var result = new List<UnitTypeSum>();
            foreach (var entry in entries)
            {
                var sides = new[] { entry.ToRoom, entry.FromRoom }.Where(r => r != null).Select(r => Reach(r, inner)).ToList();
                if (sides.Count == 0) continue;
                var own = sides.FirstOrDefault(s => !entries.Any(e => e.Id != entry.Id && s.Any(r => r.Id == e.ToRoom?.Id || r.Id == e.FromRoom?.Id))) ?? sides[0];
                var name = entry.LookupParameter("所属户型").AsString();
                var sum = result.FirstOrDefault(x => x.unitTypeName == name);
                if (sum == null) result.Add(sum = new UnitTypeSum { unitTypeName = name });
                sum.unitTypes.Add(new UnitType { door = entry, rooms = own });
            }
            return result;
        }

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
