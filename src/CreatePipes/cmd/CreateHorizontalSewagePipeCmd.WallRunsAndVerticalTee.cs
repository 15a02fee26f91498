using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// The split of the room's walls into the two runs that leave the riser, a fixture's drain
    /// connector, and the tee down from a ground-floor room.
    /// </summary>
    public partial class CreateHorizontalSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// Splits the room's walls (with their boundary segments, in boundary order) into the two runs
        /// that leave the riser: collinear segments in a row form one entry (its walls, one line).
        /// wall is the wall nearest the riser, wall2 the neighbour of it on the riser's side; the one run
        /// (returned) starts at wall and goes round away from wall2, the other (otherSide) starts at wall2
        /// and goes round the other way, each to half of the room. Each line runs away from the riser.
        /// </summary>
        public Dictionary<List<Wall>, Curve> PositiveAndNegativeWalls(Dictionary<Wall, Curve> wallAndCurves, Pipe pipe, Level level,
            ref Wall wall, ref Wall wall2, out StringBuilder catchMessage, out StringBuilder userMessage, ref Dictionary<List<Wall>, Curve> otherSide)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var oneSide = new Dictionary<List<Wall>, Curve>();
            if (otherSide == null) otherSide = new Dictionary<List<Wall>, Curve>();

            // Collinear segments in a row are merged into one entry.
            var groups = new List<(List<Wall> walls, Line line)>();
            foreach (var item in wallAndCurves)
            {
                Line line = JtLine.UniteZ(item.Value.GetLine(), level.Elevation);
                if (groups.Count > 0 && JtLine.IsCollinear(groups[groups.Count - 1].line, line))
                {
                    var last = groups[groups.Count - 1];
                    last.walls.Add(item.Key);
                    groups[groups.Count - 1] = (last.walls, Line.CreateBound(last.line.GetEndPoint(0), line.GetEndPoint(1)));
                }
                else
                {
                    groups.Add((new List<Wall> { item.Key }, line));
                }
            }
            if (groups.Count > 1 && JtLine.IsCollinear(groups[groups.Count - 1].line, groups[0].line))
            {
                var last = groups[groups.Count - 1];
                last.walls.AddRange(groups[0].walls);
                groups[0] = (last.walls, Line.CreateBound(last.line.GetEndPoint(0), groups[0].line.GetEndPoint(1)));
                groups.RemoveAt(groups.Count - 1);
            }
            if (groups.Count < 2)
            {
                catchMessage.AddLine("该房间的墙体不足，无法布置排水横管" + pipe.Id);
                return oneSide;
            }

            XYZ pipePoint = JtXYZ.UniteZ(pipe.GetCurve().GetEndPoint(0), level.Elevation);
            int n = groups.Count;
            int first = Enumerable.Range(0, n).OrderBy(i => groups[i].line.Distance(pipePoint)).First();
            int previous = (first - 1 + n) % n, next = (first + 1) % n;
            // The neighbour nearer the riser is on the riser's side; the run along the nearest wall goes away from it.
            int step = groups[previous].line.Distance(pipePoint) <= groups[next].line.Distance(pipePoint) ? 1 : -1;
            int second = (first - step + n) % n;
            wall = groups[first].walls.First();
            wall2 = groups[second].walls.First();

            int oneCount = (n + 1) / 2;
            for (int k = 0; k < n; k++)
            {
                bool isOne = k < oneCount;
                int index = isOne ? (first + step * k + n * n) % n : (second - step * (k - oneCount) + n * n) % n;
                Line line = groups[index].line;
                // Each line runs away from the riser.
                if (line.GetEndPoint(1).DistanceTo(pipePoint) < line.GetEndPoint(0).DistanceTo(pipePoint))
                    line = Line.CreateBound(line.GetEndPoint(1), line.GetEndPoint(0));
                if (isOne) oneSide.Add(groups[index].walls, line);
                else otherSide.Add(groups[index].walls, line);
            }
            return oneSide;
        }

        /// <summary>The fixture's drain connector (sanitary), or null when it has none.</summary>
        public Connector ReturnConn(FamilyInstance familyInstance)
        {
            if (familyInstance?.MEPModel?.ConnectorManager == null) return null;
            return familyInstance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().FirstOrDefault(c =>
                c.PipeSystemType == PipeSystemType.Sanitary || c.PipeSystemType == PipeSystemType.SanitaryDrainage || c.PipeSystemType == PipeSystemType.SanitaryWaste);
        }

        /// <summary>
        /// A room on the ground floor drains down through the slab: a vertical pipe (the run's size, type
        /// and system) goes from the point where the runs meet down to 500 mm below the offset, joined to
        /// the runs by a tee (two runs), a cross (three) or an elbow (one).
        /// </summary>
        public void VerticalTeeConnection(Pipe pipe, Pipe pipe2, Pipe pipe3, XYZ point, Level level, double offset,
            out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            using (Transaction transaction = new Transaction(Doc, "创建立管三通"))
            {
                transaction.Start();
                XYZ bottom = new XYZ(point.X, point.Y, level.Elevation + offset - JtUnitConversion.MmToFoot(500));
                Pipe down = Pipe.Create(Doc, pipe.MEPSystem != null ? pipe.MEPSystem.GetTypeId() : pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId(),
                    pipe.PipeType.Id, level.Id, point, bottom);
                down.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(pipe.Diameter);
                var runs = new[] { pipe, pipe2, pipe3 }.Where(p => p != null && p.Id != null).ToList();
                if (runs.Count == 1)
                    MEPCurveLinkUtils.NewElbowFitting(pipe, down);
                else if (runs.Count == 2)
                    MEPCurveLinkUtils.NewTeeFittingAuto(runs[0], runs[1], down);
                else
                {
                    catchMessage.AddLine("三根横管汇于一点，未创建立管连接" + pipe.Id);
                    transaction.RollBack();
                    return;
                }
                transaction.Commit();
            }
        }
    }
}
