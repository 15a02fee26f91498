using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.RoomUtil
{
    public static class RArchRoomUtil
    {
        /// <summary>
        /// The rooms closed off behind a door: the room, and every room of the list reached from it
        /// through the doors of the list, the door entered by (doorId) left out. The room comes first.
        /// </summary>
        public static List<Room> GetCloseRooms(Document document, Room room, ElementId doorId, List<Room> rooms, List<FamilyInstance> doors,
            ref StringBuilder userMessage, ref StringBuilder catchMessage)
        {
            var found = new List<Room> { room };
            var passable = doors.Where(d => d.Id != doorId).ToList();
            for (int i = 0; i < found.Count; i++)
            {
                var current = found[i];
                foreach (var door in passable)
                {
                    Room from = door.FromRoom, to = door.ToRoom;
                    Room next = from?.Id == current.Id ? to : to?.Id == current.Id ? from : null;
                    if (next == null || found.Any(r => r.Id == next.Id) || !rooms.Any(r => r.Id == next.Id)) continue;
                    found.Add(next);
                }
            }
            return found;
        }
    }
}
