using System.Collections.Generic;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd
{
    public static class SegmentationUtil
    {
        /// <summary>
        /// The outline a run of lines occupies when widened to width (mm): for each line, the two
        /// sides at half the width and the two ends.
        /// </summary>
        public static List<Curve> GetNewCurves(List<Curve> curves, double width)
        {
            var outline = new List<Curve>();
            double half = (width / 2).MmToFoot();
            foreach (var c in curves)
            {
                var line = c.GetLine();
                XYZ side = line.Direction.GetVertical()[0] * half, a = line.GetEndPoint(0), b = line.GetEndPoint(1);
                outline.Add(Line.CreateBound(a + side, b + side));
                outline.Add(Line.CreateBound(b + side, b - side));
                outline.Add(Line.CreateBound(b - side, a - side));
                outline.Add(Line.CreateBound(a - side, a + side));
            }
            return outline;
        }
    }
}
