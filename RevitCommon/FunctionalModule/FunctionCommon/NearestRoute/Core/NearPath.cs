using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Core
{
    /// <summary>The shortest walking route between two points through a set of rooms (a route map over their joint outline).</summary>
    public static class NearPath
    {
        /// <summary>Clear width (mm) a walking route keeps from the room outlines.</summary>
        public const double ClearWidthMm = 100;

        /// <summary>The rooms, their joint outline (the sides with a room on one side only) and the route map over it, at the plan's level.</summary>
        public static NearPathSearchRooms SetNearPathSearchRooms(Document document, ViewPlan viewPlan, List<Room> rooms)
        {
            var search = new NearPathSearchRooms { Rooms = rooms.ToList() };
            if (rooms.Count == 0) return search;
            search.Outline = rooms.GetMaxBounds(document, viewPlan);
            search.MapData = document.GetMapData(viewPlan, search.Outline, ClearWidthMm);
            return search;
        }

        /// <summary>
        /// The walking route (square runs) from start, in the room it starts in, to end, in the room it ends in, through
        /// the rooms of the search; empty when there is none.
        /// </summary>
        public static List<Line> GetNearPathOfLines(Document document, Room startRoom, Room endRoom, XYZ start, XYZ end, NearPathSearchRooms searchRooms)
        {
            if (searchRooms?.MapData == null || start == null || end == null) return new List<Line>();
            var z = searchRooms.MapData.Z;
            var path = document.GetPath(start.UniteZ(z), end.UniteZ(z), searchRooms.MapData, ClearWidthMm);
            return path == null ? new List<Line>() : path.Where(l => l.Length > 0.001).Select(l => l.Line).ToList();
        }
    }
}
