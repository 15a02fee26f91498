/*
 * Turns a drainage route, given as a chain of straight segments, into MinCurveInfo entries that
 * pair each route segment with its nearest parallel public curve, then reshapes those segments
 * into a connected set of lines. ArrangeLineGroup drives the work. It calls GetCurveMinCurve for
 * each segment, shifts segments lying closer than 150 mm to their public curve, and bridges the
 * gap to the route's original end. It then merges parallel segments that no public curve
 * separates, using GetMinLenghtXYZ, and snaps or trims each segment against the previous surviving
 * one. Merged-away entries are set to null in place so indices stay stable during that loop;
 * RemoveNull compacts the list and HandleCurves then folds collinear segments that touch end to
 * end.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.CommonModule;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.DailyModule;
using System;
using System.Collections.Generic;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCalculation;
using ObnoRex.RevitCommon.AutomaticModule.PipeSystem;
using ObnoRex.FunctionCommon.Bases;
using System.Linq;
using ObnoRex.FunctionCommon.BLL;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.Pickup;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GeometryDemo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.ExpansionModule.CalculaterExpansion;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
	{
        /// <summary>
        /// 给路径排线上下水排水线
        /// </summary>
        public List<MinCurveInfo> ArrangeLineGroup(List<Curve> routeCurves, List<Curve> publicCurves)
        {
            // Captures the route's final end point before any segment is dropped, so the gap to it
            // can be bridged later; routeCurves must be non-empty because Last() throws on an
            // empty list.
            XYZ end = routeCurves.Last().GetEndPoint(1);
            List<MinCurveInfo> minCurveInfos = new List<MinCurveInfo>();
            foreach (Curve item in routeCurves)
            {
                // A dropped segment gets no entry at all, so it leaves a gap between its
                // neighbours that the snapping pass below closes by extending or moving them.
                if (item.Length < 150.MmToFoot())//小于150mm忽略
                {
                    continue;
                }
                // GetCurveMinCurve returns null when no public curve is parallel with a positive
                // distance, so such segments are skipped.
                MinCurveInfo info = GetCurveMinCurve(item, publicCurves);
                if (info == null) continue;
                // The MinCurveInfo constructor in GetCurveMinCurve receives no route segment, so
                // it is attached here; every later step edits this field in place.
                info.routeCurve = item;
                minCurveInfos.Add(info);
            }
            //长度小于150mm的延申
            foreach (var item in minCurveInfos)
            {
                // lenght is the distance GetCurveMinCurve compares when picking the nearest public
                // curve. A segment nearer than 150 mm is moved against its stored direction by the
                // shortfall: one found 100 mm away is moved 150 − 100 = 50 mm.
                if(item.lenght < 150.MmToFoot())
                {
                    item.routeCurve = item.routeCurve.MoveCurve(item.direction.Negate(), 150.MmToFoot() - item.lenght);
                }
            }

            // Needs at least one kept entry: if every segment was too short or had no parallel
            // public curve, Last() throws here.
            Curve oneCurve = minCurveInfos.Last().routeCurve;
            XYZ oneEnd = oneCurve.GetEndPoint(1);
            // When the kept chain stops more than 0.01 ft short of the route end, a straight
            // bridge segment is added, but only if some public curve runs parallel to it;
            // otherwise the gap stays.
            if (oneEnd.DistanceTo(end) > 0.01)
            {
                Line newLine = Line.CreateBound(oneEnd, end);
                MinCurveInfo info = GetCurveMinCurve(newLine, publicCurves);
                if (info != null)
                {
                    info.routeCurve = newLine;
                    minCurveInfos.Add(info);
                }
            }

            //找到最长距离的排水线合并到一起。先找平行的线段，再看是否在同一个直线上，是的话就合并，不是就改连接处点的位置
            for (int i = 0; i < minCurveInfos.Count; i++)
            {
                //距离路径最近的线段为空，跳过
                if (minCurveInfos[i] == null) continue;
                // Entry i may absorb later parallel entries and is then joined to the nearest
                // surviving earlier entry. Nulls are only ever written at indices i+1 up to the
                // merged j, which the following iterations skip, so the forward scan over j never
                // meets a null entry.
                Curve curveI = minCurveInfos[i].routeCurve;
                XYZ p1_I = curveI.GetEndPoint(0);
                XYZ p2_I = curveI.GetEndPoint(1);
                // dirI is kept from before any merge; every rebuilt segment for entry i is flipped
                // to match it, so the route's direction of travel survives merging and snapping.
                // Route segments must be Line instances for these casts.
                var dirI = (curveI as Line).Direction;
                // Index and segment of the nearest earlier non-null entry; they stay -1 and null
                // for the first surviving entry, which is then merged but never snapped.
                var hzRoutLintEnd = -1;
                Curve hzCurveII = null;
                //从前往后范围内连接处的线
                for (int hzLint = i - 1; hzLint >= 0; hzLint--)
                {
                    // Entries nulled by earlier merges are skipped, so segment i is joined to the
                    // segment that actually precedes it in the result.
                    if (minCurveInfos[hzLint] != null)
                    {
                        hzRoutLintEnd = hzLint;
                        hzCurveII = minCurveInfos[hzLint].routeCurve;
                        break;
                    }
                }

                //距离路径最近处，需要合并的
                int jMinLenObjI = -1;
                //从后往前找，看能否合并，
                for (int j = i + 1; j < minCurveInfos.Count; j++)
                {
                    //是否平行，不平行继续
                    if (!JtLine.IsParallel(curveI as Line, minCurveInfos[j].routeCurve as Line))
                    {
                        continue;
                    }
                    // Only parallel entries reach this point; the first one that passes the test
                    // below is taken, even if a later one would also pass.
                    Curve curveJ = minCurveInfos[j].routeCurve;
                    XYZ p1_J = curveJ.GetEndPoint(0);
                    XYZ p2_J = curveJ.GetEndPoint(1);
                    //平行，看端点连线是否和公共的线段相交
                    Line line1 = Line.CreateBound(p1_I, p1_J);
                    Line line2 = Line.CreateBound(p1_I, p2_J);
                    Line line3 = Line.CreateBound(p2_I, p1_J);
                    Line line4 = Line.CreateBound(p2_I, p2_J);
                    //如果所有line都不和公共线重合，则为在一直线上，可以合并
                    bool isCollinear = true;
                    foreach (Curve publicCurve in publicCurves)
                    {
                        XYZ interRes = null;
                        if (CurveRelationUtil.IntersectCurve(line1, publicCurve, out interRes, false, false, false) ||
                            CurveRelationUtil.IntersectCurve(line2, publicCurve, out interRes, false, false, false) ||
                            CurveRelationUtil.IntersectCurve(line3, publicCurve, out interRes, false, false, false) ||
                            CurveRelationUtil.IntersectCurve(line4, publicCurve, out interRes, false, false, false)
                            )
                        {
                            isCollinear = false;
                            break;
                        }
                    }

                    //公共线都不在这个范围内
                    if (isCollinear)
                    {
                        // Entries between i and this j that were skipped as non-parallel are
                        // absorbed as well, because the merge nulls every index from i+1 to j.
                        jMinLenObjI = j;
                        break;
                    }
                }

                if (jMinLenObjI != -1)
                {
                    XYZ startPointI = minCurveInfos[jMinLenObjI].routeCurve.GetEndPoint(0);
                    XYZ endPointI = minCurveInfos[jMinLenObjI].routeCurve.GetEndPoint(1);
                    Line startPoitJ = Line.CreateBound(startPointI, endPointI);
                    XYZ projectStart = JtXYZ.GetProject(startPointI, curveI as Line);
                    XYZ projectEnd = JtXYZ.GetProject(endPointI, curveI as Line);
                    XYZ projectStart1 = JtXYZ.GetProject(p1_I, startPoitJ);
                    XYZ projectEnd1 = JtXYZ.GetProject(p2_I, startPoitJ);
                    //如果连线连接后，会出现无交点的情况，就舍弃
                    if (!(JtXYZ.IsInLine(projectStart, curveI, false) || JtXYZ.IsInLine(projectEnd, curveI, false)
                        || JtXYZ.IsInLine(projectStart1, startPoitJ, false)
                        || JtXYZ.IsInLine(projectEnd1, startPoitJ, false)))
                    {
                        XYZ zhongXinDian = curveI.Evaluate(0.5, true);
                        XYZ projXyz = JtXYZ.GetProject(zhongXinDian, startPoitJ);
                        Line lineLine = Line.CreateBound(zhongXinDian, projXyz);
                        XYZ xYZ = lineLine.Direction;
                        double dd = lineLine.Length;
                        Curve curveNew = curveI.MoveCurve(xYZ, dd);

                        // Takes the farthest endpoint pair, covering both segments. Example: J
                        // (3,0)-(5,0) and moved I (0,0)-(1,0) give distances 3, 2, 5, 4, so the
                        // result is (5,0)-(0,0); its direction (-1,0) differs from dirI (1,0) by 2
                        // > 0.01, so it is reversed to (0,0)-(5,0).
                        startPoitJ = GetMinLenghtXYZ(startPoitJ, curveNew, 1);
                        //方向相反取相反的方向
                        if (startPoitJ.Direction.DistanceTo(dirI) > 0.01)
                        {
                            startPoitJ = Line.CreateBound(startPoitJ.GetEndPoint(1), startPoitJ.GetEndPoint(0));
                        }
                        // Entry i keeps its own public curve data but now carries the merged
                        // segment; curveI is updated so the snapping step below uses the merged
                        // geometry.
                        minCurveInfos[i].routeCurve = startPoitJ;
                        curveI = startPoitJ;
                        //合并掉的线段置为空
                        for (int jj = i + 1; jj <= jMinLenObjI; jj++)
                        {
                            // The nulled entries stay in the list until RemoveNull runs after the
                            // loop, which keeps every index used by this loop valid.
                            minCurveInfos[jj] = null;
                        }
                    }
                }

                //过了上边循环说明没有重合的，判断一下距离路径线最近的线段和新位置的关系
                if (hzCurveII == null) continue;
                // Endpoints are read again because a merge above may have replaced curveI.
                p1_I = curveI.GetEndPoint(0);
                p2_I = curveI.GetEndPoint(1);
                XYZ pathOne = hzCurveII.GetEndPoint(0);
                XYZ pathTwo = hzCurveII.GetEndPoint(1);
                var dirII = (hzCurveII as Line).Direction;
                if (JtLine.IsParallel(curveI as Line, hzCurveII as Line))
                {
                    //平行时沿垂直方向平移到前一段线的端点上
                    XYZ moveDir = (curveI as Line).Direction;
                    XYZ verticalDir = JtXYZ.GetRoteOration(moveDir, Math.PI / 2, false);
                    Line lineStartStart = Line.CreateBound(p1_I, pathOne);
                    Line lineEndEnd = Line.CreateBound(p2_I, pathTwo);
                    Line lineStartEnd = Line.CreateBound(p1_I, pathTwo);
                    Line lineEndStart = Line.CreateBound(p2_I, pathOne);
                    if (JtXYZ.IsVectorsEqual(lineStartStart.Direction, verticalDir, false, 0.01))
                    {
                        moveDir = Line.CreateBound(p1_I, pathOne).Direction;
                        // Only entry i moves; the previous entry keeps its position in every
                        // parallel case.
                        minCurveInfos[i].routeCurve = curveI.MoveCurve(moveDir, p1_I.DistanceTo(pathOne));
                    }
                    else if (JtXYZ.IsVectorsEqual(lineEndEnd.Direction, verticalDir, false, 0.01))
                    {
                        moveDir = Line.CreateBound(p2_I, pathTwo).Direction;
                        minCurveInfos[i].routeCurve = curveI.MoveCurve(moveDir, p2_I.DistanceTo(pathTwo));
                    }
                    else if (JtXYZ.IsVectorsEqual(lineStartEnd.Direction, verticalDir, false, 0.01))
                    {
                        moveDir = Line.CreateBound(p1_I, pathTwo).Direction;
                        minCurveInfos[i].routeCurve = curveI.MoveCurve(moveDir, p1_I.DistanceTo(pathTwo));
                    }
                    else if (JtXYZ.IsVectorsEqual(lineEndStart.Direction, verticalDir, false, 0.01))
                    {
                        moveDir = Line.CreateBound(p2_I, pathOne).Direction;
                        minCurveInfos[i].routeCurve = curveI.MoveCurve(moveDir, p2_I.DistanceTo(pathOne));
                    }
                }
                else
                {
                    //两条线延长后的交点
                    XYZ dirPInters = null;
                    // dirPInters is the point where the lines through both segments meet,
                    // requested with the extension flags set; the flags below classify it against
                    // each segment with a 0.01 ft endpoint tolerance.
                    CurveRelationUtil.IntersectCurve(curveI, hzCurveII, out dirPInters, false, true, true);
                    //交点是否为端点
                    bool isEndI = dirPInters.DistanceTo(p1_I) < 0.01 || dirPInters.DistanceTo(p2_I) < 0.01;
                    bool isEndII = dirPInters.DistanceTo(pathOne) < 0.01 || dirPInters.DistanceTo(pathTwo) < 0.01;
                    bool isFour = JtXYZ.IsInLine(dirPInters, curveI, false);//是否落在线段上
                    bool isFive = JtXYZ.IsInLine(dirPInters, hzCurveII, false);//是否落在线段上

                    // The corner touches neither segment, so both are stretched to it. Each is
                    // rebuilt from the corner to its endpoint farther from the corner and flipped
                    // if needed to keep its original direction. Example: I (0,0)-(4,0) and corner
                    // (6,0) give distances 6 and 2, so pEndI = (0,0); the line (6,0)-(0,0) points
                    // against dirI and becomes (0,0)-(6,0).
                    if (!isEndI && !isEndII && !isFour && !isFive)
                    {
                        XYZ pEndI = null;
                        XYZ pEndII = null;
                        // The endpoint farther from the corner is kept, so the part of a segment
                        // beyond the corner, if any, is the shorter part and is dropped.
                        if (p1_I.DistanceTo(dirPInters) > p2_I.DistanceTo(dirPInters))
                        {
                            pEndI = p1_I;
                        }
                        else
                        {
                            pEndI = p2_I;
                        }
                        if (pathOne.DistanceTo(dirPInters) > pathTwo.DistanceTo(dirPInters))
                        {
                            pEndII = pathOne;
                        }
                        else
                        {
                            pEndII = pathTwo;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEndI);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirI) > 0.01)
                        {
                            line1 = Line.CreateBound(pEndI, dirPInters);
                        }
                        Line line2 = Line.CreateBound(dirPInters, pEndII);
                        if (line2.Direction.DistanceTo(dirII) > 0.01)
                        {
                            line2 = Line.CreateBound(pEndII, dirPInters);
                        }
                        minCurveInfos[i].routeCurve = line1;
                        // hzRoutLintEnd points at an earlier entry, so this pass also edits a
                        // segment that was already processed in a previous iteration.
                        minCurveInfos[hzRoutLintEnd].routeCurve = line2;
                    }
                    else if (isEndI && !isEndII && !isFour && !isFive)
                    {
                        //终点不变
                        XYZ pEnd1 = null;
                        if (pathOne.DistanceTo(dirPInters) > pathTwo.DistanceTo(dirPInters))
                        {
                            pEnd1 = pathOne;
                        }
                        else
                        {
                            pEnd1 = pathTwo;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEnd1);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirII) > 0.01)
                        {
                            line1 = Line.CreateBound(pEnd1, dirPInters);
                        }
                        minCurveInfos[hzRoutLintEnd].routeCurve = line1;
                    }
                    else if (!isEndI && isEndII && !isFour && !isFive)
                    {
                        //终点不变
                        XYZ pEnd1 = null;
                        if (p1_I.DistanceTo(dirPInters) > p2_I.DistanceTo(dirPInters))
                        {
                            pEnd1 = p1_I;
                        }
                        else
                        {
                            pEnd1 = p2_I;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEnd1);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirI) > 0.01)
                        {
                            line1 = Line.CreateBound(pEnd1, dirPInters);
                        }
                        minCurveInfos[i].routeCurve = line1;
                    }
                    else if (isEndI && !isEndII && !isFour && isFive)
                    {
                        XYZ pEnd1 = null;
                        if (pathOne.DistanceTo(dirPInters) > pathTwo.DistanceTo(dirPInters))
                        {
                            pEnd1 = pathOne;
                        }
                        else
                        {
                            pEnd1 = pathTwo;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEnd1);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirII) > 0.01)
                        {
                            line1 = Line.CreateBound(pEnd1, dirPInters);
                        }
                        minCurveInfos[hzRoutLintEnd].routeCurve = line1;
                    }
                    else if (!isEndI && isEndII && isFour && !isFive)
                    {
                        //终点不变
                        XYZ pEnd1 = null;
                        if (p1_I.DistanceTo(dirPInters) > p2_I.DistanceTo(dirPInters))
                        {
                            pEnd1 = p1_I;
                        }
                        else
                        {
                            pEnd1 = p2_I;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEnd1);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirI) > 0.01)
                        {
                            line1 = Line.CreateBound(pEnd1, dirPInters);
                        }
                        minCurveInfos[i].routeCurve = line1;
                    }
                    else if (!isEndI && !isEndII && isFour && !isFive)
                    {
                        XYZ pEndI = null;
                        XYZ pEndII = null;
                        if (p1_I.DistanceTo(dirPInters) > p2_I.DistanceTo(dirPInters))
                        {
                            pEndI = p1_I;
                        }
                        else
                        {
                            pEndI = p2_I;
                        }
                        if (pathOne.DistanceTo(dirPInters) > pathTwo.DistanceTo(dirPInters))
                        {
                            pEndII = pathOne;
                        }
                        else
                        {
                            pEndII = pathTwo;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEndI);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirI) > 0.01)
                        {
                            line1 = Line.CreateBound(pEndI, dirPInters);
                        }
                        Line line2 = Line.CreateBound(dirPInters, pEndII);//取距离不相交最大的点
                        if (line2.Direction.DistanceTo(dirII) > 0.01)
                        {
                            line2 = Line.CreateBound(pEndII, dirPInters);
                        }
                        minCurveInfos[i].routeCurve = line1;
                        minCurveInfos[hzRoutLintEnd].routeCurve = line2;
                    }
                    else if (!isEndI && !isEndII && !isFour && isFive)
                    {
                        XYZ pEndI = null;
                        XYZ pEndII = null;
                        if (p1_I.DistanceTo(dirPInters) > p2_I.DistanceTo(dirPInters))
                        {
                            pEndI = p1_I;
                        }
                        else
                        {
                            pEndI = p2_I;
                        }
                        if (pathOne.DistanceTo(dirPInters) > pathTwo.DistanceTo(dirPInters))
                        {
                            pEndII = pathOne;
                        }
                        else
                        {
                            pEndII = pathTwo;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEndI);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirI) > 0.01)
                        {
                            line1 = Line.CreateBound(pEndI, dirPInters);
                        }
                        Line line2 = Line.CreateBound(dirPInters, pEndII);//取距离不相交最大的点
                        if (line2.Direction.DistanceTo(dirII) > 0.01)
                        {
                            line2 = Line.CreateBound(pEndII, dirPInters);
                        }
                        minCurveInfos[i].routeCurve = line1;
                        minCurveInfos[hzRoutLintEnd].routeCurve = line2;
                    }
                    else if (!isEndI && !isEndII && isFour && isFive)
                    {
                        // The corner lies inside both, so both are cut back to it, each keeping
                        // its longer part, and a crossing becomes an L. Any flag combination not
                        // listed, such as a corner at ends of both segments, matches no branch and
                        // leaves both unchanged.
                        XYZ pEndI = null;
                        XYZ pEndII = null;
                        if (p1_I.DistanceTo(dirPInters) > p2_I.DistanceTo(dirPInters))
                        {
                            pEndI = p1_I;
                        }
                        else
                        {
                            pEndI = p2_I;
                        }
                        if (pathOne.DistanceTo(dirPInters) > pathTwo.DistanceTo(dirPInters))
                        {
                            pEndII = pathOne;
                        }
                        else
                        {
                            pEndII = pathTwo;
                        }
                        Line line1 = Line.CreateBound(dirPInters, pEndI);//取距离不相交最大的点
                        if (line1.Direction.DistanceTo(dirI) > 0.01)
                        {
                            line1 = Line.CreateBound(pEndI, dirPInters);
                        }
                        Line line2 = Line.CreateBound(dirPInters, pEndII);//取距离不相交最大的点
                        if (line2.Direction.DistanceTo(dirII) > 0.01)
                        {
                            line2 = Line.CreateBound(pEndII, dirPInters);
                        }
                        minCurveInfos[i].routeCurve = line1;
                        minCurveInfos[hzRoutLintEnd].routeCurve = line2;
                    }
                }
            }
            //将空去除
            RemoveNull<MinCurveInfo>(minCurveInfos);
            //线延申相交后，删除重复的线
            HandleCurves(minCurveInfos);
            // The returned list holds the MinCurveInfo objects created above, edited in place and
            // kept in route order.
            return minCurveInfos;
        }

        /// <summary>
        /// 正交直线连接后，最小距离，最大距离
        /// </summary>
        /// <param name="minArMax">0min,1max</param>
        /// <returns></returns>
        public Line GetMinLenghtXYZ(Curve curve1, Curve curve2, int minArMax = 0)
        {
            // Builds the line joining one endpoint of curve1 to one of curve2: the closest pair
            // when minArMax is 0, the farthest for any other value. The first point of the result
            // always comes from curve1.
            XYZ pathFs = curve1.GetEndPoint(0);
            XYZ pathFe = curve1.GetEndPoint(1);
            XYZ pathDs = curve2.GetEndPoint(0);
            XYZ pathDe = curve2.GetEndPoint(1);
            // The keys are distances. Two equal distances share one key and the later pair is kept,
            // for example when both segments share the same length and are aligned end to end. The value codes
            // which endpoint pair produced each distance: 1 = start-start, 2 = start-end, 3 =
            // end-start, 4 = end-end.
            var pairCodeByDistance = new Dictionary<double,int> { [pathFs.DistanceTo(pathDs)] = 1, [pathFs.DistanceTo(pathDe)] = 2,
                [pathFe.DistanceTo(pathDs)] = 3, [pathFe.DistanceTo(pathDe)] = 4 };
            Line line1 = null;
            if (minArMax == 0)
            {
                // With the minimum option, segments sharing an endpoint give a distance of 0, and
                // Line.CreateBound needs two distinct points, so callers should pass segments
                // whose nearest ends are apart.
                if (pairCodeByDistance[pairCodeByDistance.Keys.Min()] == 1)
                {
                    line1 = Line.CreateBound(pathFs, pathDs);
                }
                else if (pairCodeByDistance[pairCodeByDistance.Keys.Min()] == 2)
                {
                    line1 = Line.CreateBound(pathFs, pathDe);
                }
                else if (pairCodeByDistance[pairCodeByDistance.Keys.Min()] == 3)
                {
                    line1 = Line.CreateBound(pathFe, pathDs);
                }
                else if (pairCodeByDistance[pairCodeByDistance.Keys.Min()] == 4)
                {
                    line1 = Line.CreateBound(pathFe, pathDe);
                }
            }
            else
            {
                // Example: curve1 (3,0)-(5,0) and curve2 (0,0)-(1,0) give distances 3, 2, 5, 4 for
                // codes 1 to 4; the maximum 5 maps to code 3, so the result runs from (5,0) to
                // (0,0).
                if (pairCodeByDistance[pairCodeByDistance.Keys.Max()] == 1)
                {
                    line1 = Line.CreateBound(pathFs, pathDs);
                }
                else if (pairCodeByDistance[pairCodeByDistance.Keys.Max()] == 2)
                {
                    line1 = Line.CreateBound(pathFs, pathDe);
                }
                else if (pairCodeByDistance[pairCodeByDistance.Keys.Max()] == 3)
                {
                    line1 = Line.CreateBound(pathFe, pathDs);
                }
                else if (pairCodeByDistance[pairCodeByDistance.Keys.Max()] == 4)
                {
                    line1 = Line.CreateBound(pathFe, pathDe);
                }
            }
            // Every stored code is one of 1 to 4, so one branch always assigns line1.
            return line1;
        }

        /// <summary>
        /// 删除数组中的null
        /// </summary>
        /// <typeparam name="T">数组中对象类型</typeparam>
        /// <param name="list">数组</param>
        private static void RemoveNull<T>(List<T> list)
        {
            // Compacts in place and keeps order: nothing moves before the first null; from there
            // each later non-null item is copied down to index k, and the leftover tail is removed
            // with one RemoveRange. Example: [A,null,B,null,C] has its first null at 1, B moves to
            // 1, C to 2, and RemoveRange(3,2) leaves [A,B,C].
            for (int i = 0, j = list.Count; i < j; i++)
            {
                if (list[i] == null)
                {
                    // k takes the index of the null and i steps past it in the same statement.
                    int k = i++;
                    for (; i < j; i++)
                        if (list[i] != null) list[k++] = list[i];
                    list.RemoveRange(k, j - k);
                    break;
                }
            }
        }
        /// <summary>
        /// 延伸相交且相同的线，删掉其中一个。且取短的一个
        /// </summary>
        /// <param name="minCurveInfos"></param>
        public static void HandleCurves(List<MinCurveInfo> minCurveInfos)
        {
            // The outer i loop only repeats the whole j/k sweep Count times; each sweep compares
            // every ordered pair of surviving entries. An exception that escapes the loops ends
            // them, is shown through ShowExceptionMessage, and the compaction at the end still
            // runs.
            try
            {
                for (int i = 0; i < minCurveInfos.Count; i++)
                {
                    for (int j = 0; j < minCurveInfos.Count; j++)
                    {
                        for (int k = 0; k < minCurveInfos.Count; k++)
                        {
                            if (j == k) { continue; }
                            if (minCurveInfos[j] == null || minCurveInfos[k] == null) { continue; }
                            Line line1 = minCurveInfos[j].routeCurve as Line;
                            XYZ directiopn = line1.Direction;
                            Line line2 = minCurveInfos[k].routeCurve as Line;
                            // Only pairs that JtLine.IsCollinear accepts within its fixed
                            // tolerance are candidates; both route segments must be Line
                            // instances.
                            if (JtLine.IsCollinear(line1, line2, 0.0022965879265091863))
                            {
                                // A pair counts as joined when an end of line1 lies within 0.1 ft
                                // of an end of line2, compared after UnifyZ. path11 is that shared
                                // end, path12 is line1's other end and path2 is line2's other end.
                                // When no end touches, path12 and path2 stay null and the pair is
                                // left alone.
                                XYZ path11 = null, path12 = null, path2 = null;

                                //连接在一起的线
                                if (line1.GetEndPoint(0).UnifyZ().DistanceTo(line2.GetEndPoint(0).UnifyZ()) < 0.1 ||
                                    line1.GetEndPoint(0).UnifyZ().DistanceTo(line2.GetEndPoint(1).UnifyZ()) < 0.1)
                                {
                                    path11 = line1.GetEndPoint(0);
                                    path12 = line1.GetEndPoint(1);
                                    if (path11.DistanceTo(line2.GetEndPoint(0)) < 0.1)
                                    {
                                        path2 = line2.GetEndPoint(1);
                                    }
                                    else
                                    {
                                        path2 = line2.GetEndPoint(0);
                                    }
                                }
                                else if (line1.GetEndPoint(1).UnifyZ().DistanceTo(line2.GetEndPoint(0).UnifyZ()) < 0.1 ||
                                    line1.GetEndPoint(1).UnifyZ().DistanceTo(line2.GetEndPoint(1).UnifyZ()) < 0.1)
                                {
                                    path11 = line1.GetEndPoint(1);
                                    path12 = line1.GetEndPoint(0);
                                    if (path11.DistanceTo(line2.GetEndPoint(0)) < 0.1)
                                    {
                                        path2 = line2.GetEndPoint(1);
                                    }
                                    else
                                    {
                                        path2 = line2.GetEndPoint(0);
                                    }
                                }
                                if (path12 != null && path2 != null)
                                {
                                    try
                                    {
                                        // Far ends within 0.001 ft mean both lines cover the same
                                        // span. The longer one is kept; on equal lengths the else
                                        // branch nulls j and keeps k. Once j is null, the
                                        // remaining k iterations skip it.
                                        if (path12.DistanceTo(path2) < 0.001)
                                        {
                                            if (line1.Length > line2.Length)
                                            {
                                                minCurveInfos[k] = null;
                                            }
                                            else
                                            {
                                                minCurveInfos[j] = null;
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // Otherwise the lines continue each other: j gets one
                                            // line over their outer ends in line1's direction and
                                            // k is nulled. Example: (0,0)-(2,0) and (2,0)-(5,0)
                                            // share (2,0), so path12 = (0,0), path2 = (5,0), and j
                                            // becomes (0,0)-(5,0). If Line.CreateBound fails here,
                                            // the empty catch leaves the pair unmerged.
                                            Line line3 = Line.CreateBound(path12, path2);
                                            if (directiopn.DistanceTo(line3.Direction) >= 0.01)
                                            {
                                                line3 = Line.CreateBound(path2, path12);
                                            }
                                            minCurveInfos[j].routeCurve = line3;
                                            minCurveInfos[k] = null;
                                            // Setting j to -1 and breaking out of the k loop
                                            // restarts the j sweep at 0 after the increment, so
                                            // the merged line is compared against every entry
                                            // again.
                                            j = -1;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ex.ShowExceptionMessage();
            }
            // Removes the entries nulled by the sweep, also when an exception cut the sweep short.
            RemoveNull<MinCurveInfo>(minCurveInfos);
        }

        /// <summary>
        /// Returns a MinCurveInfo for the public curve parallel to routeCurve at the smallest
        /// positive distance, or null when none qualifies; because replacement needs a strictly
        /// smaller distance, ties keep the earlier curve.
        /// </summary>
        public MinCurveInfo GetCurveMinCurve(Curve routeCurve, List<Curve> publicCurves)
        {
            XYZ startPoint = routeCurve.GetEndPoint(0);
            XYZ endPoint = routeCurve.GetEndPoint(1);
            //得到距离最近的管线
            MinCurveInfo routeLine = null;
            foreach (var oneCurve in publicCurves)
            {
                XYZ onestartPoint = oneCurve.GetEndPoint(0);
                XYZ oneEndPoint = oneCurve.GetEndPoint(1);
                //不平行就不处理
                if (!JtLine.IsParallel(routeCurve as Line, oneCurve as Line))
                {
                    continue;
                }
                XYZ normal = null;
                XYZ end = null;
                Curve curBiase = null;
                // Curve.Project returns the nearest point on the bounded curve, which sits on an
                // endpoint when the point is beyond that curve's extent. The nested tries project
                // the route start, then the route end, onto the public curve, then the public
                // start and end onto the route. They look for a projection landing more than 0.001
                // ft inside the other curve, and if all four land on ends the pair is skipped.
                XYZ project = oneCurve.Project(startPoint).XYZPoint;
                if (project.DistanceTo(onestartPoint) < 0.001 || project.DistanceTo(oneEndPoint) < 0.001)
                {
                    project = oneCurve.Project(endPoint).XYZPoint;
                    if (project.DistanceTo(onestartPoint) < 0.001 || project.DistanceTo(oneEndPoint) < 0.001)
                    {
                        project = routeCurve.Project(onestartPoint).XYZPoint;
                        if (project.DistanceTo(startPoint) < 0.001 || project.DistanceTo(endPoint) < 0.001)
                        {
                            project = routeCurve.Project(oneEndPoint).XYZPoint;
                            if (project.DistanceTo(startPoint) < 0.001 || project.DistanceTo(endPoint) < 0.001)
                            {
                                continue;
                            }
                            else
                            {
                                end = oneEndPoint;
                                curBiase = routeCurve;
                                normal = ((oneEndPoint - project).Normalize()).GetNormal();
                            }
                        }
                        else
                        {
                            end = onestartPoint;
                            curBiase = routeCurve;
                            normal = ((onestartPoint - project).Normalize()).GetNormal();
                        }
                    }
                    else
                    {
                        end = endPoint;
                        curBiase = oneCurve;
                        normal = ((project - endPoint).Normalize()).GetNormal();
                    }
                }
                else
                {
                    end = startPoint;
                    curBiase = oneCurve;
                    // In every branch the vector runs from the route side toward the public curve
                    // before Normalize and GetNormal are applied, so normal has the same
                    // orientation whichever point was chosen.
                    normal = ((project - startPoint).Normalize()).GetNormal();
                }
                // 2. 平移路由的点到线上，进行平移
                var distance = curBiase.Distance(end);
                if (distance <= 0)
                {
                    continue;
                }
                else
                {
                    if (routeLine == null)
                    {
                        // The route segment is not passed in; ArrangeLineGroup assigns routeCurve
                        // itself after this method returns.
                        routeLine = new MinCurveInfo(normal, oneCurve, distance);//oneCurve路由
                    }
                    else
                    {
                        // A later public curve replaces the current choice only when strictly
                        // closer.
                        if (routeLine.lenght > distance)
                        {
                            routeLine = new MinCurveInfo(normal, oneCurve, distance);
                        }
                    }
                }
            }
            return routeLine;
        }
    }
}
