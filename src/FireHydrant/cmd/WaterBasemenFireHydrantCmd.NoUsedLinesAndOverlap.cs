/*
 * Connects groups of route lines that are not yet joined, creating fire-hydrant pipes between them
 * and moving new routes off lines that already exist. NoUsedLinesCon takes the groups that
 * GetUsedLines does not report and links each one to the next. It samples start points with
 * GetPoints and routes each one through SafePath. AdjustOverlapLine then pushes segments that lie
 * on existing lines sideways, and GetRoutCompareClass picks the route to build. toHaveLines and
 * toHavePipes carry over between iterations, so later overlap checks see each route as soon as it
 * is added. IsInCurves and IsWallIn are the position tests AdjustOverlapLine uses to accept a
 * shifted segment.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.Wpf.Helper;
using ObnoRex.Wpf.PipeCommon;
using ObnoRex.e3dCall.Object;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.UI.utils;
using Autodesk.Revit.DB.Structure;
using ObnoRex.RevitCommon.ExpansionModule.RevitClass;
using static ObnoRex.RevitCommon.Command.FactoryIdentification;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// Returns, in their original order, the groups of alreayLines that IsEqual matches to no
        /// group in usedLines. A group that appears twice in alreayLines is kept twice when neither
        /// copy matches, and an empty usedLines returns every group.
        /// </summary>
        public List<List<Line>> GetNoUsedLines(List<List<Line>> alreayLines, List<List<Line>> usedLines)
        {
            List<List<Line>> alreadyUnLines = new List<List<Line>>();
            foreach (var alreayline in alreayLines)
            {
                // Despite its name, this flag becomes true when a match is found, and the group is
                // kept only while it stays false.
                bool isNoUsed = false;
                foreach (var usedline in usedLines)
                {
                    if (alreayline.IsEqual(usedline))
                    {
                        isNoUsed = true;
                        break;
                    }
                }
                if (!isNoUsed)
                    alreadyUnLines.Add(alreayline);
            }
            return alreadyUnLines;
        }

        /// <summary>
        /// Returns points along getConLine, one every dis millimetres, converted to feet first. For
        /// example, on an 1100 mm line with dis 200 and isConStAndEnPint true, the points are 0,
        /// 200, 400, 600, 800 and 1100 mm. The loop stops at 1000 because only 100 mm would remain,
        /// which is less than dis.
        /// </summary>
        public List<XYZ> GetPoints(Line getConLine, bool isConStAndEnPint, double dis = 200)
        {
            dis = dis.MmToFoot();
            List<XYZ> xyzs = new List<XYZ>();//获取线的首尾点
            XYZ normalDirection = getConLine.Direction.GetNormal();//获取线的方向
            XYZ getPoint = getConLine.GetEndPoint(0);//获取线的起始点
            if (isConStAndEnPint)
                xyzs.Add(getPoint);
            double num = getConLine.Length / dis;
            //新移动的点不包含连接点
            for (int i = 0; i < Math.Floor(num); i++)
            {
                // Without the end points, the first step is a fixed 240 mm instead of dis. On a
                // 1000 mm line this gives 240, 440 and 640; 840 is dropped because only 160 mm
                // would remain.
                if (i == 0 && !isConStAndEnPint)
                {
                    getPoint = getPoint.GetExtendPoint(normalDirection, 240.MmToFoot());
                }
                else
                {
                    getPoint = getPoint.GetExtendPoint(normalDirection, dis);
                }
                //如果两点的距离小于立管的距离,将跳出当前循环
                if (getConLine.GetEndPoint(1).DistanceTo(getPoint) < dis)
                    break;
                xyzs.Add(getPoint);
            }
            if (isConStAndEnPint)
                xyzs.Add(getConLine.GetEndPoint(1));
            return xyzs;
        }

        /// <summary>
        /// For each pair of consecutive unconnected groups, this builds a single route from group
        /// i+1 to group i, extended by whatever group touches it. It appends the route's lines to
        /// toHaveLines and its pipes to toHavePipes. Both lists are passed by ref and grow with
        /// each pair, so later pairs are checked against earlier results.
        /// </summary>
        public void NoUsedLinesCon(List<XYZ> alreayPoints, List<List<Line>> alreayLines, ref List<Line> toHaveLines, ref List<Pipe> toHavePipes, RoutClass routClass, List<Line> pipeLines, MEPSystemType mEPSystemType)
        {
            double wallLevelz = routClass.wallLevelz;
            List<List<Line>> usedLines = GetUsedLines(alreayPoints, alreayLines);
            // When the counts are equal, every group is already in use and nothing is routed.
            if (!(usedLines.Count == alreayLines.Count))
            {
                List<List<Line>> usingLines = GetNoUsedLines(alreayLines, usedLines);
                //最后一次判断，无须处理
                for (int i = 0; i < usingLines.Count; i++)
                {
                    // Group i is joined to group i+1, so n unconnected groups give n-1
                    // connections. A single unconnected group gives none.
                    if (i == usingLines.Count - 1)
                        break;
                    List<Line> firstLines = new List<Line>();
                    firstLines.AddRange(usingLines[i]);
                    XYZ startPoint = usingLines[i].First().GetEndPoint(0);
                    XYZ endPoint = usingLines[i].Last().GetEndPoint(1);
                    List<Line> conLine = new List<Line>();
                    // Adds the first other group that contains group i's start or end point.
                    // Connection points on that neighbouring group then also count as targets.
                    foreach (var item in alreayLines)
                    {
                        //循环的时候，判断当前线组和比较线树是否相同
                        if (usingLines[i].IsEqual(item))
                            continue;
                        foreach (var item1 in item)
                        {
                            if (startPoint.IsInLine(item1, true) || endPoint.IsInLine(item1, true))
                            {
                                conLine = item;
                                break;
                            }
                        }
                        if (conLine.Count > 0)
                            break;
                    }
                    firstLines.AddRange(conLine);
                    List<Line> secondLines = new List<Line>();
                    secondLines.AddRange(usingLines[i + 1]);
                    //下一个列将续连接，取出下一个组中距离当前组中最近的点
                    Dictionary<Line, double> nearDistance = new Dictionary<Line, double>();
                    // Each line of the next group is scored by the distance from its GetEvaluate
                    // point to the nearest target line. The lowest score picks the line that start
                    // points are sampled from.
                    foreach (var item in secondLines)
                    {
                        XYZ globePoint = item.GetEvaluate();
                        Line nearLine = globePoint.GetNearLine(firstLines);
                        nearDistance.Add(item, nearLine.Distance(globePoint));
                    }
                    nearDistance = nearDistance.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                    // With the end points included, GetPoints returns at least two points, so
                    // routCompareClasses is never empty when it reaches GetRoutCompareClass.
                    List<XYZ> vertxyzs = GetPoints(nearDistance.First().Key, true);
                    List<RoutCompareClass> routCompareClasses = new List<RoutCompareClass>();
                    foreach (var item in vertxyzs)
                    {
                        XYZ point = item;

                        // A candidate outside the room outline is passed by ref to IsPointInLine
                        // so it can be adjusted before path finding. The unadjusted item is what
                        // GetRouteLines and SetLinesFirstAndlast receive.
                        if (!point.IsInPolygon(routClass.newRoomCurves, false))
                        {
                            IsPointInLine(routClass.newRoomCurves.GetLinesByCurves(), ref point, null, 0);
                        }
                        //得到真正开始延伸的点
                        List<AstirsLine> routLines = SafePath.GetPath(Doc, point, firstLines.GetCurvesByLines(), mapDataInfo, out XYZ startCon, routClass.minClearWidth, 200, SearchType.Walk);
                        // startCon is the connection point that GetPath returns on the target
                        // lines. The grouped paths from the candidate to it are reduced to one
                        // PointGroupType, chosen by FireHydrantUtil.
                        Dictionary<PointGroupType, List<PointGroupResultData>> getPointGroupTypes = SafePath.GetPointGroupTypePaths(Doc, point, startCon, routClass.pointGroups1, routClass.minClearWidth, SearchType.Comprehensive);
                        PointGroupType pointGroupType = FireHydrantUtil.GetPointGroupType(getPointGroupTypes);
                        List<PointGroupResultData> pointGroupResultDatas = getPointGroupTypes[pointGroupType];
                        //得到的点和窗户墙 墙边线 排水横管进行比较
                        IsPointInLine(toHaveLines, ref startCon, point, routClass.minClearWidth);
                        List<Line> routeLines = GetRouteLines(pointGroupResultDatas, item, startCon, routClass.wallAndBoxLines, routClass.noxhsPipeLines);
                        WaterLine.SetLinesFirstAndlast(ref routeLines, item, startCon);
                        // The route is checked against toHaveLines, so it is moved off routes
                        // created earlier in this call or by the caller.
                        AdjustOverlapLine(ref routeLines, wallLevelz, toHaveLines, routClass.newRoomCurves, startCon, routClass.wallViewPlan);
                        // The turn count is the segment count minus one. For example, a
                        // three-segment route records two turns.
                        routCompareClasses.Add(new RoutCompareClass(routeLines.First().GetEndPoint(0), routeLines.Last().GetEndPoint(1), routeLines, routeLines.GetLengths(), routeLines.Count - 1));
                    }
                    // This length ordering is only provisional, because GetRoutCompareClass
                    // re-sorts by turns first.
                    routCompareClasses = routCompareClasses.OrderBy(x => x.lengths).ToList();
                    RoutCompareClass routCompareClass = GetRoutCompareClass(routCompareClasses);
                    List<Line> lines = routCompareClass.lines;
                    // A second overlap pass runs against the existing pipe lines. Start and end
                    // points are read again afterwards because a shift can replace the first or
                    // last segment.
                    if (pipeLines != null)
                    {
                        AdjustOverlapLine(ref lines, wallLevelz, pipeLines, routClass.newRoomCurves, routCompareClass.endXyz, routClass.wallViewPlan);
                        routCompareClass.startXyz = lines.First().GetEndPoint(0);
                        routCompareClass.endXyz = lines.Last().GetEndPoint(1);
                    }
                    //创建管道
                    toHaveLines.AddRange(lines);
                    List<Pipe> pipes = FireHydrantUtil.CreatePipes(Doc, lines, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);
                    // Connections are made at both ends of the new pipes before those pipes join
                    // toHavePipes. This way GetPipeCon sees only the pipes that existed earlier.
                    GetPipeCon(pipes, routCompareClass.startXyz, ref toHavePipes, wallLevelz);
                    GetPipeCon(pipes, routCompareClass.endXyz, ref toHavePipes, wallLevelz);
                    toHavePipes.AddRange(pipes);
                }
            }
        }

        /// <summary>
        /// 位于墙上的线生成管道时的处理
        /// </summary>
        public void AdjustOverlapLine(ref List<Line> firstLines, double wallLevelz, List<Line> pipeLines, List<Curve> newRoomCurves, XYZ firstEndPoint1, ViewPlan wallViewPlan)
        {
            // Repeats until no segment lies on a parallel existing line. Each pass moves at most
            // one overlapping segment sideways. If neither side is acceptable, firstLines is kept
            // as it is and the loop ends.
            while (true)
            {
                // A segment counts as overlapping when a parallel existing line lies within 0.01
                // feet of it.
                Line overLapLine = null;//重合的线
                foreach (var firstLine in firstLines)
                {
                    // Parallel lines are flattened to wallLevelz so the distance is measured in
                    // the route's own plane.
                    List<Line> parLines = ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd.GsPipesCmd.GetParLines(firstLine, pipeLines);
                    parLines.SetCurvesZ(wallLevelz);
                    double nearDis = 0;
                    Line nearLine = firstLine.GetNearLineByLine(parLines, ref nearDis);
                    if (nearDis < 0.01)
                    {
                        overLapLine = firstLine;
                        break;
                    }
                }
                //如果存在平齐的线，程序进入处理
                if (overLapLine != null)
                {
                    Line lastLine = firstLines.Last();
                    // Splits the room outline into the lines used as the allowed polygon (noLines)
                    // and the grouped regions a shifted point must stay out of (IsLines).
                    JtLine.GetTypeLinesByGroup(newRoomCurves.GetLinesByCurves(), Doc, wallViewPlan, out List<Line> noLines, out List<List<Line>> IsLines);
                    XYZ first1 = overLapLine.GetEndPoint(0);
                    XYZ end1 = overLapLine.GetEndPoint(1);
                    List<XYZ> vertical = overLapLine.Direction.GetNormal().GetVertical();
                    double dis = 200.MmToFoot();
                    // The offset is 200 mm, or 300 mm when the overlapping segment is the route's
                    // final one.
                    if (!lastLine.IsEqual(overLapLine, 0.01))
                        dis = 200.MmToFoot();
                    else
                        dis = 300.MmToFoot();
                    // Two offset copies of the overlapping segment's ends are made, one on each
                    // perpendicular side, all at wallLevelz.
                    XYZ firstline1_1 = first1.GetExtendPoint(vertical.First(), dis).UniteZ(wallLevelz);
                    XYZ firstline1_2 = end1.GetExtendPoint(vertical.First(), dis).UniteZ(wallLevelz);
                    XYZ firstline2_1 = first1.GetExtendPoint(vertical.Last(), dis).UniteZ(wallLevelz);
                    XYZ firstline2_2 = end1.GetExtendPoint(vertical.Last(), dis).UniteZ(wallLevelz);
                    //构建线组
                    //第一种情况的判断
                    List<Curve> curves = noLines.GetCurvesByLines();
                    List<Line> firstLine1 = new List<Line>();
                    // Only the shifted start point is tested. It must be inside the noLines
                    // polygon, outside every IsLines region and outside every wall or box outline.
                    if (firstline1_1.IsInPolygon(curves, true) && !IsInCurves(IsLines, firstline1_1) && !IsWallIn(firstline1_1))
                    {
                        firstLine1.AddRange(firstLines);
                        // Neighbouring segments are reattached to the shifted ends. A segment
                        // ending at the old start point now ends at firstline1_1, and one starting
                        // at the old end point now starts at firstline1_2.
                        for (int i = 0; i < firstLine1.Count; i++)
                        {
                            Line line = firstLine1[i];
                            if (line.IsEqual(overLapLine, 0.01))
                                continue;
                            XYZ line_00 = line.GetEndPoint(0);
                            XYZ line_01 = line.GetEndPoint(1);
                            if (line_00.IsEqual(first1, 0.001))
                                firstLine1[i] = Line.CreateBound(firstline1_1, line_01);
                            else if (line_01.IsEqual(first1, 0.001))
                                firstLine1[i] = Line.CreateBound(line_00, firstline1_1);
                            else if (line_00.IsEqual(end1, 0.001))
                                firstLine1[i] = Line.CreateBound(firstline1_2, line_01);
                            else if (line_01.IsEqual(end1, 0.001))
                                firstLine1[i] = Line.CreateBound(line_00, firstline1_2);
                        }
                        // The overlapping segment itself is then replaced by its shifted copy.
                        // Only the first match is replaced.
                        for (int i = 0; i < firstLine1.Count; i++)
                        {
                            if (firstLine1[i].IsEqual(overLapLine, 0.01))
                            {
                                firstLine1[i] = Line.CreateBound(firstline1_1, firstline1_2);
                                break;
                            }
                        }
                    }
                    //第二种情况的判断
                    List<Line> firstLine2 = new List<Line>();
                    // This repeats the same test and rebuild for the opposite perpendicular side.
                    if (firstline2_1.IsInPolygon(curves, true) && !IsInCurves(IsLines, firstline2_1) && !IsWallIn(firstline2_1))
                    {
                        firstLine2.AddRange(firstLines);
                        for (int i = 0; i < firstLine2.Count; i++)
                        {
                            Line line = firstLine2[i];
                            if (line.IsEqual(overLapLine, 0.01))
                                continue;
                            XYZ line_00 = line.GetEndPoint(0);
                            XYZ line_01 = line.GetEndPoint(1);
                            if (line_00.IsEqual(first1, 0.001))
                                firstLine2[i] = Line.CreateBound(firstline2_1, line_01);
                            else if (line_01.IsEqual(first1, 0.001))
                                firstLine2[i] = Line.CreateBound(line_00, firstline2_1);
                            else if (line_00.IsEqual(end1, 0.001))
                                firstLine2[i] = Line.CreateBound(firstline2_2, line_01);
                            else if (line_01.IsEqual(end1, 0.001))
                                firstLine2[i] = Line.CreateBound(line_00, firstline2_2);
                        }
                        for (int i = 0; i < firstLine2.Count; i++)
                        {
                            if (firstLine2[i].IsEqual(overLapLine, 0.01))
                            {
                                firstLine2[i] = Line.CreateBound(firstline2_1, firstline2_2);
                                break;
                            }
                        }
                    }
                    // When both sides fail the route is kept as it is. Otherwise firstLines is
                    // rebound to one of the candidate lists.
                    if (firstLine1.Count == 0 && firstLine2.Count == 0)
                        break;
                    // Clearing empties the caller's list object. The candidate lists are separate
                    // copies, so they survive the clear, and one of them becomes the new
                    // firstLines.
                    firstLines.Clear();
                    if (firstLine1.Count != 0 && firstLine2.Count != 0)
                    {
                        // FightCount is computed against pipeLines for both candidates. The lower
                        // count wins, and on a tie the second side is chosen.
                        int i = FightCount(firstLine1, pipeLines);
                        int j = FightCount(firstLine2, pipeLines);
                        if (i > j || i == j)
                        {
                            firstLines = firstLine2;
                        }
                        else if (i < j)
                        {
                            firstLines = firstLine1;
                        }
                    }
                    else if (firstLine1.Count != 0 && firstLine2.Count == 0)
                    {
                        firstLines = firstLine1;
                    }
                    else if (firstLine1.Count == 0 && firstLine2.Count != 0)
                    {
                        firstLines = firstLine2;
                    }
                    // When the final segment was moved, its end no longer meets the connection
                    // point. A closing segment back to firstEndPoint1 is therefore appended.
                    if (lastLine.IsEqual(overLapLine, 0.01))
                        firstLines.Add(Line.CreateBound(firstLines.Last().GetEndPoint(1), firstEndPoint1));
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true as soon as basePoint lies inside the polygon of any group. An empty
        /// otherLines returns false.
        /// </summary>
        public bool IsInCurves(List<List<Line>> otherLines, XYZ basePoint)
        {
            bool isIn = false;
            foreach (var item in otherLines)
            {
                if (basePoint.IsInPolygon(item.GetCurvesByLines(), true))
                {
                    isIn = true;
                    break;
                }
            }
            return isIn;
        }

        /// <summary>
        /// Tests basePoint against every wall-and-box outline held in the command's wallAndBoxLines
        /// field, not routClass.wallAndBoxLines. It returns true on the first outline that contains
        /// the point.
        /// </summary>
        public bool IsWallIn(XYZ basePoint)
        {
            bool isIn = false;
            foreach (var item in wallAndBoxLines)
            {
                if (basePoint.IsInPolygon(item.Value.GetCurvesByLines(), false))
                {
                    isIn = true;
                    break;
                }
            }
            return isIn;
        }

        /// <summary>
        /// Chooses the route with the fewest turns and, among those, the shortest total length. The
        /// input must not be empty, because First is called on it.
        /// </summary>
        public RoutCompareClass GetRoutCompareClass(List<RoutCompareClass> routCompareClasses)
        {
            routCompareClasses = routCompareClasses.OrderBy(x => x.trunNum).ToList();
            List<RoutCompareClass> compareClasses = new List<RoutCompareClass>();
            // Every route whose turn count equals this minimum is kept. For turn counts 1, 1 and
            // 3, the two one-turn routes remain.
            int num = routCompareClasses.First().trunNum;
            foreach (var item in routCompareClasses)
            {
                if (item.trunNum == num)
                {
                    compareClasses.Add(item);
                }
            }
            // Among routes with equally few turns, the shortest total length is taken. For
            // example, two one-turn routes of 5 ft and 8 ft yield the 5 ft route.
            compareClasses = compareClasses.OrderBy(x => x.lengths).ToList();
            RoutCompareClass compareClass = compareClasses.First();
            return compareClass;
        }

    }
}
