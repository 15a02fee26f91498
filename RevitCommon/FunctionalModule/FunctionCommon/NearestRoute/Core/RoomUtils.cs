using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Core
{
    public static class RoomUtils
    {
        /// <summary>The walls that bound the room (each once, in the order of its boundary).</summary>
        public static List<Wall> GetRoomWalls(Room room, Document document) =>
            room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(loop => loop)
                .Select(s => document.GetElement(s.ElementId) as Wall).Where(w => w != null)
                .GroupBy(w => w.Id.IntegerValue).Select(g => g.First()).ToList();
    }
}
