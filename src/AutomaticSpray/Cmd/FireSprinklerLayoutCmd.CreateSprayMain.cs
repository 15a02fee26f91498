/*
 * Lays out sprinkler points for a spray region block and then, through recursive calls, for the
 * child blocks that share edges with it. For a block with children, it first builds short
 * extension segments along each shared edge from the child's perpendicular bounds. It passes these
 * segments with the block's curves to RectangularLayout and copies the resulting point data and
 * program data back onto the matching GroupBounds. It then measures how far the points on each
 * shared edge are from the child's opposite edge. A child that is out of reach, misaligned or not
 * facing those points is laid out on its own by a recursive call. A child more than 1800 and at
 * most 2100 mm away is marked as an extension, and the parent's points are moved or split to cover
 * the gap. After every recursive call the child is swapped back into the parent's dictionary, so
 * the ref result is kept.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using DesignTaskBook.Models;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.Common;
using ObnoRex.ResidentialWaterMonomer.OperationMain.Entity;
using ObnoRex.ResidentialWaterMonomer.Operation.Entity;
using ObnoRex.ResidentialWaterMonomer.Operation;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// Works in place on regionBlock: it fills GroupBounds point and program data and may
        /// change Place on the block and on its children. It returns early, leaving GroupBounds
        /// untouched, when RectangularLayout yields nothing. ChildrenRegionBlockPostProBound maps
        /// each child block to the curve it shares with this block.
        /// </summary>
        public void CreateSprayMain(ref SprayRegionBlock regionBlock)
        {
            #region 联排
            // Blocks that have child blocks attached take this branch; blocks without children go
            // straight to a plain rectangular layout in the else branch below.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                // Extension segments are keyed by the parent curve they lie on, so a parent curve
                // shared with several children collects one list holding all their segments.
                Dictionary<Curve, List<Curve>> extendLines = new Dictionary<Curve, List<Curve>>();
                foreach (var item in regionBlock.Curves)
                {
                    foreach (var borderChildren in regionBlock.ChildrenRegionBlockPostProBound)
                    {
                        // Only the parent curve that matches the child's recorded shared curve,
                        // within a 0.01 tolerance, is extended for that child.
                        if (item.IsEqual(borderChildren.Value, 0.01))
                        {
                            Curve borderCurve = null;
                            // The search stops at the first child curve that overlaps the parent
                            // curve. If that overlap is shorter than the child curve, borderCurve
                            // is reset to null and the child is skipped, so only a child edge
                            // lying wholly on the parent curve counts.
                            foreach (var ch in borderChildren.Key.Curves)
                            {
                                if (item.GetLine().GetOverlappingLine(ch.GetLine()) != null)
                                {
                                    borderCurve = item.GetLine().GetOverlappingLine(ch.GetLine());
                                    if (borderCurve.Length < ch.Length) borderCurve = null;
                                    break;
                                }
                            }
                            if (borderCurve == null)
                                continue;
                            // Holds the child's group bounds that are not parallel to the shared
                            // edge, each mapped to its IsBoundElement flag. Insertion order
                            // decides which bound counts as first and which as last.
                            Dictionary<Curve, bool> innerCurvesBuffer = new Dictionary<Curve, bool>();
                            #region
                            foreach (var groupBound in borderChildren.Key.GroupBounds)
                            {
                                if (!groupBound.Curve.GetLine().Direction.GetNormal().IsVectorsEqual(item.GetLine().Direction.GetNormal(), false, 0.01))
                                {
                                    innerCurvesBuffer.Add(groupBound.Curve, groupBound.IsBoundElement);
                                }
                            }
                            #endregion
                            // The child is skipped when its first perpendicular bound is longer
                            // than 800 mm, so only shallow children get extension segments.
                            if (innerCurvesBuffer.FirstOrDefault().Key.Length.FootToMm() > 800)
                                continue;
                            // The evaluated points of the first and last perpendicular bounds are
                            // projected onto the parent curve. They mark the two ends of the child
                            // along the shared edge, and the segments below are measured inward
                            // from them.
                            XYZ firstOuterPoint = innerCurvesBuffer.FirstOrDefault().Key.GetEvaluate().GetProject(item.GetLine());
                            XYZ lastOuterPoint = innerCurvesBuffer.LastOrDefault().Key.GetEvaluate().GetProject(item.GetLine());
                            // Shared edges shorter than 1800 mm (rounded) get at most one segment:
                            // it runs between the two end points, each pulled 100 mm toward the
                            // other. It is added when either end is a bound element.
                            if (Math.Round(borderCurve.Length.FootToMm()) < 1800)
                            {
                                if (innerCurvesBuffer.FirstOrDefault().Value || innerCurvesBuffer.LastOrDefault().Value)
                                {
                                    // Each branch builds the segment from the end points and
                                    // appends it to the list for this parent curve, creating the
                                    // list the first time the curve is seen.
                                    Line extendLine = Line.CreateBound(firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 100.MmToFoot()), lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 100.MmToFoot()));
                                    if (extendLines.ContainsKey(item))
                                        extendLines[item].Add(extendLine);
                                    else
                                        extendLines.Add(item, new List<Curve>() { extendLine });
                                }
                            }
                            else if (Math.Round(borderCurve.Length.FootToMm()) <= 3600)
                            {
                                // Edges from 1800 up to 3599 mm (rounded): when both ends are
                                // bound elements, one segment runs between points 1800 mm in from
                                // each end. When only one end is bound, a segment runs from 100 to
                                // 1800 mm in from that end.
                                if (Math.Round(borderCurve.Length.FootToMm()) < 3600)
                                {
                                    if (innerCurvesBuffer.FirstOrDefault().Value && innerCurvesBuffer.LastOrDefault().Value)
                                    {
                                        Line extendLine = Line.CreateBound(firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 1800.MmToFoot()), lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 1800.MmToFoot()));
                                        if (extendLines.ContainsKey(item))
                                            extendLines[item].Add(extendLine);
                                        else
                                            extendLines.Add(item, new List<Curve>() { extendLine });
                                    }
                                    else if (innerCurvesBuffer.FirstOrDefault().Value)
                                    {
                                        // Single segment starting 100 mm and ending 1800 mm inward
                                        // from the first end.
                                        Line extendLine = Line.CreateBound(firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 100.MmToFoot()), firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 1800.MmToFoot()));
                                        if (extendLines.ContainsKey(item))
                                            extendLines[item].Add(extendLine);
                                        else
                                            extendLines.Add(item, new List<Curve>() { extendLine });
                                    }
                                    else if (innerCurvesBuffer.LastOrDefault().Value)
                                    {
                                        // Mirror of the previous case, measured inward from the
                                        // last end.
                                        Line extendLine = Line.CreateBound(lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 100.MmToFoot()), lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 1800.MmToFoot()));
                                        if (extendLines.ContainsKey(item))
                                            extendLines[item].Add(extendLine);
                                        else
                                            extendLines.Add(item, new List<Curve>() { extendLine });
                                    }
                                }
                                else
                                {
                                    // An edge of exactly 3600 mm gives each bound end its own
                                    // 100–1800 mm segment, checked separately, so both ends can
                                    // add one.
                                    if (innerCurvesBuffer.FirstOrDefault().Value)
                                    {
                                        Line extendLine = Line.CreateBound(firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 100.MmToFoot()), firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 1800.MmToFoot()));
                                        if (extendLines.ContainsKey(item))
                                            extendLines[item].Add(extendLine);
                                        else
                                            extendLines.Add(item, new List<Curve>() { extendLine });
                                    }
                                    if (innerCurvesBuffer.LastOrDefault().Value)
                                    {
                                        Line extendLine = Line.CreateBound(lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 100.MmToFoot()), lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 1800.MmToFoot()));
                                        if (extendLines.ContainsKey(item))
                                            extendLines[item].Add(extendLine);
                                        else
                                            extendLines.Add(item, new List<Curve>() { extendLine });
                                    }
                                }
                            }
                            else
                            {
                                // Edges longer than 3600 mm are treated like the exact 3600 mm
                                // case: a separate 100–1800 mm segment for each bound end.
                                if (innerCurvesBuffer.FirstOrDefault().Value)
                                {
                                    Line extendLine = Line.CreateBound(firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 100.MmToFoot()), firstOuterPoint.GetExtendPoint(firstOuterPoint.GetVector(lastOuterPoint), 1800.MmToFoot()));
                                    if (extendLines.ContainsKey(item))
                                        extendLines[item].Add(extendLine);
                                    else
                                        extendLines.Add(item, new List<Curve>() { extendLine });
                                }
                                if (innerCurvesBuffer.LastOrDefault().Value)
                                {
                                    Line extendLine = Line.CreateBound(lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 100.MmToFoot()), lastOuterPoint.GetExtendPoint(lastOuterPoint.GetVector(firstOuterPoint), 1800.MmToFoot()));
                                    if (extendLines.ContainsKey(item))
                                        extendLines[item].Add(extendLine);
                                    else
                                        extendLines.Add(item, new List<Curve>() { extendLine });
                                }
                            }
                        }
                    }
                }
                // The layout runs on the parent's own curves, with the collected extension
                // segments passed as extra input.
                var groupBounds = RectangularLayout(regionBlock.Curves, extendLines);
                if (groupBounds == null || groupBounds.Count == 0)
                    return;
                // Results are copied onto existing GroupBounds by matching curves within 0.01. A
                // group bound with no matching result keeps its previous data.
                for (int i = 0; i < regionBlock.GroupBounds.Count; i++)
                {
                    foreach (var group in groupBounds)
                    {
                        if (regionBlock.GroupBounds[i].Curve.IsEqual(group.Curve, 0.01))
                        {
                            regionBlock.GroupBounds[i].PointDatas = group.PointDatas;
                            regionBlock.GroupBounds[i].ProgramData = group.ProgramData;
                        }
                    }
                }
                // The parent is marked independent before its children are checked; children that
                // end up covered by the parent's points are marked extend below.
                regionBlock.Place = PlaceTypes.independent;
                foreach (var probound in regionBlock.ChildrenRegionBlockPostProBound)
                {
                    for (int i = 0; i < regionBlock.GroupBounds.Count; i++)
                    {
                        // Finds the parent group bound that lies on this child's shared curve.
                        // Only that bound's points are compared with the child.
                        if (probound.Value.IsEqual(regionBlock.GroupBounds[i].Curve, 0.01))
                        {
                            Curve conBoundBuffer = null;
                            double conDMBuffer = 0;
                            XYZ R1Conpoint = null;
                            #region
                            // conBoundBuffer becomes the first child curve that neither intersects
                            // nor overlaps the shared edge, that is, a child side set apart from
                            // it. It stays null if no child curve qualifies.
                            foreach (var conboundSears in probound.Key.Curves)
                            {
                                if (conboundSears.GetLine().GetIntersectionPoint(regionBlock.GroupBounds[i].Curve.GetLine(), 0, true) == null && conboundSears.GetLine().GetOverlappingLine(regionBlock.GroupBounds[i].Curve.GetLine()) == null)
                                {
                                    conBoundBuffer = conboundSears;
                                    break;
                                }
                            }
                            #endregion
                            // cyliLink stays true when no point on the shared bound projects
                            // within the extent of that child side. In that case the child is laid
                            // out on its own.
                            bool cyliLink = true;
                            foreach (var Lin in regionBlock.GroupBounds[i].PointDatas)
                            {
                                if (Lin.Point.GetProject(conBoundBuffer.GetLine()).IsInLine(conBoundBuffer, false))
                                {
                                    cyliLink = false;
                                    break;
                                }
                            }
                            if (cyliLink)
                            {
                                var firstRegionBlock = probound.Key;
                                CreateSprayMain(ref firstRegionBlock);
                                // Dictionary keys cannot be replaced in place, so the dictionary
                                // is rebuilt with whatever the recursive call left in the ref
                                // variable. The shared curves (the values) stay the same.
                                regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == probound.Key ? firstRegionBlock : k.Key, k => k.Value);
                                // Stops searching group bounds for this child.
                                break;
                            }

                            #region
                            // For each point on the shared bound: R1Conpoint is the point,
                            // conDMBuffer is its perpendicular distance to the child's far side,
                            // and vecBuffer is the direction from the point toward that side.
                            foreach (var pointData in regionBlock.GroupBounds[i].PointDatas)
                            {
                                R1Conpoint = pointData.Point;
                                conDMBuffer = pointData.Point.GetProject(conBoundBuffer.GetLine()).DistanceTo(pointData.Point);
                                var vecBuffer = R1Conpoint.GetVector(R1Conpoint.GetProject(conBoundBuffer.GetLine()));
                                // Only distances above 1800 and up to 2100 mm (rounded) are
                                // adjusted here. Farther points are handled in the else-if below,
                                // and points at 1800 mm or less are left as they are.
                                if (Math.Round(conDMBuffer.FootToMm()) > 1800 && Math.Round(conDMBuffer.FootToMm()) <= 2100)
                                {
                                    bool isLink = true;
                                    #region

                                    // If any child curve lies only partly on the shared bound, the
                                    // child is laid out on its own. isLink is then cleared so the
                                    // loop over points ends.
                                    foreach (var iniBound in probound.Key.Curves)
                                    {
                                        if (iniBound.GetLine().GetOverlappingLine(regionBlock.GroupBounds[i].Curve.GetLine()) != null)
                                        {
                                            if (iniBound.GetLine().GetOverlappingLine(regionBlock.GroupBounds[i].Curve.GetLine()).Length != iniBound.Length)
                                            {
                                                var firstRegionBlock = probound.Key;
                                                CreateSprayMain(ref firstRegionBlock);
                                                regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == probound.Key ? firstRegionBlock : k.Key, k => k.Value);
                                                isLink = false;
                                                break;
                                            }
                                        }
                                    }

                                    #endregion

                                    if (!isLink)
                                        break;
                                    // Points are adjusted only when their projection falls within
                                    // the child's far side.
                                    if (pointData.Point.GetProject(conBoundBuffer.GetLine()).IsInLine(conBoundBuffer, false))
                                    {
                                        var newRegionBlock = probound.Key;
                                        // The child becomes an extension of this block, and the
                                        // dictionary is rebuilt so the entry holds this block
                                        // instance.
                                        newRegionBlock.Place = PlaceTypes.extend;
                                        regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == probound.Key ? newRegionBlock : x.Key, x => x.Value);
                                        // The shift is the excess over 1800 mm, rounded up to the
                                        // next 50 mm. For example, a distance of 1930 gives 130,
                                        // which becomes 180 minus 30, that is 150.
                                        var ouiDistance = Math.Round(conDMBuffer.FootToMm() - 1800);
                                        if (!(ouiDistance % 50 == 0))
                                            ouiDistance = (ouiDistance + 50) - (ouiDistance % 50);
                                        // Ends as the last group bound that is not parallel to the
                                        // shared bound. Its RightWallDistance is used only when
                                        // the base spacing is zero.
                                        SprayRecBoundInfo newRecBound = null;
                                        foreach (var innercurve in regionBlock.GroupBounds)
                                        {
                                            if (!innercurve.Curve.GetLine().Direction.GetNormal().IsVectorsEqual(regionBlock.GroupBounds[i].Curve.GetLine().Direction.GetNormal(), false, 0.01))
                                            {
                                                newRecBound = innercurve;
                                            }
                                        }
                                        // The base sprinkler distance is read from the first point
                                        // data of the shared bound. A nonzero value selects this
                                        // branch.
                                        if (regionBlock.GroupBounds[i].PointDatas[0].ProgramData.BaseSprinklerDistance != 0)
                                        {
                                            double baseSpacing = Math.Round(regionBlock.GroupBounds[i].PointDatas[0].ProgramData.BaseSprinklerDistance.FootToMm());
                                            // When the base spacing plus the shift stays within
                                            // 3600 mm, the point moves toward the child by the
                                            // shift. For example, base 3000 plus 150 gives 3150,
                                            // and the point moves from 1930 to 1780 mm from the
                                            // child's far side.
                                            if (baseSpacing + ouiDistance <= 3600)
                                            {
                                                for (int r = 0; r < regionBlock.GroupBounds.Count; r++)
                                                {
                                                    XYZ pSd = R1Conpoint.GetExtendPoint(vecBuffer, ouiDistance.MmToFoot());
                                                    // Every copy of the old point is replaced across all
                                                    // group bounds: Point, Points, and the wall points
                                                    // on both point data and group bound program data.
                                                    // Equals compares coordinates exactly, so only
                                                    // identical copies are replaced.
                                                    for (int d = 0; d < regionBlock.GroupBounds[r].PointDatas.Count; d++)
                                                    {
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].Point.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].Point = pSd;
                                                        for (int p = 0; p < regionBlock.GroupBounds[r].PointDatas[d].Points.Count; p++)
                                                        {
                                                            if (regionBlock.GroupBounds[r].PointDatas[d].Points[p].Equals(R1Conpoint))
                                                                regionBlock.GroupBounds[r].PointDatas[d].Points[p] = pSd;
                                                        }
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint = pSd;
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint = pSd;
                                                    }
                                                    if (regionBlock.GroupBounds[r].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.LeftWallPoint = pSd;
                                                    if (regionBlock.GroupBounds[r].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.RightWallPoint = pSd;

                                                }
                                            }
                                            else
                                            {
                                                // Otherwise the point is pulled back from the child
                                                // instead. The shift is 2100 minus the distance,
                                                // rounded up to 50 mm: 1930 gives 170, which becomes
                                                // 200. pN1 then sits 2130 mm from the far side, and
                                                // pN2, 1800 mm farther toward it, sits 330 mm from
                                                // it.
                                                ouiDistance = 2100 - conDMBuffer.FootToMm();
                                                if (!(ouiDistance % 50 == 0))
                                                    ouiDistance = (ouiDistance + 50) - (ouiDistance % 50);
                                                var pN1 = R1Conpoint.GetExtendPoint(vecBuffer.Negate(), ouiDistance.MmToFoot());
                                                var pN2 = pN1.GetExtendPoint(vecBuffer, 1800.MmToFoot());
                                                for (int r = 0; r < regionBlock.GroupBounds.Count; r++)
                                                {
                                                    for (int d = 0; d < regionBlock.GroupBounds[r].PointDatas.Count; d++)
                                                    {
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].Point.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].Point = pN1;
                                                        for (int p = 0; p < regionBlock.GroupBounds[r].PointDatas[d].Points.Count; p++)
                                                        {
                                                            if (regionBlock.GroupBounds[r].PointDatas[d].Points[p].Equals(R1Conpoint))
                                                            {
                                                                // pN2 is appended to Points only when it lies along
                                                                // vecBuffer from the old point. The loop also visits
                                                                // the appended entry, but it never equals the old
                                                                // point. The old slot then takes pN1.
                                                                if (regionBlock.GroupBounds[r].PointDatas[d].Points[p].GetVector(pN2).IsVectorsEqual(vecBuffer, false, 0.01))
                                                                {
                                                                    regionBlock.GroupBounds[r].PointDatas[d].Points.Add(pN2);
                                                                }

                                                                regionBlock.GroupBounds[r].PointDatas[d].Points[p] = pN1;
                                                            }
                                                        }
                                                        // Wall points that referred to the old point take
                                                        // pN2, the point nearer the child, not pN1.
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint = pN2;
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint = pN2;
                                                    }
                                                    if (regionBlock.GroupBounds[r].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.LeftWallPoint = pN2;
                                                    if (regionBlock.GroupBounds[r].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.RightWallPoint = pN2;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With zero base spacing, the distance to the child's
                                            // far side is added to the RightWallDistance of
                                            // newRecBound. If the sum fits within 3600 mm, the
                                            // point moves so its distance to that side is half the
                                            // sum. For example, 2000 plus 1000 gives 3000, half is
                                            // 1500, and the shift is 500. This shift is not
                                            // rounded to 50 mm.
                                            double combinedSpacing = Math.Round(conDMBuffer.FootToMm() + newRecBound.ProgramData.RightWallDistance.FootToMm());
                                            if (combinedSpacing <= 3600)
                                            {
                                                combinedSpacing = combinedSpacing / 2;
                                                ouiDistance = conDMBuffer.FootToMm() - combinedSpacing;
                                                for (int r = 0; r < regionBlock.GroupBounds.Count; r++)
                                                {
                                                    // The target point is the same on every pass,
                                                    // because it depends only on the old point and the
                                                    // shift.
                                                    XYZ pSd = R1Conpoint.GetExtendPoint(vecBuffer, ouiDistance.MmToFoot());
                                                    for (int d = 0; d < regionBlock.GroupBounds[r].PointDatas.Count; d++)
                                                    {
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].Point.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].Point = pSd;
                                                        for (int p = 0; p < regionBlock.GroupBounds[r].PointDatas[d].Points.Count; p++)
                                                        {
                                                            if (regionBlock.GroupBounds[r].PointDatas[d].Points[p].Equals(R1Conpoint))
                                                                regionBlock.GroupBounds[r].PointDatas[d].Points[p] = pSd;
                                                        }
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint = pSd;
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint = pSd;
                                                    }
                                                    if (regionBlock.GroupBounds[r].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.LeftWallPoint = pSd;
                                                    if (regionBlock.GroupBounds[r].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.RightWallPoint = pSd;

                                                }
                                            }
                                            else
                                            {
                                                // A sum above 3600 mm uses the same pull-back and
                                                // split as the nonzero base spacing case: pN1 is
                                                // pulled back, and pN2 lies 1800 mm from it toward
                                                // the child.
                                                ouiDistance = 2100 - conDMBuffer.FootToMm();
                                                if (!(ouiDistance % 50 == 0))
                                                    ouiDistance = (ouiDistance + 50) - (ouiDistance % 50);
                                                var pN1 = R1Conpoint.GetExtendPoint(vecBuffer.Negate(), ouiDistance.MmToFoot());
                                                var pN2 = pN1.GetExtendPoint(vecBuffer, 1800.MmToFoot());
                                                for (int r = 0; r < regionBlock.GroupBounds.Count; r++)
                                                {
                                                    for (int d = 0; d < regionBlock.GroupBounds[r].PointDatas.Count; d++)
                                                    {
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].Point.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].Point = pN1;
                                                        for (int p = 0; p < regionBlock.GroupBounds[r].PointDatas[d].Points.Count; p++)
                                                        {
                                                            if (regionBlock.GroupBounds[r].PointDatas[d].Points[p].Equals(R1Conpoint))
                                                            {
                                                                // As above, pN2 is added only when it lies in the
                                                                // direction of the child from the old point, and
                                                                // then the slot is overwritten with pN1.
                                                                if (regionBlock.GroupBounds[r].PointDatas[d].Points[p].GetVector(pN2).IsVectorsEqual(vecBuffer, false, 0.01))
                                                                {
                                                                    regionBlock.GroupBounds[r].PointDatas[d].Points.Add(pN2);
                                                                }
                                                                regionBlock.GroupBounds[r].PointDatas[d].Points[p] = pN1;
                                                            }

                                                        }
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.LeftWallPoint = pN2;
                                                        if (regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                            regionBlock.GroupBounds[r].PointDatas[d].ProgramData.RightWallPoint = pN2;
                                                    }
                                                    if (regionBlock.GroupBounds[r].ProgramData.LeftWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.LeftWallPoint = pN2;
                                                    if (regionBlock.GroupBounds[r].ProgramData.RightWallPoint.Equals(R1Conpoint))
                                                        regionBlock.GroupBounds[r].ProgramData.RightWallPoint = pN2;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (pointData.Point.GetProject(conBoundBuffer.GetLine()).DistanceTo(pointData.Point).FootToMm() > 2100)
                                {
                                    var firstRegionBlock = probound.Key;
                                    CreateSprayMain(ref firstRegionBlock);
                                    regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == probound.Key ? firstRegionBlock : k.Key, k => k.Value);
                                    break;
                                }
                                // When the child has children of its own, each of them is laid out
                                // by a recursive call and swapped back into the child's
                                // dictionary. This is reached for every point that did not break
                                // out of the loop above.
                                if (probound.Key.ChildrenRegionBlockPostProBound.Count != 0)
                                {
                                    var firstRegionBlock = probound.Key;
                                    // Rebuilds the parent dictionary with the same child instance
                                    // as its key.
                                    regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == probound.Key ? firstRegionBlock : x.Key, x => x.Value);
                                    foreach (var bound in probound.Key.ChildrenRegionBlockPostProBound)
                                    {
                                        var newRegionBlock = bound.Key;
                                        CreateSprayMain(ref newRegionBlock);
                                        // The new dictionary is assigned while the old one is
                                        // being enumerated; the foreach keeps walking the original
                                        // dictionary it started with.
                                        probound.Key.ChildrenRegionBlockPostProBound = probound.Key.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == bound.Key ? newRegionBlock : k.Key, k => k.Value);
                                    }
                                }

                            }
                            #endregion
                            // Only the first group bound matching the shared curve is handled for
                            // each child.
                            break;
                        }
                    }
                }
            }
            #endregion
            else
            {
                // A block without children is laid out from its own curves with no extension
                // segments.
                var groupBounds = RectangularLayout(regionBlock.Curves, null);
                if (groupBounds == null || groupBounds.Count == 0)
                    return;
                // As in the other branch, results are copied by matching curves within 0.01, and
                // unmatched group bounds keep their data.
                for (int i = 0; i < regionBlock.GroupBounds.Count; i++)
                {
                    foreach (var group in groupBounds)
                    {
                        if (regionBlock.GroupBounds[i].Curve.IsEqual(group.Curve, 0.01))
                        {
                            regionBlock.GroupBounds[i].PointDatas = group.PointDatas;
                            regionBlock.GroupBounds[i].ProgramData = group.ProgramData;
                        }
                    }
                }
            }
        }
    }
}
