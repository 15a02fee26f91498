/*
 * Fills in sprinkler layout data for a spray region block, then walks its nested child blocks.
 * When the block has children, its edges that match a child's recorded boundary curve can collect
 * extra line segments, sized by the length of the shared edge. Those segments go with the block's
 * curves into RectangularLayout, the returned point and program data are copied onto the matching
 * GroupBounds, and the block is set to independent. Each child is then checked against the parent
 * points measured from one of the child's edges: it is recursed into, or set to extend while
 * parent points are shifted or split in two. A block without children goes through
 * RectangularLayout with no extra segments, and all updates land on the block objects in place.
 */
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.AddInModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using System.Windows.Controls;
using System.Windows.Input;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.WindowElement;
using System.Windows.Interop;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {
        /// <summary>
        /// 将父级房间往外的面积补充完整
        /// </summary>
        public void test2(ref TestProject.RegionSplit.SprayRegionBlock regionBlock)
        {
            // The count of ChildrenRegionBlockPostProBound picks the path. With children, extra
            // segments are built and the children are handled after the layout; with none, the
            // else branch at the end only runs the layout. Each entry pairs a child block (Key)
            // with a curve (Value) that is compared against this block's own curves and
            // GroupBounds.
            if (regionBlock.ChildrenRegionBlockPostProBound.Count != 0)
            {
                // Collects the extra segments for each edge of this block before they are handed
                // to RectangularLayout. One edge can receive segments from several children, hence
                // a list per key.
                Dictionary<Curve,List<Curve>> NewCurveDics = new Dictionary<Curve, List<Curve>>();
                // Every curve of the block is checked against every child, so the work grows with
                // edges times children.
                foreach (Curve curveif in regionBlock.Curves)
                {

                    foreach (var childBound in regionBlock.ChildrenRegionBlockPostProBound)
                    {
                        // Only a child whose recorded boundary curve equals this edge within 0.01
                        // contributes segments to it.
                        if (JtCurve.IsEqual(curveif, childBound.Value, 0.01))
                        {
                            Curve sharedEdge = null;
                            // The first child curve whose line overlaps this edge's line decides
                            // sharedEdge. The break below stops the search there even when that
                            // overlap is rejected, so a later child curve is never tried.
                            foreach (Curve tempcu in childBound.Key.Curves)
                            {
                                if (JtLine.GetOverlappingLine(JtCurve.GetLine(curveif), JtCurve.GetLine(tempcu)) != null)
                                {
                                    sharedEdge = JtLine.GetOverlappingLine(JtCurve.GetLine(curveif), JtCurve.GetLine(tempcu));
                                    // If the overlap is shorter than the child's own curve, the
                                    // child edge is not fully covered by the parent edge. The
                                    // child is then skipped by setting sharedEdge to null.
                                    if (sharedEdge.Length < tempcu.Length)
                                    {
                                        sharedEdge = null;
                                    }
                                    break;
                                }
  
                            }
                            // Either no child curve overlapped the edge or the first overlap was
                            // rejected above, so this child adds nothing for this edge.
                            if (sharedEdge == null)
                            {
                                continue;
                            }
                            
                            // Keyed by curve, each entry carries that child bound's IsBoundElement
                            // flag. FirstOrDefault and LastOrDefault on this map give the two ends
                            // and flags used below.
                            Dictionary<Curve,bool> newRecBoundCurves = new Dictionary<Curve, bool>();
                            foreach (TestProject.RegionSplit.SprayRecBoundInfo regionsprayrec in childBound.Key.GroupBounds)
                            {
                                // Child bounds whose normalized direction compares equal to this
                                // edge's under IsVectorsEqual are dropped, so the kept ones are
                                // the bounds not running along the edge.
                                if (!JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(regionsprayrec.Curve).Direction), JtXYZ.GetNormal(JtCurve.GetLine(curveif).Direction), false))
                                {
                                    newRecBoundCurves.Add(regionsprayrec.Curve, regionsprayrec.IsBoundElement);
                                }
                            }
                            // Only the first kept bound's length is tested. If it exceeds 800 mm,
                            // say 900 mm, this child is skipped; 800 mm or less goes on.
                            if (JtUnitConversion.FootToMm(newRecBoundCurves.FirstOrDefault().Key.Length) > 800)//格栅直径设置一个固定值,使用左端点进行处理
                            {
                                continue;
                            }
                            // The evaluated points of the first and last kept bounds are projected
                            // onto this edge's line. The segments below are therefore laid on the
                            // edge itself, measured between these two ends.
                            XYZ pointOne = JtXYZ.GetProject(JtCurve.GetEvaluate(newRecBoundCurves.FirstOrDefault().Key), JtCurve.GetLine(curveif));
                            XYZ pointTwo = JtXYZ.GetProject(JtCurve.GetEvaluate(newRecBoundCurves.LastOrDefault().Key), JtCurve.GetLine(curveif));


                            // The rounded length of sharedEdge in millimetres chooses among three
                            // cases: under 1800, 1800 to 3600 inclusive, and over 3600. Rounding
                            // moves a 1799.6 mm edge into the middle case.
                            if (Math.Round(JtUnitConversion.FootToMm(sharedEdge.Length)) < 1800)
                            {
                                // A short shared edge needs just one of the two end flags to add a
                                // segment.
                                if (newRecBoundCurves.FirstOrDefault().Value|| newRecBoundCurves.LastOrDefault().Value)
                                {
                                    // Spans pointOne to pointTwo, inset 100 mm at each end. With
                                    // ends at 0 and 1500 mm along the edge, the segment runs from
                                    // 100 to 1400 mm.
                                    Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(100)));
                                    // Appends to the edge's existing list or starts a new one; the
                                    // same add-or-create step follows every segment below.
                                    if (NewCurveDics.ContainsKey(curveif))
                                    {
                                        NewCurveDics[curveif].Add(newLins);
                                    }
                                    else
                                    {
                                        NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                    }
                                }
                            }
                            else if (Math.Round(JtUnitConversion.FootToMm(sharedEdge.Length)) <= 3600)//因为后面需要将格栅向中部推移
                            {
                                // Below 3600 mm a centred segment is possible when both ends are
                                // flagged. Exactly 3600 mm falls to the else branch and only gets
                                // end segments.
                                if (Math.Round(JtUnitConversion.FootToMm(sharedEdge.Length)) < 3600)
                                {
                                    if (newRecBoundCurves.FirstOrDefault().Value&& newRecBoundCurves.LastOrDefault().Value)
                                    {
                                        // Both ends are inset 1800 mm. With ends at 0 and 4000 mm,
                                        // the segment runs from 1800 to 2200 mm.
                                        Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(1800)), JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(1800)));
                                        if (NewCurveDics.ContainsKey(curveif))
                                        {
                                            NewCurveDics[curveif].Add(newLins);
                                        }
                                        else
                                        {
                                            NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                        }
                                    }
                                    else
                                    {
                                        // With one or neither end flagged, each flagged end gets
                                        // its own segment; if neither is flagged, nothing is
                                        // added.
                                        if (newRecBoundCurves.FirstOrDefault().Value)
                                        {
                                            // Both endpoints lie on the way from pointOne toward
                                            // pointTwo, at 100 mm and 1800 mm, giving a 1700 mm
                                            // segment next to pointOne.
                                            Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(1800)));
                                            if (NewCurveDics.ContainsKey(curveif))
                                            {
                                                NewCurveDics[curveif].Add(newLins);
                                            }
                                            else
                                            {
                                                NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                            }
                                        }
                                        if (newRecBoundCurves.LastOrDefault().Value)
                                        {
                                            // Mirrors the pointOne segment: it runs from 100 mm to
                                            // 1800 mm in from pointTwo toward pointOne.
                                            Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(1800)));
                                            if (NewCurveDics.ContainsKey(curveif))
                                            {
                                                NewCurveDics[curveif].Add(newLins);
                                            }
                                            else
                                            {
                                                NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // At exactly 3600 mm each flagged end gets its own 100 to 1800
                                    // mm segment, even when both ends are flagged. Two segments
                                    // result in that case, and no centred one.
                                    if (newRecBoundCurves.FirstOrDefault().Value)
                                    {
                                        Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(1800)));
                                        if (NewCurveDics.ContainsKey(curveif))
                                        {
                                            NewCurveDics[curveif].Add(newLins);
                                        }
                                        else
                                        {
                                            NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                        }
                                    }
                                    if (newRecBoundCurves.LastOrDefault().Value)
                                    {
                                        Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(1800)));
                                        if (NewCurveDics.ContainsKey(curveif))
                                        {
                                            NewCurveDics[curveif].Add(newLins);
                                        }
                                        else
                                        {
                                            NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                        }
                                    }
                                }
                            }
                            else
                            {

                                // Over 3600 mm the same end-only rule applies as at exactly 3600
                                // mm.
                                if (newRecBoundCurves.FirstOrDefault().Value)
                                {
                                    Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointOne, JtXYZ.GetVector(pointOne, pointTwo), JtUnitConversion.MmToFoot(1800)));
                                    if (NewCurveDics.ContainsKey(curveif))
                                    {
                                        NewCurveDics[curveif].Add(newLins);
                                    }
                                    else
                                    {
                                        NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                    }
                                }
                                if (newRecBoundCurves.LastOrDefault().Value)
                                {
                                    Line newLins = Line.CreateBound(JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(100)), JtXYZ.GetExtendPoint(pointTwo, JtXYZ.GetVector(pointTwo, pointOne), JtUnitConversion.MmToFoot(1800)));
                                    if (NewCurveDics.ContainsKey(curveif))
                                    {
                                        NewCurveDics[curveif].Add(newLins);
                                    }
                                    else
                                    {
                                        NewCurveDics.Add(curveif, new List<Curve>() { newLins });
                                    }
                                }
                            }
                        }
                    }
                }

                // The block's curves and the gathered segments go to RectangularLayout. A null or
                // empty result returns at once, leaving GroupBounds, Place and every child as they
                // were.
                List<TestProject.RegionSplit.SprayRecBoundInfo> newBounds= RectangularLayout(regionBlock.Curves, NewCurveDics);
                if (newBounds == null || newBounds.Count == 0)
                {
                    return;
                }
                // Each group bound takes PointDatas and ProgramData from every returned bound
                // whose curve equals its own within 0.01. When several match, the last one wins; a
                // group bound with no match keeps its old data.
                for (int i = 0; i < regionBlock.GroupBounds.Count; i++)
                {
                    foreach (TestProject.RegionSplit.SprayRecBoundInfo sprayBound in newBounds)
                    {
                        if (JtCurve.IsEqual(regionBlock.GroupBounds[i].Curve, sprayBound.Curve,0.01))
                        {
                            regionBlock.GroupBounds[i].PointDatas = sprayBound.PointDatas;
                            regionBlock.GroupBounds[i].ProgramData = sprayBound.ProgramData;
                        }
                    }
                }
                // Set once the layout succeeds and before any child is looked at, so it holds
                // however the child pass below turns out.
                regionBlock.Place = TestProject.RegionSplit.PlaceTypes.independent;


                // Second pass: each child is compared with the parent points just placed on the
                // group bound it shares with this block.
                foreach (var probound in regionBlock.ChildrenRegionBlockPostProBound)
                { 
                    for (int j = 0; j < regionBlock.GroupBounds.Count; j++)
                    {
                        // Only the first group bound equal to the child's boundary curve is
                        // handled, because the break at the end of this block leaves the j loop
                        // after it.
                        if (JtCurve.IsEqual(probound.Value, regionBlock.GroupBounds[j].Curve,0.01))
                        {
                            Curve tempcrve = null;
                            // Picks the first child curve whose line neither intersects (tolerance
                            // 0) nor overlaps the line of the shared group bound. This edge,
                            // tempcrve, is the reference that parent point distances and
                            // projections are measured against.
                            foreach (Curve tempcu in probound.Key.Curves)
                            {
                                if (JtLine.GetIntersectionPoint(JtCurve.GetLine(tempcu), JtCurve.GetLine(regionBlock.GroupBounds[j].Curve), 0) == null&& JtLine.GetOverlappingLine(JtCurve.GetLine(tempcu), JtCurve.GetLine(regionBlock.GroupBounds[j].Curve)) == null)
                                {
                                    tempcrve = tempcu;
                                    break;
                                }
                            }
                            
                            
                            // Both are overwritten for each point in the point loop below; neither
                            // keeps a value from an earlier point.
                            double lengthMin = 0;
                            XYZ pointMin = null;
                            bool isIn = true;//默认所有点均在房间中做延伸
                            // If any parent point on this group bound projects inside the extent
                            // of tempcrve, isIn becomes false and the point-by-point handling
                            // below runs.
                            foreach (var pointData in regionBlock.GroupBounds[j].PointDatas)
                            {
                                if (JtXYZ.IsInLine(JtXYZ.GetProject(pointData.Point, JtCurve.GetLine(tempcrve)),tempcrve,false))
                                {
                                    isIn = false;
                                    break;
                                }
                            }
                            // When no point faces tempcrve, the child is laid out on its own by
                            // recursion. The children map is then rebuilt around the returned
                            // block, and this child is done.
                            if (isIn)
                            {
                                TestProject.RegionSplit.SprayRegionBlock blockCurve = probound.Key;
                                test2(ref blockCurve);
                               // ToDictionary builds a new map in which this child's entry is
                               // keyed by blockCurve and keeps its boundary curve value; other
                               // entries are copied as they are.
                               regionBlock.ChildrenRegionBlockPostProBound =regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == probound.Key ? blockCurve : k.Key, k => k.Value);

                              break;
                            }
                            // Each parent point on the shared group bound is handled in turn until
                            // a branch breaks out.
                            foreach (var pointData in regionBlock.GroupBounds[j].PointDatas)
                            {
                                pointMin = pointData.Point;
                                // lengthMin is the perpendicular distance from this point to the
                                // line of tempcrve, and pointMin is the point itself.
                                lengthMin = JtXYZ.GetProject(pointData.Point, JtCurve.GetLine(tempcrve)).DistanceTo(pointData.Point);
                                // vectorOne runs from the point toward tempcrve's line, and every
                                // shift below moves along it or against it.
                                XYZ vectorOne = JtXYZ.GetVector(pointMin, JtXYZ.GetProject(pointMin, JtCurve.GetLine(tempcrve)));

                                // The rounded distance must be over 1800 and at most 2100 mm. For
                                // example, 1800.4 rounds to 1800 and is out, 2100.4 rounds to 2100
                                // and is in, and 2100.6 goes to the else branch.
                                if (Math.Round(JtUnitConversion.FootToMm(lengthMin)) > 1800 && Math.Round(JtUnitConversion.FootToMm(lengthMin)) <= 2100)//在两消防区间内
                                {
                                    // isCon turns false when a child edge shares only part of its
                                    // length with the group bound. The child is then recursed and
                                    // no more points are examined.
                                    bool isCon = true;
                                    foreach (Curve tempcu in probound.Key.Curves)
                                    {
                                        if (JtLine.GetOverlappingLine(JtCurve.GetLine(tempcu), JtCurve.GetLine(regionBlock.GroupBounds[j].Curve)) != null)
                                        {
                                            // Compares the overlap length and the child edge
                                            // length exactly, so any difference, however small,
                                            // counts as a partial overlap.
                                            if (JtLine.GetOverlappingLine(JtCurve.GetLine(tempcu), JtCurve.GetLine(regionBlock.GroupBounds[j].Curve)).Length != tempcu.Length)//父级需要有剩余
                                            {
                                                TestProject.RegionSplit.SprayRegionBlock blockCurve = probound.Key;
                                                test2(ref blockCurve);
                                                regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == probound.Key ? blockCurve : k.Key, k => k.Value);

                                                isCon = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (!isCon)
                                    {
                                        break;
                                    }
                                    // Only a point whose projection lies within tempcrve is moved.
                                    // The child is marked extend and the map is rebuilt around it.
                                    if (JtXYZ.IsInLine(JtXYZ.GetProject(pointData.Point, JtCurve.GetLine(tempcrve)), tempcrve, false))
                                    {
                                        TestProject.RegionSplit.SprayRegionBlock blockCurve = probound.Key;
                                        // The child object is changed in place, so probound.Key
                                        // carries the extend state as well.
                                        blockCurve.Place = TestProject.RegionSplit.PlaceTypes.extend;
                                        regionBlock.ChildrenRegionBlockPostProBound= regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == probound.Key ? blockCurve : x.Key, x => x.Value);
                                        //更改父级绘制状态
                                        double move = Math.Round(JtUnitConversion.FootToMm(lengthMin) - 1800);
                                        // Rounds move up to the next multiple of 50: 1930 mm gives
                                        // 130, then 130 + 50 - 30 = 150. Rounded distances of 1801
                                        // to 2100 put move between 0 and 300, a multiple of 50
                                        // after this step.
                                        if (move % 50 != 0)
                                        {
                                            move = move + 50 - move % 50;
                                        }
                                        // curve ends up as the last group bound whose direction
                                        // compares unequal to the shared group bound's. It is read
                                        // only in the branch where BaseSprinklerDistance is zero.
                                        TestProject.RegionSplit.SprayRecBoundInfo curve = null;
                                        foreach (var groupBound in regionBlock.GroupBounds)
                                        {
                                            //取出和父级同向的一根线便于平移使用
                                            if (!JtXYZ.IsVectorsEqual(JtXYZ.GetNormal(JtCurve.GetLine(groupBound.Curve).Direction), JtXYZ.GetNormal(JtCurve.GetLine(regionBlock.GroupBounds[j].Curve).Direction), false))
                                            {
                                                curve = groupBound;
                                            }
                                        }
                                        // The first point's BaseSprinklerDistance selects the
                                        // rule. A nonzero value uses that distance; zero uses
                                        // lengthMin plus the RightWallDistance of curve.
                                        if (regionBlock.GroupBounds[j].PointDatas[0].ProgramData.BaseSprinklerDistance != 0)
                                        {

                                            double baseDistance = Math.Round(JtUnitConversion.FootToMm(regionBlock.GroupBounds[j].PointDatas[0].ProgramData.BaseSprinklerDistance));
                                            // If the base distance plus move stays within 3600 mm,
                                            // the point slides toward tempcrve by move; otherwise
                                            // it is split in two. For example, base 3000 and move
                                            // 150 give 3150, so a point 1930 mm out ends about
                                            // 1780 mm from the line.
                                            if (baseDistance + move <= 3600 )
                                            {
                                                for (int k = 0; k < regionBlock.GroupBounds.Count; k++)
                                                {
                                                    // newPoint is the same for every k. It replaces
                                                    // pointMin wherever it occurs in any group bound, as
                                                    // a point and as a wall point, so entries that held
                                                    // the point stay in step.
                                                    XYZ newPoint = JtXYZ.GetExtendPoint(pointMin, vectorOne, JtUnitConversion.MmToFoot(move));
                                                    for (int kk=0;kk< regionBlock.GroupBounds[k].PointDatas.Count;kk++)
                                                    {
                                                        // Matching uses Equals against pointMin, so only
                                                        // entries holding that same value are rewritten.
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].Point.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].Point = newPoint;
                                                        }
                                                        for (int kkk =0;kkk< regionBlock.GroupBounds[k].PointDatas[kk].Points.Count;kkk++)
                                                        {
                                                            if (regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk].Equals(pointMin))
                                                            {
                                                                regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk] = newPoint;
                                                            }
                                                        }

                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint = newPoint;
                                                        }
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint = newPoint;
                                                        }
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.LeftWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.LeftWallPoint = newPoint;
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.RightWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.RightWallPoint = newPoint;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Here the point moves away from tempcrve so that it
                                                // sits at least 2100 mm out. A point at 1930 mm
                                                // gives 170, rounded up to 200, so it lands about
                                                // 2130 mm out.
                                                move = 2100 - JtUnitConversion.FootToMm(lengthMin);
                                                if (move % 50 != 0)
                                                {
                                                    move = move + 50 - move % 50;
                                                }
                                                // Negating vectorOne moves this point away from
                                                // tempcrve.
                                                XYZ newPointOne = JtXYZ.GetExtendPoint(pointMin, vectorOne.Negate(), JtUnitConversion.MmToFoot(move));
                                                // Adds a second point 1800 mm back toward tempcrve,
                                                // about 330 mm from its line in the 1930 mm example.
                                                XYZ newPointTwo = JtXYZ.GetExtendPoint(newPointOne, vectorOne, JtUnitConversion.MmToFoot(1800));
                                                for (int k = 0; k < regionBlock.GroupBounds.Count; k++)
                                                {
                                                    for (int kk = 0; kk < regionBlock.GroupBounds[k].PointDatas.Count; kk++)
                                                    {
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].Point.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].Point = newPointOne;
                                                        }
                                                        for (int kkk = 0; kkk < regionBlock.GroupBounds[k].PointDatas[kk].Points.Count; kkk++)
                                                        {
                                                            if (regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk].Equals(pointMin))
                                                            {
                                                                // newPointTwo is appended only when the direction
                                                                // from the matched point to it compares equal to
                                                                // vectorOne. The loop rereads Count, so the appended
                                                                // point is also visited, but it does not equal
                                                                // pointMin.
                                                                if (JtXYZ.IsVectorsEqual(JtXYZ.GetVector(regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk], newPointTwo), vectorOne, false))//判断是否在原点的位移的正方向
                                                                {
                                                                    regionBlock.GroupBounds[k].PointDatas[kk].Points.Add(newPointTwo);
                                                                }
                                                                // The matched entry itself becomes newPointOne, so
                                                                // the list ends up holding both points.
                                                                regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk] = newPointOne;
                                                            }
                                                        }
                                                        // Wall points follow newPointTwo, the point nearer
                                                        // tempcrve, while Point and Points entries take
                                                        // newPointOne.
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint = newPointTwo;
                                                        }
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint = newPointTwo;
                                                        }
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.LeftWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.LeftWallPoint = newPointTwo;
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.RightWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.RightWallPoint = newPointTwo;
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Adds this point's distance to tempcrve and the
                                            // RightWallDistance of curve, both in millimetres, and
                                            // rounds the sum.
                                            double baseDistance = Math.Round(JtUnitConversion.FootToMm(lengthMin) + JtUnitConversion.FootToMm(curve.ProgramData.RightWallDistance));
                                            if (baseDistance <= 3600 )
                                            {
                                                // Halving the sum places the point at that half
                                                // distance from tempcrve. For example, 1950 plus
                                                // 1200 gives 3150, half is 1575, so move is 375.
                                                // Unlike the other branches, move is not rounded to
                                                // 50 here.
                                                baseDistance = baseDistance / 2;
                                                move = JtUnitConversion.FootToMm(lengthMin) - baseDistance;
                                           
                                                // The same replace-everywhere pass as the nonzero
                                                // case, using this move.
                                                for (int k = 0; k < regionBlock.GroupBounds.Count; k++)
                                                {
                                                    XYZ newPoint = JtXYZ.GetExtendPoint(pointMin, vectorOne, JtUnitConversion.MmToFoot(move));
                                                    for (int kk = 0; kk < regionBlock.GroupBounds[k].PointDatas.Count; kk++)
                                                    {
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].Point.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].Point = newPoint;
                                                        }
                                                        for (int kkk = 0; kkk < regionBlock.GroupBounds[k].PointDatas[kk].Points.Count; kkk++)
                                                        {
                                                            if (regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk].Equals(pointMin))
                                                            {
                                                                regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk] = newPoint;
                                                            }
                                                        }

                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint = newPoint;
                                                        }
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint = newPoint;
                                                        }
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.LeftWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.LeftWallPoint = newPoint;
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.RightWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.RightWallPoint = newPoint;
                                                    }
                                                }
                                            }
                                            else//另一个点向另一侧进行移动
                                            {
                                                // When the sum exceeds 3600 mm, the point is split
                                                // into two exactly as in the nonzero branch: at
                                                // least 2100 mm out and 1800 mm apart.
                                                move = 2100 - JtUnitConversion.FootToMm(lengthMin);
                                                if (move % 50 != 0)
                                                {
                                                    move = move + 50 - move % 50;
                                                }
                                                XYZ newPointOne = JtXYZ.GetExtendPoint(pointMin, vectorOne.Negate(), JtUnitConversion.MmToFoot(move));
                                                XYZ newPointTwo = JtXYZ.GetExtendPoint(newPointOne, vectorOne, JtUnitConversion.MmToFoot(1800));
                                                // Point and Points get newPointOne, with newPointTwo
                                                // appended under the same direction check, and wall
                                                // points get newPointTwo.
                                                for (int k = 0; k < regionBlock.GroupBounds.Count; k++)
                                                {
                                                    for (int kk = 0; kk < regionBlock.GroupBounds[k].PointDatas.Count; kk++)
                                                    {
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].Point.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].Point = newPointOne;
                                                        }
                                                        for (int kkk = 0; kkk < regionBlock.GroupBounds[k].PointDatas[kk].Points.Count; kkk++)
                                                        {
                                                            if (regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk].Equals(pointMin))
                                                            {
                                                                if (JtXYZ.IsVectorsEqual(JtXYZ.GetVector(regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk], newPointTwo), vectorOne, false))//判断是否在原点的位移的正方向
                                                                {
                                                                    regionBlock.GroupBounds[k].PointDatas[kk].Points.Add(newPointTwo);
                                                                }
                                                                regionBlock.GroupBounds[k].PointDatas[kk].Points[kkk] = newPointOne;
                                                            }
                                                        }
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.LeftWallPoint = newPointTwo;
                                                        }
                                                        if (regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint.Equals(pointMin))
                                                        {
                                                            regionBlock.GroupBounds[k].PointDatas[kk].ProgramData.RightWallPoint = newPointTwo;
                                                        }
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.LeftWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.LeftWallPoint = newPointTwo;
                                                    }
                                                    if (regionBlock.GroupBounds[k].ProgramData.RightWallPoint.Equals(pointMin))
                                                    {
                                                        regionBlock.GroupBounds[k].ProgramData.RightWallPoint = newPointTwo;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Uses the unrounded distance, so together with the rounded
                                    // test above, only a point beyond 2100.5 mm lands here. Such a
                                    // point sends the child through its own layout and stops the
                                    // point loop; points at 1800.5 mm or less do nothing here.
                                    if (JtUnitConversion.FootToMm(lengthMin) > 2100)
                                    {
                                        TestProject.RegionSplit.SprayRegionBlock blockCurve = probound.Key;
                                        test2(ref blockCurve);
                                        regionBlock.ChildrenRegionBlockPostProBound  = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == probound.Key ? blockCurve : k.Key, k => k.Value);
                                        break;
                                    }
                                }
                                // Checked after every point that does not break out. If the child
                                // has children of its own, each grandchild is laid out by
                                // recursion and the child's map is rebuilt around it.
                                if (probound.Key.ChildrenRegionBlockPostProBound.Count != 0)//20181229判断子房间是否还有边界线
                                {
                                    TestProject.RegionSplit.SprayRegionBlock blockCurve = probound.Key;
                                    // Rebuilds the parent's map with this child's key. blockCurve
                                    // is probound.Key itself here, so the entries keep the same
                                    // keys and values.
                                    regionBlock.ChildrenRegionBlockPostProBound = regionBlock.ChildrenRegionBlockPostProBound.ToDictionary(x => x.Key == probound.Key ? blockCurve : x.Key, x => x.Value);//更新后的边界房间
                                    foreach (var bound in probound.Key.ChildrenRegionBlockPostProBound)
                                    {
                                        TestProject.RegionSplit.SprayRegionBlock Block =bound.Key;
                                        test2(ref Block);
                                        probound.Key.ChildrenRegionBlockPostProBound = probound.Key.ChildrenRegionBlockPostProBound.ToDictionary(k => k.Key == bound.Key ? Block : k.Key, k => k.Value);
                                    }
                                 
                                }
                            }
                            // Leaves the j loop once the first matching group bound is done.
                            break;//获取长度最小的消防口寻找到距墙最近的点即可

                        }
             
                    }
                }
            }
            else
            {
                // With no children, the curves go to RectangularLayout with a null segment map. An
                // empty or null result leaves the block as it was.
                List<TestProject.RegionSplit.SprayRecBoundInfo> newBounds = RectangularLayout(regionBlock.Curves,null);
                if (newBounds == null || newBounds.Count == 0)
                {
                    return;
                }
                // Copies data by curve match in the same way as the child path, but Place is left
                // unchanged and no recursion follows.
                for (int i = 0; i < regionBlock.GroupBounds.Count; i++)
                {
                    foreach (TestProject.RegionSplit.SprayRecBoundInfo sprayBound in newBounds)
                    {
                        if (JtCurve.IsEqual(regionBlock.GroupBounds[i].Curve, sprayBound.Curve,0.01))
                        {
                            regionBlock.GroupBounds[i].PointDatas = sprayBound.PointDatas;
                            regionBlock.GroupBounds[i].ProgramData = sprayBound.ProgramData;
                        }
                    }
                }
            }
        }
    }
}
