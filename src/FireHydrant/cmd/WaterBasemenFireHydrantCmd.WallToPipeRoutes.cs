/*
 * Plans and builds fire hydrant pipe runs on one wall level of a Revit document. It first outlines
 * the footprints of the level's non-XHS pipes inside a room so they can act as obstacles. A grid
 * path search then returns candidate point-group paths between two points, and the candidates are
 * filtered and ranked by turns, clashes and length. MonAndPipeRou drives the chain MonAndRou →
 * InitialRous or GetRoutCompareClasss → GetRoutCompareClass → GetRouteLines, then creates pipes
 * along the chosen lines, joins the run to an existing pipe and moves one end connector. Most
 * methods read the shared routClass state: level Z, room curves, obstacle maps and clearance
 * width.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.constant;
using ObnoRex.ResidentialWaterMonomer.constant;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionFilters;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.Util.SpireUtil;
using ObnoRex.RevitCommon.Util.WaterUtil;
using ObnoRex.RevitCommon.Views.frame.util;
using ObnoRex.RevitCommon.Views.frame.view;
using ObnoRex.RevitCommon.WaterPipeCreation;
using ObnoRex.RWaterMonomerRevitApplication2018.FireHydrant.filter;
using ObnoRex.RWaterMonomerRevitApplication2018.FireHydrant.selectionFilter;
using ObnoRex.RWaterMonomerRevitApplication2018.FireHydrant.wall.creat.service;
using ObnoRex.RWaterMonomerRevitApplication2018.FireHydrant.wallNew.utils;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// 获取非消防栓的管子的线
        /// </summary>
        /// <returns></returns>
        public List<Line> GetNoXHSPipesLines(Level wallLevel, List<Curve> newRoomCurves)
        {
            // Collects the pipes on wallLevel whose system abbreviation lacks "XHS" and that pass
            // MepCurveCheck.IsZMepCurve, then turns each one inside the room polygon into outline
            // lines at room height.
            List<Line> result = new List<Line>();
            List<Pipe> pipes =
                new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_PipeCurves).OfClass(typeof(Pipe))
                .Cast<Pipe>()
                .Where(x => x.ReferenceLevel.Id == wallLevel.Id && !WaterPipe.GetMepSystemAbbreviate(x, Doc).Contains("XHS")
                && MepCurveCheck.IsZMepCurve(x))
                .ToList();
            // newRoomCurves must be non-empty, or First throws. Every point is flattened to this Z
            // so that the 2D polygon test and the outlines compare like with like.
            double wallLevelz = newRoomCurves.First().GetEndPoint(0).Z;
            List<XYZ> goodPoints = new List<XYZ>();
            foreach (Pipe pipe in pipes)
            {
                // Only the pipe's start point, moved to room height, decides whether the pipe
                // counts as inside the room.
                XYZ pipeBasePoint = JtXYZ.UniteZ(pipe.GetCurve().GetEndPoint(0), wallLevelz);
                if (JtXYZ.IsInPolygon(pipeBasePoint, newRoomCurves, false))
                {
                    // Pipes whose flattened start points coincide add only one outline, so the
                    // result has no duplicate obstacles.
                    if (JtXYZ.IsContains(goodPoints, pipeBasePoint))
                        continue;
                    goodPoints.Add(pipeBasePoint);
                    // 长度
                    double pipeAreaWidthCm = JtUnitConversion.FootToMm(pipe.GetParameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).AsDouble()) / 2.0;
                    // PipelineRange builds curves around the pipe's midpoint from that half width.
                    // They are dropped to room Z before being converted into lines.
                    List<Curve> pipeCurves = FireHydrantUtil.PipelineRange(pipeAreaWidthCm, pipe.GetCurve().GetEvaluate());
                    WaterLine.SetCurvesZ(pipeCurves, wallLevelz);
                    result.AddRange(WaterLine.GetLinesByCurves(pipeCurves));
                }
            }

            return result;
        }
        /// <summary>
        /// 获取路径集合
        /// </summary>
        /// <param name="pointGroupResultDatas">合并组类型路径集合</param>
        /// <param name="startPoint">路径起点</param>
        /// <param name="enPoint">路径终点</param>
        /// <param name="wallAndBoxLines">墙和机械设备的线段</param>
        /// <param name="pipeCurves">管子中心线集合</param>
        /// <returns></returns>
        public List<Line> GetRouteLines(List<PointGroupResultData> pointGroupResultDatas, XYZ startPoint, XYZ enPoint, Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> pipeCurves)
        {
            // Stays empty when pointGroupResultDatas is null or when no candidate survives the
            // filters below.
            List<Line> result = new List<Line>();
            if (pointGroupResultDatas != null)
            {
                // All wall and equipment lines are merged into one list, without their element
                // keys, for the clash count of each candidate.
                List<Line> mapLineList = new List<Line>();
                foreach (KeyValuePair<ElementId, List<Line>> keyValues in wallAndBoxLines)
                {
                    mapLineList.AddRange(keyValues.Value);
                }
                List<SelectLinesClass> lines = new List<SelectLinesClass>();
                foreach (PointGroupResultData pointGroupResultData in pointGroupResultDatas)
                {
                    List<AstirsLine> astirsLines = pointGroupResultData.AstirsLines;
                    // Search results that convert to no lines are skipped.
                    List<Line> newLines = FireHydrantUtil.GetNewLines(astirsLines);
                    if (newLines.Count == 0)
                        continue;
                    // Connector segments join startPoint to the first search line and the last
                    // search line to enPoint. Line.CreateBound throws if the two points are closer
                    // than Revit's short-curve tolerance.
                    Line startLine = Line.CreateBound(startPoint, astirsLines.First().Start);
                    Line endLine = Line.CreateBound(astirsLines.Last().End, enPoint);
                    // SetRoute may rewrite newLines through ref, so the checks below run on the
                    // adjusted route.
                    FireHydrantUtil.SetRoute(startLine, endLine, startPoint, enPoint, wallAndBoxLines, pipeCurves, ref newLines);
                    bool isExit = FireHydrantUtil.IsExit(newLines, wallAndBoxLines);
                    int interfereNum = FightCount(newLines, pipeCurves);
                    bool isLessLine = FireHydrantUtil.IsLessLine(newLines);
                    // A candidate is kept only when IsExit is false, FightCount against the
                    // non-XHS pipe outlines returns -1, and IsLessLine is false.
                    if (!isExit && interfereNum == -1 && !isLessLine)
                    {
                        double length = 0;
                        foreach (Line line in newLines)
                        {
                            length += line.Length;
                        }
                        if (isLessLine)
                            continue;
                        // Each kept candidate stores its lines, its turn count (segments minus
                        // one), the FightCount against walls and equipment, and its total length.
                        // For example, segments of 1, 2 and 0.5 ft give 2 turns and a length of
                        // 3.5 ft.
                        int fightNum = FightCount(newLines, mapLineList);
                        lines.Add(new SelectLinesClass(newLines, newLines.Count - 1, fightNum, length));
                    }

                }
                if (lines.Count > 0)
                {
                    // GetLastLines picks from the ranked candidates and fills result through ref.
                    FireHydrantUtil.GetLastLines(lines, ref result);
                }
            }
            return result;
        }
        /// <summary>
        /// 截取路径线段，首段去掉400，末段去掉300
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="toHaveLines"></param>
        public void GetToHaveLines(List<Line> lines, ref List<Line> toHaveLines)
        {
            // Appends to toHaveLines without clearing it first. Middle segments are copied
            // unchanged, while segments too short to trim are dropped.
            for (int i = 0; i < lines.Count; i++)
            {
                //第一个线段，偏化400
                if (i == 0)
                {
                    // Moves the start 400 mm forward along the segment's direction.
                    XYZ startPoint = JtXYZ.GetExtendPoint(lines[i].GetEndPoint(0), lines[i].Direction, JtUnitConversion.MmToFoot(400));
                    // The first segment needs at least 410 mm, which leaves 10 mm after the trim.
                    // It is also dropped if the trimmed start ends within 0.1 ft of its end point.
                    if (lines[i].Length < JtUnitConversion.MmToFoot(410) || lines[i].GetEndPoint(1).DistanceTo(startPoint) < 0.1)
                        continue;
                    XYZ lastPoint = lines[i].GetEndPoint(1);
                    // In a single-segment route both trims apply to the same line, so it needs 710
                    // mm. For example, a 1000 mm line keeps the part from 400 mm to 700 mm, which
                    // is 300 mm long. This branch always continues, so a single segment never
                    // reaches the last-segment case.
                    if (lines.Count == 1)
                    {
                        lastPoint = JtXYZ.GetExtendPoint(lastPoint, lines[i].Direction.Negate(), JtUnitConversion.MmToFoot(300));
                        if (lines[i].Length < JtUnitConversion.MmToFoot(710) || startPoint.DistanceTo(lastPoint) < 0.1)
                            continue;
                    }
                    Line pipeLine = Line.CreateBound(startPoint, lastPoint);
                    toHaveLines.Add(pipeLine);
                    continue;
                }
                //最后一个线段，偏化300
                if (i == lines.Count - 1)
                {
                    // Pulls the end back 300 mm. The last segment must be at least 310 mm long,
                    // and the trimmed end must be at least 0.1 ft from its start.
                    XYZ endPoint = JtXYZ.GetExtendPoint(lines[i].GetEndPoint(1), lines[i].Direction.Negate(), JtUnitConversion.MmToFoot(300));
                    if (lines[i].Length < JtUnitConversion.MmToFoot(310) || lines[i].GetEndPoint(0).DistanceTo(endPoint) < 0.1)
                        continue;
                    Line pipeLine = Line.CreateBound(lines[i].GetEndPoint(0), endPoint);
                    toHaveLines.Add(pipeLine);
                    continue;
                }
                toHaveLines.Add(lines[i]);
            }
        }
        /// <summary>
        /// 取基点落在管道线路上的管道
        /// </summary>
        /// <param name="pipes"></param>
        public Pipe GetOnPointPipe(List<Pipe> pipes, XYZ basePoint)
        {
            // Returns the first valid pipe whose curve contains basePoint, or null if none does.
            // basePoint is lifted to the Z of the pipe's midpoint, so only its plan position is
            // tested.
            Pipe basePipe = null;
            foreach (Pipe pipe in pipes)
            {
                if (WaterPipe.IsValid(pipe, Doc))
                {
                    if (JtXYZ.IsInLine(JtXYZ.UniteZ(basePoint, pipe.GetCurve().GetEvaluate().Z), pipe.GetCurve(), true))
                    {
                        basePipe = pipe;
                        break;
                    }
                }
            }
            return basePipe;
        }
        /// <summary>
        /// 最后一个管道连
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="point"></param>
        /// <param name="pipe"></param>
        public void LastPipeCon(List<Pipe> pipes, XYZ point, Pipe pipe)
        {
            //变化前的管子
            Pipe outPipe = null;
            // IsInvalidPipe picks outPipe through ref from the given pipes near point. That pipe
            // is then joined to pipe by ElowOrMerge in a separate transaction.
            FireHydrantUtil.IsInvalidPipe(Doc, pipes, point, ref outPipe);
           
            using (Transaction ts = new Transaction(Doc, "Transaction"))
            {
                ts.Start();
                // Registers the error handling on the transaction before any model change is made.
                JtTransaction.HandleError(ts);
                MEPCurveLinkUtils.ElowOrMerge(outPipe, pipe, false, false);
                ts.Commit();
            }
        }
        /// <summary>
        /// 设置管子端点
        /// </summary>
        /// <param name="pipe"></param>
        /// <param name="basePoint"></param>
        /// <param name="wallLevelz"></param>
        /// <param name="dir"></param>
        public void SetPipeConOrign(Pipe pipe, XYZ basePoint, double wallLevelz, XYZ dir)
        {
            // Finds the first connector whose plan position matches basePoint within 0.001 ft. Its
            // origin is moved by 5 internal units (feet) along dir, which changes that end of the
            // pipe. Only one connector is moved, and nothing changes if none matches.
            foreach (Connector connector in pipe.ConnectorManager.Connectors)
            {
                // The connector is flattened to basePoint's Z, so the pipe's elevation does not
                // affect the match.
                XYZ connectorPoint = JtXYZ.UniteZ(connector.Origin, basePoint.Z);
                if (JtXYZ.IsEqual(connectorPoint, basePoint, 0.001))
                {
                    using (Transaction ts = new Transaction(Doc, "Transaction"))
                    {
                        ts.Start();
                        JtTransaction.HandleError(ts);
                        connector.Origin = JtXYZ.GetExtendPoint(connector.Origin, dir, 5);
                        ts.Commit();
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// 获取最近的管子和点
        /// </summary>
        /// <returns></returns>
        public void GetPipeAndPoint(Wall wall, List<Pipe> pipes, double wallLevelz, out Pipe getPipe, out XYZ getNearPoint)
        {
            // The wall's location line is flattened to the level, and its start point is the
            // reference for choosing the pipe. GetPipeByPoint must return a pipe, or the next line
            // throws.
            Line wallLine = JtLine.UniteZ(wall.GetCurve().GetLine(), wallLevelz);
            XYZ basePoint = wallLine.GetEndPoint(0);
            getPipe = GetPipeByPoint(pipes, basePoint);
            getNearPoint = JtXYZ.UniteZ(GetEnterPoint(wallLine, basePoint, getPipe.GetCurve().GetEndPoint(0)), wallLevelz);
            // If the pipe's midpoint projects onto the wall segment itself, that projection
            // replaces the entry point from GetEnterPoint.
            XYZ project = JtXYZ.UniteZ(JtXYZ.GetProject(getPipe.GetCurve().GetEvaluate(), wallLine), wallLevelz);
            if (JtXYZ.IsInLine(project, wallLine, false))
            {
                getNearPoint = project;
            }
        }
        /// <summary>
        /// 判断路径点是否在线段上结果为list<line>,endpoint存在
        /// </summary>
        /// <param name="toHaveLines"></param>
        /// <param name="endPoint"></param>
        /// <param name="stPoint"></param>
        public void IsPointInLine(List<Line> toHaveLines, ref XYZ endPoint, XYZ stPoint, int dis)
        {
            // Makes sure endPoint lies on one of the route lines, then optionally snaps it onto
            // the hydrant's edge line.
            bool isPointInLine = false;
            Line nearLine = null;
            foreach (Line line in toHaveLines)
            {
                //是否点在路径上
                if (JtXYZ.IsInLine(endPoint, line, true))
                {
                    nearLine = line;
                    isPointInLine = true;
                    break;
                }
            }
            // An endPoint off every line is moved to its projection on the nearest line. That line
            // becomes the reference for the snap below.
            if (!isPointInLine)//不在线上
            {
                //移动至管子线上
                MovePointInLine(toHaveLines, ref endPoint);
                nearLine = WaterLine.GetNearLine(endPoint, toHaveLines);
            }
            //消火栓有管子边
            if (stPoint != null)
            {
                //判断是否贴边，贴边，使其贴边
                XYZ basePoint = JtXYZ.GetProject(stPoint, nearLine);
                // Snaps only when stPoint projects inside the segment and within dis + 50 mm of
                // endPoint. For example, with dis = 100 the limit is 150 mm.
                if (JtXYZ.IsInLine(basePoint, nearLine, false) && basePoint.DistanceTo(endPoint) < JtUnitConversion.MmToFoot(dis + 50))
                    endPoint = basePoint;
            }
        }
        /// <summary>
        /// 将点移动到离它最近的线的投影上
        /// </summary>
        /// <param name="toHaveLines"></param>
        /// <param name="basePoint"></param>
        public void MovePointInLine(List<Line> toHaveLines, ref XYZ basePoint)
        {
            //被路线分割的线
            Line nearLine = WaterLine.GetNearLine(basePoint, toHaveLines);
            // Replaces basePoint with the closest point on the nearest line. The list must not be
            // empty for a nearest line to exist.
            basePoint = nearLine.Project(basePoint).XYZPoint;
        }

        /// <summary>
        /// 消火栓栓口路由
        /// </summary>
        /// <returns></returns>
        public void MonAndPipeRou(XYZ getNearPoint, Pipe getPipe1, Wall wall, out List<Line> lines, out List<Pipe> createPipes, List<Line> pipeLines, MEPSystemType mEPSystemType)
        {
            // The target point is getPipe1's start point at wall level. The connection to that
            // pipe is made there later by LastPipeCon.
            double wallLevelz = routClass.wallLevelz;
            XYZ enPoint1 = JtXYZ.UniteZ(getPipe1.GetCurve().GetEndPoint(0), wallLevelz);
            lines = MonAndRou(getNearPoint, enPoint1, wall, routClass);
            if (pipeLines != null)
            {
                //与敷设管道重合线需要调整处理
                AdjustOverlapLine(ref lines, wallLevelz, pipeLines, routClass.newRoomCurves, enPoint1, routClass.wallViewPlan);
            }
            //过滤掉第一条线
            Line firstLine = lines.FirstOrDefault();
            // The first line, and any line equal to it within 0.01, gets no pipe.
            List<Line>otherLineList= lines.Where(x=>!x.IsEqual(firstLine, 0.01)).ToList();
            //生成管子
            createPipes = FireHydrantUtil.CreatePipes(Doc, otherLineList, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
            // This pipe is taken before LastPipeCon runs, so GetOutPipe starts from the first
            // created pipe.
            Pipe lastPipe0 = createPipes.FirstOrDefault();
            LastPipeCon(createPipes, enPoint1, getPipe1);

            // GetOutPipe may create one extra pipe, which is returned through createPipes like the
            // others.
            Pipe outPipe1 = GetOutPipe(Doc, lastPipe0, wall, out Pipe otherCreatPipe, true);
            if (otherCreatPipe != null)
                createPipes.Add(otherCreatPipe);
            // The origin of connector 1 is used for the plan-position match in SetPipeConOrign,
            // which pushes that end along the pipe's own direction.
            Connector connector = outPipe1.GetMepCurveConnector(1);
            SetPipeConOrign(outPipe1, connector.Origin, wallLevelz, outPipe1.GetCurve().GetLine().Direction);
        }
        /// <summary>
        /// 往敷设管道路由
        /// </summary>
        /// <param name="getNearPoint"></param>
        /// <param name="enPoint1"></param>
        /// <param name="wall"></param>
        /// <param name="routClass"></param>
        /// <returns></returns>
        public List<Line> MonAndRou(XYZ getNearPoint, XYZ enPoint1, Wall wall, RoutClass routClass)
        {
            //最少拐点的墙的路径
            List<Line> lines = InitialRous(getNearPoint, enPoint1, routClass);
            // A straight route is kept as is. A route with turns is compared against routes that
            // start from points spaced along the wall, generated by GetPoints with 200.
            if (lines.Count > 1)
            {
                Line wallLine = wall.GetCurve().GetLine();
                List<XYZ> splitPoints = GetPoints(wallLine, false, 200);
                List<RoutCompareClass> compareClasses = GetRoutCompareClasss(splitPoints, wall, enPoint1, routClass);
                // Only non-empty routes count. OrderBy is stable, so among routes with the same
                // turn count the earliest split point wins.
                compareClasses = compareClasses.Where(x => x.lines != null && x.lines.Count > 0).OrderBy(x => x.trunNum).ToList();

                if (compareClasses.Count > 0)
                    lines = compareClasses.First().lines;
            }
            return lines;
        }
        /// <summary>
        /// 初始化路由
        /// </summary>
        /// <param name="getNearPoint"></param>
        /// <param name="enPoint1"></param>
        /// <param name="routClass"></param>
        /// <returns></returns>
        public List<Line> InitialRous(XYZ getNearPoint, XYZ enPoint1, RoutClass routClass)
        {
            // Returns an empty list when the search yields no usable group type.
            List<Line> lines = new List<Line>();
            double wallLevelz = routClass.wallLevelz;
            XYZ basePoint = JtXYZ.UniteZ(getNearPoint, wallLevelz);
            enPoint1 = JtXYZ.UniteZ(enPoint1, wallLevelz);
            // 路径树
            Dictionary<PointGroupType, List<PointGroupResultData>> pointGroupTypePaths = SafePath.GetPointGroupTypePaths(Doc, basePoint, enPoint1, routClass.pointGroups1, routClass.minClearWidth, SearchType.Square);
            GetPointGroupTypePaths(ref pointGroupTypePaths, routClass.pipeCurves, routClass.getWallRectangle, routClass.pointGroups1, basePoint, enPoint1, routClass.minClearWidth, routClass.newRoomCurves);
            // 路径组类型
            PointGroupType pointGroupType = FireHydrantUtil.GetPointGroupType(pointGroupTypePaths);
            if (pointGroupType != PointGroupType.None)
            {
                // 路径
                List<PointGroupResultData> pointGroupResultDatas = pointGroupTypePaths[pointGroupType];
                // Candidates are checked against the non-XHS pipe outlines held in
                // routClass.noxhsPipeLines.
                lines = GetRouteLines(pointGroupResultDatas, basePoint, enPoint1, routClass.wallAndBoxLines, routClass.noxhsPipeLines);
            }
            return lines;
        }
        /// <summary>
        /// 得到Rout对比类集合
        /// </summary>
        /// <param name="splitPoints"></param>
        /// <param name="wall"></param>
        /// <param name="enPoint1"></param>
        /// <param name="routClass"></param>
        /// <returns></returns>
        public List<RoutCompareClass> GetRoutCompareClasss(List<XYZ> splitPoints, Wall wall, XYZ enPoint1, RoutClass routClass)
        {
            List<RoutCompareClass> routCompareClasses = new List<RoutCompareClass>();
            Line wallLine = wall.GetCurve().GetLine();
            // wallDir is the normal of the wall's direction. It is used to judge how a route
            // leaves or meets the wall.
            XYZ wallDir = JtXYZ.GetNormal(wallLine.Direction);
            foreach (XYZ sp in splitPoints)
            {
                // Every split point produces an entry, even one with no route. MonAndRou filters
                // those out.
                RoutCompareClass routCompareClass = GetRoutCompareClass(sp, enPoint1, routClass.pointGroups1, wall, wallLine, wallDir, true);
                routCompareClasses.Add(routCompareClass);
            }
            return routCompareClasses;
        }
        /// <summary>
        /// 得到Rout对比类
        /// </summary>
        /// <param name="stPoint"></param>
        /// <param name="enPoint"></param>
        /// <param name="mapDataInfo"></param>
        /// <param name="wall"></param>
        /// <param name="wallLine"></param>
        /// <param name="wallDir"></param>
        /// <param name="isLeastInflection"></param>
        /// <returns></returns>
        public RoutCompareClass GetRoutCompareClass(XYZ stPoint, XYZ enPoint, MapDataInfo mapDataInfo, Wall wall, Line wallLine, XYZ wallDir, bool isLeastInflection)
        {
            RoutCompareClass routCompareClass = new RoutCompareClass();
            // 路径树
            Dictionary<PointGroupType, List<PointGroupResultData>> pointGroupTypePaths;
            // isLeastInflection chooses the square search type and otherwise the rectangular one.
            // Both use the same clearance width.
            if (isLeastInflection)
            {
                pointGroupTypePaths = SafePath.GetPointGroupTypePaths(Doc, stPoint, enPoint, mapDataInfo, routClass.minClearWidth, SearchType.Square);
            }
            else
            {
                pointGroupTypePaths = SafePath.GetPointGroupTypePaths(Doc, stPoint, enPoint, mapDataInfo, routClass.minClearWidth, SearchType.Rectangular);
            }
            GetPointGroupTypePaths(ref pointGroupTypePaths, routClass.pipeCurves, routClass.getWallRectangle, routClass.pointGroups1, stPoint, enPoint, routClass.minClearWidth, routClass.newRoomCurves);
            // 路径组类型
            PointGroupType pointGroupType = FireHydrantUtil.GetPointGroupType(pointGroupTypePaths);
            List<Line> lines = new List<Line>();
            if (pointGroupType != PointGroupType.None)
            {
                // 路径
                List<PointGroupResultData> pointGroupResultDatas = pointGroupTypePaths[pointGroupType];
                lines = GetRouteLines(pointGroupResultDatas, stPoint, enPoint, routClass.wallAndBoxLines, routClass.noxhsPipeLines);
            }
            // If the forward route's first segment fails the perpendicularity check against
            // wallDir, the search is run again in reverse, from enPoint to stPoint.
            if (lines.Count != 0 && !JtXYZ.IsVertical(JtXYZ.GetNormal(lines.First().Direction), wallDir))
            {
                Dictionary<PointGroupType, List<PointGroupResultData>> pointGroupTypePaths1 = SafePath.GetPointGroupTypePaths(Doc, enPoint, stPoint, routClass.pointGroups1, routClass.minClearWidth, SearchType.Square);
                GetPointGroupTypePaths(ref pointGroupTypePaths1, routClass.pipeCurves, routClass.getWallRectangle, routClass.pointGroups1, enPoint, stPoint, routClass.minClearWidth, routClass.newRoomCurves);
                // 路径组类型
                PointGroupType pointGroupType1 = FireHydrantUtil.GetPointGroupType(pointGroupTypePaths1);
                List<Line> lines1 = new List<Line>();
                if (pointGroupType1 != PointGroupType.None)
                {
                    List<PointGroupResultData> pointGroupResultDatas1 = pointGroupTypePaths1[pointGroupType1];
                    lines1 = GetRouteLines(pointGroupResultDatas1, enPoint, stPoint, routClass.wallAndBoxLines, routClass.noxhsPipeLines);
                }
                // The reverse route is used only when it exists and its last segment, the one that
                // reaches the wall, passes the same check. Otherwise SetLines reshapes the forward
                // route through ref.
                if (lines1.Count == 0 || !JtXYZ.IsVertical(JtXYZ.GetNormal(lines1.Last().Direction), wallDir))
                {
                    //是否有竖起不存在线，让路在反方向端生成
                    SetLines(wall, wallLine, stPoint, ref lines);
                    routCompareClass = new RoutCompareClass(stPoint, enPoint, lines, WaterLine.GetLengths(lines), lines.Count - 1);
                }
                else
                {
                    // GetNewLines2 post-processes the reverse route before it is stored. Its turn
                    // count is again its segment count minus one.
                    lines1 = GetNewLines2(lines1);
                    routCompareClass = new RoutCompareClass(stPoint, enPoint, lines1, WaterLine.GetLengths(lines1), lines1.Count - 1);
                }
            }
            else
            {
                 // An empty route is stored with a turn count of -1; MonAndRou skips such
                 // routes.
                 routCompareClass = new RoutCompareClass(stPoint, enPoint, lines, WaterLine.GetLengths(lines), lines.Count - 1);
            }
            return routCompareClass;
        }
    }
}
