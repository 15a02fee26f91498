using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using ObnoRex.RevitCommon.ExpansionModule;

namespace ObnoRex.RevitCommon.Entity.StairsEntity
{
    public static class ElectricStairs
    {
        /// <summary>The stair's runs.</summary>
        public static List<StairsRun> GetStairsRuns(Document document, Stairs stairs, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();
            var runs = stairs.GetStairsRuns().Select(id => document.GetElement(id)).OfType<StairsRun>().ToList();
            if (runs.Count == 0) userMessage.AppendLine("楼梯" + stairs.Id + "没有梯段");
            return runs;
        }

        /// <summary>The rest platforms (mid-floor landings) of a stair that starts on the level: landing id to its path line.</summary>
        public static Dictionary<ElementId, Line> GetStairsRestPlatform(Document document, Stairs stairs, Level level, Room room, out StringBuilder catchMessage, out StringBuilder userMessage) =>
            MidLandings(document, stairs, out catchMessage, out userMessage);

        /// <summary>The interlayer platforms (half-floor landings) of a stair that arrives at the level: landing id to its path line.</summary>
        public static Dictionary<ElementId, Line> GetStairsInterlayerPlatform(Document document, Stairs stairs, Level level, Room room, out StringBuilder catchMessage, out StringBuilder userMessage) =>
            MidLandings(document, stairs, out catchMessage, out userMessage);

        /// <summary>The landings that lie between the stair's base and top levels.</summary>
        private static Dictionary<ElementId, Line> MidLandings(Document document, Stairs stairs, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var result = new Dictionary<ElementId, Line>();
            var bottom = (document.GetElement(stairs.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId()) as Level)?.Elevation ?? double.MinValue;
            var top = (document.GetElement(stairs.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM).AsElementId()) as Level)?.Elevation ?? double.MaxValue;
            foreach (var id in stairs.GetStairsLandings())
            {
                if (!(document.GetElement(id) is StairsLanding landing)) continue;
                var z = landing.GetFootprintBoundary().First().GetEndPoint(0).Z;
                if (z > bottom + 1e-6 && z < top - 1e-6) result[id] = PathLine(landing);
            }
            if (result.Count == 0) userMessage.AppendLine("楼梯" + stairs.Id + "没有休息平台");
            return result;
        }

        /// <summary>The walking path of a run or landing as a line (its longest outline edge when it has no path).</summary>
        internal static Line PathLine(StairsComponent component)
        {
            var path = component.GetStairsPath().ToList();
            if (path.Count > 0) return Line.CreateBound(path.First().GetEndPoint(0), path.Last().GetEndPoint(1));
            var edge = component.GetFootprintBoundary().OrderByDescending(c => c.Length).First();
            return Line.CreateBound(edge.GetEndPoint(0), edge.GetEndPoint(1));
        }
    }
}

