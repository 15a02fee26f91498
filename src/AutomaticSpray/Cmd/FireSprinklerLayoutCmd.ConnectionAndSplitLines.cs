/*
 * Turns the spray heads of the active floor plan into one connected pipe network that starts at a
 * corner of a wall the user picks. ConnectionLineDeal works out the start point beside that wall
 * and gets the corridor trunk lines from CorridorPipeRoute. It then links each spray point to the
 * trunk, either with a short direct line or through a branch path routed by SprayGetDryPipes, and
 * merges overlapping segments so each stretch of pipe is kept once. The merged lines pass through
 * DealWithPathLines and PointToLine, are split at fire-protection fixtures by SplitLines and are
 * drawn. CalculatePipe then maps each line to a value, starting from the line at the start point,
 * and the list is shown in a task dialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.ThreadEntity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.AutomaticSpray.Cmd
{
    public partial class FireSprinklerLayoutCmd : YjBaseCommand
    {
        /// <summary>
        /// 对连接处的线进行特殊处理
        /// </summary>
        /// <param name="liness"></param>
        /// <param name="lines"></param>
        public void ConnectionLineDeal(List<List<Line>> liness, List<Line> lines)
        {
            // The picked wall anchors the whole run: both the room that is searched and the start
            // point of the network come from it. If the user cancels the pick, PickObject throws
            // before anything is built.
            var wall = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element, JtFilter.GetSelectFilter(FilterType.房间边界墙))) as Wall;
            Room room = null;
            List<Room> itor = Doc.GetElementsByClassAndCategory<Autodesk.Revit.DB.SpatialElement>(BuiltInCategory.OST_Rooms, Doc.ActiveView.Id).Cast<Room>().ToList();
            // Takes the first room in the active view whose merged list of boundary walls contains
            // the picked wall. If no room matches, room is still null when it is passed to
            // JtRoom.GetWallAndCurve.
            foreach (var room1 in itor)
            {
                List<Wall> walls = JtRoom.GetBoundsIsWall(room1, Doc).MergeCollection();
                if (walls.IsContains(wall))
                {
                    room = room1;
                    break;
                }
            }
            XYZ intersectionPoint = null;
            var rooms = JtRoom.GetWallAndCurve(room, Doc);
            // Each entry pairs a boundary element (Key) with a boundary curve (Value). A neighbour
            // of the picked wall is accepted when the lines of the two elements' own curves
            // intersect. The corner itself is computed from the Value curves.
            for (int i = 0; i < rooms.Count; i++)
            {
                foreach (var curve in rooms[i])
                {
                    if (curve.Key.Id.IntegerValue == wall.Id.IntegerValue)
                    {
                        foreach (var curve2 in rooms[i])
                        {
                            // Skips the picked wall itself, so it is never paired with itself.
                            if (curve2.Key.Id.IntegerValue == curve.Key.Id.IntegerValue) continue;
                            if (JtLine.GetIntersectionPoint(JtCurve.GetLine(curve2.Key.GetCurve()),
                                JtCurve.GetLine(curve.Key.GetCurve())) != null)
                            {
                                intersectionPoint = JtLine.GetIntersectionPoint(JtCurve.GetLine(curve2.Value), JtCurve.GetLine(curve.Value));;
                                // Each direction points along its boundary line away from the
                                // corner: the line's own direction when the corner is its start
                                // point, and the negated direction otherwise. The two 150 mm steps
                                // therefore move the point away from the corner along each wall in
                                // turn. Example: a corner at (0,0) with walls running along +X and
                                // +Y gives (150,150) mm.
                                XYZ extendDirection1 = null, extendDirection2 = null;
                                if (intersectionPoint.IsEqual(JtCurve.GetLine(curve2.Value).GetEndPoint(0)))
                                {
                                    extendDirection1 = JtCurve.GetLine(curve2.Value).Direction;
                                }
                                else
                                {
                                    extendDirection1 = JtCurve.GetLine(curve2.Value).Direction.Negate();
                                }
                                if (intersectionPoint.IsEqual(JtCurve.GetLine(curve.Value).GetEndPoint(0)))
                                {
                                    extendDirection2 = JtCurve.GetLine(curve.Value).Direction;
                                }
                                else
                                {
                                    extendDirection2 = JtCurve.GetLine(curve.Value).Direction.Negate();
                                }
                                intersectionPoint = intersectionPoint.GetExtendPoint(extendDirection1,
                                    150.MmToFoot());
                                intersectionPoint  =intersectionPoint.GetExtendPoint(extendDirection2,150.MmToFoot());
                                // This break only leaves the inner loop, so a later matching entry
                                // in any boundary loop overwrites intersectionPoint. If nothing
                                // matches, the point stays null.
                                break;
                            }
                        }
                    }

                }
            }
            var listPlan = Doc.GetElementsByClassAndCategory<ViewPlan>(BuiltInCategory.OST_Views, null)
                .Where(x => x.Name.Contains("消防建模平面") && x.GenLevel != null &&  x.GenLevel.Elevation != Doc.ActiveView.GenLevel.Elevation && x.GenLevel.Elevation < 0.0).ToList();
            //获取建模层边框
            MapDataInfo maxBorderLineInfo = ObtainMaxBorderLine(Doc.ActiveView as ViewPlan, intersectionPoint);
            //获取当前层和其他各层向有道路的管线
            List<Line> corridorLines = CorridorPipeRoute(intersectionPoint, Doc.ActiveView as ViewPlan, liness, lines,
                maxBorderLineInfo);
            // Sorting by type width puts the thinnest wall first. Its width, rounded to whole
            // millimetres, later becomes the distance below which a spray point is joined straight
            // to a corridor line.
            var listWall = Doc.GetElementsByClassAndCategory<Wall>(BuiltInCategory.OST_Walls, Doc.ActiveView.Id).Cast<Wall>().ToList();
            listWall = listWall.OrderBy(x => x.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble()).ToList();
            // 获取最小的墙的厚度
            var width = Convert.ToInt32(Math.Round(listWall.FirstOrDefault().WallType
                .get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble()
                .FootToMm()));
            //获取喷淋点
            var pointInfo = SprayPlaces(Doc.ActiveView as ViewPlan);
            // All spray points returned by SprayPlaces are taken.
            List<XYZ> sprayLine = new List<XYZ>();
            sprayLine.AddRange(pointInfo);
            List<Line> tempLines = new List<Line>();
            XYZ nearPoint = null;
            // Each spray point is compared with its nearest point on the corridor lines, measured
            // after the spray is moved to that point's Z. A point closer than the wall width gets
            // a direct line in tempLines and is removed, so SprayGetDryPipes only routes the rest.
            // Example: with a width of 100 mm, a spray 80 mm from the trunk becomes a direct 80 mm
            // line.
            for (int i = 0; i < sprayLine.Count; i++)
            {
                CurveRelationUtil.GetNearLineByXYZ(corridorLines, sprayLine[i], ref nearPoint);
                if (nearPoint != null)
                {
                    if (Line.CreateBound(JtXYZ.UniteZ(sprayLine[i], nearPoint.Z), nearPoint).Length < width.MmToFoot())
                    {
                        tempLines.Add(Line.CreateBound(JtXYZ.UniteZ(sprayLine[i], nearPoint.Z), nearPoint));
                        // Removing at i shifts the next point into slot i; stepping back checks it too.
                        sprayLine.RemoveAt(i);
                        i--;
                    }
                }
            }
            var dityPipeList = SprayGetDryPipes(sprayLine, corridorLines, Doc.ActiveView as ViewPlan, maxBorderLineInfo, width);
            List<Line> pipeLines = new List<Line>();
            // Each thread's end point is passed by ref to WaterLine.IsPointInLine together with
            // the thread's always-path lines, and whatever comes back replaces it. Later steps
            // compare line ends with EndPoint, so this write-back has to happen first.
            for (int i = 0; i < dityPipeList.Count; i++)
            {
                var point = dityPipeList[i].EndPoint;
                WaterLine.IsPointInLine(WaterLine.GetLinesByCurves(dityPipeList[i].AlwaysPathLines), ref point);
                dityPipeList[i].EndPoint = point;
            }
            List<PathPointLineThread> dittListTemp = new List<PathPointLineThread>();
            foreach (var dit in dityPipeList)
            {
                dittListTemp.Add(dit);
            }
            // Collects the path lines of all threads once each. A line that an existing result
            // line covers along its full length is dropped. A line that partly overlaps one is
            // replaced by the pieces GetNotOverlappingLine returns for that result line. A line
            // that overlaps nothing is added whole.
            List<Line> result = new List<Line>();
            for (int i = 0; i < dittListTemp.Count; i++)
            {
                foreach (var pathLine in dittListTemp[i].PathLines)
                {
                    if (result.IsContains(pathLine))
                    {
                        continue;
                    }
                    if (result.Count == 0)
                    {
                        result.Add(pathLine);
                        continue;
                    }
                    // The first result line that gives a verdict ends the search. If a partial
                    // overlap yields no non-overlapping pieces, the search goes on, and the path
                    // line is added whole if nothing else decides.
                    bool flag = true;
                    for (int j = 0; j < result.Count; j++)
                    {
                        if (result[j].GetOverlappingLine(pathLine) != null)
                        {
                            if (result[j].GetOverlappingLine(pathLine).Length == pathLine.Length)
                            {
                                flag = false;
                                break;
                            }
                            else
                            {
                                if (result[j].GetNotOverlappingLine(pathLine) != null && result[j].GetNotOverlappingLine(pathLine).Count != 0)
                                {
                                    foreach (var notline in result[j].GetNotOverlappingLine(pathLine))
                                    {
                                        if (!result.IsContains(notline))
                                        {
                                            result.Add(notline);
                                        }
                                    }
                                    flag = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (flag)
                    {
                        result.Add(pathLine);
                    }
                }
            }
            // The merged set is split and re-merged at the active level's elevation before the
            // turn lines of each thread are matched against it.
            JtLine.SplitLines(ref result, Doc.ActiveView.GenLevel.Elevation);
            JtLine.MergeRepairConnectLines(ref result, Doc.ActiveView.GenLevel.Elevation);
            //添加的逻辑把转弯的线准备好
            List<AdjustmentLineData> adj = new List<AdjustmentLineData>();
            // For each routed thread, its turn lines are the result lines that equal one of its
            // path lines (within 0.01) or overlap one, each kept once, then sorted and ordered.
            // DealWithPathLines receives the whole list by ref before it is read.
            foreach (var trd in dityPipeList)
            {
                AdjustmentLineData data = new AdjustmentLineData();
                data.StartPoint = trd.StartPoint;
                data.EndPoint = trd.EndPoint;
                data.TargetLines = trd.AlwaysPathLines;
                List<Line> turnLines = new List<Line>();
                foreach (var line1 in result)
                {
                    foreach (var line2 in trd.PathLines)
                    {
                        if (JtCurve.IsEqual(line1, line2, 0.01))
                        {
                            if (!turnLines.IsContains(line1))
                            {
                                turnLines.Add(line1);
                            }
                        }
                        if (line1.GetOverlappingLine(line2) != null)
                        {
                            if (!turnLines.IsContains(line1))
                            {
                                turnLines.Add(line1);
                            }
                        }
                    }
                }
                turnLines.LineGroupSorting();
                LineOrder(turnLines);
                data.TurnLines = turnLines;
                adj.Add(data);
            }
            DealWithPathLines(ref adj);
            List<Line> moveLines = new List<Line>();
            List<LineConnectData> lineConnectDatas = new List<LineConnectData>();
            // moveLines and lineConnectDatas are filled in step, one entry each, so the same index
            // refers to the same line in both. That is why removing a move line also removes the
            // connect data at that index.
            foreach (var turnData in adj)
            {
                foreach (var line in turnData.TurnLines)
                {
                    if (moveLines.IsContains(line))
                    {
                        continue;
                    }
                    LineConnectData connectData = new LineConnectData();
                    bool flag = true;
                    // A new turn line replaces any existing line it covers completely. If it only
                    // partly overlaps an existing line, the new line is skipped.
                    for (int i = 0; i < moveLines.Count; i++)
                    {
                        if (moveLines[i].GetOverlappingLine(line) != null)
                        {
                            if (moveLines[i].GetOverlappingLine(line).Length == moveLines[i].Length)
                            {
                                moveLines.RemoveAt(i);
                                lineConnectDatas.RemoveAt(i);
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                    }
                    if (flag)
                    {
                        moveLines.Add(line);
                        connectData.Line = line;
                        bool dryPipeSp = true;
                        bool dryPipeEp = true;
                        // dryPipe records which end of the line touches the thread's end point:
                        // spoint for the start, epoint for the end, and contain when neither end
                        // touches it. If both ends match, spoint wins because it is tested first.
                        if (line.GetEndPoint(0).IsEqual(turnData.EndPoint))
                        {
                            dryPipeSp = false;

                        }
                        if (line.GetEndPoint(1).IsEqual(turnData.EndPoint))
                        {
                            dryPipeEp = false;
                        }
                        if (dryPipeSp && dryPipeEp)
                        {
                            connectData.dryPipe = DryPipe.contain;
                        }
                        else if (!dryPipeSp)
                        {
                            connectData.dryPipe = DryPipe.spoint;
                        }
                        else
                        {
                            connectData.dryPipe = DryPipe.epoint;
                        }
                        connectData.StartPoint = line.GetEndPoint(0);
                        connectData.EndPoint = line.GetEndPoint(1);
                        //传入干管
                        List<Line> lines1 = new List<Line>();
                        // DryPipeLines holds the corridor lines that contain the thread's end
                        // point (IsInLine with true), each listed once.
                        foreach (var l in corridorLines)
                        {
                            if (turnData.EndPoint.IsInLine(l, true))
                            {
                                if (!lines1.IsContains(l))
                                {
                                    lines1.Add(l);
                                }
                            }
                        }
                        connectData.DryPipeLines = lines1;
                        lineConnectDatas.Add(connectData);
                    }

                }
            }
            // PointToLine may set MoveLine on an entry, and where it does, that line takes the
            // place of the original in the rebuilt moveLines. Lines already present in the
            // caller's lines list are left out.
            PointToLine(ref lineConnectDatas, Doc.ActiveView as ViewPlan);
            moveLines.Clear();
            foreach (var ll in lineConnectDatas)
            {
                if (ll.MoveLine != null)
                {
                    if (!lines.IsContains(ll.MoveLine))
                    {
                        moveLines.Add(ll.MoveLine);
                    }
                }
                else
                {
                    if (!lines.IsContains(ll.Line))
                    {
                        moveLines.Add(ll.Line);
                    }

                }
            }
            // The direct spray links join the set under the same overlap rules as the turn lines:
            // a link that completely covers an existing line replaces it, and one that only partly
            // overlaps an existing line is dropped.
            if (tempLines.Count != 0)
            {
                foreach (var line in tempLines)
                {
                    if (!moveLines.IsContains(line))
                    {
                        bool flag = true;
                        for (int j = 0; j < moveLines.Count; j++)
                        {
                            if (moveLines[j].GetOverlappingLine(line) != null)
                            {
                                if (moveLines[j].GetOverlappingLine(line).Length == moveLines[j].Length)
                                {
                                    moveLines.RemoveAt(j);
                                }
                                else
                                {
                                    flag = false;
                                }
                            }
                        }
                        if (flag)
                        {
                            moveLines.Add(line);
                        }
                    }
                }
            }
            // The corridor trunk is added last. Everything is then split and merged at the level
            // elevation and cut at fire-protection fixtures, so the fixture positions become line
            // ends before the lines are drawn.
            moveLines.AddRange(corridorLines);
            JtLine.SplitLines(ref moveLines, Doc.ActiveView.GenLevel.Elevation);
            JtLine.MergeRepairConnectLines(ref moveLines, Doc.ActiveView.GenLevel.Elevation);
            SplitLines(ref moveLines, Doc.ActiveView as ViewPlan);
            Doc.CreateCurveByLines(moveLines);
            // The start line is the first line with an end within 0.001 of the offset corner
            // point. It is drawn again separately in yellow and is the root passed to
            // CalculatePipe. If no line touches that point, firstLine stays null.
            Line firstLine = null;
            foreach (var line in moveLines)
            {
                if (line.GetEndPoint(0).IsEqual(intersectionPoint, 0.001) ||
                    line.GetEndPoint(1).IsEqual(intersectionPoint, 0.001))
                {
                    firstLine = line;
                    break;
                }
            }
            Doc.CreateCurveByLines(firstLine, Doc.ActiveView, "开始端", new Autodesk.Revit.DB.Color(255, 255, 0)); ;
            var dictionary = CalculatePipe(moveLines, firstLine);
            //创建标注管径形式
            StringBuilder stringBuilderPip = new StringBuilder();
            // Lists each dictionary entry as its value followed by the two end points of its line,
            // one row per line.
            foreach (var di in dictionary)
            {
                stringBuilderPip.AddLine(di.Value + ":" + di.Key.GetEndPoint(0) + "," + di.Key.GetEndPoint(1));
            }
            TaskDialog.Show(stringBuilderPip.ToString());
        }

        //链接方法  消防水灭火系统的和 消火栓
        public void SplitLines(ref List<Line> lines,ViewPlan viewPlan)
        {
            // Collects the insertion points of fire-protection family instances on the plan's
            // level. Any line that passes through one of them away from both of its ends is cut in
            // two at that point.
            var pointInfos = Doc.GetElementsByClassAndCategory<FamilyInstance>(BuiltInCategory.OST_FireProtection, null).Where(x=>x.LevelId.IntegerValue==viewPlan.GenLevel.Id.IntegerValue).Select(x => x.GetPoint()).ToList();
            // A cut inserts the end piece and then the start piece at i+1 and removes the
            // original. This leaves [point→end, start→point] at i and i+1. The i-- makes the loop
            // check the piece at i again, so a line crossing several fixtures is cut repeatedly.
            // Example: (0,0)-(10,0) with fixtures at x=3 and x=7 ends as (7-10), (3-7), (0-3).
            for (int i = 0; i < lines.Count; i++)
            {
                foreach (var point in  pointInfos)
                {
                    // The fixture is tested at the line's Z, so a fixture at another height still
                    // counts if it lies on the line in plan. Both new pieces take the Z of the
                    // line's start point.
                    var point1 = new XYZ(point.X, point.Y, lines[i].GetEvaluate().Z);
                    // A fixture at an end of the line (where an earlier split put it) leaves the line whole.
                    if (point1.IsInLine(lines[i], false) && !point1.IsEqual(lines[i].GetEndPoint(0), 0.001) && !point1.IsEqual(lines[i].GetEndPoint(1), 0.001))
                    {
                        Line line11 =
                            Line.CreateBound(lines[i].GetEndPoint(0), point.UniteZ(lines[i].GetEndPoint(0).Z));
                        Line line22 =
                            Line.CreateBound(point.UniteZ(lines[i].GetEndPoint(0).Z), lines[i].GetEndPoint(1));
                        lines.Insert(i+1,line11);
                        lines.Insert(i + 1, line22);
                        lines.RemoveAt(i);
                        i--;
                        break;
                    }
                    
                }
               
            }
        }
    }
}
