/*
 * Route-geometry helpers for fire-hydrant pipe routing in a Revit model, working on Line and Curve
 * lists. JudgeTheNumberOfFights counts crossings between route lines and reference lines.
 * HandlingIndividualPipes trims a curve list by pipe positions and then prunes curves left with an
 * unconnected end. ProcessingRoute reshapes a route so it runs from a start point to a reference
 * line, re-searching through SafePath when map data is given. GetWallRectangle builds a square
 * outline around each distinct wall endpoint. All coordinates and tolerances are in Revit's
 * internal feet, with millimetre values converted through MmToFoot.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.Model.GraphicDataModel.Info.ResidentialWater;
using ObnoRex.RevitCommon.Model.GraphicDataModel.Info.ResidentialWater.DataFrom;
#endregion

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 消防栓计算
    /// </summary>
    public partial class FireHydrantRoutingCmd : YjBaseCommand
    {
        #region 方法

        /// <summary>
        /// 判断路线经过墙的条数
        /// </summary>
        /// <returns></returns>
        public int JudgeTheNumberOfFights(List<Line> lines, List<Line> referLines)
        {
            // The count is taken over every pair of route line and reference line, so each pair
            // adds at most one. For example, 3 route lines and 2 reference lines with 4 non-null
            // intersection results return 4.
            int num = 0;
            // SetCurvesZ(0) is applied to the caller's own list before any intersection test, so
            // the caller sees that change after this method returns.
            lines.SetCurvesZ(0);
            foreach (var line in lines)
            {
                foreach (var curve in referLines)
                {
                    // Only a non-null result from GetInterPoint is counted as a crossing; no other
                    // property of the point is checked.
                    var pt = curve.GetInterPoint(line);
                    if (pt != null)
                    {
                        num++;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// 处理单个管－针对管没有相连处理
        /// </summary>
        public void HandlingIndividualPipes(List<Pipe> pipes, ref List<Curve> curves, List<Pipe> referPipes,
            out StringBuilder catchMessage)
        {
            // The message builder is created empty, and nothing in this method appends to it.
            catchMessage = new StringBuilder();
            // Each reference pipe contributes one point, GetEvaluate on its curve with the Z of
            // the first curve's evaluated point. The pruning loop below counts these points as
            // connections.
            var points = new List<XYZ>();
            foreach (var referPipe in referPipes)
            {
                var p1 = referPipe.GetCurve().GetEvaluate();
                // curves.First() is read here, so curves must be non-empty whenever referPipes is
                // non-empty.
                p1 = p1.UniteZ(curves.First().GetEvaluate().Z);
                points.Add(p1);
            }
            // Each pipe removes at most one curve: the first one with an endpoint within 0.1 ft
            // (about 30 mm) of the pipe's evaluated point, compared at the same Z.
            for (int i = 0; i < pipes.Count; i++)
            {
                // Stopping once the list is empty also keeps the curves.First() call below from
                // running on an empty list.
                if (curves.Count == 0)
                {
                    break;
                }
                var pipe = pipes[i];
                var p2 = pipe.GetCurve().GetEvaluate();
                p2 = p2.UniteZ(curves.First().GetEvaluate().Z);
                var point1 = p2;
                for (int j = 0; j < curves.Count; j++)
                {
                    var p3 = curves[j].GetEndPoint(0);
                    var p4 = curves[j].GetEndPoint(1);
                    if (point1.IsEqual(p3, 0.1) || point1.IsEqual(p4, 0.1))
                    {
                        // Breaking straight after the removal keeps index j from running past the
                        // shortened list.
                        curves.Remove(curves[j]);
                        break;
                    }
                }
            }
            // A curve is kept only when both of its ends touch either a reference pipe point or an
            // end of another curve, within 0.1 ft. num counts connections at end 0 and num1 at end
            // 1.
            for (int i = 0; i < curves.Count; i++)
            {
                var point1 = curves[i].GetEndPoint(0);
                var point2 = curves[i].GetEndPoint(1);
                var num = 0;
                var num1 = 0;
                if (points.IsContains(point1))
                {
                    num++;
                }
                if (points.IsContains(point2))
                {
                    num1++;
                }
                for (int j = 0; j < curves.Count; j++)
                {
                    // The curve itself, and any curve IsEqual treats as the same within 0.1, is
                    // skipped, so overlapping duplicates do not count as connections for each
                    // other.
                    if (curves[j].IsEqual(curves[i], 0.1))
                        continue;
                    var cPoint1 = curves[j].GetEndPoint(0);
                    var cPoint2 = curves[j].GetEndPoint(1);
                    if (cPoint1.IsEqual(point1, 0.1) || cPoint2.IsEqual(point1, 0.1))
                    {
                        num++;
                    }
                    if (cPoint1.IsEqual(point2, 0.1) || cPoint2.IsEqual(point2, 0.1))
                    {
                        num1++;
                    }
                }
                // Both counts must be positive. A curve touching other curves only at one end is a
                // dangling branch and falls through to removal.
                if (num > 0 && num1 > 0)
                {
                    continue;
                }
                // Removing one curve can leave a neighbour with no connection at that end. Setting
                // i to -1 makes the loop increment restart the scan at index 0, and it ends only
                // after a full pass removes nothing. Example: in a chain A-B-C where only A's free
                // end touches a reference point, C goes first, then B, then A.
                curves.Remove(curves[i]);
                i = -1;
            }
        }

        /// <summary>
        /// 处理路线
        /// </summary>
        public void ProcessingRoute(ref List<Line> routeCurves, XYZ startPoint, XYZ endPoint,
            out StringBuilder catchMessage, List<Line> referCurves = null, MapDataInfo mapDataInfo = null, List<Curve> resistanceLines = null)
        {
            // catchMessage gets text only when no route is passed in.
            catchMessage = new StringBuilder();
            if (routeCurves != null && routeCurves.Count>0)
            {
                // The single-curve path snaps the route onto the reference lines. The multi-curve
                // path below may re-route through SafePath instead.
                if (routeCurves.Count == 1)
                {
                    if (referCurves == null || referCurves.Count == 0)
                    {
                        // With no reference lines, the lone curve becomes a straight start-to-end
                        // segment, and the method goes on to HandleCurves.
                        routeCurves[0] = Line.CreateBound(startPoint, endPoint);
                    }
                    else
                    {
                        // lines is a separate list holding the same Line objects, arranged from
                        // startPoint by SetLinesByFirst. routeCurves is only overwritten with it
                        // when no resistance line is crossed.
                        var curve = routeCurves.First().GetLine();
                        var lines = new List<Line>();
                        lines.AddRange(routeCurves);
                        WaterLine.SetLinesByFirst(curve, lines, startPoint);
                        try
                        {
                            if (resistanceLines != null && resistanceLines.Count > 0)
                            {
                                // When the arranged route crosses a resistance line, the original
                                // route is kept and a lead-in stub is added before it.
                                if (WaterLine.IsIntersetLines(lines, WaterLine.GetLinesByCurves(resistanceLines)))
                                {
                                    try
                                    {
                                        // The stub runs from startPoint to end 0 of the first
                                        // route curve and is made at least 300 mm long.
                                        var curve1 = Line.CreateBound(startPoint, routeCurves.First().GetEndPoint(0));
                                        if (curve1.Length > 300d.MmToFoot())
                                        {
                                        }
                                        else
                                        {
                                            // Worked example: a stub of 200 mm is extended by 300
                                            // − 200 = 100 mm, with both values in feet. A stub
                                            // already longer than 300 mm is left unchanged.
                                            double leng = 0;
                                            leng = 300d.MmToFoot() - curve1.Length;
                                            curve1 = curve1.Extend(leng, 1);
                                        }
                                        // The existing route is arranged from the stub's far end.
                                        // Inserting the stub at index 0 puts it first in the list.
                                        WaterLine.SetLinesByFirst(curve, routeCurves, curve1.GetEndPoint(1));
                                        routeCurves.Insert(0, curve1);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures are shown to the user, and processing continues
                                        // with whatever routeCurves holds at that point.
                                        ex.ShowExceptionMessage();
                                    }
                                }
                                else
                                {
                                    // When no resistance line is crossed, the arranged copy
                                    // replaces the route contents in place, so the caller's list
                                    // object is kept.
                                    routeCurves.Clear();
                                    routeCurves.AddRange(lines);
                                }
                            }
                            else
                            {
                                routeCurves.Clear();
                                routeCurves.AddRange(lines);
                            }

                        }
                        catch (Exception ex)
                        {
                            // If the outer block fails, routeCurves may still hold its original
                            // single curve, and the steps below run on that.
                            ex.ShowExceptionMessage();
                        }
                        //如果路线线已经存在于设计好的回路中，那么直接传入
                        //直接传入线，取靠近endpoint的终点
                        if (endPoint.DistanceTo(routeCurves.First().GetEndPoint(0)) <
                            endPoint.DistanceTo(routeCurves.First().GetEndPoint(1)))
                        {
                            // endPoint is a by-value parameter, so this reassignment affects only
                            // the rest of this method, not the caller.
                            endPoint = routeCurves.First().GetEndPoint(0);
                        }
                        else
                        {
                            endPoint = routeCurves.First().GetEndPoint(1);
                        }
                        // The reference line nearest to the snapped end decides whether any
                        // joining is needed.
                        var referCurve = WaterLine.GetNearLine(endPoint, referCurves);
                        // This early return also skips the final HandleCurves call.
                        if (endPoint.IsInLine(referCurve, true))
                        {
                            //endPoint在样比线上不再进行处理
                            return;
                        }
                        //获取后生成的路线的第一条线
                        Line hCurve = null;
                        // hCurve is the first route line with an end within 0.001 ft of endPoint.
                        // endPoint was just taken from an end of routeCurves.First(), so that
                        // first line is the one checked first.
                        foreach (var line in routeCurves)
                        {
                            if (endPoint.IsEqual(line.GetEndPoint(0), 0.001)
                                || endPoint.IsEqual(line.GetEndPoint(1), 0.001))
                            {
                                hCurve = line;
                                break;
                            }
                        }
                        if (hCurve != null && referCurve != null)
                        {
                            // A parallel reference line gets no intersection work. A closing
                            // segment is added only if endPoint and hCurve's nearer end are more
                            // than 0.01 ft apart.
                            if (hCurve.IsParallel(referCurve))
                            {
                                XYZ bPoint = null;
                                if (endPoint.DistanceTo(hCurve.GetEndPoint(0)) <
                                    endPoint.DistanceTo(hCurve.GetEndPoint(1)))
                                {
                                    bPoint = hCurve.GetEndPoint(0);
                                }
                                else
                                {
                                    bPoint = hCurve.GetEndPoint(1);
                                }
                                if (endPoint.DistanceTo(bPoint) > 0.01)
                                {
                                    routeCurves.Add(Line.CreateBound(endPoint, bPoint));
                                }
                            }
                            else
                            {
                                // For non-parallel lines, the intersection point drives two edits:
                                // the reference line is extended to reach it, then hCurve is
                                // rebuilt or extended to meet it.
                                var interPoints = hCurve.GetInterPoint(referCurve);
                                if (interPoints != null)
                                {
                                    if (interPoints.IsInLine(referCurve, true))
                                    {
                                        //hCurve与referCurve相交于referCurve上
                                        //endPoint点要延长至该交点
                                        //interPoints与referCurve相交于referCurve上
                                        //referCurve要延长至该交点
                                        //之后将hCurve按照和interPoints的交点组成新的线，并替换原来的流程
                                        if (interPoints.DistanceTo(referCurve.GetEndPoint(0)) <
                                            interPoints.DistanceTo(referCurve.GetEndPoint(1)))
                                        {
                                            // The reference line is extended from the end nearer
                                            // the intersection by exactly that end's distance to
                                            // it. For example, a line from (0,0) to (10,0) with
                                            // the intersection at (-2,0) is extended by 2 from end
                                            // 0.
                                            routeCurves.Remove(referCurve);
                                            // Which Extend mode is passed depends on whether the
                                            // line's Direction equals the direction from end 0 to
                                            // end 1. The branch below tests the opposite
                                            // direction, from end 1 to end 0.
                                            if (referCurve.Direction.IsEqual(Line.CreateBound(referCurve.GetEndPoint(0), referCurve.GetEndPoint(1)).Direction.GetNormal()))
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(0).DistanceTo(interPoints),1));
                                            }
                                            else
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(0).DistanceTo(interPoints), 2));
                                            }
                                        }
                                        else
                                        {
                                            // This mirrors the branch above when end 1 is nearer
                                            // the intersection.
                                            routeCurves.Remove(referCurve);
                                            if (referCurve.Direction.IsEqual(Line.CreateBound(referCurve.GetEndPoint(1), referCurve.GetEndPoint(0)).Direction.GetNormal()))
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(1).DistanceTo(interPoints), 2));
                                            }
                                            else
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(1).DistanceTo(interPoints), 1));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //hCurve与referCurve相交于referCurve延长线上
                                        //endPoint点要延长至该交点
                                        //之后将hCurve按照和链接前的交点组成新的线，并替换原来的流程，
                                        if (interPoints.DistanceTo(referCurve.GetEndPoint(0)) <
                                            interPoints.DistanceTo(referCurve.GetEndPoint(1)))
                                        {
                                            // The intersection lies only on the reference line's
                                            // extension. The same nearer-end distance is used
                                            // here, but the mode pairing differs from the on-line
                                            // branch.
                                            routeCurves.Remove(referCurve);
                                            if (referCurve.Direction.IsEqual(Line.CreateBound(referCurve.GetEndPoint(0), referCurve.GetEndPoint(1)).Direction.GetNormal()))
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(0).DistanceTo(interPoints), 1));
                                            }
                                            else
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(0).DistanceTo(interPoints), 2));
                                            }
                                        }
                                        else
                                        {
                                            routeCurves.Remove(referCurve);
                                            if (referCurve.Direction.IsEqual(Line.CreateBound(referCurve.GetEndPoint(1), referCurve.GetEndPoint(0)).Direction.GetNormal()))
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(1).DistanceTo(interPoints), 1));
                                            }
                                            else
                                            {
                                                routeCurves.Add(referCurve.Extend(referCurve.GetEndPoint(1).DistanceTo(interPoints), 2));
                                            }
                                        }
                                    }
                                    // If the intersection lies on hCurve, hCurve is replaced by a
                                    // straight line from startPoint to the intersection.
                                    if (interPoints.IsInLine(hCurve, true))
                                    {
                                        routeCurves.Remove(hCurve);
                                        routeCurves.Add(Line.CreateBound(startPoint, interPoints));
                                    }
                                    else
                                    {
                                        // Otherwise hCurve is extended from its end nearer the
                                        // intersection by that end's distance to it, with the mode
                                        // chosen by the same direction test.
                                        if (interPoints.DistanceTo(hCurve.GetEndPoint(0)) <
                                            interPoints.DistanceTo(hCurve.GetEndPoint(1)))
                                        {
                                            routeCurves.Remove(hCurve);
                                            if (hCurve.Direction.IsEqual(Line.CreateBound(hCurve.GetEndPoint(0), hCurve.GetEndPoint(1)).Direction.GetNormal()))
                                            {
                                                routeCurves.Add(hCurve.Extend(hCurve.GetEndPoint(0).DistanceTo(interPoints), 1));
                                            }
                                            else
                                            {
                                                routeCurves.Add(hCurve.Extend(hCurve.GetEndPoint(0).DistanceTo(interPoints), 2));
                                            }
                                        }
                                        else
                                        {
                                            routeCurves.Remove(hCurve);
                                            if (hCurve.Direction.IsEqual(
                                                Line.CreateBound(hCurve.GetEndPoint(1), hCurve.GetEndPoint(0))
                                                    .Direction.GetNormal()))
                                            {
                                                routeCurves.Add(hCurve.Extend(hCurve.GetEndPoint(1).DistanceTo(interPoints), 1));
                                            }
                                            else
                                            {
                                                routeCurves.Add(hCurve.Extend(hCurve.GetEndPoint(1).DistanceTo(interPoints), 2));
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
                    // With two or more curves, the route is first arranged so it begins at
                    // startPoint and ends at endPoint.
                    WaterLine.SetLinesFirstAndlast(ref routeCurves, startPoint, endPoint);
                    // A new route is searched for only when map data is supplied. Without it, the
                    // arranged route goes straight to HandleCurves.
                    if (mapDataInfo != null)
                    {
                        Line hCurve = null;
                        // referCurves is read without a null check, so it must be supplied
                        // whenever mapDataInfo is. hCurve becomes the first reference line that
                        // endPoint lies on.
                        foreach (var line in referCurves)
                        {
                            if (endPoint.IsInLine(line, true))
                            {
                                hCurve = line;
                                break;
                            }
                        }
                        if (hCurve != null && hCurve.Origin != null)
                        {
                            // A route whose last line already runs parallel to that reference line
                            // is left as is, and HandleCurves is skipped.
                            if (routeCurves.Last().IsParallel(hCurve))
                            {
                                return;
                            }
                            //endpoint在referCurves中直接用esdfs重绘路线
                            var astirsLines = SafePath.GetPath(Doc, startPoint, endPoint, mapDataInfo, 300,
                                SearchType.Esdfs);
                            // A search that returns no path, null or empty, only shows a dialog
                            // and leaves routeCurves unchanged.
                            var lines = new List<Line>();
                            if (astirsLines == null)
                            {
                                TaskDialog.Show("a", "没有路线");
                            }
                            else if (astirsLines.Count == 0)
                            {
                                TaskDialog.Show("a", "进这个了");
                            }
                            else
                            {
                                foreach (AstirsLine astirsLine in astirsLines)
                                {
                                    // Segments 0.01 ft long or shorter are dropped before building
                                    // lines, which keeps Line.CreateBound away from near-zero
                                    // lengths.
                                    if (astirsLine.Start.DistanceTo(astirsLine.End) > 0.01)
                                    {
                                        lines.Add(Line.CreateBound(astirsLine.Start, astirsLine.End));
                                    }
                                }
                                WaterLine.SetLinesFirstAndlast(ref lines, startPoint, endPoint);
                                // The forward result is used only if it arrives along the
                                // reference line, meaning its last line is parallel to hCurve.
                                if (lines.Last().IsParallel(hCurve))
                                {
                                    routeCurves = lines;
                                }
                                else
                                {
                                    // Otherwise the search runs again from endPoint to startPoint,
                                    // with the same map data and the same parameters.
                                    astirsLines = SafePath.GetPath(Doc, endPoint, startPoint, mapDataInfo, 300,
                                        SearchType.Esdfs);
                                    if (astirsLines == null)
                                    {
                                        TaskDialog.Show("a", "没有路线");
                                    }
                                    else if (astirsLines.Count == 0)
                                    {
                                        TaskDialog.Show("a", "进这个了");
                                    }
                                    else
                                    {
                                        lines = new List<Line>();
                                        foreach (AstirsLine astirsLine in astirsLines)
                                        {
                                            if (astirsLine.Start.DistanceTo(astirsLine.End) > 0.01)
                                            {
                                                lines.Add(Line.CreateBound(astirsLine.Start, astirsLine.End));
                                            }
                                        }
                                        // The reverse result is ordered from endPoint to
                                        // startPoint, so its first line is the one tested against
                                        // hCurve. If accepted, it is stored in that order.
                                        WaterLine.SetLinesFirstAndlast(ref lines, endPoint, startPoint);
                                        if (lines.First().IsParallel(hCurve))
                                        {
                                            routeCurves = lines;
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
                // An empty or null route is the only case that writes to catchMessage, and it
                // returns before HandleCurves.
                catchMessage.AddLine("没有传入的路线");
                return;
            }
            // HandleCurves runs only on paths that reach the end without an early return.
            routeCurves.HandleCurves();
        }

        #region 计算墙与房的矩形框

        /// <summary>
        /// 计算墙端点处的矩形框
        /// </summary>
        public static List<List<Curve>> GetWallRectangle(List<Wall> walls)
        {
            // Walls whose endpoints coincide exactly share one box. A shared point is found
            // through IsContains against every endpoint seen so far.
            var resultList = new List<List<Curve>>();
            var points = new List<XYZ>();
            foreach (var wall in walls)
            {
                var line = wall.GetCurve().GetLine();
                // normals holds the vectors GetVertical returns for the wall direction. Its first
                // and last entries set the two sideways offsets, and normal is the wall direction
                // itself.
                var normals = line.Direction.GetVertical();
                var normal = line.Direction;
                // dis is half the wall thickness plus a 70 mm clearance. For a 200 mm wall, dis =
                // 100 + 70 = 170 mm, expressed in feet.
                var dis = wall.Width / 2 + 70.MmToFoot();
                var sPoint = line.GetEndPoint(0);
                var ePoint = line.GetEndPoint(1);
                // A box is built only for an endpoint not seen before. The point is added to
                // points afterwards either way, so later walls skip it.
                if (!sPoint.IsContains(points))
                {
                    var curves = new List<Curve>();
                    // The endpoint is offset sideways by dis along each perpendicular vector. Each
                    // of those points is then moved ±dis along the wall direction to give four
                    // corners.
                    var ptas = sPoint.GetExtendPoint(normals.First(), dis);
                    var ptes = sPoint.GetExtendPoint(normals.Last(), dis);
                    var ptab = ptas.GetExtendPoint(normal, dis);
                    var ptae = ptas.GetExtendPoint(normal.Negate(), dis);
                    var pteb = ptes.GetExtendPoint(normal, dis);
                    var ptee = ptes.GetExtendPoint(normal.Negate(), dis);
                    // The first two edges run along the wall direction, one on each side. The last
                    // two close the box across the wall.
                    curves.Add(Line.CreateBound(ptab, ptae));
                    curves.Add(Line.CreateBound(pteb, ptee));
                    curves.Add(Line.CreateBound(ptab, pteb));
                    curves.Add(Line.CreateBound(ptae, ptee));
                    resultList.Add(curves);
                }
                points.Add(sPoint);
                if (!ePoint.IsContains(points))
                {
                    var curves = new List<Curve>();
                    // The same box construction is repeated for the wall's end point, skipped if
                    // that point already has a box.
                    var ptas = ePoint.GetExtendPoint(normals.First(), dis);
                    var ptes = ePoint.GetExtendPoint(normals.Last(), dis);
                    var ptab = ptas.GetExtendPoint(normal, dis);
                    var ptae = ptas.GetExtendPoint(normal.Negate(), dis);
                    var pteb = ptes.GetExtendPoint(normal, dis);
                    var ptee = ptes.GetExtendPoint(normal.Negate(), dis);
                    curves.Add(Line.CreateBound(ptab, ptae));
                    curves.Add(Line.CreateBound(pteb, ptee));
                    curves.Add(Line.CreateBound(ptab, pteb));
                    curves.Add(Line.CreateBound(ptae, ptee));
                    resultList.Add(curves);
                }
                points.Add(ePoint);
            }

            // The result holds one four-edge list per distinct endpoint. An empty wall list
            // returns an empty list.
            return resultList;
        }
        #endregion

        #endregion
    }
}
