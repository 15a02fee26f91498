/*
 * Pushes spray heads in a rectangular sub-block away from heads in neighbouring blocks that sit
 * closer than 1800 mm across the border, or deletes such heads. Child blocks are audited first, by
 * recursion. PostProRectangles then supplies the neighbours. For an independent neighbour, the
 * shared edge is the first collinear, overlapping edge pair. For any other neighbour, the closest
 * non-intersecting edge pair is used, taken from its re-split children whose area differs from
 * this block's. For each close head, a PostProPointData records candidate directions with counts
 * of 50 mm steps. The head then slides until the gap to the neighbour head reaches 1800 mm or
 * crosses a room curve; if no slide is found, the head is deleted when the row spacing still works
 * with the neighbour head in its place. Results are written into every copy of the point inside
 * sonSprayRegionBlock.GroupBounds, using the class's roomCurves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Structure;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    /// <summary>
    /// 自动布置喷淋
    /// </summary>
    public partial class FireSprinklerLayoutCmd : RevitCommon.Command.YjBaseCommand
    {


        /// <summary>
        /// Edits sonSprayRegionBlock's GroupBounds in place; sprayRegionBlock is only passed on to
        /// PostProRectangles and to the recursive calls. The ref parameter lets a recursive call
        /// hand back a block, which the caller swaps into its child dictionary. The method returns
        /// early when the chosen reference edge of the son block carries no heads, and any
        /// neighbours later in the list are then left unaudited.
        /// </summary>
        public void AdjacentRectangularAudit(SprayRegionBlock sprayRegionBlock,ref SprayRegionBlock sonSprayRegionBlock)
        { 
            // Receives from PostProRectangles the blocks that are audited as neighbours of
            // sonSprayRegionBlock.
            List<SprayRegionBlock> list = new List<SprayRegionBlock>(); ;

            #region  第一层后优化
            // Children are handled before this level, so each nested block is already adjusted
            // when this block's own neighbours are examined; an empty dictionary goes straight to
            // this level.
            if (sonSprayRegionBlock.ChildrenRegionBlockPostProBound.Count != 0) {
                // The foreach keeps its enumerator on the dictionary it started with, so pointing
                // ChildrenRegionBlockPostProBound at a rebuilt dictionary inside the loop does not
                // disturb the iteration.
                foreach (KeyValuePair<SprayRegionBlock, Curve> keyValueItem in sonSprayRegionBlock.ChildrenRegionBlockPostProBound)
                {
                    // The key is copied into a local because a property of the loop variable
                    // cannot be passed by ref.
                    SprayRegionBlock sprayRegion = keyValueItem.Key;
                    // The same parent block is passed down; only the child slot changes from level
                    // to level.
                    this.AdjacentRectangularAudit(sprayRegionBlock, ref sprayRegion);

                    // Rebuilds the whole dictionary so that the entry whose key equals the
                    // original key now holds what the recursive call left in sprayRegion, with its
                    // Curve value kept. ToDictionary throws if two keys end up equal. A block with
                    // n children is rebuilt n times.
                    sonSprayRegionBlock.ChildrenRegionBlockPostProBound = sonSprayRegionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x =>
                    {
                        // Only the entry being processed is replaced; all other keys map to
                        // themselves.
                        if (x.Key == keyValueItem.Key)
                        {
                            return sprayRegion;


                        }
                        return x.Key;
                    }

                    , x => x.Value);

                }
              
            }
            #endregion

            // Collects into list, by ref, the blocks found for this parent and son; each one is
            // then checked against the son block.
            this.PostProRectangles(sprayRegionBlock, sonSprayRegionBlock, ref list);

            #region 先把邻近同尺寸情况下的清除掉

            // An index loop over the neighbours; the Place of each neighbour selects one of the
            // two branches below.
            for (int j = 0; j < list.Count; j++)
            {
                // Independent neighbours are compared edge to edge directly. Any other neighbour
                // is split again by PostProRectangles in the else branch.
                if (list[j].Place == PlaceTypes.independent)
                {
                    // A neighbour is skipped when its first bound has no head data. FirstOrDefault
                    // yields null on an empty GroupBounds, and reading PointDatas would then
                    // throw, so each neighbour is expected to have at least one bound.
                    if (list[j].GroupBounds.FirstOrDefault().PointDatas!=null
                         && list[j].GroupBounds.FirstOrDefault().PointDatas.Count != 0)
                    { 

                    // sourceGroupBound will hold the neighbour's edge and referencePointInfo the
                    // son's edge of the first matching pair; both stay null if no pair matches.
                    SprayRecBoundInfo sourceGroupBound = null;
                    SprayRecBoundInfo referencePointInfo = null;
                    // inline stays true until a shared edge is found and turns false once one is;
                    // read it as "no shared edge yet".
                    bool inline = true;
                    foreach (SprayRecBoundInfo sprayRecBoundInfo in sonSprayRegionBlock.GroupBounds)
                    {
                        foreach (SprayRecBoundInfo subGroupBound in list[j].GroupBounds)
                        {
                            // Both curves are flattened to Z = 0 so edges at different heights
                            // still compare in plan; the fixed tolerance lets nearly collinear
                            // edges count as collinear.
                            if (RevitCommon.ExpansionModule.JtLine.IsCollinear(RevitCommon.ExpansionModule.JtCurve.GetLine(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(sprayRecBoundInfo.Curve, 0)), RevitCommon.ExpansionModule.JtCurve.GetLine(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(subGroupBound.Curve, 0)), 0.0022965879265091863))
                            {
                                // Collinearity alone would also accept two edges on the same
                                // infinite line that lie apart; a non-null overlap requires them
                                // to share a stretch.
                                if (RevitCommon.ExpansionModule.JtCurve.GetOverlappingCurve(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(RevitCommon.ExpansionModule.JtCurve.GetLine(sprayRecBoundInfo.Curve), 0), RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(RevitCommon.ExpansionModule.JtCurve.GetLine(subGroupBound.Curve), 0)) != null)
                                {
                                    // Records the matched pair and leaves the inner loop; the
                                    // first overlapping pair found wins even if later edges also
                                    // overlap.
                                    inline = false;
                                    sourceGroupBound = subGroupBound;
                                    referencePointInfo = sprayRecBoundInfo;
                                    break;
                                }

                            }
                        }

                        // Propagates the inner break so the outer loop over son edges stops too.
                        if (!inline)
                        {
                            break;
                        }
                    }

                    // When no shared edge exists, this neighbour leaves the son block unchanged.
                    if (!inline)
                    { 
                        // line is the common stretch of the two edges. Son heads are considered
                        // only where they face this stretch.
                        Line line = RevitCommon.ExpansionModule.JtLine.GetOverlappingLine(RevitCommon.ExpansionModule.JtCurve.GetLine(sourceGroupBound.Curve), RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve));

                        // pointDatas will hold the son-edge heads whose perpendicular foot falls
                        // on the shared stretch.
                        List<SprayPointProgramData> pointDatas = new List<SprayPointProgramData>();

                        // return, not continue: if the son's shared edge has no heads, the whole
                        // audit ends here and later neighbours in list are skipped.
                        if (referencePointInfo.PointDatas == null || referencePointInfo.PointDatas.Count == 0)
                        {
                            return;
                        }

                        // Example: on a 6000 mm son edge that shares only its middle 2000 mm, a
                        // head facing an unshared end projects outside line and is skipped. Heads
                        // already set to null are passed over.
                        foreach (SprayPointProgramData data in referencePointInfo.PointDatas)
                        {
                            if (data.Point != null)
                            {
                                // GetProject drops the head onto line, and IsInLine then checks
                                // that the foot lies within the bounded stretch.
                                if (RevitCommon.ExpansionModule.JtXYZ.IsInLine(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, line), line, false))
                                {
                                    pointDatas.Add(data);
                                }
                            }
                        }

                        //判断该区域的该线附近是不是有喷头可用于平移
                        //如果有。
                        List<PostProPointData> PostProPointDatas = new List<PostProPointData>();


                        // For each selected head, the neighbour edge's heads are searched for the
                        // nearest one that is not behind a room curve.
                        if (pointDatas.Count != 0)
                        {
                            foreach (SprayPointProgramData data in pointDatas)
                            {

                                // Gathers everything for one son head: ReferencePoint is the head,
                                // ReferPoint is the nearest neighbour head, and MoveData maps a
                                // direction to its number of 50 mm steps. changePoint or DelePoint
                                // are filled in later.
                                PostProPointData PPP = new PostProPointData();
                                PPP.ReferencePoint = data.Point;
                                PPP.DelePoint = false;
                                // Keyed by plan distance to a neighbour head; a second head at
                                // exactly the same distance is dropped.
                                Dictionary<double, XYZ> movePoints = new Dictionary<double, XYZ>();
                                foreach (SprayPointProgramData powantData in sourceGroupBound.PointDatas)
                                {
                                    // Neighbour heads already deleted (null) cannot act as a
                                    // reference.
                                    if (powantData.Point == null)
                                    {
                                        continue;
                                    }

                                    // The neighbour head is moved to the son head's Z, so line2's
                                    // length is the gap in plan.
                                    Line line2 = Line.CreateBound(data.Point, RevitCommon.ExpansionModule.JtXYZ.UniteZ(powantData.Point, data.Point.Z));

                                    bool cross = true;
                                    // If line2 crosses any room curve, a room boundary lies
                                    // between the two heads and this pair is not counted.
                                    foreach (Curve item in roomCurves)
                                    {
                                        if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(item), line2, false) != null)
                                        {
                                            cross = false;
                                            break;
                                        }
                                    }
                                    // break, not continue: the scan stops at the first blocked
                                    // neighbour head. Heads already collected stay, but heads
                                    // later in sourceGroupBound.PointDatas are never tried.
                                    if (!cross)
                                    {
                                        break;
                                    }

                                    // Keyed by distance. Of two heads at exactly the same
                                    // distance, only the first is kept.
                                    if (!movePoints.ContainsKey(line2.Length))
                                    {
                                        movePoints.Add(line2.Length, powantData.Point);
                                    }

                                }

                                // With no visible neighbour head, no PostProPointData is made for
                                // this son head.
                                if (movePoints.Count != 0)
                                {
                                    // Sorted ascending so FirstOrDefault is the nearest neighbour
                                    // head.
                                    movePoints = movePoints.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

                                    // Only a neighbour head closer than 1800 mm triggers work:
                                    // 1500 mm qualifies, 1800 mm exactly does not.
                                    if (movePoints.FirstOrDefault().Key < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                    {
                                        PPP.ReferPoint = movePoints.FirstOrDefault().Value;

                                        // referenceLine runs from the head to its foot on the
                                        // son's shared edge, at the head's Z. Its direction points
                                        // from the head toward the edge, and its length is the
                                        // head-to-edge distance.
                                        Line referenceLine = Line.CreateBound(data.Point, RevitCommon.ExpansionModule.JtXYZ.UniteZ(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve)), data.Point.Z));
                                        XYZ referenceFirection = RevitCommon.ExpansionModule.JtXYZ.GetNormal(referenceLine.Direction);
                                        // Steps toward the edge that keep 100 mm of clearance.
                                        // Example: a head 1150 mm from the edge gives floor((1150
                                        // - 100) / 50) = 21. Trials use m = 0 to 20, so the
                                        // farthest position is 1000 mm in, 150 mm from the edge.
                                        double value = Math.Floor((RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(referenceLine.Length) - 100) / 50);

                                        // The first MoveData entry is the move toward the shared
                                        // edge, which is the neighbour's side.
                                        PPP.MoveData.Add(referenceFirection, value);

                                        // Collects the head's related points other than the chosen
                                        // neighbour head; these limit how far the head may go the
                                        // other way.
                                        List<XYZ> PointDatas = new List<XYZ>();
                                        foreach (XYZ item in data.Points)
                                        {
                                            if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(item, movePoints.FirstOrDefault().Value))
                                            {
                                                continue;
                                            }
                                            PointDatas.Add(item);
                                        }

                                        // With no other related point, the step count away from
                                        // the edge is built from LeftWallDistance, taken twice,
                                        // less the head-to-edge distance. These are in feet, since
                                        // they are summed before FootToMm. Example: 1000 mm and
                                        // 1150 mm give floor((2000 - 1150 - 100) / 50) = 15.
                                        if (PointDatas.Count == 0)
                                        {
                                            // NP is the reverse of the head-to-edge direction,
                                            // that is, away from the shared edge.
                                            XYZ NP = RevitCommon.ExpansionModule.JtXYZ.GetNormal(referenceLine.Direction).Negate();
                                            double NPV = Math.Floor((RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(referencePointInfo.ProgramData.LeftWallDistance + referencePointInfo.ProgramData.LeftWallDistance - referenceLine.Length) - 100) / 50);

                                            PPP.MoveData.Add(NP, NPV);
                                        }
                                        else
                                        {
                                            // The remaining points are sorted by distance to the
                                            // neighbour head, so First() is the closest of them.
                                            PointDatas = PointDatas.OrderBy(x => x.DistanceTo(movePoints.FirstOrDefault().Value)).ToList();
                                            XYZ NP = RevitCommon.ExpansionModule.JtXYZ.GetNormal(referenceLine.Direction).Negate();
                                            // Example: a closest remaining point 2500 mm from the
                                            // neighbour head gives floor((2500 - 1800) / 50) = 14.
                                            // Below 1800 mm the count is negative, and the step
                                            // loop for that direction never runs.
                                            double NPV = Math.Floor((RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(PointDatas.First().DistanceTo(movePoints.FirstOrDefault().Value)) - 1800) / 50);

                                            PPP.MoveData.Add(NP, NPV);
                                        }

                                        // A PostProPointData is kept only for heads with a
                                        // qualifying neighbour within 1800 mm.
                                        PostProPointDatas.Add(PPP);
                                    }
                                }
                            }
                        }

                        // Second phase: each candidate is tried as a move first, and then as a
                        // deletion.
                        if (PostProPointDatas.Count != 0)
                        {
                            // For each candidate, its head is looked up in every bound of the son
                            // block, because a head can sit in more than one bound.
                            for (int v = 0; v < PostProPointDatas.Count; v++)
                            {
                                for (int k = 0; k < sonSprayRegionBlock.GroupBounds.Count; k++)
                                {
                                    for (int i = 0; i < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; i++)
                                    {
                                        // Matching uses IsEqual rather than reference equality, so
                                        // copies of the position stored in different bounds also
                                        // match.
                                        if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[k].PointDatas[i].Point, PostProPointDatas[v].ReferencePoint))
                                        {
                                            // All trial positions are measured from this original
                                            // position; they do not add up across directions.
                                            XYZ movePoint = PostProPointDatas[v].ReferencePoint;

                                            bool active = true;
                                            // Directions are tried in the order MoveData
                                            // enumerates them. The first direction in which a
                                            // trial fails ends the search, and that trial becomes
                                            // the new position.
                                            foreach (KeyValuePair<XYZ, double> item in PostProPointDatas[v].MoveData)
                                            {
                                                XYZ endPoint = null;
                                                // m starts at 0, so the first trial is the head's
                                                // current spot. A count of zero or below runs no
                                                // trial, and the direction passes with endPoint
                                                // still null.
                                                for (int m = 0; m < item.Value; m++)
                                                {
                                                    // Trial m lies m × 50 mm along the direction; for
                                                    // example, m = 12 is 600 mm from the original spot.
                                                    endPoint = RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(movePoint, item.Key, RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(50) * m);
                                                    // Measured from the neighbour head to the trial
                                                    // point in 3D, without flattening.
                                                    Line line2 = Line.CreateBound(PostProPointDatas[v].ReferPoint, endPoint);
                                                    // A trial whose link to the neighbour head crosses a
                                                    // room curve stops this direction.
                                                    foreach (Curve item3 in roomCurves)
                                                    {
                                                        if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(line2), RevitCommon.ExpansionModule.JtCurve.GetLine(item3), false) != null)
                                                        {
                                                            active = false;
                                                            break;
                                                        }
                                                    }


                                                    // Reaching 1800 mm also stops it. Example: a
                                                    // neighbour 1200 mm straight across the edge, moving
                                                    // away, gives 1200 + 50m ≥ 1800 at m = 12, so the
                                                    // head lands 600 mm back, provided the count is at
                                                    // least 13. Moving toward the edge shortens the gap,
                                                    // so only a room curve can stop that direction.
                                                    if (RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(line2.Length) >= 1800)
                                                    {
                                                        active = false;
                                                    }

                                                    if (!active)
                                                    {
                                                        break;
                                                    }

                                                }

                                                // changePoint is the trial where the test failed,
                                                // either the first point at least 1800 mm away or
                                                // the first point whose link crosses a room curve.
                                                if (!active)
                                                {
                                                    PostProPointDatas[v].changePoint = endPoint;


                                                    break;
                                                }
                                            }
                                            // Still active means no direction produced a position,
                                            // so the code checks instead whether the head can be
                                            // removed and the neighbour head left to stand in for
                                            // it.
                                            if (active)
                                            {

                                                // referoneLine is the first son edge that
                                                // GetInterPoint finds no crossing with and that is
                                                // not the reference edge itself. Sides adjoining the
                                                // reference edge share an endpoint with it, so this
                                                // picks a side that does not touch it.
                                                Curve referoneLine = null;

                                                foreach (SprayRecBoundInfo item1 in sonSprayRegionBlock.GroupBounds)
                                                {
                                                    if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(item1.Curve), RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve), false) == null)
                                                    {
                                                        if (!RevitCommon.ExpansionModule.JtCurve.IsEqual(RevitCommon.ExpansionModule.JtCurve.GetLine(item1.Curve), RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve)))
                                                        {
                                                            referoneLine = item1.Curve;

                                                            break;
                                                        }
                                                    }

                                                }

                                                // The non-null heads of the bound where the match
                                                // was found; these form the row the spacing checks
                                                // run against.
                                                List<XYZ> pointDatas2 = new List<XYZ>();

                                                foreach (SprayPointProgramData item in sonSprayRegionBlock.GroupBounds[k].PointDatas)
                                                {
                                                    if (item.Point != null)
                                                    {
                                                        pointDatas2.Add(item.Point);
                                                    }
                                                }

                                                Line startLine = null;
                                                Line endLine = null;
                                                Line startDistance = null;
                                                Line endDistance = null;
                                                // With one head, perpendicular stubs 1 foot long are
                                                // set at both ends of referoneLine. Projecting the
                                                // neighbour head onto a stub measures its offset
                                                // along referoneLine from that end. Both offsets
                                                // must be at most 1800 mm.
                                                if (pointDatas2.Count == 1)
                                                {
                                                    startLine = Line.CreateBound(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                    endLine = Line.CreateBound(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                    startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                    endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                    if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                    {
                                                        active = false;
                                                    }

                                                }
                                                else
                                                {
                                                    Line referenceqLine = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(movePoint, RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(sonSprayRegionBlock.GroupBounds[k].Curve).Direction).Negate(), 1000), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(movePoint, RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(sonSprayRegionBlock.GroupBounds[k].Curve).Direction), 1000));
                                                    pointDatas2 = pointDatas2.OrderBy(x => x.DistanceTo(referenceqLine.GetEndPoint(0))).ToList();
                                                    // An empty row skips to the next point of this
                                                    // bound.
                                                    if (pointDatas2.Count == 0)
                                                    {
                                                        continue;
                                                    }
                                                    // Finds the head's rank in the row, which decides
                                                    // which neighbours bound the spacing test.
                                                    for (int rf = 0; rf < pointDatas2.Count; rf++)
                                                    {


                                                        if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(pointDatas2[rf], movePoint))
                                                        {
                                                            // First in the row: the neighbour head must be
                                                            // within 1800 mm of referoneLine's start and between
                                                            // 1800 and 3600 mm from the next head, measured
                                                            // along the edge. Example: 1200 and 2400 pass, but
                                                            // 1200 and 1500 fail.
                                                            if (rf == 0)
                                                            {
                                                                startLine = Line.CreateBound(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                endLine = Line.CreateBound(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || endDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                {
                                                                    active = false;
                                                                }

                                                            }
                                                            else if (rf == pointDatas2.Count - 1)
                                                            {

                                                                startLine = Line.CreateBound(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                endLine = Line.CreateBound(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || startDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                {
                                                                    active = false;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                startLine = Line.CreateBound(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                endLine = Line.CreateBound(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || startDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || endDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                {
                                                                    active = false;
                                                                }
                                                            }
                                                            // The rank is found once, so the loop stops.
                                                            break;
                                                        }
                                                    }



                                                }

                                                // A failed spacing test leaves the head unchanged
                                                // and leaves the point loop of this bound.
                                                if (!active)
                                                {
                                                    break;
                                                }

                                                // The head's related points, excluding itself, used
                                                // for the gap across the row.
                                                List<XYZ> points = new List<XYZ>();
                                                foreach (XYZ item in sonSprayRegionBlock.GroupBounds[k].PointDatas[i].Points)
                                                {
                                                    if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(item, sonSprayRegionBlock.GroupBounds[k].PointDatas[i].Point))
                                                    {
                                                        continue;
                                                    }
                                                    points.Add(item);
                                                }

                                                Line headGapLine = null;

                                                // With no related point, the neighbour head's
                                                // perpendicular gap to referoneLine must be at most
                                                // 1800 mm.
                                                if (points.Count == 0)
                                                {
                                                    XYZ projectedPoint = RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine));
                                                    headGapLine = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.UniteZ(PostProPointDatas[v].ReferPoint, projectedPoint.Z), projectedPoint);

                                                    if (headGapLine.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                    {
                                                        active = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise the related point nearest the head must
                                                    // lie 1800 to 3600 mm from the neighbour head,
                                                    // compared at the same Z.
                                                    points = points.OrderBy(x => x.DistanceTo(movePoint)).ToList();
                                                    headGapLine = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.UniteZ(PostProPointDatas[v].ReferPoint, points.FirstOrDefault().Z), points.FirstOrDefault());
                                                    if (headGapLine.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || headGapLine.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                    {
                                                        active = false;
                                                    }
                                                }

                                                if (!active)
                                                {
                                                    break;
                                                }

                                                // Passing every check marks the head for deletion;
                                                // no position change is recorded.
                                                PostProPointDatas[v].DelePoint = true;//两个点都来了。

                                            }
                                            // Leaves the point loop after the first match, whether
                                            // the head was moved, marked or rejected. The bound
                                            // loop goes on, so a copy in another bound is
                                            // evaluated again and can overwrite changePoint or
                                            // also set DelePoint.
                                            break;

                                        }
                                    }
                                }
                            }
                        }

                        // Third phase: the decisions are written into sonSprayRegionBlock.
                        if (PostProPointDatas.Count != 0)
                        {

                            // Each candidate is applied to every bound, because the same position
                            // can be stored in several bounds and lists.
                            foreach (PostProPointData item in PostProPointDatas)
                            {
                                for (int kkk = 0; kkk < sonSprayRegionBlock.GroupBounds.Count; kkk++)
                                {
                                    // A move replaces every copy that IsEqual matches to
                                    // ReferencePoint. This covers the head's Point, its Points
                                    // list, and the wall points of each head and of the bound, so
                                    // no copy keeps the old position.
                                    if (item.changePoint != null)
                                    {
                                        for (int c = 0; c < sonSprayRegionBlock.GroupBounds[kkk].PointDatas.Count; c++)
                                        {
                                            if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Point, item.ReferencePoint))
                                            {
                                                sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Point = item.changePoint;
                                            }

                                            // Points is edited by index, so its order and count
                                            // are preserved.
                                            for (int rrt = 0; rrt < sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Points.Count; rrt++)
                                            {
                                                if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Points[rrt], item.ReferencePoint))
                                                {
                                                    sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Points[rrt] = item.changePoint;
                                                }
                                            }

                                            if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.LeftWallPoint, item.ReferencePoint))
                                            {
                                                sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.LeftWallPoint = item.changePoint;
                                            }

                                            if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.RightWallPoint, item.ReferencePoint))
                                            {
                                                sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.RightWallPoint = item.changePoint;
                                            }

                                        }

                                        // Wall points at bound level are copies too, and are
                                        // updated the same way.
                                        if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint, item.ReferencePoint))
                                        {
                                            sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint = item.changePoint;
                                        }

                                        if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint, item.ReferencePoint))
                                        {
                                            sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint = item.changePoint;
                                        }
                                    }

                                    // Deletion sets matching copies to null rather than removing
                                    // them, so indexes and counts in every list stay fixed; the
                                    // loops in this method pass over null heads. When a candidate
                                    // has both a changePoint and DelePoint, the move runs first,
                                    // and the delete then finds only copies that were not
                                    // replaced.
                                    if (item.DelePoint)
                                    {

                                        for (int h = 0; h < sonSprayRegionBlock.GroupBounds[kkk].PointDatas.Count; h++)
                                        {
                                            // Point is checked for null before IsEqual is called
                                            // on it.
                                            if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Point != null)
                                            {
                                                if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Point, item.ReferencePoint))
                                                {
                                                    sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Point = null;
                                                }
                                            }


                                            // Null entries left in Points by earlier deletions are
                                            // passed over.
                                            for (int q = 0; q < sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points.Count; q++)
                                            {
                                                if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points[q] != null)
                                                {

                                                    if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points[q], item.ReferencePoint))
                                                    {
                                                        sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points[q] = null;
                                                    }
                                                }
                                            }
                                            // The head's own wall points are cleared when they
                                            // match the deleted position.
                                            if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.LeftWallPoint != null)
                                            {
                                                if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.LeftWallPoint, item.ReferencePoint))
                                                {
                                                    sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.LeftWallPoint = null;
                                                }
                                            }

                                            if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.RightWallPoint != null)
                                            {
                                                if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.RightWallPoint, item.ReferencePoint))
                                                {
                                                    sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.RightWallPoint = null;

                                                }
                                            }
                                        }
                                        // The bound's wall points are cleared the same way.
                                        if (sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint != null)
                                        {
                                            if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint, item.ReferencePoint))
                                            {
                                                sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint = null;
                                            }
                                        }

                                        if (sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint != null)
                                        {
                                            if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint, item.ReferencePoint))
                                            {
                                                sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint = null;

                                            }
                                        }

                                    }

                                }

                            }

                        }

                    }

                    }
                    else
                    {
                        // A non-independent neighbour is split again; its child rectangles are
                        // audited against the son block instead.
                        List<SprayRegionBlock> ChildPostProRectangles = new List<SprayRegionBlock>();

                        // Same call as at the top, now with the neighbour in the son's place, so
                        // the children of that neighbour are collected here.
                        this.PostProRectangles(sprayRegionBlock, list[j],ref ChildPostProRectangles);


                        foreach (SprayRegionBlock item in ChildPostProRectangles)
                        {
                              // Children whose area equals the son block's area, rounded to five
                              // decimals to absorb floating noise, are skipped; only children with
                              // a different area are audited.
                              if (Math.Round(item.Area,5) != Math.Round(sonSprayRegionBlock.Area,5)) {
                             
                                  // Same entry conditions as the independent branch: an
                                  // independent child whose first bound has heads.
                                  if (item.Place == PlaceTypes.independent)
                                  {
                                      if (item.GroupBounds.FirstOrDefault().PointDatas != null
                                           && item.GroupBounds.FirstOrDefault().PointDatas.Count != 0)
                                      {

                                          SprayRecBoundInfo sourceGroupBound = null;
                                          SprayRecBoundInfo referencePointInfo = null;

                                          // Both maps are keyed by the distance between a son edge
                                          // and a child edge. They are filled in the same
                                          // iteration under the same key, so their smallest
                                          // entries come from the same closest pair; at a tied
                                          // distance the first pair found wins.
                                          Dictionary<double, SprayRecBoundInfo> pairs = new Dictionary<double, SprayRecBoundInfo>();
                                          Dictionary<double, SprayRecBoundInfo> pairs2 = new Dictionary<double, SprayRecBoundInfo>();
                                          foreach (SprayRecBoundInfo sprayRecBoundInfo in sonSprayRegionBlock.GroupBounds)
                                          {
                                              foreach (SprayRecBoundInfo subGroupBound in item.GroupBounds)
                                              {
                                                  // Only pairs where GetInterPoint finds no crossing
                                                  // are measured, and GetDistance gives the gap
                                                  // between the two flattened lines.
                                                  if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(sprayRecBoundInfo.Curve, 0)), RevitCommon.ExpansionModule.JtCurve.GetLine(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(subGroupBound.Curve, 0)), false) == null)
                                                  {
                                                      double interval = RevitCommon.ExpansionModule.JtLine.GetDistance(RevitCommon.ExpansionModule.JtCurve.GetLine(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(sprayRecBoundInfo.Curve, 0)), RevitCommon.ExpansionModule.JtCurve.GetLine(RevitCommon.ExpansionModule.JtCurve.UniteCurveZ(subGroupBound.Curve, 0)));
                                                      if (!pairs.ContainsKey(interval))
                                                      {
                                                          pairs.Add(interval, sprayRecBoundInfo);
                                                      }
                                                      if (!pairs2.ContainsKey(interval))
                                                      {
                                                          pairs2.Add(interval, subGroupBound);
                                                      }

                                                  }

                                              }


                                          }

                                          // No measurable pair means this child has no usable
                                          // edge, so the next child is tried.
                                          if (pairs.Count == 0)
                                          {
                                              continue;
                                          }

                                          // pairs2 gets a key whenever pairs does, so this check
                                          // fails only in the case above.
                                          if (pairs2.Count == 0)
                                          {
                                              continue;
                                          }

                                          // Ascending order puts the closest pair first in both
                                          // maps.
                                          pairs = pairs.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
                                          pairs2 = pairs2.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);



                                          // referencePointInfo is the son's edge nearest the
                                          // child, and sourceGroupBound is the child's edge facing
                                          // it.
                                          referencePointInfo = pairs.FirstOrDefault().Value;
                                          sourceGroupBound = pairs2.FirstOrDefault().Value;


                                          List<SprayPointProgramData> pointDatas = new List<SprayPointProgramData>();


                                          // As in the independent branch, return ends the whole
                                          // audit, not just this child.
                                          if (referencePointInfo.PointDatas == null || referencePointInfo.PointDatas.Count == 0)
                                          {
                                              return;
                                          }

                                          // Unlike the independent branch, every head on the
                                          // reference edge is taken, with no overlap filter.
                                          foreach (SprayPointProgramData data in referencePointInfo.PointDatas)
                                          {
                                              pointDatas.Add(data);
                                          }

                                          //判断该区域的该线附近是不是有喷头可用于平移
                                          //如果有。
                                          List<PostProPointData> PostProPointDatas = new List<PostProPointData>();


                                          if (pointDatas.Count != 0)
                                          {
                                              foreach (SprayPointProgramData data in pointDatas)
                                              {

                                                  // ReferencePoint is set before the null check; for a
                                                  // deleted head the object is dropped by the
                                                  // continue.
                                                  PostProPointData PPP = new PostProPointData();
                                                  PPP.ReferencePoint = data.Point;

                                                  if (data.Point == null)
                                                  {

                                                      continue;
                                                  }
                                                  PPP.DelePoint = false;
                                                  Dictionary<double, XYZ> movePoints = new Dictionary<double, XYZ>();
                                                  foreach (SprayPointProgramData powantData in sourceGroupBound.PointDatas)
                                                  {
                                                      if (powantData.Point == null)
                                                      {
                                                          continue;
                                                      }

                                                      // A neighbour head at the same plan position is
                                                      // skipped. Line.CreateBound rejects end points that
                                                      // are too close together, and a zero gap gives no
                                                      // direction.
                                                      if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(data.Point, RevitCommon.ExpansionModule.JtXYZ.UniteZ(powantData.Point, data.Point.Z)))
                                                      {
                                                          continue;
                                                      }


                                                      Line line2 = Line.CreateBound(data.Point, RevitCommon.ExpansionModule.JtXYZ.UniteZ(powantData.Point, data.Point.Z));

                                                      bool cross = true;
                                                      // The link to a neighbour head is rejected when it
                                                      // crosses a room curve.
                                                      foreach (Curve item2 in roomCurves)
                                                      {
                                                          if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(item2), line2, false) != null)
                                                          {
                                                              cross = false;
                                                              break;
                                                          }
                                                      }
                                                      // As before, the first blocked neighbour head ends
                                                      // the scan; later ones are not tried.
                                                      if (!cross)
                                                      {
                                                          break;
                                                      }

                                                      // A later head at the same distance is dropped.
                                                      if (!movePoints.ContainsKey(line2.Length))
                                                      {
                                                          movePoints.Add(line2.Length, powantData.Point);
                                                      }

                                                  }

                                                  if (movePoints.Count != 0)
                                                  {
                                                      // Sorted so that the nearest neighbour head comes
                                                      // first.
                                                      movePoints = movePoints.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);

                                                      // The 1800 mm trigger is the same as in the
                                                      // independent branch.
                                                      if (movePoints.FirstOrDefault().Key < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                      {
                                                          PPP.ReferPoint = movePoints.FirstOrDefault().Value;

                                                          // Runs from the head to its foot on the reference
                                                          // edge; the direction points toward the edge.
                                                          // Example: 950 mm gives floor((950 - 100) / 50) = 17
                                                          // steps.
                                                          Line referenceLine = Line.CreateBound(data.Point, RevitCommon.ExpansionModule.JtXYZ.UniteZ(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve)), data.Point.Z));
                                                          XYZ referenceFirection = RevitCommon.ExpansionModule.JtXYZ.GetNormal(referenceLine.Direction);
                                                          double value = Math.Floor((RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(referenceLine.Length) - 100) / 50);

                                                          PPP.MoveData.Add(referenceFirection, value);

                                                          // Related points other than the nearest neighbour
                                                          // head limit the move away from the edge.
                                                          List<XYZ> PointDatas = new List<XYZ>();
                                                          foreach (XYZ item3 in data.Points)
                                                          {
                                                              if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(item3, movePoints.FirstOrDefault().Value))
                                                              {
                                                                  continue;
                                                              }
                                                              PointDatas.Add(item3);
                                                          }

                                                          // Example: LeftWallDistance 1200 mm and head-to-edge
                                                          // 950 mm give floor((2400 - 950 - 100) / 50) = 27
                                                          // steps away from the edge.
                                                          if (PointDatas.Count == 0)
                                                          {
                                                              XYZ NP = RevitCommon.ExpansionModule.JtXYZ.GetNormal(referenceLine.Direction).Negate();
                                                              double NPV = Math.Floor((RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(referencePointInfo.ProgramData.LeftWallDistance + referencePointInfo.ProgramData.LeftWallDistance - referenceLine.Length) - 100) / 50);

                                                              PPP.MoveData.Add(NP, NPV);
                                                          }
                                                          else
                                                          {
                                                              // Example: a closest remaining point 2000 mm from
                                                              // the neighbour head allows floor((2000 - 1800) /
                                                              // 50) = 4 steps away.
                                                              PointDatas = PointDatas.OrderBy(x => x.DistanceTo(movePoints.FirstOrDefault().Value)).ToList();
                                                              XYZ NP = RevitCommon.ExpansionModule.JtXYZ.GetNormal(referenceLine.Direction).Negate();
                                                              double NPV = Math.Floor((RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(PointDatas.First().DistanceTo(movePoints.FirstOrDefault().Value)) - 1800) / 50);

                                                              PPP.MoveData.Add(NP, NPV);
                                                          }

                                                          Line line = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(data.Point, RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve).Direction).Negate(), 1000), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(data.Point, RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve).Direction), 1000));
                                                          List<XYZ> pointDatas2 = new List<XYZ>();
                                                          foreach (SprayPointProgramData item2 in referencePointInfo.PointDatas)
                                                          {
                                                              if (item2.Point != null) {
                                                                  pointDatas2.Add(item2.Point);
                                                              }
                                                          }
                                                          pointDatas2 = pointDatas2.OrderBy(x => x.DistanceTo(line.GetEndPoint(0))).ToList();
                                                          // referFirection is the first perpendicular
                                                          // GetVertical returns. The 10-foot stubs at both
                                                          // edge ends let a head's projection measure its
                                                          // distance along the edge to each end.
                                                          XYZ referFirection = RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve).Direction)).FirstOrDefault();
                                                          Curve borderLine1 = Line.CreateBound(referencePointInfo.Curve.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referencePointInfo.Curve.GetEndPoint(0), referFirection, 10));
                                                          Curve borderLine2 = Line.CreateBound(referencePointInfo.Curve.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referencePointInfo.Curve.GetEndPoint(1), referFirection, 10));


                                                          // Up to two more MoveData entries let the head slide
                                                          // along its own edge, in addition to the moves
                                                          // toward and away from the edge.
                                                          if (pointDatas2.Count == 1)
                                                          {

                                                              // Points from the head toward its projection on the
                                                              // start stub, that is, along the edge toward end 0.
                                                              XYZ StartP = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine1)));
                                                              double v1 = 0;
                                                              // Keeps 100 mm from end 0. Moving toward end 0
                                                              // lengthens the gap to end 1 by the same amount, so
                                                              // v3 caps that gap at 1800 mm.
                                                              double v2 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine1)))) - 100;
                                                              double v3 = 1800 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine2))));
                                                              // The smaller limit wins. Example: 900 mm from end 0
                                                              // and 1300 mm from end 1 give v2 = 800 and v3 = 500,
                                                              // so v1 = 500 and the count is 10.
                                                              if (v2 < v3)
                                                              {
                                                                  v1 = v2;
                                                              }
                                                              else
                                                              {
                                                                  v1 = v3;
                                                              }

                                                              // Whole 50 mm steps; a negative limit gives a
                                                              // negative count, and that direction never runs.
                                                              double times = Math.Floor(v1 / 50.0);


                                                              PPP.MoveData.Add(StartP, times);

                                                              // The mirror move toward end 1, with the same limits
                                                              // swapped. With the example above, v5 = 1200 and v6
                                                              // = 900, giving 18 steps.
                                                              XYZ StartP1 = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine2)));

                                                              double v4 = 0;
                                                              double v5 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine2)))) - 100;
                                                              double v6 = 1800 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine1))));
                                                              if (v5 < v6)
                                                              {
                                                                  v4 = v5;
                                                              }
                                                              else
                                                              {
                                                                  v4 = v6;
                                                              }
                                                              double times1 = Math.Floor(v4 / 50.0);

                                                              PPP.MoveData.Add(StartP1, times1);


                                                          }
                                                          else
                                                          {
                                                              // With several heads on the edge, the head's rank
                                                              // decides which ends and neighbours limit each
                                                              // slide.
                                                              for (int i = 0; i < pointDatas2.Count; i++)
                                                              {
                                                                  if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(pointDatas2[i], data.Point))
                                                                  {
                                                                      // First head. Toward end 0, the limit is 100 mm
                                                                      // clearance, and the gap to the next head may not
                                                                      // pass 3600 mm. Example: d0 = 1000 and dNext = 3000
                                                                      // give min(900, 600) = 600, so 12 steps.
                                                                      if (i == 0)
                                                                      {
                                                                          XYZ StartP = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine1)));

                                                                          double v1 = 0;
                                                                          double v2 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine1)))) - 100;
                                                                          double v3 = 3600 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i + 1]));
                                                                          if (v2 < v3)
                                                                          {
                                                                              v1 = v2;
                                                                          }
                                                                          else
                                                                          {
                                                                              v1 = v3;
                                                                          }

                                                                          double times = Math.Floor(v1 / 50.0);


                                                                          PPP.MoveData.Add(StartP, times);

                                                                          // Toward the next head, the gap to end 0 may not
                                                                          // pass 1800 mm and the gap to the next head may not
                                                                          // drop below 1800 mm. With the same example,
                                                                          // min(800, 1200) = 800, so 16 steps.
                                                                          XYZ StartP1 = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, pointDatas2[i + 1]);


                                                                          double v4 = 0;
                                                                          double v5 = 1800 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine1))));
                                                                          double v6 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i + 1])) - 1800;

                                                                          if (v5 < v6)
                                                                          {
                                                                              v4 = v5;
                                                                          }
                                                                          else
                                                                          {
                                                                              v4 = v6;
                                                                          }

                                                                          double times1 = Math.Floor(v4 / 50.0);

                                                                          PPP.MoveData.Add(StartP1, times1);
                                                                      }
                                                                      else if (i == pointDatas2.Count - 1)
                                                                      {
                                                                          XYZ StartP = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine2)));


                                                                          double v1 = 0;
                                                                          double v2 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine2)))) - 100;
                                                                          double v3 = 3600 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i - 1]));
                                                                          if (v2 < v3)
                                                                          {
                                                                              v1 = v2;
                                                                          }
                                                                          else
                                                                          {
                                                                              v1 = v3;
                                                                          }

                                                                          double times = Math.Floor(v1 / 50.0);

                                                                          PPP.MoveData.Add(StartP, times);

                                                                          // Toward the previous head. With the same example,
                                                                          // min(1300, 200) = 200, so 4 steps.
                                                                          XYZ StartP1 = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, pointDatas2[i - 1]);

                                                                          double v4 = 0;
                                                                          double v5 = 1800 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(RevitCommon.ExpansionModule.JtXYZ.GetProject(data.Point, RevitCommon.ExpansionModule.JtCurve.GetLine(borderLine2))));
                                                                          double v6 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i - 1])) - 1800;

                                                                          if (v5 < v6)
                                                                          {
                                                                              v4 = v5;
                                                                          }
                                                                          else
                                                                          {
                                                                              v4 = v6;
                                                                          }

                                                                          double times1 = Math.Floor(v4 / 50.0);

                                                                          PPP.MoveData.Add(StartP1, times1);

                                                                      }
                                                                      else
                                                                      {

                                                                          XYZ StartP = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, pointDatas2[i - 1]);

                                                                          double v1 = 0;
                                                                          double v2 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i - 1])) - 1800;
                                                                          double v3 = 3600 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i + 1]));
                                                                          if (v2 < v3)
                                                                          {
                                                                              v1 = v2;
                                                                          }
                                                                          else
                                                                          {
                                                                              v1 = v3;
                                                                          }

                                                                          double times = Math.Floor(v1 / 50.0);

                                                                          PPP.MoveData.Add(StartP, times);

                                                                          // Toward the next head, the limits are the same with
                                                                          // the roles swapped. With the same example,
                                                                          // min(1200, 1200) = 1200, so 24 steps.
                                                                          XYZ StartP1 = RevitCommon.ExpansionModule.JtXYZ.GetVector(data.Point, pointDatas2[i + 1]);

                                                                          double v4 = 0;
                                                                          double v5 = 3600 - RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i - 1]));
                                                                          double v6 = RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(data.Point.DistanceTo(pointDatas2[i + 1])) - 1800;
                                                                          if (v5 < v6)
                                                                          {
                                                                              v4 = v5;
                                                                          }
                                                                          else
                                                                          {
                                                                              v4 = v6;
                                                                          }

                                                                          double times1 = Math.Floor(v4 / 50.0);
                                                                          PPP.MoveData.Add(StartP1, times1);
                                                                      }
                                                                  }
                                                              }
                                                          }

                                                          // Each kept candidate can carry up to four
                                                          // directions: toward the edge, away from it, and two
                                                          // along it.
                                                          PostProPointDatas.Add(PPP);
                                                      }
                                                  }
                                              }
                                          }

                                          // Second phase, as in the independent branch, but the
                                          // extra directions let a head slide along its edge
                                          // before deletion is considered.
                                          if (PostProPointDatas.Count != 0)
                                          {
                                              for (int v = 0; v < PostProPointDatas.Count; v++)
                                              {
                                                  for (int k = 0; k < sonSprayRegionBlock.GroupBounds.Count; k++)
                                                  {
                                                      for (int i = 0; i < sonSprayRegionBlock.GroupBounds[k].PointDatas.Count; i++)
                                                      {
                                                          // The head is found by IsEqual in any bound of the
                                                          // son block.
                                                          if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[k].PointDatas[i].Point, PostProPointDatas[v].ReferencePoint))
                                                          {
                                                              // Trials are measured from the original position for
                                                              // every direction.
                                                              XYZ movePoint = PostProPointDatas[v].ReferencePoint;

                                                              bool active = true;
                                                              // Directions are tried in the order MoveData
                                                              // enumerates them, and the first failing trial ends
                                                              // the search.
                                                              foreach (KeyValuePair<XYZ, double> movepostPoint in PostProPointDatas[v].MoveData)
                                                              {
                                                                  XYZ endPoint = null;
                                                                  // As before, m starts at 0, and a count of zero or
                                                                  // below runs no trial and leaves endPoint null.
                                                                  for (int m = 0; m < movepostPoint.Value; m++)
                                                                  {
                                                                      endPoint = RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(movePoint, movepostPoint.Key, RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(50) * m);
                                                                      // The 3D link from the neighbour head to the trial
                                                                      // point.
                                                                      Line line2 = Line.CreateBound(PostProPointDatas[v].ReferPoint, endPoint);
                                                                      foreach (Curve item3 in roomCurves)
                                                                      {
                                                                          if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(line2), RevitCommon.ExpansionModule.JtCurve.GetLine(item3), false) != null)
                                                                          {
                                                                              active = false;
                                                                              break;
                                                                          }
                                                                      }


                                                                      // The 1800 mm threshold also ends a direction.
                                                                      // Example: a neighbour 1650 mm away, sliding
                                                                      // straight away, reaches 1800 mm at m = 3, so the
                                                                      // head moves 150 mm if the count allows at least 4
                                                                      // steps.
                                                                      if (RevitCommon.ExpansionModule.JtUnitConversion.FootToMm(line2.Length) >= 1800)
                                                                      {
                                                                          active = false;
                                                                      }

                                                                      if (!active)
                                                                      {
                                                                          break;
                                                                      }

                                                                  }

                                                                  if (!active)
                                                                  {
                                                                      // The failing trial becomes the head's new position.
                                                                      PostProPointDatas[v].changePoint = endPoint;


                                                                      break;
                                                                  }
                                                              }
                                                              // No position was found, so removal with the
                                                              // neighbour head standing in is tested next.
                                                              if (active)
                                                              {

                                                                  // Picked relative to the son edge nearest the child,
                                                                  // using the same non-crossing, not-equal rule.
                                                                  Curve referoneLine = null;

                                                                  foreach (SprayRecBoundInfo subBoundInfo in sonSprayRegionBlock.GroupBounds)
                                                                  {
                                                                      if (RevitCommon.ExpansionModule.JtLine.GetInterPoint(RevitCommon.ExpansionModule.JtCurve.GetLine(subBoundInfo.Curve), RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve), false) == null)
                                                                      {
                                                                          if (!RevitCommon.ExpansionModule.JtCurve.IsEqual(RevitCommon.ExpansionModule.JtCurve.GetLine(subBoundInfo.Curve), RevitCommon.ExpansionModule.JtCurve.GetLine(referencePointInfo.Curve)))
                                                                          {
                                                                              referoneLine = subBoundInfo.Curve;

                                                                              break;
                                                                          }

                                                                      }
                                                                     
                                                                  }

                                                                  // The non-null heads of the matched bound form the
                                                                  // row for the spacing checks.
                                                                  List<XYZ> pointDatas2 = new List<XYZ>();

                                                                  foreach (SprayPointProgramData pointData in sonSprayRegionBlock.GroupBounds[k].PointDatas)
                                                                  {
                                                                      if (pointData.Point != null)
                                                                      {
                                                                          pointDatas2.Add(pointData.Point);
                                                                      }
                                                                  }

                                                                  Line startLine = null;
                                                                  Line endLine = null;
                                                                  Line startDistance = null;
                                                                  Line endDistance = null;
                                                                  // One head: the neighbour head must be within 1800
                                                                  // mm, along referoneLine, of both of its ends.
                                                                  if (pointDatas2.Count == 1)
                                                                  {
                                                                      startLine = Line.CreateBound(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                      endLine = Line.CreateBound(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                      startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                      endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                      if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                      {
                                                                          active = false;
                                                                      }

                                                                  }
                                                                  else
                                                                  {
                                                                      Line referenceqLine = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(movePoint, RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(sonSprayRegionBlock.GroupBounds[k].Curve).Direction).Negate(), 1000), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(movePoint, RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(sonSprayRegionBlock.GroupBounds[k].Curve).Direction), 1000));
                                                                      pointDatas2 = pointDatas2.OrderBy(x => x.DistanceTo(referenceqLine.GetEndPoint(0))).ToList();

                                                                      for (int rf = 0; rf < pointDatas2.Count; rf++)
                                                                      {


                                                                          if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(pointDatas2[rf], movePoint))
                                                                          {
                                                                              // First in the row: at most 1800 mm to the start,
                                                                              // and 1800 to 3600 mm to the next head.
                                                                              if (rf == 0)
                                                                              {
                                                                                  startLine = Line.CreateBound(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(0), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                                  endLine = Line.CreateBound(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                                  startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                                  endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                                  if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || endDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                                  {
                                                                                      active = false;
                                                                                  }

                                                                              }
                                                                              else if (rf == pointDatas2.Count - 1)
                                                                              {

                                                                                  startLine = Line.CreateBound(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                                  endLine = Line.CreateBound(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(referoneLine.GetEndPoint(1), RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                                  startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                                  endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                                  if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || startDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                                  {
                                                                                      active = false;
                                                                                  }
                                                                              }
                                                                              else
                                                                              {
                                                                                  startLine = Line.CreateBound(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf - 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                                  endLine = Line.CreateBound(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetExtendPoint(pointDatas2[rf + 1], RevitCommon.ExpansionModule.JtXYZ.GetVertical(RevitCommon.ExpansionModule.JtXYZ.GetNormal(RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine).Direction)).FirstOrDefault(), 1));
                                                                                  startDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, startLine));
                                                                                  endDistance = Line.CreateBound(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, endLine));
                                                                                  if (startDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || endDistance.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || startDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800) || endDistance.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                                  {
                                                                                      active = false;
                                                                                  }
                                                                              }
                                                                              // Stops once the head's rank has been handled.
                                                                              break;
                                                                          }
                                                                      }



                                                                  }

                                                                  // A failed spacing test keeps the head and leaves
                                                                  // this bound's point loop.
                                                                  if (!active)
                                                                  {
                                                                      break;
                                                                  }

                                                                  // Related points other than the head itself, for the
                                                                  // gap across the row.
                                                                  List<XYZ> points = new List<XYZ>();
                                                                  foreach (XYZ pointItem in sonSprayRegionBlock.GroupBounds[k].PointDatas[i].Points)
                                                                  {
                                                                      if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(pointItem, sonSprayRegionBlock.GroupBounds[k].PointDatas[i].Point))
                                                                      {
                                                                          continue;
                                                                      }
                                                                      points.Add(pointItem);
                                                                  }

                                                                  Line headGapLine = null;

                                                                  // None: the neighbour head may be at most 1800 mm
                                                                  // from referoneLine.
                                                                  if (points.Count == 0)
                                                                  {
                                                                      XYZ projectedPoint = RevitCommon.ExpansionModule.JtXYZ.GetProject(PostProPointDatas[v].ReferPoint, RevitCommon.ExpansionModule.JtCurve.GetLine(referoneLine));
                                                                      headGapLine = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.UniteZ(PostProPointDatas[v].ReferPoint, projectedPoint.Z), projectedPoint);

                                                                      if (headGapLine.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                      {
                                                                          active = false;
                                                                      }
                                                                  }
                                                                  else
                                                                  {
                                                                      // Otherwise the nearest related point must be 1800
                                                                      // to 3600 mm from the neighbour head.
                                                                      points = points.OrderBy(x => x.DistanceTo(movePoint)).ToList();
                                                                      headGapLine = Line.CreateBound(RevitCommon.ExpansionModule.JtXYZ.UniteZ(PostProPointDatas[v].ReferPoint, points.FirstOrDefault().Z), points.FirstOrDefault());
                                                                      if (headGapLine.Length > RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(3600) || headGapLine.Length < RevitCommon.ExpansionModule.JtUnitConversion.MmToFoot(1800))
                                                                      {
                                                                          active = false;
                                                                      }
                                                                  }

                                                                  if (!active)
                                                                  {
                                                                      break;
                                                                  }

                                                                  // All checks passed, so the head is marked for
                                                                  // deletion.
                                                                  PostProPointDatas[v].DelePoint = true;//两个点都来了。

                                                              }
                                                              // The first match in a bound ends its point loop,
                                                              // but other bounds may hold the same head and
                                                              // evaluate it again.
                                                              break;

                                                          }
                                                      }
                                                  }
                                              }
                                          }

                                          // Third phase, the same as for independent neighbours:
                                          // moves replace copies and deletions null them.
                                          if (PostProPointDatas.Count != 0)
                                          {

                                              foreach (PostProPointData postProPoint in PostProPointDatas)
                                              {
                                                  for (int kkk = 0; kkk < sonSprayRegionBlock.GroupBounds.Count; kkk++)
                                                  {
                                                      // Every copy matching ReferencePoint, in heads,
                                                      // Points lists and wall points, gets changePoint, so
                                                      // all bounds agree on the new position.
                                                      if (postProPoint.changePoint != null)
                                                      {
                                                          for (int c = 0; c < sonSprayRegionBlock.GroupBounds[kkk].PointDatas.Count; c++)
                                                          {
                                                              if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Point, postProPoint.ReferencePoint))
                                                              {
                                                                  sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Point = postProPoint.changePoint;
                                                              }

                                                              // Points is edited by index, so its order and count
                                                              // stay the same.
                                                              for (int rrt = 0; rrt < sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Points.Count; rrt++)
                                                              {
                                                                  if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Points[rrt], postProPoint.ReferencePoint))
                                                                  {
                                                                      sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].Points[rrt] = postProPoint.changePoint;
                                                                  }
                                                              }

                                                              if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.LeftWallPoint, postProPoint.ReferencePoint))
                                                              {
                                                                  sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.LeftWallPoint = postProPoint.changePoint;
                                                              }

                                                              if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.RightWallPoint, postProPoint.ReferencePoint))
                                                              {
                                                                  sonSprayRegionBlock.GroupBounds[kkk].PointDatas[c].ProgramData.RightWallPoint = postProPoint.changePoint;
                                                              }

                                                          }

                                                          // Wall points at bound level are updated as well.
                                                          if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint, postProPoint.ReferencePoint))
                                                          {
                                                              sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint = postProPoint.changePoint;
                                                          }

                                                          if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint, postProPoint.ReferencePoint))
                                                          {
                                                              sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint = postProPoint.changePoint;
                                                          }
                                                      }

                                                      // Deleted copies become null rather than being
                                                      // removed, so list sizes stay the same; null checks
                                                      // come before each IsEqual.
                                                      if (postProPoint.DelePoint)
                                                      {

                                                          for (int h = 0; h < sonSprayRegionBlock.GroupBounds[kkk].PointDatas.Count; h++)
                                                          {
                                                              if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Point != null)
                                                              {
                                                                  if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Point, postProPoint.ReferencePoint))
                                                                  {
                                                                      sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Point = null;
                                                                  }
                                                              }


                                                              // Null entries from earlier deletions are passed
                                                              // over.
                                                              for (int q = 0; q < sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points.Count; q++)
                                                              {
                                                                  if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points[q] != null)
                                                                  {

                                                                      if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points[q], postProPoint.ReferencePoint))
                                                                      {
                                                                          sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].Points[q] = null;
                                                                      }
                                                                  }
                                                              }
                                                              // The head's wall points are cleared when they match
                                                              // the deleted position.
                                                              if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.LeftWallPoint != null)
                                                              {
                                                                  if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.LeftWallPoint, postProPoint.ReferencePoint))
                                                                  {
                                                                      sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.LeftWallPoint = null;
                                                                  }
                                                              }

                                                              if (sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.RightWallPoint != null)
                                                              {
                                                                  if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.RightWallPoint, postProPoint.ReferencePoint))
                                                                  {
                                                                      sonSprayRegionBlock.GroupBounds[kkk].PointDatas[h].ProgramData.RightWallPoint = null;

                                                                  }
                                                              }
                                                          }
                                                          // The bound's wall points are cleared the same way.
                                                          if (sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint != null)
                                                          {
                                                              if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint, postProPoint.ReferencePoint))
                                                              {
                                                                  sonSprayRegionBlock.GroupBounds[kkk].ProgramData.LeftWallPoint = null;
                                                              }
                                                          }

                                                          if (sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint != null)
                                                          {
                                                              if (RevitCommon.ExpansionModule.JtXYZ.IsEqual(sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint, postProPoint.ReferencePoint))
                                                              {
                                                                  sonSprayRegionBlock.GroupBounds[kkk].ProgramData.RightWallPoint = null;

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

            #endregion

        }
    }
}
