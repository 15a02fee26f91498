using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric
{
    public static class ElectricStairs
    {
        /// <summary>The stair's runs.</summary>
        public static List<StairsRun> GetStairsRuns(Document document, Stairs stairs, ref StringBuilder catchMessage, ref StringBuilder userMessage)
        {
            catchMessage = catchMessage ?? new StringBuilder();
            userMessage = userMessage ?? new StringBuilder();
            var runs = stairs.GetStairsRuns().Select(id => document.GetElement(id) as StairsRun).Where(r => r != null).ToList();
            if (runs.Count == 0) userMessage.AddLine("楼梯" + stairs.Id + "没有梯段");
            return runs;
        }

        /// <summary>
        /// The rest platforms of a straight stair in the room on the level: for each run whose
        /// path ends in the room, the line across the run (its width) where it lands.
        /// </summary>
        public static Dictionary<ElementId, Line> GetStairsRestPlatform(Document document, Stairs stairs, Level level, Room room, ref StringBuilder catchMessage, ref StringBuilder userMessage)
        {
            catchMessage = catchMessage ?? new StringBuilder();
            userMessage = userMessage ?? new StringBuilder();
            var result = new Dictionary<ElementId, Line>();
            try
            {
                foreach (var run in GetStairsRuns(document, stairs, ref catchMessage, ref userMessage))
                {
                    var path = run.GetStairsPath().FirstOrDefault()?.GetLine();
                    if (path == null || !room.IsPointInRoomZ(path.GetEndPoint(1))) continue;
                    var across = path.Direction.UniteZ(0).Normalize().CrossProduct(XYZ.BasisZ) * (run.ActualRunWidth / 2);
                    var end = path.GetEndPoint(1).UniteZ(level.Elevation);
                    result[run.Id] = Line.CreateBound(end - across, end + across);
                }
            }
            catch (Exception e)
            {
                catchMessage.AddLine(e.ExceptionMessage("楼梯休息平台"));
            }
            return result;
        }
    }
}
