/*
 * Adjusts the sprinkler points of a child spray block where it borders neighbouring rectangles,
 * after first doing the same for each nested child block recursively. Each block returned by
 * PostProRectangles is compared with the child through a shared edge or, for non-independent
 * blocks, through the nearest parallel edges of their independent pieces. Each facing child point
 * is paired with its nearest reachable neighbour point and given candidate moves, as directions
 * with counts of 50 mm steps. The steps are then walked against roomCurves and an 1800 mm reach: a
 * point that hits a limit is moved to that step, and a point that passes every step is deleted if
 * the 1800/3600 mm spacing rules hold. All changes are written into the child's GroupBounds in
 * place.
 */
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitFactory.CivilModels;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using DesignTaskBook;
using Spire.Doc;
using Spire.Doc.Reporting;
using Autodesk.Revit.UI.Selection;
using RevitBuildingModel;
using ObnoRex.RevitCommon.Command;
using TestProject.RegionSplit;
using ObnoRex.ResidentialWaterMonomer.DataMonomer;
using ObnoRex.ResidentialWaterMonomer.Forms;
using ObnoRex.ResidentialWaterMonomer.TestModels;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    { 
        /// <summary>
        /// 空白区域补邻短喷点后处理
        /// </summary>
        public void AdjacentRectangularAudit(SprayRegionBlock sprayRegionBlock, ref SprayRegionBlock sonSprayRegionBlock)
        {
            // Nested blocks are handled first, depth first and against the same parent
            // sprayRegionBlock. A block's own adjustment therefore runs only after every key in
            // its ChildrenRegionBlockPostProBound has been processed.
            if (sonSprayRegionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var item in sonSprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    // item.Key is a property and cannot be passed by ref, so it is copied to a
                    // local before the recursive call.
                    SprayRegionBlock sprayRegion = item.Key;
                    AdjacentRectangularAudit(sprayRegionBlock, ref sprayRegion);
                    // The dictionary is rebuilt with the returned reference in place of the
                    // matching key, and the values are kept. The foreach goes on enumerating the
                    // dictionary it started with, because the property is reassigned rather than
                    // modified. The method body never assigns its ref parameter, so the key comes
                    // back as the same reference and the rebuilt dictionary holds the same keys.
                    sonSprayRegionBlock.ChildrenRegionBlockPostProBound = sonSprayRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(
                        x => x.Key == item.Key ? sprayRegion : x.Key, x => x.Value);
                }
            }

            // postProRec is filled by PostProRectangles from the parent and this child. Each
            // returned block is then handled on its own, and its Place value decides the branch.
            List<SprayRegionBlock> postProRec = new List<SprayRegionBlock>();
            // The list is passed by ref and starts empty, so it holds only what this one call adds
            // for this child.
            PostProRectangles(sprayRegionBlock, sonSprayRegionBlock, ref postProRec);
            for (int i = 0; i < postProRec.Count; i++)
            {
                // Independent blocks are compared with the child directly through an edge they
                // share. Any other block is split again in the else branch, and its independent
                // pieces are compared through the closest non-intersecting edges.
                if (postProRec[i].Place == PlaceTypes.independent)
                {
                    // Only blocks whose first boundary carries a non-empty point list are handled.
                    // Blocks with a null or empty list there are passed over without touching the
                    // child.
                    if (postProRec[i].GroupBounds.FirstOrDefault().PointDatas != null && postProRec[i].GroupBounds.FirstOrDefault().PointDatas.Count != 0)
                    {
                        // After the search, growner_n holds the rectangle's edge and growner_m the
                        // child's edge of the first matching pair. Those names are crossed
                        // relative to the loop variables groupbound_n and groupbound_m.
                        SprayRecBoundInfo growner_n = null;
                        SprayRecBoundInfo growner_m = null;
                        // flag stays true until an edge pair is found that is collinear within the
                        // given tolerance and whose lines actually overlap. Both curves are
                        // flattened to a common Z first, so a height difference between the blocks
                        // cannot hide the match.
                        bool flag = true;
                        foreach (var groupbound_n in sonSprayRegionBlock.GroupBounds)
                        {
                            foreach (var groupbound_m in postProRec[i].GroupBounds)
                            {
                                if (groupbound_n.Curve.UniteCurveZ().GetLine().IsCollinear(groupbound_m.Curve.UniteCurveZ().GetLine(), 0.0022965879265091863) &&
                                    groupbound_n.Curve.GetLine().UniteCurveZ().GetOverlappingCurve(groupbound_m.Curve.GetLine().UniteCurveZ()) != null)
                                {
                                    // The first matching pair wins. The inner break leaves the
                                    // rectangle's edge loop, and the check after it leaves the
                                    // child's edge loop.
                                    flag = false;
                                    growner_n = groupbound_m;
                                    growner_m = groupbound_n;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                break;
                            }

                        }
                        // With no shared edge, this rectangle cannot affect the child, and the
                        // next entry of postProRec is taken.
                        if (flag)
                        {
                            continue;
                        }
                        // overlapLine is the stretch the two edges have in common. Only child
                        // points whose projection falls on it are treated as facing the rectangle.
                        Line overlapLine = growner_n.Curve.GetLine().GetOverlappingLine(growner_m.Curve.GetLine());
                        List<SprayPointProgramData> median_points = new List<SprayPointProgramData>();
                        // An empty point list on the child's shared edge returns from the whole
                        // method, not just this iteration. Any later entries of postProRec are
                        // then left unprocessed for this child.
                        if (growner_m.PointDatas == null || growner_m.PointDatas.Count == 0)
                        {
                            return;
                        }
                        foreach (var point in growner_m.PointDatas)
                        {
                            // Each child point is projected onto the overlap. Points with a null
                            // Point, and points whose projection lies outside the overlap, are
                            // left out of median_points.
                            if (point.Point != null && point.Point.GetProject(overlapLine).IsInLine(overlapLine, false))
                            {
                                median_points.Add(point);
                            }
                        }
                        // changePostProDatas gathers one entry per candidate that found a close
                        // enough neighbour. The second pass below reads and updates these entries
                        // before the write pass applies them.
                        List<PostProPointData> changePostProDatas = new List<PostProPointData>();
                        if (median_points.Count != 0)
                        {
                            foreach (var point in median_points)
                            {
                                // Each entry starts with DelePoint false and no changePoint. Later
                                // steps decide whether the point moves, is deleted, or stays where
                                // it is.
                                PostProPointData postProPointData = new PostProPointData();
                                postProPointData.ReferencePoint = point.Point;
                                postProPointData.DelePoint = false;
                                //移动下一步
                                Dictionary<double, XYZ> movePoints = new Dictionary<double, XYZ>();
                                // For each point on the rectangle's edge, a segment is drawn from
                                // the child point, with the neighbour moved to the child point's Z
                                // so that only plan distance counts.
                                foreach (var point2 in growner_n.PointDatas)
                                {
                                    if (point2.Point == null)
                                    {
                                        continue;
                                    }
                                    // Z is unified before the segment is built, so a neighbour
                                    // directly above or below the child point would give a
                                    // zero-length line.
                                    Line line = Line.CreateBound(point.Point, point2.Point.UniteZ(point.Point.Z));
                                    bool flagSeg = true;
                                    // If a segment crosses any room curve, the break ends the
                                    // whole neighbour scan, not just this neighbour. Only
                                    // neighbours met before the first blocked segment can be
                                    // chosen.
                                    foreach (var crv in roomCurves)
                                    {
                                        if (crv.GetLine().GetInterPoint(line, false) != null)
                                        {
                                            flagSeg = false;
                                            break;
                                        }
                                    }
                                    if (!flagSeg)
                                    {
                                        break;
                                    }
                                    // movePoints maps segment length to neighbour point. When two
                                    // neighbours are exactly the same distance away, the first one
                                    // met is kept.
                                    if (!movePoints.ContainsKey(line.Length))
                                    {
                                        movePoints.Add(line.Length, point2.Point);
                                    }
                                }
                                if (movePoints.Count != 0)
                                {
                                    // Sorting by length puts the nearest reachable neighbour
                                    // first. It is used only if it lies under 1800 mm: a neighbour
                                    // at 1500 mm qualifies, but one at 1900 mm leaves the child
                                    // point without an entry and untouched.
                                    movePoints = movePoints.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                                    if (movePoints.FirstOrDefault().Key < 1800.MmToFoot())
                                    {
                                        // ReferPoint keeps the chosen neighbour. Every later reach
                                        // and spacing check measures from this point, not from the
                                        // point being moved.
                                        postProPointData.ReferPoint = movePoints.FirstOrDefault().Value;
                                        // moveline runs from the child point to its projection on
                                        // the child's shared edge, at the point's own height, so
                                        // moveVec points toward the rectangle.
                                        Line moveline = Line.CreateBound(point.Point, point.Point.GetProject(growner_m.Curve.GetLine()).UniteZ(point.Point.Z));
                                        XYZ moveVec = moveline.Direction.GetNormal();
                                        // The step count leaves 100 mm short of the edge and
                                        // counts whole 50 mm steps. For example, a 420 mm gap
                                        // gives floor((420 - 100) / 50) = 6 steps.
                                        double distance = Math.Floor((moveline.Length.FootToMm() - 100) / 50);
                                        postProPointData.MoveData.Add(moveVec, distance);
                                        //排布点能不能留下，要判断被移出区域后喷头覆盖区域是否合理
                                        SprayPointProgramData sprayPointProgram = new SprayPointProgramData();
                                        foreach (var pro in growner_m.PointDatas)
                                        {
                                            if (pro.Point.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                            {
                                                sprayPointProgram = pro;
                                                break;
                                            }
                                        }
                                        // ptsMain collects the point's related Points, leaving out
                                        // the chosen neighbour. Whether any remain decides how far
                                        // the point may move away from the rectangle.
                                        List<XYZ> ptsMain = new List<XYZ>();
                                        foreach (var pt in point.Points)
                                        {
                                            if (pt.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                            {
                                                continue;
                                            }
                                            ptsMain.Add(pt);
                                        }

                                        // With no related points, the room for the move away from
                                        // the edge comes from the wall distances on both sides.
                                        if (ptsMain.Count == 0)
                                        {
                                            // Example: left and right wall distances summing to
                                            // 3000 mm with a 420 mm moveline give floor((3000 -
                                            // 420 - 100) / 50) = 49 steps away from the rectangle.
                                            XYZ moveVec1 = moveline.Direction.GetNormal().Negate();
                                            double distance1 = Math.Floor(((growner_m.ProgramData.LeftWallDistance + growner_m.ProgramData.RightWallDistance - moveline.Length).FootToMm() - 100) / 50);
                                            postProPointData.MoveData.Add(moveVec1, distance1);
                                        }
                                        else
                                        {
                                            //左右方向就近排序并且赋值
                                            ptsMain = ptsMain.OrderBy(x => x.DistanceTo(movePoints.FirstOrDefault().Value)).ToList();
                                            // The move away is limited so the nearest related
                                            // point stays at least 1800 mm from the neighbour. A
                                            // related point 2500 mm from the neighbour gives
                                            // floor((2500 - 1800) / 50) = 14 steps; anything under
                                            // 1800 mm gives a negative count, which the step walk
                                            // treats as no move.
                                            XYZ moveVec1 = moveline.Direction.GetNormal().Negate();
                                            double distance1 = Math.Floor((ptsMain.First().DistanceTo(movePoints.FirstOrDefault().Value).FootToMm() - 1800) / 50);
                                            postProPointData.MoveData.Add(moveVec1, distance1);
                                        }
                                        // Only points with a qualifying neighbour reach
                                        // changePostProDatas, so its order follows median_points.
                                        changePostProDatas.Add(postProPointData);
                                    }
                                }
                            }

                        }
                        // In the second pass, each entry is found in the child's GroupBounds by
                        // its ReferencePoint. Its moves are then walked to choose between moving
                        // the point, deleting it, or leaving it.
                        if (changePostProDatas.Count != 0)
                        {
                            for (int j = 0; j < changePostProDatas.Count; j++)
                            {
                                for (int k = 0; k < sonSprayRegionBlock.GroupBounds.Count; k++)
                                {
                                    for (int g = 0; g < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; g++)
                                    {
                                        // Points match within a 0.001 tolerance. Only the first
                                        // matching point data in a bound is evaluated, but the
                                        // same coordinate in another bound is evaluated again and
                                        // can overwrite changePoint or DelePoint.
                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point.IsEqual(changePostProDatas[j].ReferencePoint, 0.001))
                                        {
                                            // movePoint is the original position, and every step
                                            // below is measured from it, not from the last step.
                                            XYZ movePoint = changePostProDatas[j].ReferencePoint;
                                            bool flagCan = true;
                                            //判定移动之后喷头不要穿墙区域
                                            foreach (var change in changePostProDatas[j].MoveData)
                                            {
                                                XYZ changePoint = null;
                                                // Each direction is walked with m running from 0 to
                                                // the step count minus one. A count of 6 tests
                                                // offsets 0 to 250 mm, and a count of zero or below
                                                // tests nothing and leaves flagCan unchanged.
                                                for (int m = 0; m < change.Value; m++)
                                                {
                                                    // Steps are 50 mm times m from the original point
                                                    // along the stored direction vector.
                                                    changePoint = movePoint.GetExtendPoint(change.Key, 50.MmToFoot() * m);
                                                    // The reach is measured from ReferPoint, the
                                                    // neighbour chosen earlier, to the stepped position.
                                                    Line line = Line.CreateBound(changePostProDatas[j].ReferPoint, changePoint);
                                                    foreach (var crv in roomCurves)
                                                    {
                                                        if (line.GetLine().GetInterPoint(crv.GetLine(), false) != null)
                                                        {
                                                            flagCan = false;
                                                            break;
                                                        }
                                                    }
                                                    // A step also fails once the reach is 1800 mm or
                                                    // more, even if no room curve is crossed. For
                                                    // example, a neighbour 1650 mm away fails after four
                                                    // steps directly away from it.
                                                    if (line.Length.FootToMm() >= 1800)
                                                    {
                                                        flagCan = false;
                                                    }
                                                    if (!flagCan)
                                                    {
                                                        break;
                                                    }
                                                }
                                                // At the first failing step, its position is stored
                                                // as changePoint and no further directions are
                                                // tried. The stored position is the failing step
                                                // itself, not the last step that passed.
                                                if (!flagCan)
                                                {
                                                    changePostProDatas[j].changePoint = changePoint;
                                                    break;
                                                }
                                            }
                                            // Only a point whose every step passed in this
                                            // evaluation, so that no changePoint was set, is
                                            // considered for deletion.
                                            if (flagCan)
                                            {
                                                //以下为删除点部分
                                                Autodesk.Revit.DB.Curve crv_intersent = null;
                                                //找到相交线段
                                                foreach (var bound in sonSprayRegionBlock.GroupBounds)
                                                {
                                                    // crv_intersent is the first child boundary that
                                                    // neither meets the shared edge nor equals it within
                                                    // 0.01. When the boundaries form a rectangle, that
                                                    // is the edge opposite the shared one, and the
                                                    // spacing lines below are built from it.
                                                    if (bound.Curve.GetLine().GetInterPoint(growner_m.Curve.GetLine(), false) == null && !bound.Curve.GetLine().IsEqual(growner_m.Curve.GetLine(), 0.01))
                                                    {
                                                        crv_intersent = bound.Curve;
                                                        break;
                                                    }
                                                }
                                                // ptsAll_n gathers the non-null points on the bound
                                                // that holds the candidate. Their count and the
                                                // candidate's position among them select the spacing
                                                // rule.
                                                List<XYZ> ptsAll_n = new List<XYZ>();
                                                foreach (var crv in sonSprayRegionBlock.GroupBounds[k].PointDatas)
                                                {
                                                    if (crv.Point != null)
                                                    {
                                                        ptsAll_n.Add(crv.Point);
                                                    }
                                                }
                                                Line line1 = null;
                                                Line line2 = null;
                                                bool findflag = true;
                                                // With a single point, lines are drawn through both
                                                // ends of crv_intersent along the first vector
                                                // GetVertical returns for its direction. The
                                                // neighbour must lie within 1800 mm of each line, or
                                                // deletion is refused.
                                                if (ptsAll_n.Count == 1)
                                                {
                                                    line1 = Line.CreateBound(crv_intersent.GetEndPoint(0), crv_intersent.GetEndPoint(0).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                    line2 = Line.CreateBound(crv_intersent.GetEndPoint(1), crv_intersent.GetEndPoint(1).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                    // line3 and line4 measure from ReferPoint to its
                                                    // projections on the two lines, which gives its
                                                    // distance from each end.
                                                    Line line3 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line1));
                                                    Line line4 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line2));
                                                    if (line3.Length > 1800.MmToFoot() || line4.Length > 1800.MmToFoot())
                                                    {
                                                        findflag = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // referenLine runs along the bound's direction, 1000
                                                    // units to each side of the point. Sorting by
                                                    // distance from its first end orders the points
                                                    // along the bound, so the candidate's neighbours sit
                                                    // at v - 1 and v + 1.
                                                    Line referenLine = Line.CreateBound(movePoint.GetExtendPoint(sonSprayRegionBlock.GroupBounds[k].Curve.GetLine().Direction.GetNormal().Negate(), 1000),
                                                        movePoint.GetExtendPoint(sonSprayRegionBlock.GroupBounds[k].Curve.GetLine().Direction.GetNormal(), 1000));
                                                    //排序ptsAll_n
                                                    ptsAll_n = ptsAll_n.OrderBy(x => x.DistanceTo(referenLine.GetEndPoint(0))).ToList();
                                                    // An empty list skips to the next point data of this
                                                    // bound.
                                                    if (ptsAll_n.Count == 0)
                                                    {
                                                        continue;
                                                    }
                                                    for (int v = 0; v < ptsAll_n.Count; v++)
                                                    {
                                                        // The candidate is located in the sorted list by
                                                        // position, within 0.001.
                                                        if (ptsAll_n[v].IsEqual(movePoint, 0.001))
                                                        {
                                                            if (v == 0)
                                                            {
                                                                // The first point along the bound is measured
                                                                // against the end of crv_intersent on its side and
                                                                // the line through the next point. The neighbour may
                                                                // be at most 1800 mm from the end line and must be
                                                                // 1800 to 3600 mm from the next point's line.
                                                                line1 = Line.CreateBound(crv_intersent.GetEndPoint(0), crv_intersent.GetEndPoint(0).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                line2 = Line.CreateBound(ptsAll_n[v + 1], ptsAll_n[v + 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                Line line3 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line1));
                                                                Line line4 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line2));
                                                                // Example: 1200 mm to the end line and 2400 mm to
                                                                // the next line passes, while 1200 and 1600 mm fails
                                                                // because the second value is under 1800.
                                                                if (line3.Length > 1800.MmToFoot() || line4.Length > 3600.MmToFoot() || line4.Length < 1800.MmToFoot())
                                                                {
                                                                    findflag = false;
                                                                }
                                                            }
                                                            else if (v == ptsAll_n.Count - 1)
                                                            {
                                                                // The last point mirrors the first. The neighbour
                                                                // must be 1800 to 3600 mm from the previous point's
                                                                // line and at most 1800 mm from the line at the far
                                                                // end of crv_intersent.
                                                                line1 = Line.CreateBound(ptsAll_n[v - 1], ptsAll_n[v - 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                line2 = Line.CreateBound(crv_intersent.GetEndPoint(1), crv_intersent.GetEndPoint(1).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                Line line3 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line1));
                                                                Line line4 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line2));
                                                                if (line3.Length > 3600.MmToFoot() || line4.Length > 1800.MmToFoot() || line3.Length < 1800.MmToFoot())
                                                                {
                                                                    findflag = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // An interior point needs the neighbour between 1800
                                                                // and 3600 mm from the lines through both the
                                                                // previous and the next point. For example, 2000 and
                                                                // 3000 mm passes, and 2000 and 3700 mm fails.
                                                                line1 = Line.CreateBound(ptsAll_n[v - 1], ptsAll_n[v - 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                line2 = Line.CreateBound(ptsAll_n[v + 1], ptsAll_n[v + 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                Line line3 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line1));
                                                                Line line4 = Line.CreateBound(changePostProDatas[j].ReferPoint, changePostProDatas[j].ReferPoint.GetProject(line2));
                                                                if ((line3.Length > 3600.MmToFoot() || line4.Length > 3600.MmToFoot() || line3.Length < 1800.MmToFoot()) || line4.Length < 1800.MmToFoot())
                                                                {
                                                                    findflag = false;
                                                                }
                                                            }
                                                            // Only the candidate's own position is judged, and
                                                            // the search stops as soon as it is found.
                                                            break;
                                                        }
                                                    }

                                                }

                                                // A failed spacing rule leaves the point as it is,
                                                // with DelePoint still false. The break ends the
                                                // point data loop for this bound.
                                                if (!findflag)
                                                {
                                                    break;
                                                }
                                                //需要排除
                                                List<XYZ> removePoints = new List<XYZ>();
                                                // removePoints lists the point data's related Points
                                                // other than its own Point.
                                                foreach (var point3 in sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points)
                                                {
                                                    if (point3.IsEqual(sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point, 0.001))
                                                    {
                                                        continue;
                                                    }
                                                    removePoints.Add(point3);
                                                }
                                                Line line7 = null;
                                                bool FindSolve = true;
                                                // With no related points, the neighbour, moved to
                                                // the projection's height, must be within 1800 mm of
                                                // its projection onto crv_intersent.
                                                if (removePoints.Count == 0)
                                                {
                                                    XYZ pt = changePostProDatas[j].ReferPoint.GetProject(crv_intersent.GetLine());
                                                    line7 = Line.CreateBound(changePostProDatas[j].ReferPoint.UniteZ(pt.Z), pt);
                                                    if (line7.Length > 1800.MmToFoot())
                                                    {
                                                        FindSolve = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise the related point nearest the candidate
                                                    // is used, and the neighbour moved to its height
                                                    // must lie 1800 to 3600 mm from it. For example,
                                                    // 2000 mm passes, while 1500 or 4000 mm fails.
                                                    removePoints = removePoints.OrderBy(x => x.DistanceTo(movePoint)).ToList();
                                                    line7 = Line.CreateBound(changePostProDatas[j].ReferPoint.UniteZ(removePoints.FirstOrDefault().Z), removePoints.FirstOrDefault());
                                                    //远离原始喷点
                                                    if (line7.Length > 3600.MmToFoot() || line7.Length < 1800.MmToFoot())
                                                    {
                                                        FindSolve = false;
                                                    }
                                                }
                                                // A failed last check leaves the point in place and
                                                // ends this bound's scan like the spacing failure
                                                // above.
                                                if (!FindSolve)
                                                {
                                                    break;
                                                }

                                                // Every check passed, so the point is marked for
                                                // removal. Nothing is removed until the write pass.
                                                changePostProDatas[j].DelePoint = true;

                                            }
                                            // This ends the point data loop for this bound after
                                            // the first match, whatever the outcome. The outer
                                            // loop still goes on to the remaining bounds.
                                            break;
                                        }

                                    }
                                }
                            }


                            //修改
                            foreach (var trans in changePostProDatas)
                            {
                                // In the write pass, each entry's ReferencePoint is looked up in
                                // every bound. A point that appears in several bounds is therefore
                                // changed everywhere it occurs, not just in the bound where it was
                                // evaluated.
                                for (int k = 0; k < sonSprayRegionBlock.GroupBounds.Count; k++)
                                {
                                    // Within each bound, the move is applied before the delete. An
                                    // entry with neither a changePoint nor DelePoint set passes
                                    // through without effect.
                                    if (trans.changePoint != null)
                                    {
                                        for (int g = 0; g < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; g++)
                                        {
                                            // The other equality checks are not null-guarded, unlike
                                            // the delete branch, so a null wall point would throw
                                            // during a move.
                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point.IsEqual(trans.ReferencePoint, 0.001))
                                            {
                                                // The Point is replaced by changePoint, the failing
                                                // step position recorded in the second pass.
                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point = trans.changePoint;
                                            }
                                            // Entries are replaced by index, so the Points list
                                            // keeps its length and the loop index stays valid.
                                            for (int v = 0; v < sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points.Count; v++)
                                            {
                                                if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v].IsEqual(trans.ReferencePoint, 0.001))
                                                {
                                                    sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v] = trans.changePoint;
                                                }
                                            }
                                            // The point data's wall reference points are updated
                                            // too, so any of them equal to the moved coordinate
                                            // follows it.
                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                            {
                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint = trans.changePoint;
                                            }
                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                            {
                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint = trans.changePoint;
                                            }
                                        }
                                        // The bound's own ProgramData wall points are checked as
                                        // well, since they can hold the same coordinate as one of
                                        // its point data.
                                        if (sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                        {
                                            sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint = trans.changePoint;
                                        }
                                        if (sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                        {
                                            sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint = trans.changePoint;
                                        }
                                    }


                                    // Deleting sets each matching reference to null in place
                                    // rather than removing it. Counts and indexes do not change,
                                    // and later readers of these lists meet null slots.
                                    if (trans.DelePoint)
                                    {
                                        for (int g = 0; g < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; g++)
                                        {
                                            // Each comparison in the delete branch is
                                            // null-guarded, since an earlier entry may already
                                            // have nulled the same slot.
                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point.IsEqual(trans.ReferencePoint, 0.001))
                                            {
                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point = null;
                                            }
                                            for (int v = 0; v < sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points.Count; v++)
                                            {
                                                if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v] != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v].IsEqual(trans.ReferencePoint, 0.001))
                                                {
                                                    sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v] = null;
                                                }
                                            }
                                            // Wall points on the point data are cleared when they
                                            // match, so no reference to the removed coordinate
                                            // remains there.
                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                            {
                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint = null;
                                            }
                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                            {
                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint = null;
                                            }
                                        }
                                        // The bound-level wall points are cleared the same way,
                                        // completing the removal in this bound.
                                        if (sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint != null && sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                        {
                                            sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint = null;
                                        }
                                        if (sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint != null && sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                        {
                                            sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint = null;
                                        }
                                    }
                                }


                            }
                        }
                    }
                    else
                    {
                        // A non-independent block is split again by PostProRectangles against the
                        // same parent. Each independent piece with point data is then compared
                        // with the child through the closest pair of non-intersecting edges, not
                        // through a shared edge.
                        List<SprayRegionBlock> sprayRec = new List<SprayRegionBlock>();
                        PostProRectangles(sprayRegionBlock, postProRec[i], ref sprayRec);
                        foreach (var recs in sprayRec)
                        {
                            // A piece whose area matches the child's to five decimal places is
                            // taken to be the child itself and skipped.
                            if (Math.Round(recs.Area, 5) == Math.Round(sonSprayRegionBlock.Area, 5))
                            {
                                continue;
                            }
                            if (recs.Place == PlaceTypes.independent)
                            {

                                // As with directly independent blocks, pieces whose first boundary
                                // has no points are passed over.
                                if (recs.GroupBounds.FirstOrDefault().PointDatas != null && recs.GroupBounds.FirstOrDefault().PointDatas.Count != 0)
                                {
                                    SprayRecBoundInfo n_grow_n = null;
                                    SprayRecBoundInfo m_grow_m = null;
                                    // dic_n and dic_m are keyed by the distance between an edge of
                                    // the child and an edge of the piece that does not meet it.
                                    // They are always filled together under the same key, so for a
                                    // given distance both hold the edges of the first pair found.
                                    Dictionary<double, SprayRecBoundInfo> dic_n = new Dictionary<double, SprayRecBoundInfo>();
                                    Dictionary<double, SprayRecBoundInfo> dic_m = new Dictionary<double, SprayRecBoundInfo>();
                                    foreach (var n in sonSprayRegionBlock.GroupBounds)
                                    {
                                        foreach (var m in recs.GroupBounds)
                                        {
                                            if (n.Curve.UniteCurveZ().GetLine().GetInterPoint(m.Curve.UniteCurveZ().GetLine(), false) == null)
                                            {
                                                // GetDistance is taken between the flattened lines,
                                                // so a height difference between the blocks does not
                                                // change which pair is closest.
                                                double dis = n.Curve.UniteCurveZ().GetLine().GetDistance(m.Curve.UniteCurveZ().GetLine());
                                                if (!dic_n.ContainsKey(dis))
                                                {
                                                    dic_n.Add(dis, n);
                                                }
                                                if (!dic_m.ContainsKey(dis))
                                                {
                                                    dic_m.Add(dis, m);
                                                }
                                            }

                                        }
                                    }
                                    // A piece with no non-intersecting edge pair is skipped.
                                    if (dic_n.Count == 0 || dic_m.Count == 0)
                                    {
                                        continue;
                                    }
                                    //保证排序
                                    dic_n = dic_n.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                                    // After both are sorted, their first entries give the closest
                                    // pair. m_grow_m is the child's edge and n_grow_n is the
                                    // piece's edge, again crossed relative to the dictionary
                                    // names.
                                    dic_m = dic_m.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                                    m_grow_m = dic_n.FirstOrDefault().Value;
                                    n_grow_n = dic_m.FirstOrDefault().Value;
                                    List<SprayPointProgramData> median_points = new List<SprayPointProgramData>();
                                    // As in the shared-edge case, an empty point list on the
                                    // child's edge returns from the whole method, ending all
                                    // remaining work for this child.
                                    if (m_grow_m.PointDatas == null || m_grow_m.PointDatas.Count == 0)
                                    {
                                        return;
                                    }
                                    // Every point on the child's edge becomes a candidate here,
                                    // because no overlap stretch filters them.
                                    foreach (var point in m_grow_m.PointDatas)
                                    {
                                        median_points.Add(point);
                                    }
                                    List<PostProPointData> changePostProDatas = new List<PostProPointData>();
                                    if (median_points.Count != 0)
                                    {
                                        foreach (var point in median_points)
                                        {
                                            PostProPointData postProPointData = new PostProPointData();
                                            // ReferencePoint is set before the null check, but the
                                            // continue means no entry for a null point is ever
                                            // added.
                                            postProPointData.ReferencePoint = point.Point;
                                            if (point.Point == null)
                                            {
                                                continue;
                                            }
                                            postProPointData.DelePoint = false;
                                            //移动下一步
                                            Dictionary<double, XYZ> movePoints = new Dictionary<double, XYZ>();
                                            // The neighbour scan matches the shared-edge case:
                                            // segments at the child point's height, keyed by
                                            // length, with the first length kept on ties.
                                            foreach (var point2 in n_grow_n.PointDatas)
                                            {
                                                if (point2.Point == null)
                                                {
                                                    continue;
                                                }
                                                // A neighbour at the same plan position as the point
                                                // is skipped, because the segment to it would have
                                                // no length.
                                                if (point.Point.IsEqual(point2.Point.UniteZ(point.Point.Z)))
                                                {
                                                    continue;
                                                }
                                                Line line = Line.CreateBound(point.Point, point2.Point.UniteZ(point.Point.Z));
                                                bool flagSeg = true;
                                                // As before, the first segment that crosses a room
                                                // curve ends the neighbour scan for this point.
                                                foreach (var crv in roomCurves)
                                                {
                                                    if (crv.GetLine().GetInterPoint(line, false) != null)
                                                    {
                                                        flagSeg = false;
                                                        break;
                                                    }
                                                }
                                                if (!flagSeg)
                                                {
                                                    break;
                                                }
                                                if (!movePoints.ContainsKey(line.Length))
                                                {
                                                    movePoints.Add(line.Length, point2.Point);
                                                }
                                            }
                                            if (movePoints.Count != 0)
                                            {
                                                movePoints = movePoints.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                                                // The nearest neighbour must again be under 1800 mm.
                                                // The first two moves, toward the child's edge and
                                                // away from it, are computed exactly as in the
                                                // shared-edge case.
                                                if (movePoints.FirstOrDefault().Key < 1800.MmToFoot())
                                                {
                                                    postProPointData.ReferPoint = movePoints.FirstOrDefault().Value;
                                                    Line moveline = Line.CreateBound(point.Point, point.Point.GetProject(m_grow_m.Curve.GetLine()).UniteZ(point.Point.Z));
                                                    XYZ moveVec = moveline.Direction.GetNormal();
                                                    // Example: a 380 mm gap to the child's edge gives
                                                    // floor((380 - 100) / 50) = 5 steps toward it.
                                                    double distance = Math.Floor((moveline.Length.FootToMm() - 100) / 50);
                                                    postProPointData.MoveData.Add(moveVec, distance);
                                                    //排布点能不能留下，要判断被移出区域后喷头覆盖区域是否合理
                                                    SprayPointProgramData sprayPointProgram = new SprayPointProgramData();
                                                    foreach (var pro in m_grow_m.PointDatas)
                                                    {
                                                        if (pro.Point != null && pro.Point.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                                        {
                                                            sprayPointProgram = pro;
                                                            break;
                                                        }
                                                    }
                                                    List<XYZ> ptsMain = new List<XYZ>();
                                                    foreach (var pt in point.Points)
                                                    {
                                                        if (pt.IsEqual(movePoints.FirstOrDefault().Value, 0.001))
                                                        {
                                                            continue;
                                                        }
                                                        ptsMain.Add(pt);
                                                    }
                                                    // Example: left and right wall distances summing to
                                                    // 2800 mm with a 300 mm moveline give floor((2800 -
                                                    // 300 - 100) / 50) = 48 steps.
                                                    if (ptsMain.Count == 0)
                                                    {
                                                        XYZ moveVec1 = moveline.Direction.GetNormal().Negate();
                                                        // Same span as in the shared-edge case, from the
                                                        // wall distances on both sides.
                                                        double distance1 = Math.Floor(((m_grow_m.ProgramData.LeftWallDistance + m_grow_m.ProgramData.RightWallDistance - moveline.Length).FootToMm() - 100) / 50);
                                                        postProPointData.MoveData.Add(moveVec1, distance1);
                                                    }
                                                    else
                                                    {
                                                        //左右方向就近排序并且赋值
                                                        ptsMain = ptsMain.OrderBy(x => x.DistanceTo(movePoints.FirstOrDefault().Value)).ToList();
                                                        XYZ moveVec1 = moveline.Direction.GetNormal().Negate();
                                                        // Example: the nearest related point 3000 mm from
                                                        // the neighbour gives floor((3000 - 1800) / 50) = 24
                                                        // steps away from the piece.
                                                        double distance1 = Math.Floor((ptsMain.First().DistanceTo(movePoints.FirstOrDefault().Value).FootToMm() - 1800) / 50);
                                                        postProPointData.MoveData.Add(moveVec1, distance1);
                                                    }
                                                    //确定实际点位之后分析现有排布点位到墙线距离是否合理，不合理就移动
                                                    //正常进入
                                                    Line line = Line.CreateBound(point.Point.GetExtendPoint(m_grow_m.Curve.GetLine().Direction.GetNormal().Negate(), 1000), point.Point.GetExtendPoint(m_grow_m.Curve.GetLine().Direction.GetNormal(), 1000));
                                                    List<XYZ> ptsMain1 = new List<XYZ>();
                                                    foreach (var pr in m_grow_m.PointDatas)
                                                    {
                                                        if (pr.Point == null)
                                                        {
                                                            continue;
                                                        }
                                                        // Null points are left out, so a point deleted in an
                                                        // earlier pass does not count as a neighbour along
                                                        // the edge.
                                                        ptsMain1.Add(pr.Point);
                                                    }
                                                    ptsMain1 = ptsMain1.OrderBy(x => x.DistanceTo(line.GetEndPoint(0))).ToList();
                                                    // line_1 and line_2 start at the two ends of the
                                                    // child's edge and run 10 units along GetVertical's
                                                    // first vector. The distance from the point to each
                                                    // line is therefore its distance from that end along
                                                    // the edge.
                                                    XYZ refPt = m_grow_m.Curve.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault();
                                                    Line line_1 = Line.CreateBound(m_grow_m.Curve.GetEndPoint(0), m_grow_m.Curve.GetEndPoint(0).GetExtendPoint(refPt, 10));
                                                    Line line_2 = Line.CreateBound(m_grow_m.Curve.GetEndPoint(1), m_grow_m.Curve.GetEndPoint(1).GetExtendPoint(refPt, 10));
                                                    // With one point on the edge, the move toward end 0
                                                    // is the smaller of two limits: keeping 100 mm from
                                                    // end 0, and staying within 1800 mm of end 1. For
                                                    // example, 900 mm to end 0 and 1500 mm to end 1 give
                                                    // min(800, 300) = 300 mm, 6 steps.
                                                    if (ptsMain1.Count == 1)
                                                    {
                                                        XYZ normalVec = point.Point.GetVector(point.Point.GetProject(line_1.GetLine()));
                                                        double distanceTemp = 0;
                                                        double distanceTemp_1 = point.Point.DistanceTo(point.Point.GetProject(line_1.GetLine())).FootToMm() - 100;
                                                        double distanceTemp_2 = 1800 - point.Point.DistanceTo(point.Point.GetProject(line_2.GetLine())).FootToMm();
                                                        if (distanceTemp_1 < distanceTemp_2)
                                                        {
                                                            distanceTemp = distanceTemp_1;
                                                        }
                                                        else
                                                        {
                                                            distanceTemp = distanceTemp_2;
                                                        }
                                                        // Math.Floor on a negative limit gives a negative
                                                        // count, and the step walk runs no steps for it.
                                                        double distanceMove = Math.Floor(distanceTemp / 50);
                                                        postProPointData.MoveData.Add(normalVec, distanceMove);
                                                        // The mirrored move toward end 1, for the same
                                                        // example, is min(1500 - 100, 1800 - 900) = 900 mm,
                                                        // 18 steps.
                                                        XYZ normalVec_1 = point.Point.GetVector(point.Point.GetProject(line_2.GetLine()));
                                                        double distanceTemp_3 = 0;
                                                        double distanceTemp_4 = point.Point.DistanceTo(point.Point.GetProject(line_2.GetLine())).FootToMm() - 100;
                                                        double distanceTemp_5 = 1800 - point.Point.DistanceTo(point.Point.GetProject(line_1.GetLine())).FootToMm();
                                                        if (distanceTemp_4 < distanceTemp_5)
                                                        {
                                                            distanceTemp_3 = distanceTemp_4;
                                                        }
                                                        else
                                                        {
                                                            distanceTemp_3 = distanceTemp_5;
                                                        }
                                                        double distanceMove_1 = Math.Floor(distanceTemp_3 / 50);
                                                        postProPointData.MoveData.Add(normalVec_1, distanceMove_1);
                                                    }
                                                    else
                                                    {
                                                        // With several points, the candidate's position
                                                        // along the edge sets the limits. A candidate that
                                                        // is not matched in ptsMain1 gets no extra moves.
                                                        for (int y = 0; y < ptsMain1.Count; y++)
                                                        {
                                                            if (ptsMain1[y].IsEqual(point.Point, 0.001))
                                                            {
                                                                //特殊点，左右要单判定
                                                                if (y == 0)
                                                                {
                                                                    // The first point may move toward end 0 while
                                                                    // keeping 100 mm to it and staying within 3600 mm of
                                                                    // the next point. For example, 600 mm to the end and
                                                                    // 3000 mm to the next point give min(500, 600) = 500
                                                                    // mm, 10 steps.
                                                                    XYZ normalVec_1 = point.Point.GetVector(point.Point.GetProject(line_1.GetLine()));
                                                                    double distanceTemp_3 = 0;
                                                                    double distanceTemp_4 = point.Point.DistanceTo(point.Point.GetProject(line_1.GetLine())).FootToMm() - 100;
                                                                    double distanceTemp_5 = 3600 - point.Point.DistanceTo(ptsMain1[y + 1]).FootToMm();
                                                                    if (distanceTemp_4 < distanceTemp_5)
                                                                    {
                                                                        distanceTemp_3 = distanceTemp_4;
                                                                    }
                                                                    else
                                                                    {
                                                                        distanceTemp_3 = distanceTemp_5;
                                                                    }
                                                                    double distanceMove_1 = Math.Floor(distanceTemp_3 / 50);
                                                                    postProPointData.MoveData.Add(normalVec_1, distanceMove_1);
                                                                    // Toward the next point, it may move until it is
                                                                    // 1800 mm from end 0 or 1800 mm from the next point.
                                                                    // For the same example this gives min(1800 - 600,
                                                                    // 3000 - 1800) = 1200 mm, 24 steps.
                                                                    XYZ normalVec_2 = point.Point.GetVector(ptsMain1[y + 1]);
                                                                    double distanceTemp_6 = 0;
                                                                    double distanceTemp_7 = 1800 - point.Point.DistanceTo(point.Point.GetProject(line_1.GetLine())).FootToMm();
                                                                    double distanceTemp_8 = point.Point.DistanceTo(ptsMain1[y + 1]).FootToMm() - 1800;
                                                                    if (distanceTemp_7 < distanceTemp_8)
                                                                    {
                                                                        distanceTemp_6 = distanceTemp_7;
                                                                    }
                                                                    else
                                                                    {
                                                                        distanceTemp_6 = distanceTemp_8;
                                                                    }
                                                                    double distanceMove_2 = Math.Floor(distanceTemp_6 / 50);
                                                                    postProPointData.MoveData.Add(normalVec_2, distanceMove_2);
                                                                }
                                                                else if (y == ptsMain1.Count - 1)
                                                                {
                                                                    // The last point mirrors the first, using end 1 and
                                                                    // the previous point. With 400 mm to the end and
                                                                    // 2800 mm back, it may move min(300, 800) = 300 mm
                                                                    // toward the end.
                                                                    XYZ normalVec_1 = point.Point.GetVector(point.Point.GetProject(line_2.GetLine()));
                                                                    double distanceTemp_3 = 0;
                                                                    double distanceTemp_4 = point.Point.DistanceTo(point.Point.GetProject(line_2.GetLine())).FootToMm() - 100;
                                                                    double distanceTemp_5 = 3600 - point.Point.DistanceTo(ptsMain1[y - 1]).FootToMm();
                                                                    if (distanceTemp_4 < distanceTemp_5)
                                                                    {
                                                                        distanceTemp_3 = distanceTemp_4;
                                                                    }
                                                                    else
                                                                    {
                                                                        distanceTemp_3 = distanceTemp_5;
                                                                    }
                                                                    double distanceMove_1 = Math.Floor(distanceTemp_3 / 50);
                                                                    postProPointData.MoveData.Add(normalVec_1, distanceMove_1);
                                                                    // Example: with 400 mm to end 1 and 2800 mm to the
                                                                    // previous point, the move toward the previous point
                                                                    // is min(1800 - 400, 2800 - 1800) = 1000 mm, 20
                                                                    // steps.
                                                                    XYZ normalVec_2 = point.Point.GetVector(ptsMain1[y - 1]);
                                                                    double distanceTemp_6 = 0;
                                                                    double distanceTemp_7 = 1800 - point.Point.DistanceTo(point.Point.GetProject(line_2.GetLine())).FootToMm();
                                                                    double distanceTemp_8 = point.Point.DistanceTo(ptsMain1[y - 1]).FootToMm() - 1800;
                                                                    if (distanceTemp_7 < distanceTemp_8)
                                                                    {
                                                                        distanceTemp_6 = distanceTemp_7;
                                                                    }
                                                                    else
                                                                    {
                                                                        distanceTemp_6 = distanceTemp_8;
                                                                    }
                                                                    double distanceMove_2 = Math.Floor(distanceTemp_6 / 50);
                                                                    postProPointData.MoveData.Add(normalVec_2, distanceMove_2);
                                                                }
                                                                else
                                                                {
                                                                    // An interior point may move toward the previous
                                                                    // point until it is 1800 mm from it, or until it is
                                                                    // 3600 mm from the next. For example, 2400 mm back
                                                                    // and 3000 mm ahead give min(600, 600) = 600 mm, 12
                                                                    // steps.
                                                                    XYZ normalVec_1 = point.Point.GetVector(ptsMain1[y - 1]);
                                                                    double distanceTemp_3 = 0;
                                                                    double distanceTemp_4 = point.Point.DistanceTo(ptsMain1[y - 1]).FootToMm() - 1800;
                                                                    double distanceTemp_5 = 3600 - point.Point.DistanceTo(ptsMain1[y + 1]).FootToMm();
                                                                    if (distanceTemp_4 < distanceTemp_5)
                                                                    {
                                                                        distanceTemp_3 = distanceTemp_4;
                                                                    }
                                                                    else
                                                                    {
                                                                        distanceTemp_3 = distanceTemp_5;
                                                                    }
                                                                    double distanceMove_1 = Math.Floor(distanceTemp_3 / 50);
                                                                    postProPointData.MoveData.Add(normalVec_1, distanceMove_1);
                                                                    // Toward the next point, the same example gives
                                                                    // min(3600 - 2400, 3000 - 1800) = 1200 mm, 24 steps.
                                                                    XYZ normalVec_2 = point.Point.GetVector(ptsMain1[y + 1]);
                                                                    double distanceTemp_6 = 0;
                                                                    double distanceTemp_7 = 3600 - point.Point.DistanceTo(ptsMain1[y - 1]).FootToMm();
                                                                    double distanceTemp_8 = point.Point.DistanceTo(ptsMain1[y + 1]).FootToMm() - 1800;
                                                                    if (distanceTemp_7 < distanceTemp_8)
                                                                    {
                                                                        distanceTemp_6 = distanceTemp_7;
                                                                    }
                                                                    else
                                                                    {
                                                                        distanceTemp_6 = distanceTemp_8;
                                                                    }
                                                                    double distanceMove_2 = Math.Floor(distanceTemp_6 / 50);
                                                                    postProPointData.MoveData.Add(normalVec_2, distanceMove_2);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // The entry is added with all the moves computed
                                                    // above. The second pass walks them in the order
                                                    // MoveData enumerates them.
                                                    changePostProDatas.Add(postProPointData);
                                                }

                                            }
                                        }

                                    }
                                    // The second pass matches the shared-edge case: each candidate
                                    // is found in the child's bounds, its moves are walked from
                                    // ReferPoint, and it either gets its failing step as
                                    // changePoint or goes on to the spacing checks for deletion.
                                    if (changePostProDatas.Count != 0)
                                    {
                                        //修改
                                        for (int g = 0; g < changePostProDatas.Count; g++)
                                        {
                                            for (int j = 0; j < sonSprayRegionBlock.GroupBounds.Count; j++)
                                            {
                                                for (int k = 0; k < sonSprayRegionBlock.GroupBounds[j].PointDatas.Count; k++)
                                                {
                                                    // Unlike the shared-edge pass, this match skips
                                                    // point data whose Point is null.
                                                    if (sonSprayRegionBlock.GroupBounds[j].PointDatas[k].Point != null && sonSprayRegionBlock.GroupBounds[j].PointDatas[k].Point.IsEqual(changePostProDatas[g].ReferencePoint, 0.001))
                                                    {
                                                        XYZ movePoint = changePostProDatas[g].ReferencePoint;
                                                        bool flagCan = true;
                                                        //判定移动之后喷头不要穿墙区域
                                                        foreach (var change in changePostProDatas[g].MoveData)
                                                        {
                                                            XYZ changePoint = null;
                                                            // This is the same 50 mm walk: the first step whose
                                                            // segment to ReferPoint crosses a room curve, or
                                                            // reaches 1800 mm, ends all directions.
                                                            for (int m = 0; m < change.Value; m++)
                                                            {
                                                                changePoint = movePoint.GetExtendPoint(change.Key, 50.MmToFoot() * m);
                                                                Line line = Line.CreateBound(changePostProDatas[g].ReferPoint, changePoint);
                                                                foreach (var crv in roomCurves)
                                                                {
                                                                    if (line.GetLine().GetInterPoint(crv.GetLine(), false) != null)
                                                                    {
                                                                        flagCan = false;
                                                                        break;
                                                                    }
                                                                }
                                                                if (line.Length.FootToMm() >= 1800)
                                                                {
                                                                    flagCan = false;
                                                                }
                                                                if (!flagCan)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                            if (!flagCan)
                                                            {
                                                                // The failing step's position becomes changePoint,
                                                                // and the write pass below moves the point there.
                                                                changePostProDatas[g].changePoint = changePoint;
                                                                break;
                                                            }
                                                        }
                                                        if (flagCan)
                                                        {
                                                            //以下为删除点部分
                                                            Autodesk.Revit.DB.Curve crv_intersent = null;
                                                            //找到相交线段
                                                            foreach (var bound in sonSprayRegionBlock.GroupBounds)
                                                            {
                                                                // crv_intersent is found relative to m_grow_m, the
                                                                // child edge that was chosen by distance rather than
                                                                // by a shared overlap.
                                                                if (bound.Curve.GetLine().GetInterPoint(m_grow_m.Curve.GetLine(), false) == null && !bound.Curve.GetLine().IsEqual(m_grow_m.Curve.GetLine(), 0.01))
                                                                {
                                                                    crv_intersent = bound.Curve;
                                                                    break;
                                                                }
                                                            }
                                                            List<XYZ> ptsAll_n = new List<XYZ>();
                                                            foreach (var crv in sonSprayRegionBlock.GroupBounds[j].PointDatas)
                                                            {
                                                                if (crv.Point != null)
                                                                {
                                                                    ptsAll_n.Add(crv.Point);
                                                                }
                                                            }
                                                            Line line1 = null;
                                                            Line line2 = null;
                                                            bool findflag = true;
                                                            // The spacing rules match the shared-edge case: at
                                                            // most 1800 mm to the end lines of crv_intersent,
                                                            // and 1800 to 3600 mm to the lines through
                                                            // neighbouring points.
                                                            if (ptsAll_n.Count == 1)
                                                            {
                                                                line1 = Line.CreateBound(crv_intersent.GetEndPoint(0), crv_intersent.GetEndPoint(0).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                line2 = Line.CreateBound(crv_intersent.GetEndPoint(1), crv_intersent.GetEndPoint(1).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                Line line3 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line1));
                                                                Line line4 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line2));
                                                                if (line3.Length > 1800.MmToFoot() || line4.Length > 1800.MmToFoot())
                                                                {
                                                                    findflag = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Line referenLine = Line.CreateBound(movePoint.GetExtendPoint(sonSprayRegionBlock.GroupBounds[j].Curve.GetLine().Direction.GetNormal().Negate(), 1000),
                                                                    movePoint.GetExtendPoint(sonSprayRegionBlock.GroupBounds[j].Curve.GetLine().Direction.GetNormal(), 1000));
                                                                //排序ptsAll_n
                                                                ptsAll_n = ptsAll_n.OrderBy(x => x.DistanceTo(referenLine.GetEndPoint(0))).ToList();
                                                                for (int v = 0; v < ptsAll_n.Count; v++)
                                                                {
                                                                    if (ptsAll_n[v].IsEqual(movePoint, 0.001))
                                                                    {
                                                                        // The first point is checked against end 0 of
                                                                        // crv_intersent and the next point.
                                                                        if (v == 0)
                                                                        {
                                                                            line1 = Line.CreateBound(crv_intersent.GetEndPoint(0), crv_intersent.GetEndPoint(0).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                            line2 = Line.CreateBound(ptsAll_n[v + 1], ptsAll_n[v + 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                            Line line3 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line1));
                                                                            Line line4 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line2));
                                                                            if (line3.Length > 1800.MmToFoot() || line4.Length > 3600.MmToFoot() || line4.Length < 1800.MmToFoot())
                                                                            {
                                                                                findflag = false;
                                                                            }
                                                                        }
                                                                        else if (v == ptsAll_n.Count - 1)
                                                                        {
                                                                            // The last point is checked against the previous
                                                                            // point and end 1 of crv_intersent.
                                                                            line1 = Line.CreateBound(ptsAll_n[v - 1], ptsAll_n[v - 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                            line2 = Line.CreateBound(crv_intersent.GetEndPoint(1), crv_intersent.GetEndPoint(1).GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                            Line line3 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line1));
                                                                            Line line4 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line2));
                                                                            if (line3.Length > 3600.MmToFoot() || line4.Length > 1800.MmToFoot() || line3.Length < 1800.MmToFoot())
                                                                            {
                                                                                findflag = false;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // An interior point must sit between 1800 and 3600
                                                                            // mm from both neighbours' lines.
                                                                            line1 = Line.CreateBound(ptsAll_n[v - 1], ptsAll_n[v - 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                            line2 = Line.CreateBound(ptsAll_n[v + 1], ptsAll_n[v + 1].GetExtendPoint(crv_intersent.GetLine().Direction.GetNormal().GetVertical().FirstOrDefault()));
                                                                            Line line3 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line1));
                                                                            Line line4 = Line.CreateBound(changePostProDatas[g].ReferPoint, changePostProDatas[g].ReferPoint.GetProject(line2));
                                                                            if ((line3.Length > 3600.MmToFoot() || line4.Length > 3600.MmToFoot() || line3.Length < 1800.MmToFoot()) || line4.Length < 1800.MmToFoot())
                                                                            {
                                                                                findflag = false;
                                                                            }
                                                                        }
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            // A failed rule leaves the point in place, and the
                                                            // break ends this bound's scan.
                                                            if (!findflag)
                                                            {
                                                                break;
                                                            }
                                                            //需要排除
                                                            List<XYZ> removePoints = new List<XYZ>();
                                                            foreach (var point in sonSprayRegionBlock.GroupBounds[j].PointDatas[k].Points)
                                                            {
                                                                if (point.IsEqual(sonSprayRegionBlock.GroupBounds[j].PointDatas[k].Point, 0.001))
                                                                {
                                                                    continue;
                                                                }
                                                                removePoints.Add(point);
                                                            }
                                                            Line line7 = null;
                                                            bool FindSolve = true;
                                                            // This is the same deletion test as before: within
                                                            // 1800 mm of crv_intersent when the point has no
                                                            // related points, otherwise 1800 to 3600 mm from the
                                                            // nearest related one.
                                                            if (removePoints.Count == 0)
                                                            {
                                                                XYZ pt = changePostProDatas[g].ReferPoint.GetProject(crv_intersent.GetLine());
                                                                line7 = Line.CreateBound(changePostProDatas[g].ReferPoint.UniteZ(pt.Z), pt);
                                                                if (line7.Length > 1800.MmToFoot())
                                                                {
                                                                    FindSolve = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                removePoints = removePoints.OrderBy(x => x.DistanceTo(movePoint)).ToList();
                                                                line7 = Line.CreateBound(changePostProDatas[g].ReferPoint.UniteZ(removePoints.FirstOrDefault().Z), removePoints.FirstOrDefault());
                                                                //远离原始喷点
                                                                if (line7.Length > 3600.MmToFoot() || line7.Length < 1800.MmToFoot())
                                                                {
                                                                    FindSolve = false;
                                                                }
                                                            }
                                                            if (!FindSolve)
                                                            {
                                                                break;
                                                            }

                                                            // The point is marked for deletion, which is applied
                                                            // only in the write pass below.
                                                            changePostProDatas[g].DelePoint = true;

                                                        }
                                                        // Only the first matching point data in bound j is
                                                        // evaluated for this entry.
                                                        break;
                                                    }

                                                }
                                            }


                                        }

                                    }
                                    // This write pass mirrors the shared-edge one. A move replaces
                                    // ReferencePoint with changePoint, and a delete nulls it,
                                    // across the point data, the Points lists and the wall points
                                    // of every bound.
                                    if (changePostProDatas.Count != 0)
                                    {
                                        //修改
                                        foreach (var trans in changePostProDatas)
                                        {
                                            for (int k = 0; k < sonSprayRegionBlock.GroupBounds.Count; k++)
                                            {
                                                if (trans.changePoint != null)
                                                {
                                                    for (int g = 0; g < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; g++)
                                                    {
                                                        // A matched Point is replaced directly, and every
                                                        // bound is scanned, so copies of the coordinate in
                                                        // several bounds all move.
                                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point.IsEqual(trans.ReferencePoint, 0.001))
                                                        {
                                                            sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point = trans.changePoint;
                                                        }
                                                        for (int v = 0; v < sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points.Count; v++)
                                                        {
                                                            // Replacement by index keeps the list length, so v
                                                            // stays valid.
                                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v].IsEqual(trans.ReferencePoint, 0.001))
                                                            {
                                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v] = trans.changePoint;
                                                            }
                                                        }
                                                        // Wall reference points on the point data follow the
                                                        // moved coordinate.
                                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                        {
                                                            sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint = trans.changePoint;
                                                        }
                                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                        {
                                                            sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint = trans.changePoint;
                                                        }
                                                    }
                                                    // Bound-level wall points are updated after all of
                                                    // the bound's point data.
                                                    if (sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                    {
                                                        sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint = trans.changePoint;
                                                    }
                                                    if (sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                    {
                                                        sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint = trans.changePoint;
                                                    }
                                                }


                                                // A delete nulls the coordinate wherever it appears
                                                // and leaves the slots in place.
                                                if (trans.DelePoint)
                                                {
                                                    for (int g = 0; g < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; g++)
                                                    {
                                                        // These comparisons are null-guarded because earlier
                                                        // deletions may have left null slots.
                                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point.IsEqual(trans.ReferencePoint, 0.001))
                                                        {
                                                            sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Point = null;
                                                        }
                                                        for (int v = 0; v < sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points.Count; v++)
                                                        {
                                                            if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v] != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v].IsEqual(trans.ReferencePoint, 0.001))
                                                            {
                                                                sonSprayRegionBlock.GroupBounds[k].PointDatas[g].Points[v] = null;
                                                            }
                                                        }
                                                        // Point-data wall points equal to the removed
                                                        // coordinate are cleared.
                                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                        {
                                                            sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.LeftWallPoint = null;
                                                        }
                                                        if (sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint != null && sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                        {
                                                            sonSprayRegionBlock.GroupBounds[k].PointDatas[g].ProgramData.RightWallPoint = null;
                                                        }
                                                    }
                                                    // Bound-level wall points are cleared last, so no
                                                    // reference to the deleted point remains in this
                                                    // bound.
                                                    if (sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint != null && sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                    {
                                                        sonSprayRegionBlock.GroupBounds[k].ProgramData.LeftWallPoint = null;
                                                    }
                                                    if (sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint != null && sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint.IsEqual(trans.ReferencePoint, 0.001))
                                                    {
                                                        sonSprayRegionBlock.GroupBounds[k].ProgramData.RightWallPoint = null;
                                                    }
                                                }
                                            }
                                        }


                                    }
                                }
                            }
                        }
                    }
                }

            }
        }

    }
}
