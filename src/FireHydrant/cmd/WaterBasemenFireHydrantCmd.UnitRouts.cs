/*
 * Plans pipe routes as chains of Revit Line segments that must avoid wall and box outlines and
 * must not conflict with pipe-box lines. It also orders several unit routes along one wall so that
 * each accepted route becomes an obstacle for the routes found after it. SetRoute fixes up one
 * route's ends: it tries the segments forward, then reversed, then with the caller's connecting
 * legs, and it enforces 240 mm minimum / 250 mm offset rules at the bends. SetLastLine and IsExit
 * move a segment that lies inside an outline by a clearance distance and recheck for conflicts.
 * GetRouts and TwoPointRout share the mutable obstacle state (initialCurves and
 * initialMapDataInfo): each accepted route is inflated, added to the curves and the map is rebuilt
 * before the next search.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.formparticular;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System.Windows.Forms;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.data;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// 设置具体路线
        /// </summary>
        /// <param name="newLine1"></param>
        /// <param name="newLine2"></param>
        /// <param name="startPoint"></param>
        /// <param name="enPoint"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <param name="pipeBoxLines"></param>
        /// <param name="lines"></param>
        public void SetRoute(Line newLine1, Line newLine2, XYZ startPoint, XYZ enPoint,
            Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> pipeBoxLines, ref List<Line> lines, bool isDealWallLine = false)
        {
            // A single-segment route is tried three ways: forward, reversed, and wrapped in
            // newLine1/newLine2. A multi-segment route goes through SetLastLine instead.
            if (lines.Count == 1)
            {
                // The forward attempt works on a copy, so the caller's list is still intact for
                // the reversed attempt if this one is rejected.
                List<Line> line1Copy = JtLine.CopyLines(lines);
                WaterLine.SetLinesFirstAndlast(ref line1Copy, startPoint, enPoint);
                bool isExit = FireHydrantUtil.IsExit(line1Copy, wallAndBoxLines);
                int fightCount = FightCount(line1Copy, pipeBoxLines);
                // A route is accepted only when it has no wall exit and FightCount returns -1,
                // which is the no-conflict value used throughout this class.
                if (!isExit && fightCount == -1)
                {
                    lines = new List<Line>();
                    lines.AddRange(line1Copy);
                }
                else
                {
                    // Builds the reverse route: the segments are visited last to first and each
                    // has its endpoints swapped, so the chain runs from enPoint back to
                    // startPoint.
                    List<Line> getLines = new List<Line>();
                    for (int i = lines.Count - 1; i >= 0; i--)
                    {
                        getLines.Add(Line.CreateBound(lines[i].GetEndPoint(1), lines[i].GetEndPoint(0)));
                    }
                    // The endpoints are swapped here to match the reversed direction of travel.
                    WaterLine.SetLinesFirstAndlast(ref getLines, enPoint, startPoint);
                    bool getIsExit = FireHydrantUtil.IsExit(getLines, wallAndBoxLines);
                    int getFightCount = FightCount(getLines, pipeBoxLines);
                    if (!getIsExit && getFightCount == -1)
                    {
                        lines = new List<Line>();
                        lines.AddRange(getLines);
                    }
                    else
                    {
                        // When neither direction passes, the caller's connecting legs are added at
                        // both ends. For a single input segment this gives three segments, so the
                        // Count > 2 return below keeps it unchanged.
                        lines.Insert(0, newLine1);
                        lines.Add(newLine2);
                    }
                } 

                // A route of three or more segments is kept whole. Of one or two, the segment whose
                // tessellated points include startPoint becomes line1Obs and any other line2Obs.
                if (lines.Count > 2)
                {
                    return;
                }

                // Only accepted one- or two-segment routes reach this point. If more than one
                // segment contains startPoint, the last one checked becomes line1Obs.
                Line line1Obs = null;
                Line line2Obs = null;
                foreach (var l in lines)
                {
                    if (JtXYZ.IsContains(startPoint, l.Tessellate().ToList()))
                    {
                        line1Obs = l;
                    }
                    else
                    {
                        line2Obs = l;
                    }
                }
                // A first leg shorter than 240 mm (about 0.787 ft) is too short to keep. The bend
                // is moved to 250 mm past the start of line2Obs along its direction, and the route
                // is rebuilt as startPoint to newPoint to enPoint. For example, a 100 mm first leg
                // becomes a 250 mm leg measured from that start.
                if (line2Obs != null && line1Obs.Length < JtUnitConversion.MmToFoot(240))
                {
                    XYZ newPoint = JtXYZ.GetExtendPoint(line2Obs.GetEndPoint(0), line2Obs.Direction, JtUnitConversion.MmToFoot(250));
                    line1Obs = Line.CreateBound(startPoint, newPoint);
                    line2Obs = Line.CreateBound(newPoint, enPoint); 
                }

                // The same minimum applies to the second leg, but only when the route really has
                // two segments.
                if (lines.Count == 2)
                {
                    if (line2Obs.Length < JtUnitConversion.MmToFoot(240))
                    {
                        // Here the bend is pulled 250 mm back from the end of line1Obs, against
                        // its direction, so the short second leg is lengthened.
                        XYZ newPoint = JtXYZ.GetExtendPoint(line1Obs.GetEndPoint(1), line1Obs.Direction.Negate(), JtUnitConversion.MmToFoot(250));
                        line1Obs = Line.CreateBound(startPoint, newPoint);
                        line2Obs = Line.CreateBound(newPoint, enPoint);
                    }
                }
                // The result is always rebuilt as line1Obs followed by line2Obs when that exists,
                // which replaces whatever the accepted list held.
                lines = new List<Line>
                {
                    line1Obs,
                };
                if (line2Obs != null)
                {
                    lines.Add(line2Obs);
                }
            }
            else
            {
                // Routes with several segments keep their body, and only the leg into enPoint is
                // reworked.
                bool isSetLastLine = false;
                List<Line> line1Copy = new List<Line>();
                // isDealWallLine selects this class's SetLastLine, which can move a segment lying
                // inside an outline. Otherwise the FireHydrantUtil version is used.
                if (isDealWallLine)
                {
                    isSetLastLine = SetLastLine(lines, enPoint, wallAndBoxLines, pipeBoxLines,
                        out line1Copy, Doc);
                }
                else
                {
                    isSetLastLine = FireHydrantUtil.SetLastLine(lines, enPoint, wallAndBoxLines, pipeBoxLines, out line1Copy);
                }

                // On success the reworked copy replaces the route. Otherwise the tail is patched
                // geometrically and no conflict check is run.
                if (isSetLastLine)
                {
                    lines = new List<Line>();
                    lines.AddRange(line1Copy);
                }
                else
                {
                    // A final segment shorter than 240 mm is dropped first, so the new end leg
                    // starts from the previous bend rather than from a stub.
                    if (lines.Last().Length < JtUnitConversion.MmToFoot(240))
                    {
                        lines.Remove(lines.Last());
                    }
                    // The length of newLine2 decides the patch. A long connecting leg is replaced
                    // by a perpendicular drop from the last segment, and a short one by a 250 mm
                    // step back.
                    if (newLine2.Length > JtUnitConversion.MmToFoot(240))
                    {
                        // Projects enPoint onto the last segment. If enPoint already lies on it,
                        // the projection equals enPoint and nothing is changed.
                        XYZ lastPoint = JtXYZ.GetProject(enPoint, lines.Last());
                        if (!JtXYZ.IsEqual(lastPoint, enPoint))
                        {
                            lines[lines.Count - 1] = Line.CreateBound(lines.Last().GetEndPoint(0), lastPoint);
                            lines.Add(Line.CreateBound(lastPoint, enPoint));
                        }
                    }
                    else
                    {
                        // The bend is pulled 250 mm back from the end of the last segment. That
                        // segment is trimmed to the new point, and a new end leg runs from there
                        // to enPoint.
                        XYZ newEnd =
                            JtXYZ.GetExtendPoint(lines.Last().GetEndPoint(1), lines.Last().Direction.Negate(),
                                JtUnitConversion.MmToFoot(250));
                        newLine2 = Line.CreateBound(newEnd, enPoint);
                        lines[lines.Count - 1] = Line.CreateBound(lines.Last().GetEndPoint(0), newEnd);
                        lines.Add(newLine2);
                    }
                }
            }
        }

        /// <summary>
        /// 从当前线段通往项目中最后端点路由
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="enPoint"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <param name="pipeBoxLines"></param>
        /// <param name="line1Copy"></param>
        public bool SetLastLine(List<Line> lines, XYZ enPoint, Dictionary<ElementId, List<Line>> wallAndBoxLines,
            List<Line> pipeBoxLines, out List<Line> line1Copy, Document Doc = null)
        {
            // Returns true only when the reworked copy passes both the wall-exit test and the
            // pipe-box test. line1Copy is always set, so callers can use it on success.
            bool isSetLastLine = false;
            line1Copy = JtLine.CopyLines(lines);
            // The copy is reshaped so its last segment leads to enPoint before any checks run.
            WaterLine.SetLinesByLast(line1Copy.Last(), line1Copy, enPoint);
            // By default only the last one or two segments are checked. The exit handling below
            // replaces exitLines with the whole reworked route.
            List<Line> exitLines = new List<Line>();
            exitLines.Add(line1Copy.Last());
            if (line1Copy.Count >= 2)
                exitLines.Add(line1Copy[line1Copy.Count - 2]);
            bool isExit = FireHydrantUtil.IsExit(exitLines, wallAndBoxLines);
            if (isExit)
            {
                // The clearance is three times the minimum clear width, converted from mm to feet.
                // For example, a minClearWidth of 100 gives 300 mm, about 0.984 ft, and the
                // short-segment threshold below is 320 mm.
                double safeWidth = JtUnitConversion.MmToFoot(routClass.minClearWidth * 3);
                List<Line> getLines = JtLine.CopyLines(line1Copy);
                // Finds the segment that lies inside an outline, together with its neighbours
                // before and after it.
                Line exitLine = IsExit(getLines, wallAndBoxLines);
                int exitIndex = JtCurve.GetCurveIndex(exitLine, getLines);
                // A segment at index 0 has no previous neighbour, so in that case the route is
                // left as it is.
                if (exitIndex != 0)
                {
                    Line lastLine1 = getLines[exitIndex - 1];
                    Line lastLine2 = getLines[exitIndex + 1];
                    // The previous segment is short, so that bend is removed. The offending
                    // segment now starts at the start of the previous segment and runs to that
                    // point's projection onto the next segment, which becomes the new corner.
                    if (lastLine1.Length <= safeWidth + JtUnitConversion.MmToFoot(20))
                    {
                        XYZ point1 = lastLine1.GetEndPoint(0);
                        XYZ point2 = JtXYZ.GetProject(point1, lastLine2);
                        getLines[exitIndex] = Line.CreateBound(point1, point2);
                        getLines[exitIndex + 1] = Line.CreateBound(point2, lastLine2.GetEndPoint(1));
                        getLines.Remove(lastLine1);
                        // With no pipe-box lines the count stays -1. Only a count above 1 triggers
                        // the alternative taken from the unmodified line1Copy.
                        int withoutRepeatCount = -1;
                        if (pipeBoxLines != null)
                        {
                            withoutRepeatCount = GsPipesCmd.FightCount(getLines, pipeBoxLines);
                        }
                        if (withoutRepeatCount > 1)
                        {
                            List<Line> getLines1 = JtLine.CopyLines(line1Copy);
                            // The alternative removes the short next segment instead: its end is
                            // projected onto the previous segment, and the offending segment
                            // becomes the link from that projection to the end.
                            if (lastLine2.Length < safeWidth + JtUnitConversion.MmToFoot(20))
                            {
                                XYZ endPoint = lastLine2.GetEndPoint(1);
                                XYZ projectPoint = JtXYZ.GetProject(endPoint, lastLine1);
                                getLines1[exitIndex] = Line.CreateBound(projectPoint, endPoint);
                                getLines1[exitIndex - 1] = Line.CreateBound(lastLine1.GetEndPoint(0), projectPoint);
                                getLines1.Remove(lastLine2);
                                exitLines = getLines1;
                                line1Copy = getLines1;
                            }
                            else
                            {
                                // The next segment is long, so the offending segment is shifted by
                                // the clearance along the next segment's direction, and both
                                // neighbours are stretched to meet it.
                                XYZ exitDir = lastLine2.Direction;
                                XYZ extendPoint1 = JtXYZ.GetExtendPoint(lastLine1.GetEndPoint(1), exitDir, safeWidth);
                                XYZ extendPoint2 = JtXYZ.GetExtendPoint(lastLine2.GetEndPoint(0), exitDir, safeWidth);
                                getLines1[exitIndex] = Line.CreateBound(extendPoint1, extendPoint2);
                                getLines1[exitIndex + 1] = Line.CreateBound(extendPoint2, lastLine2.GetEndPoint(1));
                                getLines1[exitIndex - 1] = Line.CreateBound(lastLine1.GetEndPoint(0), extendPoint1);
                                exitLines = getLines1;
                                line1Copy = getLines1;
                            }
                        }
                        else
                        {
                            exitLines = getLines;
                            line1Copy = getLines;
                        }
                    }
                    else
                    {
                        // The previous segment is long, so the offending segment is moved back by
                        // the clearance toward the start of the previous segment. The previous
                        // segment gets shorter and the next one longer by that amount, so the
                        // route keeps its shape.
                        XYZ exitDir = lastLine1.Direction.Negate();
                        XYZ point1 = JtXYZ.GetExtendPoint(lastLine1.GetEndPoint(1), exitDir, safeWidth);
                        XYZ point2 = JtXYZ.GetExtendPoint(lastLine2.GetEndPoint(0), exitDir, safeWidth);
                        getLines[exitIndex] = Line.CreateBound(point1, point2);
                        getLines[exitIndex + 1] = Line.CreateBound(point2, lastLine2.GetEndPoint(1));
                        getLines[exitIndex - 1] = Line.CreateBound(lastLine1.GetEndPoint(0), point1);
                        int withoutRepeatCount = -1;
                        if (pipeBoxLines != null)
                        {
                            withoutRepeatCount = GsPipesCmd.FightCount(getLines, pipeBoxLines);
                        }
                        if (withoutRepeatCount > 1)
                        {
                            List<Line> getLines1 = JtLine.CopyLines(line1Copy);
                            if (lastLine2.Length < safeWidth)
                            {
                                XYZ endPoint = lastLine2.GetEndPoint(1);
                                XYZ projectPoint = JtXYZ.GetProject(endPoint, lastLine1);
                                getLines1[exitIndex] = Line.CreateBound(projectPoint, endPoint);
                                getLines1[exitIndex - 1] = Line.CreateBound(lastLine1.GetEndPoint(0), projectPoint);
                                getLines1.Remove(lastLine2);
                                exitLines = getLines1;
                                line1Copy = getLines1;
                            }
                            else
                            {
                                XYZ exitDir1 = lastLine2.Direction;
                                XYZ point11 = JtXYZ.GetExtendPoint(lastLine1.GetEndPoint(1), exitDir1, safeWidth);
                                XYZ point21 = JtXYZ.GetExtendPoint(lastLine2.GetEndPoint(0), exitDir1, safeWidth);
                                getLines[exitIndex] = Line.CreateBound(point11, point2);
                                getLines[exitIndex + 1] = Line.CreateBound(point21, lastLine2.GetEndPoint(1));
                                getLines[exitIndex - 1] = Line.CreateBound(lastLine1.GetEndPoint(0), point11);
                                exitLines = getLines;
                                line1Copy = getLines;
                            }
                        }
                        else
                        {
                            exitLines = getLines;
                            line1Copy = getLines;
                        }
                    }
                }
            }

            // The detail curves are drawn inside a transaction group that is rolled back, so they
            // do not stay in the document.
            using (TransactionGroup transGroup = new TransactionGroup(Doc, "TransactionGroup"))
            {
                transGroup.Start();
                ElectricCreateClass.CreateDetailCurve(Doc, line1Copy, "", null, false, true);
                transGroup.RollBack();
            }

            // The final verdict comes from exitLines. This is the whole reworked route when an
            // exit was handled, and the last one or two segments otherwise.
            isExit = FireHydrantUtil.IsExit(exitLines, wallAndBoxLines);
            int fightCount = -1;
            if (pipeBoxLines != null)
            {
                fightCount = GsPipesCmd.FightCount(exitLines, pipeBoxLines);
            }
            // Success requires no wall exit in the checked segments and no pipe-box conflict: a
            // fight count of -1, as in FireHydrantUtil.SetLastLine.
            if (!isExit && fightCount == -1)
            {
                isSetLastLine = true;
            }
            return isSetLastLine;
        }

        /// <summary>
        /// 判断是否会穿越墙线
        /// </summary>
        /// <param name="getLines"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <returns></returns>
        public Line IsExit(List<Line> getLines, Dictionary<ElementId, List<Line>> wallAndBoxLines)
        {
            // Returns the last segment whose two endpoints both lie inside the outline built from
            // one element's lines, or null if there is none. The break only leaves the inner loop,
            // so later segments can still replace an earlier match.
            Line stopLine = null;
            foreach (var l in getLines)
            {
                XYZ p1 = l.GetEndPoint(0);
                XYZ p2 = l.GetEndPoint(1);
                foreach (var pair in wallAndBoxLines)
                {
                    List<Curve> wl =
                        WaterLine.GetCurvesByLines(pair.Value);
                    if (p1.IsInPolygon(wl, false) && p2.IsInPolygon(wl, false))
                    {
                        stopLine = l;
                        break;
                    }
                }
            }
            return stopLine;
        }


        public void GetRouts(List<UnitRoutClass> unitRoutClasses, ref List<UnitRoutClass> newUnitRoutClasses,
            Wall wall, ref List<Curve> initialCurves, ref MapDataInfo initialMapDataInfo, int minClearWidth,
            List<Curve> initialCurves2, MapDataInfo initialMapDataInfo2)
        {
            // The wall's line direction and its normal are passed to every route search on this
            // wall.
            Line wallDir = wall.GetCurve().GetLine();
            XYZ normal = wallDir.Direction.GetNormal();
            // Both maps are keyed by a point's ToString text. hadCrossDict lists, for a point i,
            // the points j that were routed after i without conflict. hadCrossDictByCounter lists,
            // for a point j, the points i whose routes conflicted with it.
            Dictionary<string, List<XYZ>> hadCrossDict = new Dictionary<string, List<XYZ>>();
            Dictionary<string, List<XYZ>> hadCrossDictByCounter = new Dictionary<string, List<XYZ>>();
            // Set when ChangePosition reports that the whole sequence must be recalculated, which
            // stops all further processing.
            bool isRecalculate = false;
            // 从第二个开始，每个出户点minj与其他点mini进行路线比较
            for (int j = 1; j < unitRoutClasses.Count; j++)
            {
                UnitRoutClass routClassj = unitRoutClasses[j];
                bool isHanded = false;
                bool isChange = false;
                // 构建最大值maxi与minj比较路线
                int i = j - 1;
                // Point j is compared against earlier points from nearest to farthest. Each
                // conflict shifts point i up one slot, like an insertion sort, until j fits.
                for (; i >= 0; i--)
                {
                    UnitRoutClass routClassi = unitRoutClasses[i];
                    RoutCompareClass mapPath = new RoutCompareClass();
                    bool isiJ = false;
                    bool isiJ1 = false;
                    // A pair counts as handled when both Pipe1Points already appear among the
                    // accepted routes.
                    foreach (var unitRout in newUnitRoutClasses)
                    {
                        if (JtXYZ.IsEqual(unitRout.Pipe1Point, routClassj.Pipe1Point))
                        {
                            isiJ = true;
                        }
                        if (JtXYZ.IsEqual(unitRout.Pipe1Point, routClassi.Pipe1Point))
                        {
                            isiJ1 = true;
                        }
                    }

                    if (isiJ && isiJ1)
                    {
                        isHanded = true;
                        break;
                    }
                    // 最大出户点与进户管路由
                    if (j == 1)
                    {
                        // On the first pass, point 0 is routed and registered before j is tried,
                        // so that later routes have something to compare against.
                        TwoPointRout(ref routClassi, wall, ref initialMapDataInfo, ref initialCurves, minClearWidth,
                            ref mapPath);

                        // The temporary curves exist only while the dialog is open; the rollback
                        // then removes them.
                        using (TransactionGroup transGroup = new TransactionGroup(Doc, "TransactionGroup"))
                        {
                            transGroup.Start();
                            ElectricCreateClass.CreateDetailCurve(Doc, routClassi.RoutCompareClass.lines, "", null, false, true);
                            TaskDialog.Show("1", "\nj路线");
                            transGroup.RollBack();
                        } 
                        // After a removal, k is reset to -1 so the scan restarts from 0. This
                        // removes every entry with the same Pipe1 id before the new route is
                        // added.
                        for (int k = 0; k < newUnitRoutClasses.Count; k++)
                        {
                            if (newUnitRoutClasses[k].Pipe1.Id == routClassi.Pipe1.Id)
                            {
                                newUnitRoutClasses.RemoveAt(k);
                                k = -1;
                            }
                        }
                        newUnitRoutClasses.Add(routClassi);
                    }

                    // 绘制初始路线
                    RoutCompareClass routCompareClass = GetRoutCompareClass1(routClassj.EnterPoint,
                        routClassj.Pipe1Point, initialMapDataInfo, wall, wallDir, normal, out var mapPath1);
                    using (TransactionGroup transGroup = new TransactionGroup(Doc, "TransactionGroup"))
                    {
                        transGroup.Start();
                        ElectricCreateClass.CreateDetailCurve(Doc, routCompareClass.lines, "", null, false, true);
                        TaskDialog.Show("1", "\ni路线");
                        transGroup.RollBack();
                    }
                    // 计算路线是否会冲突
                    int fightI = -1;
                    // An empty route is treated as a failure, the same as a conflict.
                    if (routCompareClass.lines.Count != 0)
                    {
                        List<Line> compareLines = new List<Line>();
                        // When mapPath.lines is null, j is checked against every accepted route.
                        // Otherwise it is checked only against the route just built for point 0.
                        if (mapPath.lines == null)
                        {
                            foreach (var item in newUnitRoutClasses)
                            {
                                compareLines.AddRange(item.RoutCompareClass.lines);
                            }
                        }
                        else
                        {
                            compareLines = mapPath.lines;
                        }
                        fightI = FightCount(compareLines, mapPath1.lines);
                    }

                    // 每次路线对比结果判断是否有冲突，有冲突即为重新计算
                    if (routCompareClass.lines.Count == 0 || fightI != -1)
                    {
                        // Records that point i blocked point j, which the mutual-conflict check
                        // below needs.
                        if (hadCrossDictByCounter.ContainsKey(routClassj.Pipe1Point.ToString()))
                        {
                            hadCrossDictByCounter[routClassj.Pipe1Point.ToString()].Add(routClassi.Pipe1Point);
                        }
                        else
                        {
                            List<XYZ> crossPoints = new List<XYZ>();
                            crossPoints.Add(routClassi.Pipe1Point);
                            hadCrossDictByCounter.Add(routClassj.Pipe1Point.ToString(), crossPoints);
                        }
                        // Removal is by index i, so this relies on the accepted list being aligned
                        // with the order of the sorted points.
                        newUnitRoutClasses.Remove(newUnitRoutClasses[i]);
                        // 如果是最大值，则重置初始避让墙线                                         
                        if (i == 0)
                        {
                            // When even the first point conflicts, the obstacle curves and map are
                            // reset from the pristine copies passed in.
                            initialMapDataInfo = initialMapDataInfo2.CopyMapData();
                            initialCurves = initialCurves2.CopyCurves();
                        }
                        else
                        {
                            // 非最大值，则加上newUnitRoutss的栅格化线 newUnitRoutss对应i-1
                            List<Curve> curves = new List<Curve>();
                            // Otherwise the obstacles are rebuilt from the grids of the first i
                            // accepted routes plus routClass.newRoomCurves, which drops the
                            // obstacles of the routes behind them.
                            for (int k = 0; k < i; k++)
                            {
                                curves.AddRange(newUnitRoutClasses[k].LinesGrids);
                            }
                            curves.AddRange(routClass.newRoomCurves);
                            initialCurves = curves;
                            initialMapDataInfo = initialMapDataInfo.SetMapData(curves, true);
                        }

                        bool isReplace = false;

                        // If i had earlier let j through and now they conflict, the two points
                        // swap places through ChangePosition. The swapped objects are written back
                        // to the list.
                        if (hadCrossDict.ContainsKey(routClassi.Pipe1Point.ToString()))
                        {
                            if (JtXYZ.IsContains(hadCrossDict[routClassi.Pipe1Point.ToString()], routClassj.Pipe1Point))
                            {
                                isRecalculate = ChangePosition(ref routClassj, ref routClassi, wall, ref initialCurves,
                                    ref initialMapDataInfo, ref newUnitRoutClasses, ref hadCrossDict);
                                unitRoutClasses[j] = routClassj;
                                unitRoutClasses[i] = routClassi;
                                if (isRecalculate)
                                    break;
                                else
                                {
                                    isChange = true;
                                    isReplace = true;
                                    break;
                                }
                            }
                        }

                        if (!isReplace)
                        {
                            // A conflict that was recorded in both directions also triggers a
                            // swap.
                            if (hadCrossDictByCounter.ContainsKey(routClassj.Pipe1Point.ToString())
                                && JtXYZ.IsContains(hadCrossDictByCounter[routClassj.Pipe1Point.ToString()],
                                    routClassi.Pipe1Point) &&
                                hadCrossDictByCounter.ContainsKey(routClassi.Pipe1Point.ToString())
                                && JtXYZ.IsContains(hadCrossDictByCounter[routClassi.Pipe1Point.ToString()],
                                    routClassj.Pipe1Point))
                            {
                                isRecalculate = ChangePosition(ref routClassj, ref routClassi, wall, ref initialCurves,
                                ref initialMapDataInfo, ref newUnitRoutClasses, ref hadCrossDict);
                                unitRoutClasses[j] = routClassj;
                                unitRoutClasses[i] = routClassi;
                                if (isRecalculate)
                                    break;
                                else
                                {
                                    isChange = true;
                                    isReplace = true;
                                    break;
                                }
                            }
                        }

                        if (!isReplace)
                        {
                            // With no swap, point i moves up one slot to make room for j further
                            // down.
                            unitRoutClasses[i + 1] = routClassi;
                        }
                    }
                    else
                    {
                        // On success, the route is inflated by minClearWidth into obstacle curves.
                        // These are stored on point j, added to the shared curves, and the map is
                        // rebuilt before the next search.
                        List<Curve> lines = routCompareClass.lines.SetObstacleBounds(minClearWidth);
                        routClassj.RoutCompareClass = mapPath1;
                        routClassj.LinesGrids = lines;
                        initialCurves.AddRange(lines);
                        initialMapDataInfo =
                            initialMapDataInfo.SetMapData(initialCurves.CopyCurves(), false);
                        // Any earlier entry for the same Pipe1 id is replaced.
                        for (int k = 0; k < newUnitRoutClasses.Count; k++)
                        {
                            if (newUnitRoutClasses[k].Pipe1.Id == routClassj.Pipe1.Id)
                            {
                                newUnitRoutClasses.RemoveAt(k);
                                k = -1;
                            }
                        }
                        newUnitRoutClasses.Add(routClassj);
                        // Records that j was routed after i without conflict. This history is what
                        // lets a later conflict between them trigger a swap.
                        if (hadCrossDict.ContainsKey(routClassi.Pipe1Point.ToString()))
                        {
                            hadCrossDict[routClassi.Pipe1Point.ToString()].Add(routClassj.Pipe1Point);
                        }
                        else
                        {
                            List<XYZ> crossPoints = new List<XYZ>();
                            crossPoints.Add(routClassj.Pipe1Point);
                            hadCrossDict.Add(routClassi.Pipe1Point.ToString(), crossPoints);
                        }
                        break;
                    }
                    if (isChange)
                        break;
                }
                if (isHanded)
                    continue;

                if (isRecalculate)
                    break;
                // Point j is placed just above the last point it was compared with.
                if (!isChange)
                    unitRoutClasses[i + 1] = routClassj;
                // The scan resumes after j's new slot. For example, if j=3 conflicts with points 2
                // and 1 and then passes point 0, the slots become old 0, j, old 1, old 2. j is set
                // to 1, so the next pass (j=2) re-routes old 1 against the others.
                if (j != i + 1)
                    j = i + 1;
            }

            // A single point has nothing to compare with, so it is routed directly and accepted.
            if (unitRoutClasses.Count == 1)
            {
                UnitRoutClass routClassj = unitRoutClasses[0];
                RoutCompareClass dealRoutCompareClassJ = new RoutCompareClass();
                TwoPointRout(ref routClassj, wall, ref initialMapDataInfo, ref initialCurves,
                    minClearWidth, ref dealRoutCompareClassJ);
                newUnitRoutClasses.Add(routClassj);
            }
        }

        /// <summary>
        /// 两点路由
        /// </summary>
        /// <param name="unitRoutClassj"></param>
        /// <param name="wall"></param>
        /// <param name="initialMapDataInfo"></param>
        /// <param name="initialCurves"></param>
        /// <param name="minClearWidth"></param>
        /// <param name="dealRoutCompareClassJ"></param>
        public void TwoPointRout(ref UnitRoutClass unitRoutClassj, Wall wall, ref MapDataInfo initialMapDataInfo,
            ref List<Curve> initialCurves, int minClearWidth, ref RoutCompareClass dealRoutCompareClassJ)
        {
            // Routes one point from its EnterPoint to its Pipe1Point on the current obstacle map.
            // The route is then added to the shared obstacles, so the next search avoids it.
            Line wallDir = wall.GetCurve().GetLine();
            XYZ normal = wallDir.Direction.GetNormal();
            RoutCompareClass routCompareClass = GetRoutCompareClass1(unitRoutClassj.EnterPoint,
                unitRoutClassj.Pipe1Point, initialMapDataInfo, wall, wallDir, normal, out dealRoutCompareClassJ);  
            // The route found is inflated by minClearWidth to form obstacle curves. The
            // RoutCompareClass from the out parameter is stored on the point.
            List<Curve> lines = routCompareClass.lines.SetObstacleBounds(minClearWidth);
            unitRoutClassj.RoutCompareClass = dealRoutCompareClassJ;
            unitRoutClassj.LinesGrids = lines;
            initialCurves.AddRange(lines);
            // The map is rebuilt with the enlarged curve list. Because the map and curves are
            // passed by ref, the caller sees both updates.
            initialMapDataInfo = initialMapDataInfo.SetMapData(initialCurves, false);
        }
    }
}
