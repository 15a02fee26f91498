/*
 * Moves sprinkler points that sit on a corner shared by two adjacent boundary edges of a spray
 * region, then places a family instance at each resulting point. Audit takes the region's distinct
 * edges in the order LineGroupSorting leaves them and visits each consecutive pair, wrapping from
 * the last edge back to the first. For each pair it finds the matching GroupBounds entries, their
 * common point and the intersection of their lines. When that point lies more than 1800 mm from
 * the intersection, it is stepped in 100 mm increments along one direction and then the other. An
 * accepted shift is written into every GroupBounds record that holds the old point, so later pairs
 * read the moved position, and placement happens last in one transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using TestProject.RegionSplit;
using ObnoRex.ResidentialWaterMonomer.FunctionModule.AutomaticLinkagePipeNetwork.PipelineLayout.PipelineArrangement;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class FireSprayCmd : YjBaseCommand
    {

        public void Audit(SprayRegionBlock regionBlock)
        {
            //处理重叠情况
            //先判断点位距离单元边界最近的单元边
            List<Curve> boundCurves = new List<Curve>();
            // Curves can repeat in regionBlock.Curves; filtering them through IsContains keeps one
            // copy of each edge, so an edge is not paired with itself.
            foreach (var curve in regionBlock.Curves)
            {
                if (!boundCurves.IsContains(curve))
                {
                    boundCurves.Add(curve);
                }
            }
            boundCurves.LineGroupSorting();
            // Each i pairs edge i with edge i + 1, and the last edge pairs with edge 0, which
            // closes the loop around the region.
            for (int i = 0; i < boundCurves.Count; i++)
            {
                // If no GroupBounds curve matches an edge within 0.01, that info stays a newly
                // constructed SprayRecBoundInfo.
                SprayRecBoundInfo sprayRecBoundInfo1 = new SprayRecBoundInfo();
                SprayRecBoundInfo sprayRecBoundInfo2 = new SprayRecBoundInfo();

                if (i == boundCurves.Count - 1)
                {
                    foreach (var item1 in regionBlock.GroupBounds)
                    {
                        if (boundCurves[i].IsEqual(item1.Curve, 0.01))
                        {
                            sprayRecBoundInfo1 = item1;
                            break;
                        }
                    }
                    foreach (var item2 in regionBlock.GroupBounds)
                    {
                        if (boundCurves[0].IsEqual(item2.Curve, 0.01))
                        {
                            sprayRecBoundInfo2 = item2;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var item1 in regionBlock.GroupBounds)
                    {
                        if (boundCurves[i].IsEqual(item1.Curve, 0.01))
                        {
                            sprayRecBoundInfo1 = item1;
                            break;
                        }
                    }
                    foreach (var item2 in regionBlock.GroupBounds)
                    {
                        if (boundCurves[i + 1].IsEqual(item2.Curve, 0.01))
                        {
                            sprayRecBoundInfo2 = item2;
                            break;
                        }
                    }
                }
                // Holds a point that both edges' point data share within 0.001; when several
                // match, the last match found is kept.
                XYZ point = null;
                foreach (var item in sprayRecBoundInfo1.PointDatas)
                {
                    foreach (var item1 in sprayRecBoundInfo2.PointDatas)
                    {
                        if (item.Point.IsEqual(item1.Point, 0.001))
                        {
                            point = item.Point;
                        }
                    }
                }

                // tmpPoint is where the two edges' lines cross, the corner that every 1800 mm
                // check measures against.
                var tmpPoint = sprayRecBoundInfo1.Curve.GetLine().GetInterPoint(sprayRecBoundInfo2.Curve.GetLine());
                // tmp1 runs from the shared point to its projection on the second edge's line,
                // held at the point's height; tmp2 does the same toward the first edge. Their
                // directions feed n1 and n2.
                Line tmp1 = Line.CreateBound(point, point.GetProject(sprayRecBoundInfo2.Curve.GetLine()).UniteZ(point.Z));
                Line tmp2 = Line.CreateBound(point, point.GetProject(sprayRecBoundInfo1.Curve.GetLine()).UniteZ(point.Z));

                // The step budget for each edge is 3600 mm minus that edge's base sprinkler
                // distance, counted in 100 mm steps. A base distance of 3000 mm gives s1 = 600 and
                // count1 = 6, so the shift is at most 600 mm; a base distance of 3600 mm or more
                // leaves no steps. Only the edge's first point data is read.
                var s1 = 3600 - Math.Round(sprayRecBoundInfo1.PointDatas[0].ProgramData.BaseSprinklerDistance.FootToMm());
                var count1 = s1 / 100;

                var s2 = 3600 - Math.Round(sprayRecBoundInfo2.PointDatas[0].ProgramData.BaseSprinklerDistance.FootToMm());
                var count2 = s2 / 100;

                var n1 = tmp1.Direction.GetNormal();
                var n2 = tmp2.Direction.GetNormal();

                // The point is lifted to tmpPoint's height, so the distance is measured in the
                // plane of the intersection. Points already within 1800 mm of the corner are left
                // where they are.
                if (point.UniteZ(tmpPoint.Z).DistanceTo(tmpPoint) > 1800.MmToFoot())
                {
                    bool flag = true;
                    XYZ tmp3 = null;
                    // The edge with the smaller budget moves first. With s1 = 400 and s2 = 600,
                    // the point moves along n1 for up to 4 steps and then along n2 for up to 6
                    // steps.
                    if (s1 < s2)
                    {
                        // Each step is measured from the original point, so step j lands j × 100
                        // mm away. A step within 1800 mm of the intersection cancels the whole
                        // move. A step within 300 mm of the second edge's line is kept and ends
                        // this direction, and if neither test is met the last step is kept.
                        for (int j = 1; j <= count1; j++)
                        {
                            tmp3 = point.GetExtendPoint(n1, 100.MmToFoot() * j);
                            if (tmp3.UniteZ(tmpPoint.Z).DistanceTo(tmpPoint) < 1800.MmToFoot())
                            {
                                flag = false;
                                break;
                            }
                            if (tmp3.GetProject(sprayRecBoundInfo2.Curve.GetLine()).UniteZ(tmp3.Z).DistanceTo(tmp3).FootToMm() <= 300)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Mirrors the loop above. It moves along n2 and stops early once a step is
                        // within 300 mm of the first edge's line.
                        for (int j = 1; j <= count2; j++)
                        {
                            tmp3 = point.GetExtendPoint(n2, 100.MmToFoot() * j);
                            if (tmp3.UniteZ(tmpPoint.Z).DistanceTo(tmpPoint) < 1800.MmToFoot())
                            {
                                flag = false;
                                break;
                            }
                            if (tmp3.GetProject(sprayRecBoundInfo1.Curve.GetLine()).UniteZ(tmp3.Z).DistanceTo(tmp3).FootToMm() <= 300)
                            {
                                break;
                            }
                        }
                    }
                    // The second direction is tried only if the first never came within 1800 mm.
                    // Its steps start from the first direction's result, so tmp3 combines the
                    // shifts of both directions.
                    if (flag)
                    {
                        // If the first loop never ran because its budget was under one step, the
                        // second direction starts from the original point.
                        XYZ passPoint = tmp3 ?? point;
                        if (s1 < s2)
                        {
                            for (int j = 1; j <= count2; j++)
                            {
                                tmp3 = passPoint.GetExtendPoint(n2, 100.MmToFoot() * j);
                                if (tmp3.UniteZ(tmpPoint.Z).DistanceTo(tmpPoint) < 1800.MmToFoot())
                                {
                                    flag = false;
                                    break;
                                }
                                if (tmp3.GetProject(sprayRecBoundInfo1.Curve.GetLine()).UniteZ(tmp3.Z).DistanceTo(tmp3).FootToMm() <= 300)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            for (int j = 1; j <= count1; j++)
                            {
                                tmp3 = passPoint.GetExtendPoint(n1, 100.MmToFoot() * j);
                                if (tmp3.UniteZ(tmpPoint.Z).DistanceTo(tmpPoint) < 1800.MmToFoot())
                                {
                                    flag = false;
                                    break;
                                }
                                if (tmp3.GetProject(sprayRecBoundInfo2.Curve.GetLine()).UniteZ(tmp3.Z).DistanceTo(tmp3).FootToMm() <= 300)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // tmp3 is set whenever either loop ran at least once, so even a step that
                    // never reached the 1800 mm limit is written back; a step within 1800 mm of
                    // the intersection cleared the flag and is not.
                    if (flag && tmp3 != null)
                    {
                        // Every record whose wall points, point, point list or per-point wall
                        // points match the old point within 0.001 is rewritten. This moves the
                        // shared corner in every bound that references it, not just in the two
                        // edges of this pair.
                        for (int j = 0; j < regionBlock.GroupBounds.Count; j++)
                        {
                            if (regionBlock.GroupBounds[j].ProgramData.LeftWallPoint.IsEqual(point, 0.001))
                            {
                                regionBlock.GroupBounds[j].ProgramData.LeftWallPoint = tmp3;
                            }
                            if (regionBlock.GroupBounds[j].ProgramData.RightWallPoint.IsEqual(point, 0.001))
                            {
                                regionBlock.GroupBounds[j].ProgramData.RightWallPoint = tmp3;
                            }
                            for (int m = 0; m < regionBlock.GroupBounds[j].PointDatas.Count; m++)
                            {
                                if (regionBlock.GroupBounds[j].PointDatas[m].Point.IsEqual(point, 0.001))
                                {
                                    regionBlock.GroupBounds[j].PointDatas[m].Point = tmp3;
                                }
                                for (int k = 0; k < regionBlock.GroupBounds[j].PointDatas[m].Points.Count; k++)
                                {

                                    if (regionBlock.GroupBounds[j].PointDatas[m].Points[k].IsEqual(point, 0.001))
                                    {
                                        regionBlock.GroupBounds[j].PointDatas[m].Points[k] = tmp3;
                                    }
                                }
                                if (regionBlock.GroupBounds[j].PointDatas[m].ProgramData.LeftWallPoint.IsEqual(point, 0.001))
                                {
                                    regionBlock.GroupBounds[j].PointDatas[m].ProgramData.LeftWallPoint = tmp3;
                                }
                                if (regionBlock.GroupBounds[j].PointDatas[m].ProgramData.RightWallPoint.IsEqual(point, 0.001))
                                {
                                    regionBlock.GroupBounds[j].PointDatas[m].ProgramData.RightWallPoint = tmp3;
                                }
                            }
                        }
                    }

                }
            }
            // Gathers the point lists after all corner moves, so any moved points are placed at
            // their new positions. Only Points is read here, not Point, and IsContains drops
            // repeats, so a corner listed by two edges gets one instance.
            List<XYZ> points = new List<XYZ>();
            foreach (var sprayInfo in regionBlock.GroupBounds)
            {
                foreach (var item in sprayInfo.PointDatas)
                {
                    foreach (var p in item.Points)
                    {
                        if (!points.IsContains(p))
                        {
                            points.Add(p);
                        }
                    }
                }
            }
            // All placements run inside one transaction, so they are committed together.
            using (Transaction transaction = new Transaction(RevitCommon.Command.YjBaseCommand.Doc, "创建点位"))
            {
                transaction.Start();
                // The family symbol has to be active before NewFamilyInstance can place it, so it
                // is activated inside the transaction.
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                }
                for (int i = 0; i < points.Count; i++)
                {
                    // Each instance goes at its point on the active view's GenLevel as a
                    // non-structural element.
                    RevitCommon.Command.YjBaseCommand.Doc.Create.NewFamilyInstance(points[i], symbol, RevitCommon.Command.YjBaseCommand.Doc.ActiveView.GenLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                }
                transaction.Commit();
            }
        }
    }
}
