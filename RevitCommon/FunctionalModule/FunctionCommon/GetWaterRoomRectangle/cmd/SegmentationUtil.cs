using System.Collections.Generic;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd
{
    public static class SegmentationUtil
    {
        /// <summary>
        /// The outlines the lines occupy when widened to width (mm): for each line, its two sides
        /// at half the width and its two ends.
        /// </summary>
        public static List<List<Curve>> GetNewCurves(List<Curve> curves, double width)
        {
            var outlines = new List<List<Curve>>();
            double half = (width / 2).MmToFoot();
            foreach (var c in curves)
            {
                var line = c.GetLine();
                XYZ side = line.Direction.GetVertical()[0] * half, a = line.GetEndPoint(0), b = line.GetEndPoint(1);
                var outline = new List<Curve>();
                outline.Add(Line.CreateBound(a + side, b + side));
                outline.Add(Line.CreateBound(b + side, b - side));
                outline.Add(Line.CreateBound(b - side, a - side));
                outline.Add(Line.CreateBound(a - side, a + side));
                outlines.Add(outline);
            }
            return outlines;
        }
        /// <summary>The thickest wall (mm) bounding the rooms; 0 when no wall bounds them.</summary>
        public static double GetMaxWallWidthByRooms(Document document, List<Room> rooms) => WallWidths(document, rooms).DefaultIfEmpty(0).Max();

        /// <summary>The thinnest wall (mm) bounding the rooms; 0 when no wall bounds them.</summary>
        public static double GetMinWallWidthByRooms(Document document, List<Room> rooms) => WallWidths(document, rooms).DefaultIfEmpty(0).Min();

        private static IEnumerable<double> WallWidths(Document document, List<Room> rooms) =>
            rooms.SelectMany(r => r.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l))
                .Select(s => document.GetElement(s.ElementId) as Wall).Where(w => w != null).Select(w => w.Width * 304.8);
    }
}

