/*
 * Routes the fire-hydrant water pipes of a basement command and keeps the plain data holders that
 * the routing passes around. UnitNoWallRouts builds pipe routes on the first floor from unit
 * walls. UnderLoopRou deletes top pipes that coincide with first-floor pipes, then links under
 * pipes and the remaining top pipes through PipeAndPipeRout. FightCount and GetNearDis score
 * candidate lines, and ExportMessage reports the errors gathered along the way. The instance
 * fields (allLines, alldLines, allDPipes, pipesf1, routClass, mEPCurveType) carry state between
 * these calls, so routes placed by one step are visible to the next.
 */
#region 命名空间

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.CommonModule;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.FireProtection;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Hot;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Note;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Tap;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.view;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// Receives the text gathered in cathMessage when ExportMessage runs.
        /// </summary>
        DebugLog debugLog = new DebugLog("地下室消火栓(水)", SoftWareType.RevitArchitecture);

        /// <summary>
        /// Collects exception text for the debug log, while userMessage collects short messages
        /// shown in a dialog; both are only written out by ExportMessage.
        /// </summary>
        private StringBuilder cathMessage = new StringBuilder();
        private StringBuilder userMessage = new StringBuilder();
        List<AutoPlaceFireHydrantEntity> autoPlaceFireHydrantEntitys = new List<AutoPlaceFireHydrantEntity>();
        #region 变量
        bool isConHeightPipe = false;
        /// <summary>
        /// Read by UnderLoopRou; UnitNoWallRouts declares a local of the same name taken from its
        /// first pipe, so it does not set this field.
        /// </summary>
        MEPSystemType mEPSystemType = null;
        MEPSystemType gMEPSystemType = null;
        /// <summary>
        /// Pipe type handed to FireHydrantUtil.CreatePipes for every route built here.
        /// </summary>
        MEPCurveType mEPCurveType = null;
        Level levelf1 = null;
        bool conWay = false;
        List<ElementId> chooseWalls = new List<ElementId>();
        Dictionary<ElementId, List<ElementId>> wallRooms = new Dictionary<ElementId, List<ElementId>>();
        /// <summary>
        /// First-floor pipes whose start points, flattened to wallLevelz, decide which top pipes
        /// UnderLoopRou deletes.
        /// </summary>
        List<Pipe> pipesf1 = new List<Pipe>();
        MapDataInfo mapDataInfo = null;
        /// <summary>
        /// UnderLoopRou routes against a local copy of this list, so lines added during that
        /// routing do not land in this field.
        /// </summary>
        List<Line> alldLines = new List<Line>();
        /// <summary>
        /// Passed by ref to PipeAndPipeRout, which may extend or replace it.
        /// </summary>
        List<Pipe> allDPipes = new List<Pipe>();
        /// <summary>
        /// Every route line placed so far; later routes are checked against it for overlap.
        /// </summary>
        List<Line> allLines = new List<Line>();
        Dictionary<ElementId, List<Line>> wallAndBoxLines = new Dictionary<ElementId, List<Line>>();
        List<Level> underAllLevels = new List<Level>();
        /// <summary>
        /// Shared routing parameters; pipeLevel, offset and wallLevelz are read from it, and it
        /// stays an empty default instance until another one is assigned.
        /// </summary>
        RoutClass routClass = new RoutClass();
        int qw = 0;
        #endregion

        /// <summary>
        /// True for a pipe on levelf1 whose system abbreviation contains "XHS" and whose start
        /// point sits at levelf1's elevation.
        /// </summary>
        bool IsLevelF1XhsRiser(Pipe x) => x.ReferenceLevel.Id == levelf1.Id && x.GetMepSystemAbbreviate(Doc).Contains("XHS") &&
                         x.GetCurve().GetEndPoint(0).Z == levelf1.Elevation;

        #region 一层挑战路线
        /// <summary>
        /// 一层挑战路线
        /// </summary>
        /// <param name="walls"></param>
        /// <param name="pipes"></param>
        /// <param name="publicRoomsf1"></param>
        /// <param name="minClearWidth"></param>
        /// <param name="wallLevelz"></param>
        /// <param name="newRoomCurves"></param>
        /// <param name="wallViewPlan"></param>
        public void UnitNoWallRouts(List<Wall> walls, List<Pipe> pipes, List<Room> publicRoomsf1, int minClearWidth, double wallLevelz, List<Curve> newRoomCurves, ViewPlan wallViewPlan)
        {
            // A local that shadows the field of the same name, so the pipes built below use the
            // first pipe's system type.
            MEPSystemType mEPSystemType = pipes.First().GetMepSystemType(Doc);
            // One wall is handed to HDSameWallRout; with more walls, only the first and last walls
            // are routed here, each paired with the first and last pipe.
            if (walls.Count == 1)
            {
                HDSameWallRout(pipes, publicRoomsf1, walls.First(), minClearWidth, wallLevelz);
            }
            else
            {
                //firstWall
                Autodesk.Revit.DB.XYZ firstEnterPoint, firstEndXyz;
                List<Line> consheightLinef1 = UnitNoWallRou(walls.First(), pipes.First(), wallLevelz, out firstEnterPoint, out firstEndXyz);
                // Added before the last wall is routed, so AdjustOverlapLine below can see the
                // first route.
                allLines.AddRange(consheightLinef1);
                List<Pipe> firstPipes = FireHydrantUtil.CreatePipes(Doc, consheightLinef1, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                LastPipeCon(firstPipes, firstEndXyz, pipes.First());
                // The reverse of the first segment's direction is passed together with the entry
                // point to orient the connection of the first new pipe.
                SetPipeConOrign(firstPipes.First(), firstEnterPoint, wallLevelz, consheightLinef1.First().GetLine().Direction.Negate());
                //lastWall
                Autodesk.Revit.DB.XYZ lastEnterPoint, lastEndXyz;
                List<Line> consheightLine12 = UnitNoWallRou(walls.Last(), pipes.Last(), wallLevelz, out lastEnterPoint, out lastEndXyz);
                AdjustOverlapLine(ref consheightLine12, wallLevelz, allLines, newRoomCurves, lastEndXyz, wallViewPlan);
                allLines.AddRange(consheightLine12);
                List<Pipe> lastPipes = FireHydrantUtil.CreatePipes(Doc, consheightLine12, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                LastPipeCon(lastPipes, lastEndXyz, pipes.Last());
                SetPipeConOrign(lastPipes.First(), lastEnterPoint, wallLevelz, consheightLine12.First().GetLine().Direction.Negate());

            }
        }
        #endregion

        #region 获取墙壁最近距离
        /// <summary>
        /// 获取墙壁最近距离
        /// </summary>
        /// <param name="wallRoom"></param>
        /// <param name="firstline"></param>
        /// <param name="firstDir"></param>
        /// <returns></returns>
        public double GetNearDis(Room wallRoom, Line firstline, XYZ firstDir)
        {
            // Room boundary lines that run along firstline, within 0.01, and that overlap it
            // according to WaterLine.GetOverlappingLine2.
            List<Line> lines1 = new List<Line>();
            foreach (var item1 in wallRoom.GetWallAndCurve(Doc))
            {
                foreach (var item in item1.Values)
                {
                    Line lineLine = item.GetLine();
                    XYZ normal1 = firstline.Direction.GetNormal();
                    XYZ normal2 = lineLine.Direction.GetNormal();
                    if (normal1.IsVectorsEqual(normal2, false, 0.01))
                    {
                        Line overlapLine = WaterLine.GetOverlappingLine2(firstline, lineLine);
                        if (overlapLine != null)
                        {
                            lines1.Add(lineLine);
                        }
                    }

                }
            }
            Line endDirLine = null;
            double nearDis = double.MaxValue;
            foreach (var item in lines1)
            {

                // Keeps only candidates lying in firstDir from firstline, and picks the closest;
                // e.g. parallel boundaries at 3 and 5 in that direction give 3.
                if (firstDir.IsVectorsEqual(firstline.ToLineVector(item), true, 0.01))
                {
                    double dis1 = firstline.GetDistance(item);
                    if (dis1 < nearDis)
                    {
                        nearDis = dis1;
                        endDirLine = item;
                    }
                }
            }
            // Returns double.MaxValue when no boundary qualifies, so callers comparing against a
            // width will treat that as unlimited room.
            return nearDis;
        }

        #endregion

        #region 地下部分水环管消火栓
        /// <summary>
        /// 地下部分水环管消火栓
        /// </summary>
        /// <param name="topPipes"></param>
        /// <param name="underPipes"></param>
        public void UnderLoopRou(List<Pipe> topPipes, List<Pipe> underPipes)
        {
            try
            {
                bool isBase = true;
                List<ElementId> delElemIds = new List<ElementId>();
                foreach (var item in topPipes)
                {
                    // Start points are compared after moving them to wallLevelz, so only plan
                    // position (within 0.001) decides a match.
                    XYZ xyz = item.GetCurve().GetEndPoint(0).UniteZ(routClass.wallLevelz);
                    foreach (var item1 in pipesf1)
                    {
                        XYZ pipeEndPoint = item1.GetCurve().GetEndPoint(0).UniteZ(routClass.wallLevelz);
                        if (xyz.IsEqual(pipeEndPoint, 0.001))
                        {
                            delElemIds.Add(item.Id);
                            // Stops at the first match so each top pipe id is added once.
                            break;
                        }
                    }
                }

                // The deletion is committed in its own transaction before any routing, so it
                // remains even if routing later throws.
                using (Transaction transaction = new Transaction(Doc, "Transaction"))
                {
                    transaction.Start();
                    transaction.HandleError();
                    Doc.Delete(delElemIds);
                    transaction.Commit();
                }
                // The top pipes that were not deleted are collected, so that they can be routed to
                // the ring main below; a deleted one lies on a first-floor riser, which reaches the
                // ring already.
                List<Pipe> delPipes = new List<Pipe>();
                foreach (var item3 in topPipes)
                {
                    if (!delElemIds.IsContains(item3.Id))
                    {
                        delPipes.Add(item3);
                    }
                }
                // Same list object as underPipes, not a copy.
                List<Pipe> uhsPipes = underPipes;
                // A local copy of the field, so the by-ref routing below works on it without
                // touching this.alldLines.
                List<Line> alldLines = new List<Line>();
                alldLines.AddRange(this.alldLines);
                List<XYZ> allEndPoint = new List<XYZ>();
                List<List<Line>> xhsPipeRous = new List<List<Line>>();
                // Under pipes are linked first and the remaining top pipes second; both calls share
                // allEndPoint and xhsPipeRous, so the second call sees the routes made by the
                // first.
                PipeAndPipeRout(uhsPipes, ref allDPipes, ref alldLines, routClass, ref allEndPoint, ref xhsPipeRous, allLines, mEPSystemType, isBase);
                PipeAndPipeRout(delPipes, ref allDPipes, ref alldLines, routClass, ref allEndPoint, ref xhsPipeRous, allLines, mEPSystemType, isBase);
            }
            catch (Exception ex)
            {
                // Any failure in deleting or routing adds one user message and keeps the exception
                // text for the log.
                userMessage.AddLine("地下立管与环管的连接失败");
                cathMessage.AddLine(ex.ExceptionMessage());
            }
        }
        #endregion

        #region 计算交叉的线数量

        /// <summary>
        /// 计算交叉的线数量 
        /// </summary>
        /// <param name="newLines"></param>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static int FightCount(List<Line> newLines, List<Line> lines)
        {
            // Starts at -1, so the first crossing yields 0; e.g. three counted crossings return 2,
            // and no crossing returns -1.
            int count = -1;
            foreach (var item in newLines)
            {
                double z = item.GetEvaluate().Z;

                foreach (var item1 in lines)
                {
                    XYZ normal1 = item1.Direction.GetNormal();
                    // Vertical lines (|Z| of the unit direction at least 0.999) are skipped
                    // because they cannot cross a horizontal route in plan.
                    if ((normal1.Z >= 0.999 && normal1.Z <= 1) || (normal1.Z >= -1 && normal1.Z <= -0.999))
                    {
                        continue;
                    }
                    // Each other line is flattened to the height of the point GetEvaluate returns
                    // on the new line, so lines at different heights still meet.
                    XYZ xyz1 = item1.GetEndPoint(0).UniteZ(z);
                    XYZ xyz2 = item1.GetEndPoint(1).UniteZ(z);
                    Line line2 = Line.CreateBound(xyz1, xyz2);
                    if (item.IntersectCurve(line2, out XYZ array, false, false, false))
                    {
                        // A hit at one of the new line's tessellation points (for a Line, its
                        // endpoints) is not counted as a crossing.
                        if (!array.IsContains(item.Tessellate().ToList()))
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }
        #endregion

        /// <summary>
        /// 输出错误信息等
        /// </summary>
        public void ExportMessage()
        {
            // The builders are not cleared, so a second call repeats earlier messages.
            if (cathMessage.Length > 0)
            {
                debugLog.Error(cathMessage.ToString());
            }

            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
        }
    }

    /// <summary>
    /// Bundles the routing inputs handed to PipeAndPipeRout; the constructor stores its level
    /// argument as wallLevel, while pipeLevel is the level new pipes are placed on.
    /// </summary>
    public class RoutClass
    {
        /// <summary>
        /// Leaves every member null or zero; the routClass field holds such an instance until
        /// replaced.
        /// </summary>
        public RoutClass() { }

        public RoutClass(MapDataInfo pointGroups1, int minClearWidth, List<Line> pipeCurves, List<List<Curve>> getWallRectangle, List<Curve> newRoomCurves, Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> noxhsPipeLines, double offset, Level level, double wallLevelz, ViewPlan wallViewPlan, Level pipeLevel)
        {
            this.pointGroups1 = pointGroups1;
            this.minClearWidth = minClearWidth;
            this.pipeCurves = pipeCurves;
            this.getWallRectangle = getWallRectangle;
            this.newRoomCurves = newRoomCurves;
            this.wallAndBoxLines = wallAndBoxLines;
            this.noxhsPipeLines = noxhsPipeLines;
            this.offset = offset;
            wallLevel = level;
            this.wallLevelz = wallLevelz;
            this.wallViewPlan = wallViewPlan;
            this.pipeLevel = pipeLevel;
        }


        public MapDataInfo pointGroups1 { get; set; }

        public int minClearWidth { get; set; }

        public List<Line> pipeCurves { get; set; }

        public List<List<Curve>> getWallRectangle { get; set; }

        public List<Curve> newRoomCurves { get; set; }

        public Dictionary<ElementId, List<Line>> wallAndBoxLines { get; set; }

        public List<Line> noxhsPipeLines { get; set; }

        public double offset { get; set; }

        public Level wallLevel { get; set; }

        public double wallLevelz { get; set; }

        public ViewPlan wallViewPlan { get; set; }

        public Level pipeLevel { get; set; }
    }

    /// <summary>
    /// Describes one candidate route by its end points, lines and turn count, scored either by
    /// total length or by crossing count.
    /// </summary>
    public class RoutCompareClass
    {
        public RoutCompareClass() { }

        /// <summary>
        /// Sets lengths and leaves fightCount 0; an int fourth argument selects the other
        /// constructor instead, e.g. (a, b, l, 3, 2) sets fightCount 3.
        /// </summary>
        public RoutCompareClass(XYZ startXyz, XYZ endXyz, List<Line> lines, double lengths, int trunNum)
        {
            this.startXyz = startXyz;
            this.endXyz = endXyz;
            this.lines = lines;
            this.lengths = lengths;
            this.trunNum = trunNum;
        }

        public RoutCompareClass(XYZ startXyz, XYZ endXyz, List<Line> lines, int fightCount, int trunNum)
        {
            this.startXyz = startXyz;
            this.endXyz = endXyz;
            this.lines = lines;
            this.fightCount = fightCount;
            this.trunNum = trunNum;
        }
        public XYZ startXyz { get; set; }

        public XYZ endXyz { get; set; }

        public List<Line> lines { get; set; }

        public double lengths { get; set; }

        public int trunNum { get; set; }

        public int fightCount { get; set; }
    }

    /// <summary>
    /// Pairs one or two pipes with their connection points and an entry point; the chosen route and
    /// grid curves are set later through properties.
    /// </summary>
    public class UnitRoutClass
    {
        public UnitRoutClass() { }


        public UnitRoutClass(Pipe pipe1, Pipe pipe2, XYZ pipe1Point, XYZ pipe2Point, XYZ enterPoint)
        {
            Pipe1 = pipe1;
            Pipe2 = pipe2;
            Pipe1Point = pipe1Point;
            Pipe2Point = pipe2Point;
            EnterPoint = enterPoint;
        }

        /// <summary>
        /// Single-pipe form: Pipe2 and Pipe2Point stay null.
        /// </summary>
        public UnitRoutClass(Pipe pipe1, XYZ pipe1Point, XYZ enterPoint)
        {
            Pipe1 = pipe1;
            Pipe1Point = pipe1Point;
            EnterPoint = enterPoint;
        }

        public Pipe Pipe1 { get; set; }

        public Pipe Pipe2 { get; set; }

        public XYZ Pipe1Point { get; set; }

        public XYZ Pipe2Point { get; set; }

        public XYZ EnterPoint { get; set; }

        public RoutCompareClass RoutCompareClass { get; set; }

        public List<Curve> LinesGrids{ get; set; }
    }

    /// <summary>
    /// Holds two indices, a direction and a distance for moving one line relative to another.
    /// </summary>
    public class LineDirClass
    {
        public LineDirClass() { }

        public LineDirClass(int curLineIndex, int baseLineIndex, XYZ moveDir, double moveDis)
        {
            CurLineIndex = curLineIndex;
            BaseLineIndex = baseLineIndex;
            MoveDir = moveDir;
            MoveDis = moveDis;
        }
        public int CurLineIndex { get; set; }

        public int BaseLineIndex { get; set; }

        public XYZ MoveDir { get; set; }

        public double MoveDis { get; set; }
    }

    /// <summary>
    /// Groups a unit's walls and pipes into H and L sets; neither constructor sets the pipe lists,
    /// and the two-argument one leaves LWalls null.
    /// </summary>
    public class UnitCyclWallGroupClass
    {
        public string UnitName;
        public List<Wall> HWalls { get; set; }

        public List<Wall> LWalls { get; set; }

        public List<Pipe> HPipes { get; set; }

        public List<Pipe> LPipes { get; set; }

        public UnitCyclWallGroupClass() { }

        public UnitCyclWallGroupClass(string unitName, List<Wall> hWalls)
        {
            this.UnitName = unitName;
            this.HWalls = hWalls;
        }

        public UnitCyclWallGroupClass(string unitName, List<Wall> hWalls, List<Wall> lWalls)
        {
            this.UnitName = unitName;
            this.HWalls = hWalls;
            this.LWalls = lWalls;
        }
    }
}
