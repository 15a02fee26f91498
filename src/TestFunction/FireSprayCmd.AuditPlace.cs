/*
 * Recursively walks a tree of spray region blocks and, for each block, shifts points stored on its
 * nearest ancestor that holds points, measured against the block's points across the closest pair
 * of separated edges. AuditPlace first recurses into independent children, and down chains of
 * non-independent ones. It then finds that ancestor, pairs the block's edge with the ancestor's
 * closest non-collinear edge, and picks the block points that lie within the stretch where the two
 * edges face each other. For each picked point it plans 50 mm step moves for the nearest reachable
 * ancestor point, tests them against the roomCurves field, writes the results into every copy of
 * that point in the ancestor's bounds, and relinks the ancestor by area. CreateMainPipes
 * separately gets merged route lines for the active plan view, passes them through ProcessingLine
 * and draws them.
 */
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.EvacuationRoute.Core;
using ObnoRex.ResidentialWaterMonomer.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.FunctionalModule.StoreMeasureLayout;
using Spire.Doc.Documents;
using System;
using System.Collections.Generic;
using System.Linq;
using TestProject.RegionSplit;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        /// <summary>
        /// Works in place: it changes the block's child dictionary and the point data of an
        /// ancestor. The ref parameter itself is never reassigned here, so the caller's variable
        /// keeps the same instance.
        /// </summary>
        public void AuditPlace(ref SprayRegionBlock regionBlock)
        {
            // Descendants are audited before this block's own pass, so any moves they make to
            // shared ancestors are already in place when this block measures against them.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var probound in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    if (probound.Key.Place == PlaceTypes.independent)
                    {
                        var regionBlock1 = probound.Key;
                        AuditPlace(ref regionBlock1);
                        // The foreach keeps enumerating the dictionary it started with, so
                        // assigning a rebuilt dictionary does not affect the loop. The rebuild
                        // maps the original key to whatever instance the recursive call leaves in
                        // regionBlock1 and keeps each value.
                        regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.
                            ToDictionary(x => x.Key == probound.Key ? regionBlock1 : x.Key, x => x.Value);
                    }
                    else
                    {
                        var regionBlock1 = probound.Key;
                        // Non-independent children are not audited themselves; instead the chain
                        // below them is followed, auditing any independent child found at each
                        // level. After each level regionBlock1 becomes the last child enumerated
                        // (its original key), and the loop ends at a block with no children.
                        while (true)
                        {
                            if (regionBlock1.ChildrenRegionBlockPostProBound.Count != 0)
                            {
                                foreach (var item in regionBlock1.ChildrenRegionBlockPostProBound)
                                {
                                    if (item.Key.Place == PlaceTypes.independent)
                                    {
                                        var regionBlock2 = item.Key;
                                        AuditPlace(ref regionBlock2);
                                        regionBlock1.ChildrenRegionBlockPostProBound = regionBlock1.ChildrenRegionBlockPostProBound.
                                            ToDictionary(x => x.Key == item.Key ? regionBlock2 : x.Key, x => x.Value);
                                    }
                                    regionBlock1 = item.Key;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Walks up from the block to the first ancestor whose GroupBounds contain at least one
            // non-empty PointDatas list. Ancestors without points are skipped, and if the root is
            // passed without a match the method returns with nothing moved.
            SprayRegionBlock parent = null;
            var parentTemp = regionBlock;
            while (true)
            {
                parent = parentTemp.ParentRegionBlock;
                if (parent != null)
                {
                    var isOut = true;
                    foreach (var item in parent.GroupBounds)
                    {
                        if (item.PointDatas != null && item.PointDatas.Count > 0)
                        {
                            isOut = false;
                            break;
                        }
                    }
                    if (isOut)
                    {
                        parentTemp = parent;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    return;
                }
            }
            Autodesk.Revit.DB.Curve recCurve = null;
            Autodesk.Revit.DB.Curve parentCurve = null;
            SprayRecBoundInfo recBound = null;
            SprayRecBoundInfo parentBound = null;
            // Both dictionaries use the same edge-to-edge distance as key, so after each is
            // sorted, their first entries come from the same closest child/parent edge pair. Only
            // the first pair found for a given distance is kept.
            var bounds = new Dictionary<double, Autodesk.Revit.DB.Curve>();
            var parentBounds = new Dictionary<double, Autodesk.Revit.DB.Curve>();
            foreach (var cur in regionBlock.GroupBounds)
            {
                foreach (var pc in parent.GroupBounds)
                {
                    // 0.7 / 304.8 converts 0.7 mm to feet, Revit's internal length unit. Pairs for
                    // which GetInterPoint returns a point, or which are collinear within that
                    // tolerance, are not measured.
                    if (cur.Curve.GetLine().GetInterPoint(pc.Curve.GetLine(), true, null) == null&& !JtLine.IsCollinear(cur.Curve.GetLine(), pc.Curve.GetLine(), 0.7 / 304.8))
                    {
                        var dist = JtLine.GetDistance(cur.Curve.GetLine(), pc.Curve.GetLine());
                        if (!bounds.ContainsKey(dist))
                        {
                            bounds.Add(dist, cur.Curve);
                            parentBounds.Add(dist, pc.Curve);
                        }
                    }
                }
            }
            bounds = bounds.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            parentBounds = parentBounds.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

            foreach (var boundcur in regionBlock.GroupBounds)
            {
                // The closest child curve is matched back to its SprayRecBoundInfo with a 0.01
                // tolerance so its PointDatas can be read; the parent edge is found the same way
                // below.
                if (JtCurve.IsEqual(boundcur.Curve, bounds.FirstOrDefault().Value, 0.01))
                {
                    recCurve = boundcur.Curve;
                    recBound = boundcur;
                    break;
                }
            }

            foreach (var parentBoundcur in parent.GroupBounds)
            {
                if (JtCurve.IsEqual(parentBoundcur.Curve, parentBounds.FirstOrDefault().Value, 0.01))
                {
                    parentCurve = parentBoundcur.Curve;
                    parentBound = parentBoundcur;
                    break;
                }
            }
            // The child edge is moved by the edge gap, along the direction from the projection of
            // the parent line's GetEvaluate point onto the child line toward that point. This
            // lands it on the parent line, and their overlap is the stretch where the edges face
            // each other. No overlap means nothing is moved.
            var startDist = JtLine.GetDistance(recCurve.GetLine(), parentCurve.GetLine());
            var vector = parentCurve.GetLine().GetEvaluate().GetProject(recCurve.GetLine()).GetVector(parentCurve.GetLine().GetEvaluate());
            var startLine = recCurve.GetLine().Move(vector, startDist);
            var startOverlap = startLine.GetOverlappingLine(parentCurve.GetLine());
            if (startOverlap == null)
            {
                return;
            }
            //在原始矩形距离最近的边界上放置的点
            var recMovePoints = new List<SprayPointProgramData>();
            // Without points on the closest child or parent edge there is nothing to relate, so the parent
            // is left unchanged.
            if (recBound.PointDatas == null || parentBound.PointDatas == null)
            {
                return;
            }
            // Only child points whose projection falls inside the facing stretch are used; points
            // outside it have no counterpart on the parent edge.
            foreach (var pointData in recBound.PointDatas)
            {
                if (pointData.Point.GetProject(startOverlap).IsInLine(startOverlap, false))
                {
                    recMovePoints.Add(pointData);
                }
            }

            //放置的点，需要移动的信息
            var moveData = new List<PointMoveData>();
            //递归移动这些点

            if (recMovePoints.Count != 0)
            {
                foreach (var point in recMovePoints)
                {
                    var tempData = new PointMoveData();
                    //当前移动点距离离子矩形比较近的点的集合，key为到子矩形离点最近的点的距离，value为该点集合
                    var movePoints = new Dictionary<double, Autodesk.Revit.DB.XYZ>();
                    // For this child point, each parent edge point is a candidate. The connecting
                    // line, taken at the parent point's Z, is kept only if no room curve crosses
                    // it. Candidates are keyed by line length, so the first candidate for a given
                    // length wins.
                    foreach (var insidePoint in parentBound.PointDatas)
                    {
                        var line = Autodesk.Revit.DB.Line.CreateBound(point.Point.UniteZ(insidePoint.Point.Z), insidePoint.Point);
                        //如果与任何楼板边界都没有交集，那么添加到列表中
                        var isIntersected = true;
                        foreach (var curve in roomCurves)
                        {
                            if (curve.GetLine().GetInterPoint(line, false, null) != null)
                            {
                                isIntersected = false;
                                break;
                            }
                        }
                        if (isIntersected && !movePoints.ContainsKey(line.Length))
                        {
                            movePoints.Add(line.Length, insidePoint.Point);
                        }
                    }
                    //如果当前点周围存在子点的话，
                    if (movePoints.Count != 0)
                    {
                        //点集合按照距离从小到大排序
                        movePoints = movePoints.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                        //如果距离原点距离最近的点距离小于1800，
                        if (movePoints.FirstOrDefault().Key < JtUnitConversion.MmToFoot(1800))
                        {
                            // This line runs from the chosen parent point's projection on the
                            // parent edge to the point itself, so its length is the point's
                            // perpendicular offset from that edge.
                            var vectorLine = Autodesk.Revit.DB.Line.CreateBound(movePoints.FirstOrDefault().Value.GetProject(parentCurve.GetLine()), movePoints.FirstOrDefault().Value);//最近的点与另一个轴正交的线
                            var vectorDist = JtUnitConversion.FootToMm(vectorLine.Length);//最近点距离另一个轴的距离
                            //记录正交的作用参数
                            tempData.Chpoint = point.Point;//当前点
                            tempData.Fapoint = movePoints.FirstOrDefault().Value;//距离最近的点
                            tempData.Vector1 = Autodesk.Revit.DB.Line.CreateBound(movePoints.FirstOrDefault().Value,movePoints.FirstOrDefault().Value.GetProject(parentCurve.GetLine())).Direction.GetNormal();//与轴正交的向量
                            // Count1 is the number of 50 mm steps toward the parent edge that fit
                            // while staying 100 mm from it. For example, a point 400 mm off the
                            // edge gives floor((400 - 100) / 50) = 6 steps. A point closer than
                            // 100 mm gives a negative count and no steps.
                            tempData.Count1 = Math.Floor((vectorLine.Length - JtUnitConversion.MmToFoot(100)) / JtUnitConversion.MmToFoot(50));

                            // Finds the parent PointData whose Point is the chosen point, so its
                            // Points list can supply a neighbour. If none matches, newPointData
                            // keeps the freshly constructed instance.
                            var newPointData = new SprayPointProgramData();
                            foreach (var item in parentBound.PointDatas)
                            {
                                if (item.Point.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                {
                                    newPointData = item;
                                    break;
                                }
                            }
                            var listPoint = new List<Autodesk.Revit.DB.XYZ>();
                            foreach (var point2 in newPointData.Points)
                            {
                                if (point2.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                {
                                    continue;
                                }

                                listPoint.Add(point2);
                            }

                            // With a neighbour, Vector2 points away from the nearest other point,
                            // and Count2 covers the spacing beyond 1800 mm; for example, a
                            // neighbour 2400 mm away gives floor((2400 - 1800) / 50) = 12 steps,
                            // and spacing under 1800 mm gives a negative count. Without a
                            // neighbour, Vector2 points away from the parent edge, with the same
                            // 100 mm allowance as Count1.
                            if (listPoint.Count != 0)
                            {
                                listPoint = listPoint.OrderBy(x => x.DistanceTo(movePoints.FirstOrDefault().Value)).ToList();
                                tempData.Vector2 = Autodesk.Revit.DB.Line.CreateBound(listPoint.FirstOrDefault(), movePoints.FirstOrDefault().Value).Direction.GetNormal();
                                tempData.Count2 = Math.Floor((Autodesk.Revit.DB.Line.CreateBound(listPoint.FirstOrDefault(), movePoints.FirstOrDefault().Value).Length - JtUnitConversion.MmToFoot(1800)) / JtUnitConversion.MmToFoot(50));//一次移动50mm
                            }
                            else
                            {
                                tempData.Vector2 = Autodesk.Revit.DB.Line.CreateBound(movePoints.FirstOrDefault().Value, movePoints.FirstOrDefault().Value.GetProject(parentCurve.GetLine())).Direction.GetNormal().Negate();
                                tempData.Count2 = Math.Floor((Autodesk.Revit.DB.Line.CreateBound(movePoints.FirstOrDefault().Value.GetProject(parentCurve.GetLine()), movePoints.FirstOrDefault().Value).Length - JtUnitConversion.MmToFoot(100)) / JtUnitConversion.MmToFoot(50));//一次移动50mm
                            }
                            // Only child points with a reachable parent point nearer than 1800 mm
                            // get an entry, so moveData can be shorter than recMovePoints.
                            moveData.Add(tempData);
                        }
                    }
                }
            }
            if (moveData.Count != 0)
            {
                //存储递归按照正交距离移动后的数据
                //依次移动，并做交集修正（50的整数倍）
                for (int i = 0; i < moveData.Count; i++)
                {
                    //当前移动点
                    var chPoint = moveData[i].Fapoint;
                    var isInsect = true;//是否相交
                    for (int j = 1; j <= moveData[i].Count1; j++)//按轴依次移动
                    {
                        var vector1 = chPoint.GetExtendPoint(moveData[i].Vector1, (JtUnitConversion.MmToFoot(50) * j));//初始点，按照正交方向移动后的点
                        var line1 = Autodesk.Revit.DB.Line.CreateBound(moveData[i].Chpoint, vector1);
                        isInsect = true;
                        foreach (var curve in roomCurves)
                        {
                            if (curve.GetLine().GetInterPoint(line1, false, null) != null)
                            {
                                isInsect = false;
                                break;
                            }
                        }
                        // The 1800 mm cap is measured from the child point, not from the starting
                        // parent point.
                        if (line1.Length > JtUnitConversion.MmToFoot(1800))
                        {
                            isInsect = false;
                        }
                        if (!isInsect)
                        {
                            moveData[i].MovedPoint = vector1;
                            break;
                        }
                    }

                    // Vector2 is tried only when no Vector1 step met the stop condition, including
                    // when Count1 is zero or negative and the first loop never ran. If neither
                    // loop stops, MovedPoint is not assigned here.
                    if (isInsect)
                    {
                        for (int j = 1; j <= moveData[i].Count2; j++)
                        {
                            var vector1 = chPoint.GetExtendPoint(moveData[i].Vector2, (JtUnitConversion.MmToFoot(50) * j));//初始点，按照正交方向移动后的点
                            var line1 = Autodesk.Revit.DB.Line.CreateBound(moveData[i].Chpoint, vector1);
                            isInsect = true;
                            foreach (var curve in roomCurves)
                            {
                                if (curve.GetLine().GetInterPoint(line1, false, null) != null)
                                {
                                    isInsect = false;
                                    break;
                                }
                            }
                            if (line1.Length > JtUnitConversion.MmToFoot(1800))
                            {
                                isInsect = false;
                            }
                            if (!isInsect)
                            {
                                moveData[i].MovedPoint = vector1;
                                break;
                            }
                        }
                    }

                }
                // Every copy of the moved parent point, matched with a 0.001 tolerance, is
                // replaced. This covers the point itself, entries in each PointData's Points list,
                // and the left and right wall points stored per PointData and per bound, so all of
                // them name the same new position.
                foreach (var item in moveData)
                {
                    for (int i = 0; i < parent.GroupBounds.Count; i++)
                    {
                        for (int j = 0; parent.GroupBounds[i].PointDatas != null && j < parent.GroupBounds[i].PointDatas.Count; j++)
                        {

                            if (parent.GroupBounds[i].PointDatas[j].Point.IsEqual(item.Fapoint, 0.001))
                            {
                                parent.GroupBounds[i].PointDatas[j].Point = item.MovedPoint;
                            }
                            for (int I = 0; I < parent.GroupBounds[i].PointDatas[j].Points.Count; I++)
                            {
                                if (parent.GroupBounds[i].PointDatas[j].Points[I].IsEqual(item.Fapoint, 0.001))
                                {
                                    parent.GroupBounds[i].PointDatas[j].Points[I] = item.MovedPoint;
                                }
                            }
                            if (parent.GroupBounds[i].PointDatas[j].ProgramData.LeftWallPoint.IsEqual(item.Fapoint, 0.001))
                            {
                                parent.GroupBounds[i].PointDatas[j].ProgramData.LeftWallPoint = item.MovedPoint;
                            }
                            if (parent.GroupBounds[i].PointDatas[j].ProgramData.RightWallPoint.IsEqual(item.Fapoint, 0.001))
                            {
                                parent.GroupBounds[i].PointDatas[j].ProgramData.RightWallPoint = item.MovedPoint;
                            }
                        }
                        if (parent.GroupBounds[i].ProgramData.LeftWallPoint.IsEqual(item.Fapoint, 0.001))
                        {
                            parent.GroupBounds[i].ProgramData.LeftWallPoint = item.MovedPoint;
                        }
                        if (parent.GroupBounds[i].ProgramData.RightWallPoint.IsEqual(item.Fapoint, 0.001))
                        {
                            parent.GroupBounds[i].ProgramData.RightWallPoint = item.MovedPoint;
                        }
                    }
                }
                // Climbs from the block to the first link whose parent area equals the modified
                // parent's area, rounded to five decimals, and points that link at parent. The
                // match is made by area, not by reference.
                var regionBlockTemp = regionBlock;
                while (true)
                {
                    if (regionBlockTemp.ParentRegionBlock != null)
                    {
                        if(Math.Round(regionBlockTemp.ParentRegionBlock.Area,5) == Math.Round(parent.Area, 5))
                        {
                            regionBlockTemp.ParentRegionBlock = parent;
                            break;
                        }
                        else
                        {
                            regionBlockTemp = regionBlockTemp.ParentRegionBlock;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 创建带线
        /// </summary>
        public void CreateMainPipes()
        {
            var activeView = Doc.ActiveView as Autodesk.Revit.DB.ViewPlan;
            // GetMergeRouteLines reports messages through sb; any text longer than four characters
            // is shown to the user before the lines are used.
            var lines = EvacuationRouteCalculation.GetMergeRouteLines(commandData, Doc, activeView, out var sb);
            if (sb.Length > 4)
            {
                TaskDialog.Show(sb.ToString());
            }
            // The line count is shown before and after ProcessingLine, which receives the list by
            // ref and may change or replace it; the list it leaves is what gets drawn.
            TaskDialog.Show(lines.Count.ToString());
            ProcessingLine(ref lines);
            TaskDialog.Show(lines.Count.ToString());
            Doc.CreateCurveByLines(lines);
        }
    }
}
