using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd
{
    public static class SegmentationUtil
    {
        /// <summary>The thickness (mm) of the thinnest wall that bounds the rooms; 0 when none does.</summary>
        public static double GetMinWallWidthByRooms(Document document, List<Room> rooms)
        {
            var widths = rooms.SelectMany(r => r.GetBoundsIsWall(document).MergeCollection()).Select(w => w.Width).ToList();
            return widths.Count == 0 ? 0 : widths.Min().FootToMm();
        }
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

        private static IEnumerable<double> WallWidths(Document document, List<Room> rooms) =>
            rooms.SelectMany(r => r.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(l => l))
                .Select(s => document.GetElement(s.ElementId) as Wall).Where(w => w != null).Select(w => w.Width * 304.8);
    }
}

