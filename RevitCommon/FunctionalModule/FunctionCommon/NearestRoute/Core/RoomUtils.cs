using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Core
{
    public static class RoomUtils
    {
        /// <summary>The walls that bound the room (each once, in the order of its boundary).</summary>
        public static List<Wall> GetRoomWalls(Room room, Document document) =>
            room.GetBoundsIsWall(document).MergeCollection().GroupBy(w => w.Id.IntegerValue).Select(g => g.First()).ToList();
    }
}
