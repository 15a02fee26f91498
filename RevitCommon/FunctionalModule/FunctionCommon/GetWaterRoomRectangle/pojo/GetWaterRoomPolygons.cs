using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    public static class GetWaterRoomPolygons
    {
        /// <summary>The areas whose shaft serves the trade: its room name contains major (水 for water).</summary>
        public static List<RouteGenerationInfo> GetWaterRoomPolygonsByMajor(List<RouteGenerationInfo> polygons, string major) =>
            polygons?.Where(p => p.waterRoom != null && p.waterRoom.Name.Contains(major)).ToList();
    }
}
