using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo
{
    public static class GetWaterRoomPolygons
    {
        /// <summary>The areas whose shaft serves the trade: its room name contains major (水 for water).</summary>
        public static List<RouteGenerationInfo> GetWaterRoomPolygonsByMajor(List<RouteGenerationInfo> polygons, string major) =>
            polygons?.Where(p => p.waterRoom != null && p.waterRoom.Name.Contains(major)).ToList();
        /// <summary>
        /// Every placed room of the active view with its outer boundary loop; rooms without a boundary are
        /// named in userMessage.
        /// </summary>
        public static List<RouteGenerationInfo> GetWaterRoomPolygonsMethod(Document document, ref StringBuilder userMessage, ref StringBuilder errorMessage)
        {
            userMessage = new StringBuilder();
            errorMessage = new StringBuilder();
            var result = new List<RouteGenerationInfo>();
            foreach (var room in new FilteredElementCollector(document, document.ActiveView.Id).OfClass(typeof(Room)).Cast<Room>())
            {
                var loops = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
                if (loops == null || loops.Count == 0)
                {
                    userMessage.AppendLine(room.Name + ":房间没有边界");
                    continue;
                }
                result.Add(new RouteGenerationInfo
                {
                    waterRoom = room,
                    waterRoomId = room.Id.IntegerValue,
                    waterRoomName = room.Name,
                    resultCurve = loops[0].Select(s => s.GetCurve()).ToList(),
                });
            }
            return result;
        }
    }
}

