/*
 * Adjusts sprinkler points where a nested spray region meets an ancestor region, moving ancestor
 * sprinklers that sit closer than 1800 mm to a child sprinkler. AuditPlace first goes down through
 * the child blocks stored as keys of ChildrenRegionBlockPostProBound, so independent blocks below
 * are audited before the block itself. It then climbs to the nearest ancestor that holds sprinkler
 * points and pairs the closest parallel edges of the two blocks. Child points lying along the
 * overlap of those edges are matched to the nearest ancestor point whose link to them is not
 * crossed by roomCurves. Candidate positions are stepped out in 50 mm increments, and the chosen
 * one replaces the old point everywhere it appears in the ancestor's bound data, with all lengths
 * in Revit feet converted through MmToFoot.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using ObnoRex.ResidentialWaterMonomer.EngineCommon.Model;
using ObnoRex.ResidentialWaterMonomer.Controller;
using ObnoRex.ResidentialWaterMonomer.Delegate.CommandDel;
using ObnoRex.ResidentialWaterMonomer.ExpensionModule;
using ObnoRex.ResidentialWaterMonomer.Factory;
using ObnoRex.ResidentialWaterMonomer.Model;
using ObnoRex.ResidentialWaterMonomer.Singleton;
using ObnoRex.ResidentialWaterMonomer.Utilities;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Common;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.Revit.Common;
using ObnoRex.RevitCommon.Revit.Model;
using ObnoRex.RevitCommon.Revit.View;
using ObnoRexEngine;
using ObnoRexEngine.Core;
using ObnoRexUI;
using ObnoRexUI.MepCommon;
using ObnoRexUI.Sprinkler;

using ObnoRexUI.Sprinkler.DataModel;
using ObnoRexUI.Sprinkler.UIModel;
using ObnoRexUI.Sprinkler.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Thread = System.Threading.Thread;
using View = Autodesk.Revit.DB.View;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// 重复区域审核
        /// </summary>
        /// <param name="regionBlock"></param>
        public void AuditPlace(ref SprayRegionBlock regionBlock)
        {
            // Children are handled before this block's own edge check, so every independent block
            // found below is audited first.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var probound in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    // An independent child is audited recursively. The dictionary is then rebuilt
                    // with the same values, keyed by whatever the by-ref call left in
                    // childrenBlock. Assigning the property gives a new dictionary, so the one
                    // being enumerated is not changed.
                    if (probound.Key.Place == PlaceTypes.independent)
                    {
                        var childrenBlock = probound.Key;
                        AuditPlace(ref childrenBlock);
                        regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == probound.Key ? childrenBlock : x.Key, x => x.Value);
                    }
                    else
                    {
                        // A non-independent child is not audited itself. The loop instead descends
                        // its chain level by level, auditing any independent block it meets, and
                        // stops at a block with no children.
                        var childrenRegionBlock = probound.Key;
                        while (true)
                        {
                            if (childrenRegionBlock.ChildrenRegionBlockPostProBound.Count != 0)
                            {
                                foreach (var item in childrenRegionBlock.ChildrenRegionBlockPostProBound)
                                {
                                    if (item.Key.Place == PlaceTypes.independent)
                                    {
                                        var childrenBlock = item.Key;
                                        AuditPlace(ref childrenBlock);
                                        childrenRegionBlock.ChildrenRegionBlockPostProBound = childrenRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == item.Key ? childrenBlock : x.Key, x => x.Value);
                                    }
                                    // Each level ends on its last enumerated key, which becomes
                                    // the block searched on the next pass.
                                    childrenRegionBlock = item.Key;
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
            // Climbs the parent chain to the nearest ancestor whose GroupBounds hold at least one
            // sprinkler point, skipping ancestors with none. Reaching the root without a match
            // ends the audit, so a block with no point-bearing ancestor is left unchanged.
            SprayRegionBlock parentRegionBlock = null;
            var childBlock = regionBlock;
            while (true)
            {
                parentRegionBlock = childBlock.ParentRegionBlock;
                if (parentRegionBlock != null)
                {
                    var isNormal = true;
                    foreach (var sprayRecBoundInfo in parentRegionBlock.GroupBounds)
                    {
                        if (sprayRecBoundInfo.PointDatas != null && sprayRecBoundInfo.PointDatas.Count > 0)
                        {
                            isNormal = false;
                            break;
                        }
                    }
                    if (isNormal)
                    {
                        childBlock = parentRegionBlock;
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
            Curve groupBoundCurve = null;
            Curve parentRegionBlockCurve = null;
            SprayRecBoundInfo groupBoundInfo = null;
            SprayRecBoundInfo parentRegionBlockInfo = null;
            // Both maps are keyed by edge distance and filled together, so equal keys pair a child
            // edge with its parent edge. Only the first pair found at a given distance is kept.
            Dictionary<double, Curve> dic = new Dictionary<double, Curve>();
            Dictionary<double, Curve> dicParent = new Dictionary<double, Curve>();
            foreach (var info in regionBlock.GroupBounds)
            {
                foreach (var parentInfo in parentRegionBlock.GroupBounds)
                {
                    // A pair qualifies only when GetInterPoint finds no intersection and the lines
                    // are not collinear. Its distance then becomes the key.
                    if (info.Curve.GetLine().GetInterPoint(parentInfo.Curve.GetLine(), true, null) == null && !info.Curve.GetLine().IsCollinear(parentInfo.Curve.GetLine()))
                    {
                        var dis = info.Curve.GetLine().GetDistance(parentInfo.Curve.GetLine());
                        if (!dic.ContainsKey(dis))
                        {
                            dic.Add(dis, info.Curve);
                            dicParent.Add(dis, parentInfo.Curve);
                        }
                    }
                }
            }
            // Sorting by distance puts the closest qualifying pair first. For example, pairs 200
            // mm and 3000 mm apart leave the 200 mm pair at the head of both maps.
            dic = dic.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            dicParent = dicParent.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            foreach (var info in regionBlock.GroupBounds)
            {
                // The maps store only curves, so the closest curves are matched back to their
                // SprayRecBoundInfo by geometric equality within 0.01.
                if (info.Curve.IsEqual(dic.FirstOrDefault().Value, 0.01))
                {
                    groupBoundCurve = info.Curve;
                    groupBoundInfo = info;
                    break;
                }
            }
            foreach (var info in parentRegionBlock.GroupBounds)
            {
                if (info.Curve.IsEqual(dicParent.FirstOrDefault().Value, 0.01))
                {
                    parentRegionBlockCurve = info.Curve;
                    parentRegionBlockInfo = info;
                    break;
                }
            }
            // vec1 runs from the projection of the parent edge's evaluated point onto the child
            // edge back to that point. Moving the child edge dis1 along it lays the edge onto the
            // parent edge's line.
            var dis1 = groupBoundCurve.GetLine().GetDistance(parentRegionBlockCurve.GetLine());

            var vec1 = parentRegionBlockCurve.GetLine().GetEvaluate().GetProject(groupBoundCurve.GetLine()).GetVector(parentRegionBlockCurve.GetLine().GetEvaluate());
            var extentLine = groupBoundCurve.GetLine().Move(vec1, dis1);
            // The overlap is the stretch where the two edges face each other. With no overlap,
            // nothing is adjusted.
            var overlpingLine = extentLine.GetOverlappingLine(parentRegionBlockCurve.GetLine());
            if (overlpingLine == null)
            {
                return;
            }
            var pointDatas = new List<SprayPointProgramData>();
            // If either edge has no point data, there is nothing to compare.
            if (groupBoundInfo.PointDatas == null || parentRegionBlockInfo.PointDatas == null)
            {
                return;
            }
            // Only child sprinklers whose projection falls inside the overlap are checked against
            // the parent.
            foreach (var item in groupBoundInfo.PointDatas)
            {
                if (item.Point.GetProject(overlpingLine).IsInLine(overlpingLine, false))
                {
                    pointDatas.Add(item);
                }
            }
            // Collects one entry for each child point that has a reachable parent point closer
            // than 1800 mm.
            var moveDatas = new List<PointMoveData>();
            if (pointDatas.Count != 0)
            {
                foreach (var item in pointDatas)
                {
                    var moveData = new PointMoveData();
                    var movePoints = new Dictionary<double, XYZ>();
                    foreach (var item2 in parentRegionBlockInfo.PointDatas)
                    {
                        // The segment starts at the child point moved to the parent point's Z, so
                        // a height difference does not change its length. A segment crossed by any
                        // room curve is rejected, and a point at an already-seen length is
                        // dropped.
                        var line = Line.CreateBound(item.Point.UniteZ(item2.Point.Z), item2.Point);
                        var isValid = true;
                        foreach (var item3 in roomCurves)
                        {
                            if (item3.GetLine().GetInterPoint(line, false, null) != null)
                            {
                                isValid = false;
                                break;
                            }
                        }
                        if (isValid && !movePoints.ContainsKey(line.Length))
                        {
                            movePoints.Add(line.Length, item2.Point);
                        }
                    }

                    if (movePoints.Count != 0)
                    {
                        movePoints = movePoints.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                        // A move is planned only when the nearest reachable parent point is under
                        // 1800 mm away.
                        if (movePoints.FirstOrDefault().Key < 1800.MmToFoot())
                        {
                            // fireLine runs from the parent point's projection on the shared edge
                            // to the point itself. Vector1 points from the point toward that edge,
                            // and Count1 counts 50 mm steps that stop 100 mm short of it. A point
                            // 430 mm from the edge gives floor(330/50) = 6 steps.
                            var fireLine = Line.CreateBound(movePoints.FirstOrDefault().Value.GetProject(parentRegionBlockCurve.GetLine()), movePoints.FirstOrDefault().Value);
                            var length = fireLine.Length.FootToMm();
                            moveData.Chpoint = item.Point;
                            moveData.Fapoint = movePoints.FirstOrDefault().Value;
                            moveData.Vector1 = Line.CreateBound(movePoints.FirstOrDefault().Value, movePoints.FirstOrDefault().Value.GetProject(parentRegionBlockCurve.GetLine())).Direction.GetNormal();
                            moveData.Count1 = Math.Floor((fireLine.Length - 100.MmToFoot()) / 50.MmToFoot());
                            var point = new SprayPointProgramData();
                            // The parent's SprayPointProgramData is found by its Point, and its
                            // other Points supply the nearest neighbour used for the second
                            // direction.
                            foreach (var item2 in parentRegionBlockInfo.PointDatas)
                            {
                                if (item2.Point.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                {
                                    point = item2;
                                    break;
                                }
                            }
                            // The point itself is excluded, so the nearest neighbour is never the
                            // point being moved.
                            var points = new List<XYZ>();
                            foreach (var item2 in point.Points)
                            {
                                if (item2.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                {
                                    continue;
                                }
                                points.Add(item2);
                            }
                            if (points.Count != 0)
                            {
                                // Vector2 runs from the nearest neighbour through the point, away
                                // from the neighbour. Count2 is the neighbour distance less 1800
                                // mm, in 50 mm steps, so a neighbour 2500 mm off gives
                                // floor(700/50) = 14.
                                points = points.OrderBy(x => x.DistanceTo(movePoints.FirstOrDefault().Value)).ToList();
                                moveData.Vector2 = Line.CreateBound(points.FirstOrDefault(), movePoints.FirstOrDefault().Value).Direction.GetNormal();
                                moveData.Count2 = Math.Floor((Line.CreateBound(points.FirstOrDefault(), movePoints.FirstOrDefault().Value).Length - 1800.MmToFoot()) / 50.MmToFoot());
                            }
                            else
                            {
                                // With no other point, the second direction is Vector1 reversed,
                                // away from the shared edge, using the same 100 mm margin count as
                                // Count1.
                                moveData.Vector2 = Line.CreateBound(movePoints.FirstOrDefault().Value, movePoints.FirstOrDefault().Value.GetProject(parentRegionBlockCurve.GetLine())).Direction.GetNormal().Negate();
                                moveData.Count2 = Math.Floor((Line.CreateBound(movePoints.FirstOrDefault().Value.GetProject(parentRegionBlockCurve.GetLine()), movePoints.FirstOrDefault().Value).Length - 100.MmToFoot()) / 50.MmToFoot());
                            }
                            moveDatas.Add(moveData);
                        }
                    }

                }
            }
            if (moveDatas.Count != 0)
            {
                // Each move first tries 50 mm steps toward the shared edge. The first candidate
                // whose segment to the child point crosses a room curve or is longer than 1800 mm
                // becomes MovedPoint. If none qualifies, or Count1 is zero or less, flag stays
                // true and Vector2 is stepped the same way.
                for (int i = 0; i < moveDatas.Count; i++)
                {
                    var movePoint = moveDatas[i].Fapoint;
                    var flag = true;
                    for (int j = 1; j <= moveDatas[i].Count1; j++)
                    {
                        var fp = movePoint.GetExtendPoint(moveDatas[i].Vector1, 50.MmToFoot() * j);
                        var line = Line.CreateBound(moveDatas[i].Chpoint, fp);
                        flag = true;
                        foreach (var item in roomCurves)
                        {
                            if (item.GetLine().GetInterPoint(line, false, null) != null)
                            {
                                flag = false;
                                break;
                            }
                        }
                        if (line.Length > 1800.MmToFoot())
                        {
                            flag = false;
                        }
                        if (!flag)
                        {
                            moveDatas[i].MovedPoint = fp;
                            break;
                        }
                    }
                    if (flag)
                    {
                        for (int j = 1; j <= moveDatas[i].Count2; j++)
                        {
                            var fp = movePoint.GetExtendPoint(moveDatas[i].Vector2, 50.MmToFoot() * j);
                            var line = Line.CreateBound(moveDatas[i].Chpoint, fp);
                            flag = true;
                            foreach (var item in roomCurves)
                            {
                                if (item.GetLine().GetInterPoint(line, false, null) != null)
                                {
                                    flag = false;
                                    break;
                                }
                            }
                            if (line.Length > 1800.MmToFoot())
                            {
                                flag = false;
                            }
                            if (!flag)
                            {
                                moveDatas[i].MovedPoint = fp;
                                break;
                            }
                        }
                    }
                }
                // A move with no MovedPoint is skipped. Otherwise every copy of the old point in
                // the ancestor's bounds is replaced, within 0.001. This covers each point record's
                // Point and Points entries, its ProgramData wall points, and each bound's own wall
                // points, so the repeated coordinates stay consistent.
                foreach (var item in moveDatas)
                {
                    if (item.MovedPoint == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < parentRegionBlock.GroupBounds.Count; i++)
                    {
                        for (int j = 0; parentRegionBlock.GroupBounds[i].PointDatas != null && j < parentRegionBlock.GroupBounds[i].PointDatas.Count; j++)
                        {
                            if (parentRegionBlock.GroupBounds[i].PointDatas[j].Point.IsEqual(item.Fapoint, 0.001))
                            {
                                parentRegionBlock.GroupBounds[i].PointDatas[j].Point = item.MovedPoint;
                            }
                            for (int k = 0; k < parentRegionBlock.GroupBounds[i].PointDatas[j].Points.Count; k++)
                            {
                                if (parentRegionBlock.GroupBounds[i].PointDatas[j].Points[k].IsEqual(item.Fapoint, 0.001))
                                {
                                    parentRegionBlock.GroupBounds[i].PointDatas[j].Points[k] = item.MovedPoint;
                                }
                            }
                            if (parentRegionBlock.GroupBounds[i].PointDatas[j].ProgramData.LeftWallPoint.IsEqual(item.Fapoint, 0.001))
                            {
                                parentRegionBlock.GroupBounds[i].PointDatas[j].ProgramData.LeftWallPoint = item.MovedPoint;
                            }
                            if (parentRegionBlock.GroupBounds[i].PointDatas[j].ProgramData.RightWallPoint.IsEqual(item.Fapoint, 0.001))
                            {
                                parentRegionBlock.GroupBounds[i].PointDatas[j].ProgramData.RightWallPoint = item.MovedPoint;
                            }
                        }

                        if (parentRegionBlock.GroupBounds[i].ProgramData.LeftWallPoint.IsEqual(item.Fapoint, 0.001))
                        {
                            parentRegionBlock.GroupBounds[i].ProgramData.LeftWallPoint = item.MovedPoint;
                        }
                        if (parentRegionBlock.GroupBounds[i].ProgramData.RightWallPoint.IsEqual(item.Fapoint, 0.001))
                        {
                            parentRegionBlock.GroupBounds[i].ProgramData.RightWallPoint = item.MovedPoint;
                        }

                    }
                }
                // Walks up from regionBlock to the ancestor whose area, rounded to five decimals,
                // equals the adjusted block's area. The child below that ancestor is then pointed
                // at parentRegionBlock.
                var childrenBlock = regionBlock;
                while (true)
                {
                    if (childrenBlock.ParentRegionBlock != null)
                    {
                        if (Math.Round(childrenBlock.ParentRegionBlock.Area, 5) == Math.Round(parentRegionBlock.Area, 5))
                        {
                            childrenBlock.ParentRegionBlock = parentRegionBlock;
                            break;
                        }
                        childrenBlock = childrenBlock.ParentRegionBlock;
                    }
                }
            }

        }
    }
}
