using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common
{
    public static class SegmentationUtil
    {
        /// <summary>The thickness (mm) of the thinnest wall that bounds the rooms; 0 when none does.</summary>
        public static double GetMinWallWidthByRooms(Document document, List<Room> rooms)
        {
            var widths = rooms.SelectMany(r => r.GetBoundsIsWall(document).MergeCollection()).Select(w => w.Width).ToList();
            return widths.Count == 0 ? 0 : widths.Min().FootToMm();
        }
    }
}
