using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.Entity.StairsEntity;

namespace ObnoRex.RevitCommon.ExpansionModule
{
    public static class JtStairs
    {
        /// <summary>
        /// For a stair whose run paths meet at right angles (a turning stair), when that kind is
        /// asked for: each run's entrance line, the line across the run (its width) at the start of
        /// its path. Empty otherwise.
        /// </summary>
        public static List<StairsLinesEntity> GetRightAngleStairsLines(Stairs stairs, Document document, List<Curve> pathCurves, List<StairsLineType> types)
        {
            var result = new List<StairsLinesEntity>();
            var lines = pathCurves.Select(c => c.GetLine()).ToList();
            var turning = lines.Any(a => lines.Any(b => a != b && a.IsVertical(b)));
            if (!turning || !types.Contains(StairsLineType.IndirectStairs)) return result;
            var entity = new StairsLinesEntity { StairsLineType = StairsLineType.IndirectStairs };
            foreach (var run in stairs.GetStairsRuns().Select(id => document.GetElement(id) as StairsRun).Where(r => r != null))
            {
                var path = run.GetStairsPath().FirstOrDefault()?.GetLine();
                if (path == null) continue;
                var across = path.Direction.UniteZ(0).Normalize().CrossProduct(XYZ.BasisZ) * (run.ActualRunWidth / 2);
                entity.LandingAndLine[run.Id] = Line.CreateBound(path.GetEndPoint(0) - across, path.GetEndPoint(0) + across);
            }
            result.Add(entity);
            return result;
        }
    }
}
