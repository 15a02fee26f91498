using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water
{
    public static class WaterRoom
    {
        /// <summary>
        /// The rooms of roomIds next to the room: those bounded by one of the elements (walls) that bound it.
        /// roomEleIds, when given, limits the shared elements to those ids.
        /// </summary>
        public static List<ElementId> GetNearRoom(Room room, Document document, List<ElementId> roomIds, List<ElementId> roomEleIds)
        {
            var own = room.GetRoomElementAndCurve(document).Keys.Select(e => e.Id.IntegerValue)
                .Where(id => roomEleIds == null || roomEleIds.Exists(x => x.IntegerValue == id)).ToList();
            return roomIds.Where(id => id.IntegerValue != room.Id.IntegerValue && document.GetElement(id) is Room other
                && other.GetRoomElementAndCurve(document).Keys.Any(e => own.Contains(e.Id.IntegerValue))).ToList();
        }

        /// <summary>The elements that bound the room, each with its boundary segment.</summary>
        public static Dictionary<Element, Curve> GetRoomElementAndCurve(Room room, Document document) => room.GetRoomElementAndCurve(document);
    }
}
