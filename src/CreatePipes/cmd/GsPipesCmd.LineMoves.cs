/*
 * Moves one straight run of a hot-water route sideways to keep a clearance from parallel
 * cold-water pipes and room boundary curves, then rewrites the rest of the route so it stays
 * joined to the moved run. MoveLines picks the offset distance and direction. SetLines builds the
 * moved copy of the run and passes the whole route to MoveResultCurve, which trims or stretches
 * the neighbouring segments and replaces the run. The route travels as the ref list moveLines and
 * is swapped for a new list on each move. Other helpers turn candidate paths into lines, score
 * them by turns and crossings, and create tee fittings; all lengths are in feet, with millimetre
 * limits converted by MmToFoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Pipes;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using View = Autodesk.Revit.DB.View;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class GsPipesCmd : YjBaseCommand
    {
        /// <summary>
        /// Works out how far the run from hotLinePoint to hotLinePoint1 must shift, and in which
        /// direction, then calls SetLines at most once; in some cases it makes no call and
        /// moveLines is left unchanged.
        /// </summary>
        private static void MoveLines(List<Line> coldPipeLines, XYZ direction, Line hotLine,
            List<Curve> roomCurves,XYZ hotLinePoint, XYZ hotLinePoint1, XYZ leftDirection, int index,ref List<Line> moveLines)
        {
            List<Line> overLapingLines = new List<Line>();
            //首先查找与热水管(hotLine)竖直平行最近的那根冷水管
            foreach (Line line in coldPipeLines)
            {
                //先要判断冷水管和热水管是平行竖直线
                XYZ dir = line.Direction.GetNormal();
                if (direction.IsVectorsEqual(dir, false, 0.01))
                {
                    // When the cold pipe nearly lies on the hot line (under 0.1 ft apart), overlap
                    // is tested against a segment from the cold pipe's start to the hot line's
                    // start. Otherwise GetOverlappingLine2 compares the two lines directly.
                    Line line1 = Line.CreateBound(line.GetEndPoint(0), hotLine.GetEndPoint(0));
                    if (line.GetDistance(hotLine)<0.1)
                    {
                        Line line2 = line1.GetOverlappingLine(line);
                        if (line2 != null)
                        {
                            overLapingLines.Add(line);
                        }
                    }
                    else
                    {
                        Line line2 = line.GetOverlappingLine2(hotLine);
                        if (line2 != null)
                        {
                            overLapingLines.Add(line);
                        }
                    }
                   
                }
            }
            double dis = 0.0;
            // dis receives the distance from the hot line to the nearest overlapping cold pipe,
            // and nearLine is that pipe; every later distance is measured from it.
            Line nearLine = hotLine.GetNearLineByLine(overLapingLines, ref dis);
            List<Line> overLappingLinesClear = new List<Line>();
            // A 1000 mm probe from hotLinePoint along leftDirection picks out the other cold pipes
            // that lie within reach on that side.
            XYZ point2 = hotLinePoint.GetExtendPoint(leftDirection, JtUnitConversion.MmToFoot(1000));
            Line prolongLine = Line.CreateBound(hotLinePoint, point2);

            foreach (Line line in overLapingLines)
            {
                // The nearest pipe is skipped here because dis already accounts for it;
                // overLappingLinesClear holds only the pipes beyond it.
                if (line.IsEqual(nearLine,0.01)) continue;
                XYZ inter_point;
                if (CurveRelationUtil.IntersectCurve(prolongLine, line, out inter_point, false, false, true))
                {
                    overLappingLinesClear.Add(line);
                }    
            }
            List<Line> overLapingLines2 = new List<Line>();
            // Room boundary curves get the same parallel-and-overlap test, so dis1 below is the
            // distance to the nearest boundary beside the hot run.
            foreach (Curve curve in roomCurves)
            {
                if (direction.IsVectorsEqual((curve.GetLine().Direction.GetNormal()), false, 0.01))
                {
                    Line line = curve.GetLine().GetOverlappingLine2(hotLine);
                    if (line != null)
                    {
                        overLapingLines2.Add(curve.GetLine());
                    }
                }
            }
            double dis1 = 0.0;
            Line nearLine1 = hotLine.GetNearLineByLine(overLapingLines2, ref dis1);
            // The projection is flattened to hotLinePoint's height so normal1 stays horizontal.
            // normal1 points from the nearest cold pipe toward the hot run, and it stays zero when
            // the point already lies on that pipe.
            XYZ project1 = hotLinePoint.GetProject(nearLine).UniteZ(hotLinePoint.Z);
            
            XYZ normal1 = new XYZ(0,0,0);
            if (!project1.IsEqual(hotLinePoint,0.001))
            {
                Line line2 = Line.CreateBound(project1, hotLinePoint);
                normal1 = line2.Direction.GetNormal();
            }
           
            // The first branch runs when leftDirection matches normal1, the direction from the
            // cold pipe to the hot run; the else branch handles every other direction.
            if (normal1.IsVectorsEqual(leftDirection, true, 0.01))
            {

                //当此短水管左侧与冷水管水平距离大于90mm时，如果距离右侧活干管小于90mm，那就向左偏移，偏移的距离100-离下方活干管的距离
                if (dis > JtUnitConversion.MmToFoot(90) && dis1 < JtUnitConversion.MmToFoot(90))
                {
                    if (dis1 < JtUnitConversion.MmToFoot(90))
                    {
                        //进行偏移,偏移的距离和方向都已知
                        XYZ projectXyz = hotLinePoint.GetProject(nearLine1);
                        //根据projectXyz和hotLinePoint求出垂直方向向量
                        Line line = Line.CreateBound(projectXyz, hotLinePoint);
                        XYZ normal = line.Direction.GetNormal();
                        // The run moves away from the boundary by the shortfall, so the boundary
                        // gap becomes exactly 100 mm; for example, a 30 mm gap gives a 70 mm move.
                        SetLines(JtUnitConversion.MmToFoot(100) - dis1, hotLinePoint, hotLinePoint1, normal,index, ref moveLines);
                    }
                }
                else
                {
                    // Sorting by distance from nearLine makes ConfirmDis add up the gaps outward
                    // from the nearest pipe, one neighbour at a time.
                    overLappingLinesClear = overLappingLinesClear.OrderBy(x => x.GetDistance(nearLine)).ToList();
                    //用冷水管和热水管之间筛选后的管线进行偏移，偏移的距离等于冷水管到筛选后的管线的距离和+100
                    if (overLappingLinesClear.Count == 0)
                    {
                        // Example: a hot run 40 mm from the cold pipe moves 60 mm along normal1,
                        // ending 100 mm from it.
                        SetLines(JtUnitConversion.MmToFoot(100) - dis,hotLinePoint,hotLinePoint1,normal1,index,ref moveLines);
                    }
                    else
                    {
                        double disB = ConfirmDis(nearLine, overLappingLinesClear);
                        // The packed band of pipes beyond the nearest one adds disB to the
                        // clearance. With disB of 150 mm and dis of 40 mm, the move is 150 - 40 +
                        // 100 = 210 mm.
                        SetLines(disB - dis + JtUnitConversion.MmToFoot(100),hotLinePoint, hotLinePoint1, normal1, index, ref moveLines);
                    }
                }
            }
            else
            {
                // A run 501 mm or more from the nearest cold pipe is left in place; closer runs
                // move along leftDirection.
                if (dis < JtUnitConversion.MmToFoot(501))
                {
                    if (overLappingLinesClear.Count == 0)
                    {
                        // The move distance is dis plus 100 mm; dis 40 mm gives 140 mm.
                        SetLines(JtUnitConversion.MmToFoot(100) + dis,hotLinePoint, hotLinePoint1, leftDirection, index, ref moveLines);
                    }
                    else
                    {
                        double disB = ConfirmDis(nearLine, overLappingLinesClear);
                        // With disB 150 mm and dis 40 mm, the run moves 290 mm along
                        // leftDirection.
                        SetLines((disB + dis + JtUnitConversion.MmToFoot(100)),hotLinePoint,hotLinePoint1, leftDirection, index, ref moveLines);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the gaps from line to the first sorted pipe and then between neighbours, stopping
        /// at the first gap of 200 mm or more. rayLines must be non-empty, or First throws. Gaps of
        /// 150 and 120 then 300 mm give 270 mm.
        /// </summary>
        private static double ConfirmDis(Line line, List<Line> rayLines)
        {
            List<double> disArray = new List<double>();
            // Gaps are measured between entries next to each other in the list, so the result
            // depends on the order of rayLines.
            disArray.Add(line.GetDistance(rayLines.First()));
            for (int i = 1; i < rayLines.Count; i++)
            {
                disArray.Add(rayLines[i].GetDistance(rayLines[i - 1]));
            }
            double dis = 0.0;
        
            foreach (double temp in disArray)
            {
                // A gap of 200 mm or more ends the packed chain, so the sum covers only the
                // leading gaps under 200 mm.
                if (temp >= JtUnitConversion.MmToFoot(200)) break;
                dis += temp;
            }
            return dis;
        }
        //控制平行管子移动
        public static void SetLines(double moveDis,XYZ st ,XYZ en, XYZ dir,int index, ref List<Line> moveLines)
        {
            // pathLine is the run in its current place, and pathMove is the same run shifted by
            // moveDis along dir; MoveResultCurve finds the run in the route by comparing it with
            // pathLine.
            Line pathLine = Line.CreateBound(st, en);
            XYZ st1 = st.GetExtendPoint(dir, moveDis);
            XYZ en1 = en.GetExtendPoint(dir, moveDis);
            Line pathMove = Line.CreateBound(st1, en1);
            //生成移动后结果数据
            List<Curve> connectCurves = MoveResultCurve(WaterLine.GetCurvesByLines(moveLines), pathLine, pathMove);
            // moveLines gets a fresh list built from the rewritten curves, so the caller's ref
            // variable ends up pointing to the new route.
            moveLines = new List<Line>();
            moveLines.AddRange(WaterLine.GetLinesByCurves(connectCurves));
        }

        /// <summary>
        /// Edits theCurves in place and returns that same list. Each entry is cast to Line, and the
        /// list still comes back with the edits made so far if an exception is shown partway
        /// through.
        /// </summary>
        private static List<Curve> MoveResultCurve(List<Curve> theCurves, Line pathLine, Line pathMove)
        {
            var newLines = new List<Curve>();
            try
            {
                var linesstart = pathLine.GetEndPoint(0);
                var lineend = pathLine.GetEndPoint(1);
                Line newLine = null;
                List<Curve> connectLines = new List<Curve>();
                for (int i = 0; i < theCurves.Count; i++)
                {
                    Line line = theCurves[i] as Line;
                    XYZ st = line.GetEndPoint(0);
                    XYZ en = line.GetEndPoint(1);
                    // The run being moved is skipped here; it is swapped for pathMove only at the
                    // end.
                    if (line.IsEqual(pathLine, 0.01)) continue;
                    // A non-parallel neighbour that meets the run keeps its far end, and the end
                    // at the junction moves to where the neighbour's unbounded line crosses
                    // pathMove.
                    XYZ intersection = line.GetInterPoint(pathLine, false);
                    if (intersection != null && !line.IsParallel(pathLine))
                    {
                        Line line1 = line.Clone() as Line;
                        line1.MakeUnbound();
                        Line pathMove1 = pathMove.Clone() as Line;
                        pathMove1.MakeUnbound();
                        line1.Intersect(pathMove1, out IntersectionResultArray results);
                        if (results == null) continue;
                        // Example: a neighbour (0,0)-(0,5) that meets the run at its end (0,5),
                        // with the run moved +1 in Y, gives pointC2 (0,6) and becomes (0,0)-(0,6).
                        XYZ pointC2 = results[0].XYZPoint;
                        if (intersection.IsEqual(st, 0.1))
                        {
                            if (pointC2.IsEqual(en, 0.1))
                            {
                                // A neighbour that would shrink to zero length is dropped, and
                                // the index steps back so the next element is still visited.
                                theCurves.Remove(line);
                                // After Remove the later items shift down one place, so the index
                                // steps back and the item now in this slot is not skipped.
                                i--;
                            }
                            else
                            {
                                theCurves[i] = Line.CreateBound(pointC2, en);
                            }
                        }
                        else if (intersection.IsEqual(en, 0.1))
                        {

                            if (pointC2.IsEqual(st, 0.1))
                            {
                                theCurves.Remove(line);
                                i--;
                            }
                            else
                            {
                                theCurves[i] = Line.CreateBound(st, pointC2);
                            }
                        }
                    }
                    else if (intersection != null && line.IsCollinear(pathLine, 0.0022965879265091863))
                    {
                        // A collinear neighbour is left as it is, but a bridge segment is added
                        // from its endpoint that touches the old run to the matching end of
                        // pathMove. For example, (-5,0)-(0,0) against a run moved from (0,0) to
                        // (0,1) gains the bridge (0,0)-(0,1).
                        XYZ movestart = pathMove.GetEndPoint(0);
                        XYZ moveend = pathMove.GetEndPoint(1);
                        newLine = null;
                        if (st.IsEqual(linesstart, 0.1))
                        {
                            newLine = Line.CreateBound(st, movestart);
                        }
                        else if (st.IsEqual(lineend, 0.1))
                        {
                            newLine = Line.CreateBound(st, moveend);
                        }
                        else if (en.IsEqual(linesstart, 0.1))
                        {
                            newLine = Line.CreateBound(en, movestart);
                        }
                        else if (en.IsEqual(lineend, 0.1))
                        {
                            newLine = Line.CreateBound(en, moveend);
                        }
                        if (newLine != null)
                        {
                            connectLines.Add(newLine);
                        }
                    }
                }
                // Bridges are added only after the loop so they are not handled as neighbours in
                // the same pass.
                theCurves.AddRange(connectLines);
                // Only the first curve that matches pathLine is replaced by pathMove.
                for (int i = 0; i < theCurves.Count; i++)
                {
                    Curve line = theCurves[i];
                    if (line.IsEqual(pathLine, 0.01))
                    {
                        theCurves[i] = pathMove;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ShowExceptionMessage();
            }
            newLines = theCurves;
            return newLines;
        }
        //热水管计算出来拐点个数int型
        private static int GetTurningPoint(List<Line> lines)
        {
            // Counts corners: each merged segment gives two tessellated points, and a point found
            // exactly twice is shared by two segments. In an L made of A-B and B-C, only B counts,
            // so the result is 1.
            int count = 0;
            var lines1 = MergeLine(lines);
            List<XYZ> allXyz = new List<XYZ>();
            foreach (Line line in lines1)
            {
                allXyz.AddRange(line.Tessellate().ToList());
            }
            List<XYZ> removeXyz = new List<XYZ>();
            foreach (XYZ xyz1 in allXyz)
            {
                int i = 0;
                foreach (var xyz2 in allXyz)
                {
                    if (xyz1.IsEqual(xyz2, 0.001))
                    {
                        i++;
                    }
                }
                // The self-match is counted in i, so open ends give 1 and three segments meeting
                // at one point give 3; neither counts as a corner.
                if (i == 2)
                {
                    if (!removeXyz.IsContains(xyz1))
                    {
                        removeXyz.Add(xyz1);
                    }
                }
            }
            
            count = removeXyz.Count;
            return count;
        }
        /// <summary>
        /// Groups the lines by collinearity and merges each group with WaterLine.MergeLine; any
        /// exception gives back an empty list.
        /// </summary>
        private static List<Line> MergeLine(List<Line> lines)
        {
            List<Line> newLines = new List<Line>();
            try
            {
                List<List<Line>> lists = new List<List<Line>>();
                // Each line starts a group made of itself and every line collinear with it; the
                // group is dropped if any of its members is already in an earlier group.
                for (int i = 0; i < lines.Count; i++)
                {
                    var curve = lines[i];
                    var llist = new List<Line>();
                    llist.Add(curve);
                    for (int j = 0; j < lines.Count; j++)
                    {
                        if (i == j) continue;
                        var curve1 = lines[j];
                        if (curve.IsCollinear(curve1, 0.0022965879265091863))
                        {
                            llist.Add(curve1);
                        }
                    }
                    bool isContain = false;
                    foreach (List<Line> list in lists)
                    {
                        foreach (Line curve2 in list)
                        {
                            if (llist.IsContains(curve2))
                            {
                                isContain = true;
                                break;
                            }
                        }

                        if (isContain) break;
                    }
                    if (!isContain)
                        lists.Add(llist);
                }

                for (int i = 0; i < lists.Count; i++)
                {
                    var cLines = lists[i];
                    cLines.Cast<Curve>().ToList().LineGroupSorting();
                    WaterLine.MergeLine(ref cLines);
                    newLines.AddRange(cLines);
                }
            }
            catch (Exception)
            {
                newLines = new List<Line>();
            }
            return newLines;
        }
        
        //得到改变后的线段,将防撞的线段传入到这个方法中，得到布置热水管，并且让热水管去出冷水管转变方向
        public static List<Line> GetNewLines(List<AstirsLine> astirsLines1)
        {
            // The first and last segments of the path are kept only if they are longer than 100
            // mm; inner segments are always kept. A single-segment path is treated as both first
            // and last.
            List<Line> newLines = new List<Line>();
            for (int i = 0; i < astirsLines1.Count; i++)
            {
                Line line = Line.CreateBound(astirsLines1[i].Start, astirsLines1[i].End);
                if (i == (astirsLines1.Count - 1) || i == 0)
                {
                    if (astirsLines1[i].Length > JtUnitConversion.MmToFoot(100))
                    {
                        newLines.Add(line);
                    }
                }
                else
                {
                    newLines.Add(line);
                }
            }
            return newLines;
        }
        //得到改变后的线段2
        public static List<Line> GetNewLines2(List<AstirsLine> astirsLines2)
        {
            // Same filter as GetNewLines, but the list runs from the last segment to the first and
            // each line goes End to Start, so the route points the other way.
            List<Line> newLines = new List<Line>();
            for (int i = astirsLines2.Count-1; i >=0; i--)
            {
                Line line = Line.CreateBound(astirsLines2[i].End, astirsLines2[i].Start);
                if (i == (astirsLines2.Count - 1) || i == 0)
                {
                    if (astirsLines2[i].Length > JtUnitConversion.MmToFoot(100))
                    {
                        newLines.Add(line);
                    }
                }
                else
                {
                    newLines.Add(line);
                }
            }
            return newLines;
        }
        //此方法的作用是计算更换路径后交叉路径的数量，传入当前路径，路径是直线，记得直线的偏移的高度，
        //改变直线，判断改变后的直线与其他直线是否有交叉
        public static int FightCount(List<Line> newLines,List<Line> lines)
        {
            // The count starts at -1, so the result is one less than the number of hits; a single
            // hit returns 0.
            int count = -1;
            foreach (Line line in newLines)
            {
                var hight = line.GetEvaluate().Z;
                foreach (Line line1 in lines)
                {
                    var normal=line1.Direction.GetNormal();
                    // Vertical lines, whose unit Z is within 0.001 of ±1, are skipped because
                    // flattening them to one height would leave no length.
                    if ((normal.Z>=0.999&&normal.Z<=1)||normal.Z>=-1&&normal.Z<=-0.999)
                        continue;
                    XYZ st = line1.GetEndPoint(0).UniteZ(hight);
                    XYZ en=line1.GetEndPoint(1).UniteZ(hight);
                    Line line2 = Line.CreateBound(st, en);
                    // Every other line is moved to this line's height, so crossings are found in
                    // plan view.
                    if (CurveRelationUtil.IntersectCurve(line, line2, out XYZ pp,false,false,false))
                    {
                        // Touching at this line's own endpoints is not counted, so segments that
                        // only join end to end are not crossings.
                        if (!pp.IsContains(line.Tessellate().ToList()))
                        {
                            count += 1;
                        }
                    }
                }
                // A collinear line adds one more hit, counted separately from the crossing test.
                foreach (Line line1 in lines)
                {
                    if (line.IsCollinear(line1,0.05))
                    {
                        count += 1;
                    }
                }
            }
            return count;
        }
        //得到与line线平行的
        public static List<Line> GetParLines(Line line, List<Line> coldPipeLines)
        {
            // Collects the cold pipes that run the same way as line and share more than 0.4 ft of
            // overlap with it; near-coincident pipes, under 0.003 ft apart, use GetOverlappingLine
            // instead of GetOverlappingLine2.
            List<Line> lines1 = new List<Line>();
            XYZ midDir = line.Direction.GetNormal();
            foreach (var curve in coldPipeLines)
            {
                XYZ dir = curve.GetLine().Direction.GetNormal();
                if (midDir.IsVectorsEqual(dir, false, 0.01))
                {
                    Line newline = null;
                    double dis = line.GetDistance(curve.GetLine());
                    if (dis<0.003)
                    {
                         newline = line.GetOverlappingLine(curve.GetLine());
                    }
                    else
                    {
                        newline = line.GetOverlappingLine2(curve.GetLine());
                    }
                    if (newline != null)
                    {
                        if (newline.Length>0.4)
                        {
                            lines1.Add(curve.GetLine());
                        }
                    }
                }
            }
            return lines1;
        }
        //将防撞设置命令的简单逻辑先封装起来
        private static void PaddingData(List<AstirsLine> astirsLines, bool isDirection, List<HotPipeRouteEntity> hotPipeRouteEntities)
        {
            // isDirection chooses between keeping the path order and reversing it; the chosen
            // lines are both drawn and scored.
            List<Line> lines = null;
            if (isDirection)//true是正表示穿过主管从右向左，路径直接拿来用
            {
                lines = GetNewLines(astirsLines);
            }
            else
            {
                //第二中方向，则要新生成个线段
                lines = GetNewLines2(astirsLines);
            }

            //可视转视图详图线的方法，将路径显示在模型当中
            Doc.CreateDetailCurve(lines, "a", new Color(0, 255, 0), false, true);
            //得到拐点的数量
            int number = astirsLines.Count - 1;
            //得到交叉数量
            int yjCount = FightCount(lines, coldPipeLines);
            // The turn count comes from the path segments before the end filter, so 4 segments
            // give 3 turns. With 2 crossings the stored total is 5.
            hotPipeRouteEntities.Add(new HotPipeRouteEntity(lines, number, yjCount, number + yjCount, isDirection));
        }

        /// <summary>
        /// 判断路由管道是否与冷水管相交
        /// </summary>
        private static bool coldAvoid(List<Line> lines1, List<Line> lines)
        {
            // Returns true as soon as any route line has a parallel line overlapping it by more
            // than 0.1 ft that lies under 0.2 ft away.
            bool flag = false;
            //找出冷水管
            foreach (Line line in lines1)
            {
                XYZ midDir = line.Direction.GetNormal();
                var overLapingLines = new List<Line>();
                foreach (Line line1 in lines)
                {
                    XYZ dir = line1.Direction.GetNormal();
                    if (midDir.IsVectorsEqual(dir, false, 0.01))
                    {
                        Line newline = null;
                        double dis = line.GetDistance(line1);
                        if (dis < 0.05)
                        {
                            newline = line.GetOverlappingLine(line1);
                        }
                        else
                        {
                            newline = line.GetOverlappingLine2(line1);
                        }
                        if (newline != null)
                        {
                            if (newline.Length > 0.1)
                            {
                                overLapingLines.Add(line1);
                            }
                        }
                    }
                }
                double dis1 = 0.0;
                Line nearLine = line.GetNearLineByLine(overLapingLines, ref dis1);
                //判断dis1的距离是否过小，过小可能就相交了
                if (dis1 < 0.2)
                {
                    // One close line is enough, so the loop stops here.
                    flag = true;
                    break;
                }
            }

            return flag;
        }

        //获取三通
       public static FamilyInstance NewTeeFittingAuto(Document document, ref MEPCurve mepCurve, ref MEPCurve mepCurve2, out MEPCurve mepcurve3, out int index)
        {
            // Tries the IsVertical test in both orders; the argument that passes the test is the
            // one handed to NewTeeFitting by ref.
            mepcurve3 = null;
            index = 0;
            bool isVertical = MepCurveRelationship.IsVertical(mepCurve, mepCurve2);
            if (isVertical)
            {
                // index 2 means the first order passed, with mepCurve2 passed by ref.
                index = 2;
                var familyInstance = MEPCurveLinkUtils.NewTeeFitting(document, ref mepCurve2, mepCurve, ref mepcurve3);
                return familyInstance;
            }
            else
            {
                // index is set to 1 before the second test, so it is still 1 when neither order
                // passes and null is returned.
                index = 1;
                isVertical = MepCurveRelationship.IsVertical(mepCurve2, mepCurve);
                if (isVertical)
                {
                    var familyInstance = MEPCurveLinkUtils.NewTeeFitting(document, ref mepCurve, mepCurve2, ref mepcurve3);
                    return familyInstance;
                }
                else
                {
                    mepcurve3 = null;
                    return null;
                }
            }
        }

    }
}
