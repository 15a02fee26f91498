/*
 * Routes each hot-water branch in plan towards existing pipework and records the segments it
 * creates. For every route except the one in the water-heater room, the first point flagged
 * IsNeedLine supplies a start point and a line at height Z. If that line already meets a line from
 * alreadyCurves, its start is moved onto the crossing. Otherwise a path is searched and compared
 * with its reverse, pushed off nearby parallel cold pipes, then squared up at both ends.
 * alreadyCurves and pipePoints are shared lists that grow as routes are handled, so the order of
 * hotRoutings changes what later routes connect to.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitApplication.SpareParameters;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionRevit;
using ObnoRex.RevitCommon.FunctionalModule.FunctionRevit.Utility;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.ExtensionModule;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.help;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.InterFace;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class GsPipesCmd : YjBaseCommand
    {
        /// <summary>
        /// Mutates its arguments: the IsNeedLine entries of each route, alreadyCurves (additions
        /// plus one possible in-place replacement) and pipePoints (new entries and edits to
        /// existing ones). Nothing is returned.
        /// </summary>
        private static void publicRout(List<RoutingPipesEntity> hotRoutings, Room waterHeadterRoom, ViewPlan viewPlan, double Z, 
            List<Curve> alreadyCurves, MapDataInfo pointGroups, Pipe kitchenRoomPipe, 
            List<PipePointEntity> pipePoints)
        {
            // pi counts every route visited, including a skipped water-heater route, so the "first
            // route" handling below applies only when the first item of hotRoutings is processed.
            int pi = 0;
            // Filled by reference from WaterLine.GetNearLine in the single-segment case, and then
            // used to overwrite that slot of alreadyCurves.
            int index = 0;
            foreach (RoutingPipesEntity routEntity in hotRoutings)//循环每一根管路
            {
                pi++;
                // The route belonging to the water-heater room is not connected here.
                if (waterHeadterRoom != null)
                    if (routEntity.RoomId == waterHeadterRoom.Id)
                        continue;
                XYZ newPointStart = null;
                Line newLine = null;
                // Only the first IsNeedLine entry is used; newLine and newPointStart stay null
                // when a route has none.
                foreach (PipePointEntity entity in routEntity.PipePoints)
                {
                    if (entity.IsNeedLine)
                    {
                        newLine = entity.Line.UniteZ(Z);
                        newPointStart = entity.Start.UniteZ(Z);
                        break;
                    }
                }
                newPointStart = newPointStart.UniteZ(Z);
                // The cold lines are rebuilt from alreadyCurves on every pass, so segments added
                // by earlier routes count as targets and obstacles for this one.
                List<Line> coldCurves = WaterLine.GetLinesByCurves(alreadyCurves);
                List<Line> newCurves = new List<Line>();
                // A non-empty result means the start segment already meets existing pipework, so
                // no new segments are built and nothing is added to alreadyCurves or pipePoints
                // for this route.
                List<XYZ> lineInterPoints = WaterLine.GetLineIntersePoints(newLine, coldCurves);
                if (lineInterPoints != null && lineInterPoints.Count > 0)//如果是直接连到了冷水管上面
                {
                    //获取与冷水管的重合点的位置
                    XYZ point = lineInterPoints.First();//首先找出最近的交点
                    //更新起点
                    foreach (PipePointEntity entity in routEntity.PipePoints)
                    {
                        if (entity.IsNeedLine)
                        {
                            // The segment is shortened to start on the crossing while keeping its
                            // original end.
                            entity.Line = Line.CreateBound(point, entity.End);
                            entity.Start = point;
                            break;
                        }
                    }
                }
                else//如果不是直接连到冷水管的管线的上面，那么，如果是第二条管路，就要考虑连接到厨房或者之前的管路上去
                {
                    //看下流浆点是不是在region区域里面，如果不在血uyao重新链接，首先找干管
                    List<AstirsLine> astrisLines1 = SafePath.GetPath(Doc, newPointStart, alreadyCurves, pointGroups, out XYZ firstPoint, getMinWallWidthByRooms);
                    // A null path only reports a message. newCurves stays empty, so only the
                    // route's own IsNeedLine lines are recorded below.
                    if (astrisLines1 == null)
                    {
                        userMessage.AddLine("请检查起点，终点，安全区域边界是否存在问题！");
                    }
                    else if (astrisLines1.Count == 0)
                    {
                        // An empty path means no detour is needed. The start is joined straight
                        // onto its projection on the nearest cold line, unless the gap is 0.003
                        // internal units or less.
                        Line nearLine = WaterLine.GetNearLine(newPointStart, coldCurves);
                        //推算出最近的距离
                        XYZ nearPoint = newPointStart.GetProject(nearLine);
                        if (newPointStart.DistanceTo(nearPoint) > 0.003)
                        {
                            Line line2 = Line.CreateBound(newPointStart, nearPoint);
                            newCurves.Add(line2);
                        }
                    }
                    else
                    {
                        firstPoint = firstPoint.UniteZ(Z);
                        // The path is searched in both directions, from firstPoint to the start
                        // and from the start back to firstPoint. Both results are compared to pick
                        // the route with fewer bends.
                        List<AstirsLine> astrisLines2 = SafePath.GetPath(Doc, firstPoint, newPointStart, pointGroups, getMinWallWidthByRooms);
                        List<AstirsLine> astrisLines3 = SafePath.GetPath(Doc, newPointStart, firstPoint, pointGroups, getMinWallWidthByRooms);
                        int c1 = astrisLines2.Count;
                        int c2 = astrisLines3.Count;
                        List<Line> newLines1 = GetNewLines(astrisLines2);
                        List<Line> newLines2 = GetNewLines(astrisLines3);
                        //如果第一个的拐点比第二个的小那就用第一个
                        if (c1 < c2)
                        {
                            // The path from firstPoint has fewer pieces, so it is used directly.
                            newCurves = GetNewLines(astrisLines2);
                        }
                        else if (c1 > c2)
                        {
                            // The reverse path has fewer pieces, so both candidates are checked
                            // with coldAvoid against the cold lines and every line of routes from
                            // other rooms. Routes from the same room are excluded.
                            List<Line> tempLines = new List<Line>();

                            tempLines.AddRange(WaterLine.GetLinesByCurves(alreadyCurves));

                            foreach (RoutingPipesEntity item in hotRoutings)
                            {
                                if (item.RoomId == routEntity.RoomId)//如果是同一个房间的其他热水
                                {
                                    continue;
                                }
                                else
                                {
                                    //不用判断起点是否能取消对齐点，因为已经被干管
                                    foreach (PipePointEntity entity in item.PipePoints)
                                    {
                                        tempLines.Add(entity.Line);
                                    }
                                }
                            }
                            bool b1 = coldAvoid(newLines1, tempLines);
                            bool b2 = coldAvoid(newLines2, tempLines);
                            // The three listed cases are every combination except !b1 && b2. The
                            // path from firstPoint is chosen only when coldAvoid is false for it
                            // and true for the reverse path; otherwise the reverse path is used,
                            // built with GetNewLines2.
                            if ((b1 && !b2) || (b1 && b2) || (!b1 && !b2))
                            {
                                newCurves = GetNewLines2(astrisLines3);
                            }
                            else
                                if (!b1 && b2)
                            {
                                newCurves = GetNewLines(astrisLines2);
                            }

                        }
                        else if (c1 == c2)
                        {
                            //比较长度，长度大的在上，并且最好绕两次的在下
                            double len1 = 0;
                            // With equal piece counts, total lengths decide. A longer path from
                            // firstPoint selects the reverse path, and a shorter one selects the
                            // forward path.
                            foreach (AstirsLine item in astrisLines2)
                            {
                                len1 += item.Length;
                            }
                            double len2 = 0;
                            foreach (AstirsLine item in astrisLines3)
                            {
                                len2 += item.Length;
                            }
                            if (len1 > len2)
                            {
                                newCurves = GetNewLines2(astrisLines3);
                            }
                            else if (len1 < len2)
                            {
                                newCurves = GetNewLines(astrisLines2);
                            }
                            else if (len1 == len2)
                            {
                                // Equal lengths fall back to FightCount against coldPipeLines. The
                                // path from firstPoint wins only with a strictly smaller count, so
                                // a tie picks the reverse path.
                                int c1_count = FightCount(newLines1, coldPipeLines);
                                int c2_count = FightCount(newLines2, coldPipeLines);
                                if (c1_count > c2_count || c1_count == c2_count)
                                {
                                    newCurves = GetNewLines2(astrisLines3);
                                }
                                else if (c1_count < c2_count)
                                {
                                    newCurves = GetNewLines(astrisLines2);
                                }
                            }
                        }
                    // This loop repeats until no segment of newCurves lies within 10 mm of a
                    // parallel cold pipe. Each pass shifts one such segment 100 mm to the side.
                    // A segment that was already shifted once is not shifted again; the loop
                    // stops instead.
                    if (coldPipeLines != null)
                        if (coldPipeLines.Count > 0)
                        {
                            // (2)、炊事间分户出来的支管与平面上通向水井口立管的给水横管重叠6次。
                            List<Line> shiftedLines = new List<Line>();
                            // shiftedLines records each segment already moved. When the same
                            // segment is found again within 0.01, the loop exits instead of moving
                            // it back and forth.
                            while (true)
                            {
                                Line deleteLine = null;
                                foreach (Line firstLine in newCurves)
                                {
                                    // Only cold lines parallel to the segment are measured. They
                                    // are dropped to Z first, so the distance compares plan
                                    // positions at one height.
                                    List<Line> parallelColdLines = GetParLines(firstLine, coldPipeLines);
                                    //设置Z
                                    parallelColdLines.SetCurvesZ(Z);
                                    double d = 0;
                                    Line nearLine = WaterLine.GetNearLineByLine(firstLine, parallelColdLines, ref d);
                                    if (d < JtUnitConversion.MmToFoot(10))
                                    {
                                        deleteLine = firstLine;
                                        break;
                                    }
                                }
                                if (deleteLine != null)
                                {
                                    if (shiftedLines.Any(x => x.IsEqual(deleteLine, 0.01)))
                                        break;
                                    shiftedLines.Add(deleteLine);
                                    XYZ firstPoint1 = deleteLine.GetEndPoint(0);
                                    XYZ firstPoint2 = deleteLine.GetEndPoint(1);

                                    // The two perpendiculars of the segment give the two sides it
                                    // can move to. For example, a segment from (0,0) to (2,0) runs
                                    // along X, so its copies sit 100 mm above and below it along
                                    // Y.
                                    List<XYZ> normals = deleteLine.Direction.GetNormal().GetVertical();

                                    XYZ sipoint1 = firstPoint1.GetExtendPoint(normals.First(), 100.MmToFoot()).UniteZ(Z);
                                    XYZ sipoint2 = firstPoint2.GetExtendPoint(normals.First(), 100.MmToFoot()).UniteZ(Z);
                                    XYZ lastpoint1 = firstPoint1.GetExtendPoint(normals.Last(), 100.MmToFoot()).UniteZ(Z);
                                    XYZ lastpoint2 = firstPoint2.GetExtendPoint(normals.Last(), 100.MmToFoot()).UniteZ(Z);

                                    List<Line> region1Curves = new List<Line>();
                                    // A side is only tried when the moved first endpoint lies
                                    // inside newRoomCurves. The second endpoint is not tested.
                                    if (sipoint1.IsInPolygon(newRoomCurves, true))
                                    {//在当前房间内
                                        // region1Curves works on a copy of the current path, so
                                        // the original newCurves stays intact until a side is
                                        // chosen.
                                        region1Curves.AddRange(newCurves);
                                        for (int i = 0; i < region1Curves.Count; i++)
                                        {
                                            // Neighbours that share an endpoint with the moved
                                            // segment, within 0.001, are re-anchored to the
                                            // matching shifted endpoint. This keeps the path
                                            // continuous after the move. Only the first matching
                                            // endpoint of each neighbour is changed.
                                            Line item = region1Curves[i];
                                            if (item.IsEqual(deleteLine, 0.01))
                                            {
                                                continue;
                                            }
                                            XYZ sp1 = item.GetEndPoint(0);
                                            XYZ sp2 = item.GetEndPoint(1);
                                            if (sp1.IsEqual(firstPoint1, 0.001))//一个点相同
                                            {
                                                region1Curves[i] = Line.CreateBound(sipoint1, sp2);
                                            }
                                            else if (sp2.IsEqual(firstPoint1, 0.001))
                                            {
                                                region1Curves[i] = Line.CreateBound(sp1, sipoint1);
                                            }
                                            else if (sp1.IsEqual(firstPoint2, 0.001))
                                            {
                                                region1Curves[i] = Line.CreateBound(sipoint2, sp2);
                                            }
                                            else if (sp2.IsEqual(firstPoint2, 0.001))
                                            {
                                                region1Curves[i] = Line.CreateBound(sp1, sipoint2);
                                            }
                                        }
                                        //更新当前直线
                                        for (int i = 0; i < region1Curves.Count; i++)
                                        {
                                            // The moved segment itself is then replaced by the
                                            // shifted copy between the two new endpoints.
                                            if (region1Curves[i].IsEqual(deleteLine, 0.01))
                                            {
                                                region1Curves[i] = Line.CreateBound(sipoint1, sipoint2);
                                                break;
                                            }
                                        }
                                    }

                                    List<Line> region2Curves = new List<Line>();
                                    // The opposite side is built the same way, using the points on
                                    // the other perpendicular.
                                    if (lastpoint1.IsInPolygon(newRoomCurves, true))
                                    {//在当前房间内
                                        region2Curves.AddRange(newCurves);
                                        for (int i = 0; i < region2Curves.Count; i++)
                                        {
                                            Line item = region2Curves[i];
                                            if (item.IsEqual(deleteLine, 0.01))
                                            {
                                                continue;
                                            }
                                            XYZ sp1 = item.GetEndPoint(0);
                                            XYZ sp2 = item.GetEndPoint(1);
                                            if (sp1.IsEqual(firstPoint1, 0.001))//一个点相同
                                            {
                                                region2Curves[i] = Line.CreateBound(lastpoint1, sp2);
                                            }
                                            else if (sp2.IsEqual(firstPoint1, 0.001))
                                            {
                                                region2Curves[i] = Line.CreateBound(sp1, lastpoint1);
                                            }
                                            else if (sp1.IsEqual(firstPoint2, 0.001))
                                            {
                                                region2Curves[i] = Line.CreateBound(lastpoint2, sp2);
                                            }
                                            else if (sp2.IsEqual(firstPoint2, 0.001))
                                            {
                                                region2Curves[i] = Line.CreateBound(sp1, lastpoint2);
                                            }
                                        }
                                        //更新当前直线
                                        for (int i = 0; i < region2Curves.Count; i++)
                                        {
                                            if (region2Curves[i].IsEqual(deleteLine, 0.01))
                                            {
                                                region2Curves[i] = Line.CreateBound(lastpoint1, lastpoint2);
                                                break;
                                            }
                                        }
                                    }

                                    // If neither side fits inside the room, the segment is left
                                    // where it is and the loop stops.
                                    if (region1Curves.Count == 0 && region2Curves.Count == 0)
                                        break;
                                    // The region lists are separate copies, so clearing newCurves
                                    // does not touch the candidate lists.
                                    newCurves.Clear();
                                    if (region1Curves.Count > 0 && region2Curves.Count > 0)
                                    {
                                        // When both sides fit, FightCount against the cold lines
                                        // decides. The first side is taken only when its count is
                                        // strictly smaller, so a tie picks the second side.
                                        int i1 = FightCount(region1Curves, coldPipeLines);
                                        int i2 = FightCount(region2Curves, coldPipeLines);
                                        if (i1 > i2 || i1 == i2)
                                        {
                                            newCurves = region2Curves;
                                        }
                                        else if (i1 < i2)
                                        {
                                            newCurves = region1Curves;
                                        }
                                    }
                                    else if (region1Curves.Count > 0 && region2Curves.Count == 0)
                                    {
                                        newCurves = region1Curves;
                                    }
                                    else if (region1Curves.Count == 0 && region2Curves.Count > 0)
                                    {
                                        newCurves = region2Curves;
                                    }
                                }
                                else
                                    break;
                            }
                        }
                    //第一根管的两边可能同时会出现这种情况，就是按下图这种情况修正
                    //首先判断向量是否平行，如果平行，那就调整成垂直，如果不平行，那么就保持原来的状态即可。
                    //******************情况1**********************//
                    //*检测到如果存在特殊的线型，偶尔会出现一段线头在第一段线上，可以将其连接到干管上**//
                    if (newCurves.Count == 1 && newCurves.First().Direction.GetNormal().IsVectorsEqual(newLine.Direction.GetNormal(), false, 0.01))
                    {
                        Line line1 = newCurves.First();
                        XYZ nearPoint = newPointStart.GetProject(line1).UniteZ(Z);
                        Line line2 = Line.CreateBound(nearPoint, newPointStart);
                        // line2 is the perpendicular offset from the segment to the start. Moving
                        // the segment's first endpoint by that offset gives newSp, so line3 runs
                        // parallel to the segment and ends at the start.
                        XYZ newSp = line1.GetEndPoint(0).GetExtendPoint(line2.Direction.GetNormal(), line2.Length).UniteZ(Z);
                        Line line3 = Line.CreateBound(newSp, newPointStart).UniteZ(Z);
                        Line line4 = WaterLine.GetNearLine(firstPoint, coldCurves, ref index).UniteZ(Z);
                        // A parallel cold line that lies in line with line3 lets newSp snap onto
                        // its nearest point. A parallel line that is offset instead gets a short
                        // connector, line5, from the cold line's nearest point to its projection
                        // on line3, and line3 is cut back to begin at that projection.
                        if (line3.IsParallel(line4))
                        {
                            if (line3.IsCollinear(line4, 0.002296587926509186))
                            {
                                XYZ newSp2 = newSp.UniteZ(Z).GetNearPointByPoint(line4.Tessellate().ToList()).UniteZ(Z);
                                line3 = Line.CreateBound(newSp2, newPointStart);
                            }
                            else
                            {
                                XYZ newSp2 = newSp.UniteZ(Z).GetNearPointByPoint(line4.Tessellate().ToList());
                                XYZ newSp3 = newSp2.GetProject(line3).UniteZ(Z);
                                Line line5 = Line.CreateBound(newSp3, newSp2);
                                newCurves.Add(line5);
                                line3 = Line.CreateBound(newSp3, newPointStart).UniteZ(Z);
                            }
                        }
                        else
                        {
                            XYZ interPoint;
                            // For a cold line that is not parallel, line3 is started at the
                            // intersection. When that intersection falls outside the bounded cold
                            // line, the cold line is stretched from its farthest point to the
                            // intersection.
                            CurveRelationUtil.IntersectCurve(line3, line4, out interPoint, true, true, true);
                            if (interPoint != null)
                            {
                                line3 = Line.CreateBound(interPoint, newPointStart);
                                if (!interPoint.IsInLine(line4, true))
                                {
                                    XYZ newSp2 = WaterXyz.GetFarPointByPoint(interPoint, line4.Tessellate().ToList());

                                    Line line5 = Line.CreateBound(interPoint, newSp2);
                                    //存储
                                    alreadyCurves[index] = line5;
                                    foreach (PipePointEntity entity in pipePoints)
                                    {
                                        if (entity.Line.IsEqual(line4, 0.01))
                                        {
                                            entity.Line = line5;
                                            entity.Start = interPoint;
                                            entity.End = newSp2;
                                        }
                                    }
                                }
                            }
                        }
                        // The single segment is replaced by line3. A connector added at 348 stays
                        // after it in the list.
                        newCurves[0] = line3;
                    }
                    else
                    {
                        // General case: the start of the first segment, newSp1, is attached to the
                        // cold line nearest firstPoint. sp1 is its perpendicular foot on that
                        // line, and nearPoint is the closest of that line's tessellated points.
                        Line first = newCurves.First();
                        XYZ newSp1 = first.GetEndPoint(0);

                        Line line1 = WaterLine.GetNearLine(firstPoint, coldCurves);
                        XYZ nearPoint = newSp1.GetNearPointByPoint(line1.Tessellate().ToList());

                        //如果两根线长度相同，就公用那点，不然不公用
                        XYZ sp1 = null;
                        sp1 = newSp1.GetProject(line1.UniteZ(nearPoint.Z));
                        // For the first route, sp1 becomes nearPoint when a kitchen pipe exists.
                        // Otherwise it becomes nearPoint only when the two are within twice
                        // getMinWallWidthByRooms millimetres. For example, a width of 200 allows a
                        // gap of up to 400 mm.
                        if (pi == 1)
                        {
                            if (kitchenRoomPipe != null)//如果厨房管不为空，那么就连接到厨房管
                            {
                                sp1 = nearPoint;
                            }
                            else
                            {
                                //如果该距离小于400 那么就是一点。否则不是
                                double d = nearPoint.DistanceTo(sp1);
                                if (d <= (getMinWallWidthByRooms * 2).MmToFoot())
                                {
                                    sp1 = nearPoint;
                                }
                            }
                            // The head of the path is then moved onto sp1 through SetLinesByFirst.
                            first.SetLinesByFirst(newCurves, sp1);
                        }
                        else
                        {
                            //这里有几种情况，一种是第一根线与冷水管垂直，而这个时候有可能出现以下两中情况
                            if (first.Direction.GetNormal().IsVectorsEqual(line1.Direction.GetNormal(), false, 0.01))
                            {
                                //并且末端超出了新的线,那就拿两个末端端点画线连接以下，如果第二个端点需要调整，那么不会超出，可用
                                if (first.GetDistance(line1) > 1)
                                {
                                    // When the parallel segment is more than 1 internal unit from
                                    // the cold line, the path is left as it is. A connector from
                                    // newSp1 to sp1 is recorded directly in pipePoints and
                                    // alreadyCurves, not through newCurves.
                                    Line newLine2_1 = Line.CreateBound(newSp1, sp1);
                                    pipePoints.Add(new PipePointEntity(newSp1, sp1, newLine2_1.Direction, newLine2_1, false));
                                    alreadyCurves.Add(newLine2_1);
                                }
                                else//如果第二个点需要调整，那么包含在内，修正之
                                {
                                    //如果该距离小于400 那么就是一点。否则不是,延长
                                    double d = nearPoint.DistanceTo(sp1);
                                    if (d <= (getMinWallWidthByRooms * 2).MmToFoot())
                                    {
                                        sp1 = nearPoint;
                                    }
                                    first.SetLinesByFirst(newCurves, sp1);
                                }
                            }
                            else
                            {
                                //如果该距离小于400 那么就是一点。否则不是
                                double d = nearPoint.DistanceTo(sp1);
                                if (d <= (getMinWallWidthByRooms * 2).MmToFoot())
                                {
                                    sp1 = nearPoint;
                                }

                                first.SetLinesByFirst(newCurves, sp1);
                                //如果第一个点在并行的直线上，那么就不必加直角了，else不在，那么就
                                if (!sp1.IsInLine(line1, true) && line1.Distance(sp1) > 0.1)
                                {
                                    //如果由厨房过来的会在第三根线的尾部
                                    if (!nearPoint.IsEqual(sp1, 0.001))
                                    {
                                        Line newLine2_2_1 = Line.CreateBound(nearPoint, sp1);
                                        Line newLine2_2_2 = Line.CreateBound(sp1, nearPoint);
                                        XYZ normal1 = newLine2_2_1.Direction.GetNormal();
                                        XYZ normal2 = newLine2_2_2.Direction.GetNormal();
                                        // Both directions of the connector are built, and the one
                                        // that runs the same way as the cold line is recorded.
                                        // This keeps the connector's direction consistent with
                                        // line1.
                                        if (line1.Direction.GetNormal().IsEqual(normal1, 0.001))
                                        {
                                            pipePoints.Add(new PipePointEntity(nearPoint, sp1, normal1, newLine2_2_1, false));
                                            alreadyCurves.Add(newLine2_2_1);
                                        }
                                        else
                                        {
                                            pipePoints.Add(new PipePointEntity(sp1, nearPoint, normal2, newLine2_2_2, false));
                                            alreadyCurves.Add(newLine2_2_2);
                                        }
                                    }
                                }
                            }
                        }
                        //调整为垂直的
                        Line last = newCurves.Last();
                        // The tail of the path is squared up to the start point: sp2 is the start
                        // projected onto the last segment.
                        XYZ sp2 = newPointStart.GetProject(last);//起点

                        // When the last segment runs along newLine, SetLinesByLast extends the
                        // path to the start itself. Otherwise the route's start is moved to sp2,
                        // and the last segment is cut back to end there.
                        if (last.Direction.GetNormal().IsVectorsEqual(newLine.Direction.GetNormal(), false, 0.01))
                        {
                            last.SetLinesByLast(newCurves, newPointStart);
                        }
                        else
                        {
                            foreach (PipePointEntity entity in routEntity.PipePoints)
                            {
                                if (entity.IsNeedLine)
                                {
                                    //修正起点以及line
                                    entity.Start = sp2;
                                    entity.Line = Line.CreateBound(sp2, entity.End);
                                    break;
                                }
                            }
                            //最后
                            newCurves.Remove(last);
                            newCurves.Add(Line.CreateBound(last.GetEndPoint(0), sp2));
                        }
                    }
                    }
                    // Each new segment becomes a pipe point flagged false, unlike the route's own
                    // IsNeedLine entries. It runs from the segment's start to its end.
                    foreach (Line item in newCurves)
                    {
                        PipePointEntity entity = new PipePointEntity(item.GetEndPoint(0), item.GetEndPoint(1), item.Direction.GetNormal(), item, false);
                        pipePoints.Add(entity);
                    }
                    // The Z-levelled copies added to alreadyCurves become part of the network that
                    // later routes search against and connect to.
                    newCurves.ForEach(x => alreadyCurves.Add(x.GetLine().UniteZ(Z)));
                    // Without a kitchen pipe, the route's own IsNeedLine lines are always
                    // recorded. With one, a route in a kitchen room adds none of them here.
                    if (kitchenRoomPipe == null)
                    {
                        foreach (PipePointEntity entity in routEntity.PipePoints)
                        {
                            if (entity.IsNeedLine)
                            {
                                alreadyCurves.Add(entity.Line);
                            }
                        }
                    }
                    else
                    {
                        //对新添加的热水管路，不包括厨房房间的热水，厨房的热水先走起来
                        foreach (PipePointEntity entity in routEntity.PipePoints)
                        {
                            if (!routEntity.Room.IsKitchen())
                            {
                                if (entity.IsNeedLine)
                                {
                                    //保存到显示列表
                                    alreadyCurves.Add(entity.Line);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
