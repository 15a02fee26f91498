using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd
{
    public static class SegmentationUtil
    {
        /// <summary>The thickest wall (mm) bounding the rooms; 0 when no wall bounds them.</summary>
        public static double GetMaxWallWidthByRooms(Document document, List<Room> rooms) => WallWidths(document, rooms).DefaultIfEmpty(0).Max();

        /// <summary>The thinnest wall (mm) bounding the rooms; 0 when no wall bounds them.</summary>
        public static double GetMinWallWidthByRooms(Document document, List<Room> rooms) => WallWidths(document, rooms).DefaultIfEmpty(0).Min();

        private static IEnumerable<double> WallWidths(Document document, List<Room> rooms) =>
            rooms.SelectMany(r => r.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l))
                .Select(s => document.GetElement(s.ElementId) as Wall).Where(w => w != null).Select(w => w.Width * 304.8);
    }
}
