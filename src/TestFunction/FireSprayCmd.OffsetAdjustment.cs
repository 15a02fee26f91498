/*
 * Post-processes spray-layout geometry in three steps. It filters candidate lines against corridor
 * rooms, moves the point shared by two wall-backed sides of a region block away from their corner,
 * and collects region blocks whose edges touch a given block. Adjustment1 and PostProRectangles
 * both walk the SprayRegionBlock tree through the keys of ChildrenRegionBlockPostProBound and
 * handle children before the block itself. Adjustment1 edits the point data held in GroupBounds in
 * place, so every stored copy of a moved point is rewritten together. Lengths are in Revit
 * internal feet, converted with MmToFoot/FootToMm wherever a millimetre threshold is applied.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.TemplateTopic;
using System;
using System.Collections.Generic;
using System.Linq;
using RevitCommon.TemplateTopic;
using ObnoRex.RevitCommon.Command;
using TestProject.RegionSplit;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {

        /// <summary>
        /// Keeps only lines that lie inside a corridor room and sit more than 200 mm from the
        /// nearest parallel room boundary facing them. The list passed by ref is emptied and
        /// refilled with the kept lines, so the caller's list object is reused.
        /// </summary>
        public void ProcessingLine(ref List<Line> lines)
        {
            List<Line> newLines = new List<Line>();//筛出来的线
            // Rooms come from the active view only and are filtered with IsCorridor; with no
            // corridor rooms every line is dropped.
            List<Room> rooms = JtFilter.GetElementsByClassAndCategory<SpatialElement>(Doc, BuiltInCategory.OST_Rooms, Doc.ActiveView.Id)
                .Where(x => (x as Room).IsCorridor()).Cast<Room>().ToList();

            foreach (var line in lines)
            {
                foreach (var room in rooms)
                {
                    // Both end points and the GetEvaluate point must pass IsPointInRoomZ, so a
                    // line that leaves the room at either end or in the middle is not measured
                    // against this room.
                    if ((!room.IsPointInRoomZ(line.GetEndPoint(0))) || (!room.IsPointInRoomZ(line.GetEndPoint(1))) || (!room.IsPointInRoomZ(line.GetEvaluate())))
                    {
                        continue;
                    }

                    // Boundary curves are merged first so that a wall side split into pieces is
                    // measured as one curve.
                    List<Curve> curves = room.GetCurve().MergeCollection();

                    // Sorting by the distance from each curve's GetEvaluate point to its
                    // projection on the line puts the nearest boundary first, so the first facing
                    // parallel curve found below is the closest one.
                    curves = curves.OrderBy(x => x.GetEvaluate().GetProject(line).DistanceTo(x.GetEvaluate())).ToList();

                    foreach (var curve in curves)
                    {
                        // Only boundaries whose normalized direction equals the line's direction
                        // are considered; all other curves are skipped.
                        if (curve.GetLine().Direction.GetNormal().IsVectorsEqual(line.Direction.GetNormal()))
                        {
                            // The boundary is shifted by its distance toward the line. If the
                            // shifted copy overlaps the line, this boundary really faces it,
                            // rather than being parallel somewhere further along.
                            double dis = curve.GetLine().GetDistance(line);
                            XYZ normal = curve.GetLine().ToLineVector(line);
                            Line dem = curve.GetLine().Move(normal, dis);
                            if (dem.GetOverlappingLine(line) != null)
                            {
                                if (dis > 200.MmToFoot())
                                {
                                    // Prevents a second copy when the same line passes the test in
                                    // another corridor room.
                                    if (!newLines.Contains(line))
                                    {
                                        newLines.Add(line);
                                    }
                                }
                                // The nearest facing boundary decides alone: farther parallel
                                // boundaries of this room are not checked, whether or not the line
                                // was kept.
                                break;
                            }

                        }
                    }
                }
            }

            // newLines is a separate list, so clearing lines before AddRange loses none of the
            // kept entries.
            lines.Clear();
            lines.AddRange(newLines);
        }

        /// <summary>
        /// 调整偏移-
        /// </summary>
        /// <param name="regionBlock"></param>
        public void Adjustment1(ref SprayRegionBlock regionBlock)
        {
            // Children are adjusted first, depth first, so every nested block is processed even
            // when this block returns early below.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var item in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    SprayRegionBlock sprayRegionBlock = item.Key;
                    Adjustment1(ref sprayRegionBlock);
                    // The recursive call may replace the child through ref, so the dictionary is
                    // rebuilt with the new key and the same value. The foreach keeps enumerating
                    // the dictionary instance it started on, so reassigning the property does not
                    // disturb the loop.
                    regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == item.Key ? sprayRegionBlock : x.Key, x => x.Value);


                }
            }


            // If any group bound has no point data, this block is left as it is (its children are
            // already done), since the corner search reads PointDatas of the matched bounds.
            foreach (var item in regionBlock.GroupBounds)
            {
                if (item.PointDatas == null)
                    return;
            }

            // Duplicate curves are dropped with IsContains so that each side appears only once
            // before the sides are paired.
            List<Curve> baseBound = new List<Curve>();

            foreach (var item in regionBlock.Curves)
            {
                if (!baseBound.IsContains(item))
                {
                    baseBound.Add(item);
                }
            }

            // After LineGroupSorting, neighbouring entries are treated as adjacent sides. Each
            // side is paired with the next one and the last with the first, so a four-sided block
            // yields four corners.
            baseBound.LineGroupSorting();

            for (var i = 0; i < baseBound.Count; i++)
            {
                SprayRecBoundInfo beginRec = new SprayRecBoundInfo();
                SprayRecBoundInfo endRec = new SprayRecBoundInfo();

                if (i == baseBound.Count - 1)
                {
                    for (var j = 0; j < regionBlock.GroupBounds.Count; j++)
                    {
                        // The group bound whose Curve matches within 0.01 is used. If several
                        // match, the last one wins; if none match, the new SprayRecBoundInfo
                        // created above is kept.
                        if (baseBound[i].IsEqual(regionBlock.GroupBounds[j].Curve, 0.01))
                        {
                            beginRec = regionBlock.GroupBounds[j];
                        }
                    }
                    for (var j = 0; j < regionBlock.GroupBounds.Count; j++)
                    {
                        if (baseBound[0].IsEqual(regionBlock.GroupBounds[j].Curve, 0.01))
                        {
                            endRec = regionBlock.GroupBounds[j];
                        }
                    }
                }
                else
                {
                    for (var j = 0; j < regionBlock.GroupBounds.Count; j++)
                    {
                        if (baseBound[i].IsEqual(regionBlock.GroupBounds[j].Curve, 0.01))
                        {
                            beginRec = regionBlock.GroupBounds[j];
                        }
                    }
                    for (var j = 0; j < regionBlock.GroupBounds.Count; j++)
                    {
                        if (baseBound[i + 1].IsEqual(regionBlock.GroupBounds[j].Curve, 0.01))
                        {
                            endRec = regionBlock.GroupBounds[j];
                        }
                    }
                }
                // Only corners where both sides are backed by an element are adjusted, and each Id
                // is then read as a Wall.
                if (beginRec.IsBoundElement && endRec.IsBoundElement)
                {
                    Wall beginWall = Doc.GetElement(new ElementId(beginRec.Id)) as Wall;
                    Wall endWall = Doc.GetElement(new ElementId(endRec.Id)) as Wall;

                    // The corner is skipped when either wall's location line direction differs
                    // from the direction of its bound.
                    if (!beginWall.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(beginRec.Curve.GetLine().Direction.GetNormal()) || !endWall.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(endRec.Curve.GetLine().Direction.GetNormal()))
                        continue;

                    // interPoint is the corner where the two bound lines meet. It is the reference
                    // point for every 1800 mm clearance check below.
                    XYZ interPoint = beginRec.Curve.GetLine().GetInterPoint(endRec.Curve.GetLine());
                    XYZ movePoint = null;



                    // movePoint is a point present in the point data of both sides. The break only
                    // leaves the inner loop, so the last shared point in beginRec order is taken;
                    // if no point is shared, the corner is skipped.
                    foreach (SprayPointProgramData item in beginRec.PointDatas)
                    {
                        foreach (SprayPointProgramData item1 in endRec.PointDatas)
                        {
                            if (item.Point.IsEqual(item1.Point,0.001))
                            {
                                movePoint = item.Point;
                                break;
                            }
                        }
                    }

                    if (movePoint == null)
                        continue;

                    List<XYZ> beginPoints = new List<XYZ>();
                    List<XYZ> endPoints = new List<XYZ>();

                    double beginDis = 0;
                    // beginDis ends up as the LeftWallDistance of the last entry in PointDatas,
                    // including the entry at movePoint.
                    foreach (SprayPointProgramData item in beginRec.PointDatas)
                    {
                        beginDis = item.ProgramData.LeftWallDistance;

                        if (item.Point.IsEqual(movePoint, 0.001))
                        {
                            continue;
                        }
                        else
                            beginPoints.Add(item.Point);
                    }

                    // Sorted so that First() is movePoint's nearest neighbour on the begin side.
                    beginPoints = beginPoints.OrderBy(x => x.DistanceTo(movePoint)).ToList();

                    double beginWDis = 0;
                    double beginMaxNum = 0;
                    // With at least two other points, the allowance is the number of whole 100 mm
                    // steps before the gap to the nearest neighbour reaches 3600 mm. For example,
                    // a 3000 mm gap gives Floor(600/100) = 6 steps.
                    if (beginPoints.Count > 1)
                    {
                        // The gap is converted to mm without rounding, matching the end side.
                        beginWDis = movePoint.DistanceTo(beginPoints.First()).FootToMm();
                        beginMaxNum = Math.Floor((3600 - beginWDis) / 100);
                    }
                    else
                    {
                        // With one other point or none, the allowance comes from the wall distance
                        // instead. A LeftWallDistance of 620 mm gives beginWDis 1180 and
                        // Floor((1800 - 1180)/100) = 6 steps.
                        beginWDis = Math.Round(1800 - beginDis.FootToMm());
                        beginMaxNum = Math.Floor((1800 - beginWDis) / 100);
                    }


                    // beginV points from movePoint toward its projection on the end side's line,
                    // and endV toward the begin side's line. Stepping along either one moves the
                    // point toward the opposite wall.
                    XYZ beginV = movePoint.GetVector(movePoint.GetProject(endRec.Curve.GetLine()));
                    XYZ endV = movePoint.GetVector(movePoint.GetProject(beginRec.Curve.GetLine()));

                    double endDis = 0;
                    foreach (SprayPointProgramData item in endRec.PointDatas)
                    {
                        endDis = item.ProgramData.LeftWallDistance;

                        if (item.Point.IsEqual(movePoint, 0.001))
                        {
                            continue;
                        }
                        else
                            endPoints.Add(item.Point);
                    }

                    endPoints = endPoints.OrderBy(x => x.DistanceTo(movePoint)).ToList();
                    double endWDis = 0;
                    double endMaxNum = 0;

                    if (endPoints.Count > 1)
                    {
                        endWDis = movePoint.DistanceTo(endPoints.First()).FootToMm();
                        endMaxNum = Math.Floor((3600 - endWDis) / 100);
                    }
                    else
                    {
                        // Same allowance rule as the begin side, without the Math.Round.
                        endWDis = 1800 - endDis.FootToMm();
                        endMaxNum = Math.Floor((1800 - endWDis) / 100);
                    }


                    // Only corners whose point lies more than 1800 mm horizontally from interPoint
                    // are moved. UniteZ puts both points at the same height, so elevation does not
                    // affect the distance.
                    if (movePoint.UniteZ(interPoint.Z).DistanceTo(interPoint) > 1800.MmToFoot())
                    {
                        bool boolean = true;

                        XYZ lastPoint = null;
                        // The side with fewer allowed steps is walked first, and ties walk the end
                        // side first. Example: with beginMaxNum 3 and endMaxNum 6, the point moves
                        // up to 300 mm along beginV, then up to 600 mm along endV from there.
                        if (beginMaxNum < endMaxNum)
                        {
                            for (int n = 1; n <= beginMaxNum; n++)
                            {
                                lastPoint = movePoint.GetExtendPoint(beginV, 100.MmToFoot() * n);
                                // Moving closer than 1800 mm to the corner aborts. lastPoint still
                                // keeps the rejected position, but it is not applied below.
                                if (lastPoint.UniteZ(interPoint.Z).DistanceTo(interPoint) < 1800.MmToFoot())
                                {
                                    boolean = false;
                                    break;
                                }
                                // Stepping stops early once the point is within 300 mm of the wall
                                // it is moving toward, keeping the position reached at that step.
                                if (lastPoint.GetProject(endRec.Curve.GetLine()).UniteZ(lastPoint.Z).DistanceTo(lastPoint).FootToMm() <= 300)
                                    break;
                            }
                        }
                        else
                        {
                            for (int n = 1; n <= endMaxNum; n++)
                            {
                                lastPoint = movePoint.GetExtendPoint(endV, 100.MmToFoot() * n);
                                if (lastPoint.UniteZ(interPoint.Z).DistanceTo(interPoint) < 1800.MmToFoot())
                                {
                                    boolean = false;
                                    break;
                                }
                                if (lastPoint.GetProject(beginRec.Curve.GetLine()).UniteZ(lastPoint.Z).DistanceTo(lastPoint).FootToMm() <= 300)
                                    break;
                            }
                        }


                        // The second pass steps along the other wall from the first pass's result,
                        // so lastPoint ends up combining the shifts of both passes.
                        if (boolean)
                        {
                            // If the first pass allowed no steps, lastPoint is still null and the
                            // second pass starts from movePoint itself.
                            XYZ passPoint = lastPoint ?? movePoint;
                            if (beginMaxNum < endMaxNum)
                            {
                                for (int n = 1; n <= endMaxNum; n++)
                                {
                                    lastPoint = passPoint.GetExtendPoint(endV, 100.MmToFoot() * n);
                                    if (lastPoint.UniteZ(interPoint.Z).DistanceTo(interPoint) < 1800.MmToFoot())
                                    {
                                        boolean = false;
                                        break;
                                    }
                                    if (lastPoint.GetProject(beginRec.Curve.GetLine()).UniteZ(lastPoint.Z).DistanceTo(lastPoint).FootToMm() <= 300)
                                        break;
                                }
                            }
                            else
                            {
                                for (int n = 1; n <= beginMaxNum; n++)
                                {
                                    lastPoint = passPoint.GetExtendPoint(beginV, 100.MmToFoot() * n);
                                    if (lastPoint.UniteZ(interPoint.Z).DistanceTo(interPoint) < 1800.MmToFoot())
                                    {
                                        boolean = false;
                                        break;
                                    }
                                    if (lastPoint.GetProject(endRec.Curve.GetLine()).UniteZ(lastPoint.Z).DistanceTo(lastPoint).FootToMm() <= 300)
                                        break;
                                }
                            }
                        }


                        // lastPoint is null only when neither pass took a step; in that case, or
                        // after an abort, no data is changed.
                        if (lastPoint != null && boolean)
                        {
                            // Every stored copy of movePoint in this block's group bounds is
                            // rewritten: the bound-level wall points, each point's Point, its
                            // Points list and its own wall points. Matching is by coordinates
                            // within 0.001, so equal copies held in separate objects are all
                            // updated.
                            for (var j = 0; j < regionBlock.GroupBounds.Count; j++)
                            {
                                if (regionBlock.GroupBounds[j].ProgramData.LeftWallPoint.IsEqual(movePoint, 0.001))
                                {
                                    regionBlock.GroupBounds[j].ProgramData.LeftWallPoint = lastPoint;
                                }
                                if (regionBlock.GroupBounds[j].ProgramData.RightWallPoint.IsEqual(movePoint, 0.001))
                                {
                                    regionBlock.GroupBounds[j].ProgramData.RightWallPoint = lastPoint;
                                }
                                for (int k = 0; k < regionBlock.GroupBounds[j].PointDatas.Count; k++)
                                {
                                    if (regionBlock.GroupBounds[j].PointDatas[k].Point.IsEqual(movePoint, 0.001))
                                    {
                                        regionBlock.GroupBounds[j].PointDatas[k].Point = lastPoint;
                                    }
                                    for (int z = 0; z < regionBlock.GroupBounds[j].PointDatas[k].Points.Count; z++)
                                    {
                                        if (regionBlock.GroupBounds[j].PointDatas[k].Points[z].IsEqual(movePoint, 0.001))
                                        {
                                            regionBlock.GroupBounds[j].PointDatas[k].Points[z] = lastPoint;
                                        }
                                    }
                                    if (regionBlock.GroupBounds[j].PointDatas[k].ProgramData.LeftWallPoint.IsEqual(movePoint, 0.001))
                                    {
                                        regionBlock.GroupBounds[j].PointDatas[k].ProgramData.LeftWallPoint = lastPoint;
                                    }
                                    if (regionBlock.GroupBounds[j].PointDatas[k].ProgramData.RightWallPoint.IsEqual(movePoint, 0.001))
                                    {
                                        regionBlock.GroupBounds[j].PointDatas[k].ProgramData.RightWallPoint = lastPoint;
                                    }
                                }
                            }
                        }
                    }

                }

            }
        }
        /// <summary>
        /// 对偏移的矩形 进行后处理
        /// </summary>
        /// <param name="regionBlock"></param>
        /// <param name="sonRegionBlock"></param>
        /// <param name="postRegionBlocks"></param>
        public void PostProRectangles(SprayRegionBlock regionBlock, SprayRegionBlock sonRegionBlock, ref List<SprayRegionBlock> postRegionBlocks)
        {
            // Children are visited first with the same sonRegionBlock, so matching descendants are
            // added to postRegionBlocks before their ancestor.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                foreach (var item in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    PostProRectangles(item.Key, sonRegionBlock, ref postRegionBlocks);

                }
            }
            // A block whose area equals sonRegionBlock's area to five decimals is treated as that
            // block and is not added; its children were already visited.
            if (Math.Round(regionBlock.Area, 5) == Math.Round(sonRegionBlock.Area, 5))
                return;

            foreach (var item in regionBlock.Curves)
            {
                bool boolean = true;
                foreach (var item1 in sonRegionBlock.Curves)
                {
                    // A block qualifies when any of its edges is collinear within a small
                    // tolerance with some edge of sonRegionBlock and also overlaps it. Edges on
                    // the same line that do not overlap do not count.
                    if (item.GetLine().IsCollinear(item1.GetLine(), 0.0022965879265091863) && item.GetLine().GetOverlappingLine(item1.GetLine()) != null)
                    {
                        postRegionBlocks.Add(regionBlock);
                        boolean = false;
                        break;
                    }
                }
                // Leaving the outer loop after the first hit adds a block at most once per visit,
                // however many of its edges touch.
                if (!boolean)

                    break;
            }
        }


    }
}
