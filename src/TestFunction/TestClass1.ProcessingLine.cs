/*
 * Simplifies chains of joined lines in Revit and builds helper geometry for the water layout.
 * ProcessingLine looks for a line, a second line starting at its end, and a third line starting at
 * the second one's end. It replaces that step with one new segment unless the segment would cross
 * lines already processed, and it rescans from the start after every rewrite. It then joins the
 * leftover loose ends in pairs. It also draws marker detail curves in the active view and shows a
 * dialog. RoomLineBuckleWall drops walls shared by two or more of the given rooms and closes the
 * rest into a loop at a set height, and NewTeeFittingAuto finds the parallel pair among three MEP
 * curves and hands it to NewTeeFitting with the third curve as the branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.ResultApp;
using ObnoRex.ResidentialWaterMonomer.Save;
using ObnoRex.ResidentialWaterMonomer.UI;
using ObnoRex.ResidentialWaterMonomer.UI.Fireman;
using ObnoRex.ResidentialWaterMonomer.UI.Rain;
using ObnoRex.ResidentialWaterMonomer.UI.Toilet;
using ObnoRex.ResidentialWaterMonomer.UI.WaterConference;
using ObnoRex.WarmCommon.FunctionalModule.FunctionResidential.Warm.Common;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    public partial class TestClass1 : YjBaseCommand
    {
        /// <summary>
        /// 对多余的线进行剔除
        /// </summary>
        /// <param name="lines">需要处理的线</param>
        /// <param name="procLines">之间已经处理过的线</param>
        /// <returns></returns>
        public static List<Line> ProcessingLine(List<Line> lines, List<Line> procLines)
        {
            // The first and last lines are fixed before any rewrite and mark the chain's two ends.
            // Their outer points are later excluded from the loose ends. Last() and First() throw
            // on an empty list, so lines must hold at least one line.
            Line lastLine = lines.Last();
            Line firstLine = lines.First();
            XYZ firEndPoint = firstLine.GetEndPoint(0);
            XYZ lastEndPoint = lastLine.GetEndPoint(1);
            StringBuilder sb = new StringBuilder();
            int i = 0;
            List<Line> allNeedLines = new List<Line>();
        // Every rewrite below replaces the contents of lines in place and jumps back here, so the
        // scan restarts at the first line with allNeedLines emptied; the caller's list is changed
        // too.
        reProc:
            allNeedLines.Clear();
            for (int j = 0; j < lines.Count; j++)
            {
                Line line1 = lines[j];
                XYZ line1EndPoint = line1.GetEndPoint(1);
                Line nextLine = null;
                Line perLine = null;
                // Looks for perLine, a line that JtLine.IsVertical accepts against line1 and that
                // starts within 0.001 of line1's end, and then nextLine, a line starting at
                // perLine's end. When several lines match, the last one in list order is kept.
                for (int m = 0; m < lines.Count; m++)
                {
                    if (JtLine.IsVertical(lines[j], lines[m]))
                    {
                        XYZ startPoint3 = lines[m].GetEndPoint(0);
                        if (JtXYZ.IsEqual(line1EndPoint, startPoint3,0.001))
                        {
                            perLine = lines[m];
                            XYZ endPoint3 = lines[m].GetEndPoint(1);
                            for (int n = 0; n < lines.Count; n++)
                            {
                                XYZ startPoint4 = lines[n].GetEndPoint(0);
                                if (JtXYZ.IsEqual(startPoint4, endPoint3,0.001))
                                {
                                    nextLine = lines[n];
                                }
                            }
                        }
                    }
                }

                // All three must be found to try a rewrite; the first line without such followers
                // ends the whole scan in the else branch below.
                if (line1 != null && nextLine != null && perLine != null)
                {
                    XYZ startPoint1 = line1.GetEndPoint(0);
                    XYZ endPoint1 = line1.GetEndPoint(1);
                    XYZ startPoint2 = nextLine.GetEndPoint(0);
                    XYZ endPoint2 = nextLine.GetEndPoint(1);
                    //判断线的方向是否相同
                    XYZ intersectPoint1 = null;
                    XYZ intersectPoint2 = null;
                    // Picks the endpoints of line1 and nextLine that face each other, taking the
                    // first pair in this order whose X or Y agree after rounding to two decimals.
                    // Example: starts at (1.004, 5) and (1.001, 8) both round X to 1.00, so both
                    // starts are used. If no pair agrees, line1 is skipped.
                    if (Math.Round(startPoint1.X,2) == Math.Round(startPoint2.X,2) || Math.Round(startPoint1.Y,2) == Math.Round(startPoint2.Y,2))
                    {
                        intersectPoint1 = startPoint1;
                        intersectPoint2 = startPoint2;
                    }
                    else if (Math.Round(endPoint1.X, 2) == Math.Round(startPoint2.X, 2) || Math.Round(endPoint1.Y, 2) == Math.Round(startPoint2.Y, 2))
                    {
                        intersectPoint1 = endPoint1;
                        intersectPoint2 = startPoint2;
                    }
                    else if (Math.Round(startPoint1.X, 2) == Math.Round(endPoint2.X, 2) || Math.Round(startPoint1.Y, 2) == Math.Round(endPoint2.Y, 2))
                    {
                        intersectPoint1 = startPoint1;
                        intersectPoint2 = endPoint2;
                    }
                    else if (Math.Round(endPoint1.X, 2) == Math.Round(endPoint2.X, 2) || Math.Round(endPoint1.Y, 2) == Math.Round(endPoint2.Y, 2))
                    {
                        intersectPoint1 = endPoint1;
                        intersectPoint2 = endPoint2;
                    }
                    else continue;
                    if (intersectPoint1 != null && intersectPoint2 != null)
                    {
                        #region 创建线
                        // Marks each chosen point with a diagonal detail curve running +5 in X and
                        // Y in the active view. Detail curves need their own transaction, so no
                        // other transaction may be open when this method runs.
                        using (Transaction ts1 = new Transaction(Doc, "ads"))
                        {
                            ts1.Start();
                            Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(intersectPoint1, new XYZ(intersectPoint1.X + 5, intersectPoint1.Y + 5, intersectPoint1.Z)));
                            Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(intersectPoint2, new XYZ(intersectPoint2.X + 5, intersectPoint2.Y + 5, intersectPoint2.Z)));
                            ts1.Commit();
                        }
                        #endregion
                        // Each direction points from the chosen point toward the other end of its
                        // own line, so it runs along the line away from the step.
                        XYZ line1VectorW = null;
                        XYZ line2VectorW = null;
                        if (JtXYZ.IsEqual(intersectPoint1, line1.GetEndPoint(0),0.001))
                        {
                            line1VectorW = Line.CreateBound(intersectPoint1, line1.GetEndPoint(1)).Direction;
                        }
                        else
                        {
                            line1VectorW = Line.CreateBound(intersectPoint1, line1.GetEndPoint(0)).Direction;
                        }
                        if (JtXYZ.IsEqual(intersectPoint2, nextLine.GetEndPoint(0),0.001))
                        {
                            line2VectorW = Line.CreateBound(intersectPoint2, nextLine.GetEndPoint(1)).Direction;
                        }
                        else
                        {
                            line2VectorW = Line.CreateBound(intersectPoint2, nextLine.GetEndPoint(0)).Direction;
                        }

                        // If a chosen point or the far end of either line projects inside the
                        // other line, the two lines lie side by side and overlap, and this triple
                        // is left alone.
                        XYZ point1 = JtXYZ.GetProject(intersectPoint1, nextLine);
                        if (JtXYZ.IsInLine(point1, nextLine, false)) continue;

                        XYZ point2 = JtXYZ.GetProject(intersectPoint2, line1);
                        if (JtXYZ.IsInLine(point2, line1, false)) continue;

                        if (JtXYZ.IsEqual(intersectPoint1, line1.GetEndPoint(0),0.001))
                        {
                            point1 = JtXYZ.GetProject(line1.GetEndPoint(1), nextLine);
                            if (JtXYZ.IsInLine(point1, nextLine, false)) continue;
                        }
                        else if (JtXYZ.IsEqual(intersectPoint1, line1.GetEndPoint(1),0.001))
                        {
                            point1 = JtXYZ.GetProject(line1.GetEndPoint(0), nextLine);
                            if (JtXYZ.IsInLine(point1, nextLine, false)) continue;
                        }
                        if (JtXYZ.IsEqual(intersectPoint2, nextLine.GetEndPoint(0),0.001))
                        {
                            point2 = JtXYZ.GetProject(nextLine.GetEndPoint(1), line1);
                            if (JtXYZ.IsInLine(point2, line1, false)) continue;
                        }
                        else if (JtXYZ.IsEqual(intersectPoint2, nextLine.GetEndPoint(1),0.001))
                        {
                            point2 = JtXYZ.GetProject(nextLine.GetEndPoint(0), line1);
                            if (JtXYZ.IsInLine(point2, line1, false)) continue;
                        }
                        
                        // A line that equals or overlaps the chain's first or last line counts as
                        // an end that must stay, and isSame is false for it.
                        bool isSame1 = true;
                        bool isSame2 = true;
                        //判断最开始的线段是否存在于之前的线段中
                        if (JtCurve.IsEqual(firstLine, line1) || JtLine.GetOverlappingLine(line1, firstLine) != null || JtCurve.IsEqual(lastLine, line1) ||
                            JtLine.GetOverlappingLine(line1, lastLine) != null)
                        {
                            isSame1 = false;
                        }
                        if (JtCurve.IsEqual(firstLine, nextLine) || JtLine.GetOverlappingLine(nextLine, firstLine) != null || JtCurve.IsEqual(lastLine, nextLine) ||
                            JtLine.GetOverlappingLine(nextLine, lastLine) != null)
                        {
                            isSame2 = false;
                        }
                        //对直线的长度进行判定
                        double temLength1 = line1.Length;
                        double temLength2 = nextLine.Length;
                        // Both lines are chain ends, so nothing may move and the triple is
                        // skipped.
                        if (!isSame1 && !isSame2) continue;
                        // Both lines are interior. tem1 is where nextLine would end if it started
                        // at intersectPoint1. Example: point (0,0,0), direction (0,1,0) and length
                        // 3 give (0,3,0).
                        if (isSame1 && isSame2)
                        {
                            XYZ tem1 = intersectPoint1 + temLength2 * line2VectorW;
                            Line newSegment = Line.CreateBound(tem1, intersectPoint1);
                            bool isIntersect1 = false;
                            // Only a non-empty procLines is checked. If the new segment crosses
                            // any earlier processed line, the scan stops and the current lines are
                            // kept unchanged.
                            if (procLines != null && procLines.Count > 0)
                            {
                                isIntersect1 = CurveRelationUtil.IsIntersectCurves(newSegment, WaterLine.GetCurvesByLines(procLines));
                            }
                            if (isIntersect1)
                            {
                                allNeedLines.AddRange(lines);
                                break;
                            }
                            else
                            {
                                // point3 is line1's far end, so le1 spans from there to tem1.
                                XYZ point3 = null;

                                if (JtXYZ.IsEqual(intersectPoint1, line1.GetEndPoint(0),0.001))
                                {
                                    point3 = line1.GetEndPoint(1);
                                }
                                else
                                {
                                    point3 = line1.GetEndPoint(0);
                                }
                                Line le1 = Line.CreateBound(point3, tem1);
                                List<Line> newLines = new List<Line>();
                                // The rebuild drops lines that overlap le1, the chain's first or
                                // last line, and perLine. It then appends le1 and rescans.
                                foreach (Line line2 in lines)
                                {
                                    if (JtLine.GetOverlappingLine(line2, le1) != null || JtLine.GetOverlappingLine(line2, firstLine) != null || JtLine.GetOverlappingLine(line2, lastLine) != null)
                                    {
                                        continue;
                                    }
                                    if (JtCurve.IsEqual(line2, perLine))
                                    {
                                        continue;
                                    }
                                    newLines.Add(line2);
                                }
                                newLines.Add(le1);
                                lines.Clear();
                                lines.AddRange(newLines);
                                goto reProc;
                            }
                        }
                        // NextLine is an end of the chain, so it stays and line1 is moved instead.
                        // Tem2 is intersectPoint2 pushed along line1's direction by line1's length,
                        // and the crossing test uses tem2 to intersectPoint2.
                        if (!isSame2)
                        {
                            XYZ tem2 = intersectPoint2 + temLength1 * line1VectorW;
                            Line newSegment = Line.CreateBound(tem2, intersectPoint2);
                            bool isIntersect6 = false;
                            if (procLines != null && procLines.Count > 0)
                            {
                                isIntersect6 = CurveRelationUtil.IsIntersectCurves(newSegment, WaterLine.GetCurvesByLines(procLines));
                            }
                            if (isIntersect6)
                            {
                                allNeedLines.AddRange(lines);
                                break;
                            }
                            else
                            {
                                XYZ point3 = null;
                                if (JtXYZ.IsEqual(intersectPoint2, nextLine.GetEndPoint(0),0.001))
                                {
                                    point3 = nextLine.GetEndPoint(1);
                                }
                                else
                                {
                                    point3 = nextLine.GetEndPoint(0);
                                }
                                // le2 runs from nextLine's far end to tem2. Lines overlapping it
                                // are dropped, along with perLine and line1, before le2 is
                                // appended and the scan restarts.
                                Line le2 = Line.CreateBound(point3, tem2);
                                List<Line> newLines = new List<Line>();
                                foreach (Line line in lines)
                                {
                                    if (JtLine.GetOverlappingLine(line, le2) != null)
                                        continue;
                                    if (JtCurve.IsEqual(line, perLine) || JtCurve.IsEqual(line, line1))
                                    {
                                        continue;
                                    }
                                    newLines.Add(line);
                                }
                                newLines.Add(le2);
                                lines.Clear();
                                lines.AddRange(newLines);
                                goto reProc;
                            }
                        }
                        // line1 is a chain end and nextLine is interior. Unlike the two branches
                        // above, no crossing test against procLines is made here before rewriting.
                        if (!isSame1)
                        {
                            XYZ tem1 = intersectPoint1 + temLength2 * line2VectorW;
                            XYZ point3 = null;
                            if (JtXYZ.IsEqual(intersectPoint1, line1.GetEndPoint(0),0.001))
                            {
                                point3 = line1.GetEndPoint(1);
                            }
                            else
                            {
                                point3 = line1.GetEndPoint(0);
                            }
                            // le1 runs from line1's far end to tem1. Lines overlapping it are
                            // dropped, along with perLine and nextLine, and then le1 is appended.
                            Line le1 = Line.CreateBound(point3, tem1);
                            List<Line> newLines = new List<Line>();
                            foreach (Line line in lines)
                            {
                                if (JtLine.GetOverlappingLine(line, le1) != null)
                                {
                                    continue;
                                }
                                if (JtCurve.IsEqual(line, perLine) || JtCurve.IsEqual(line, nextLine))
                                {
                                    continue;
                                }
                                newLines.Add(line);
                            }
                            newLines.Add(le1);
                            lines.Clear();
                            lines.AddRange(newLines);
                            goto reProc;
                        }
                    }
                }
                else
                {
                    // Reached at the first line with no perLine or nextLine follower. The current
                    // lines become the result as they stand.
                    allNeedLines.AddRange(lines);
                    break;
                }

            }
            // Collects both endpoints of every kept line in list order; a joint shared by two
            // lines appears twice.
            List<XYZ> allXyzPath= new List<XYZ>();
            foreach (Line line in allNeedLines)
            {
                allXyzPath.Add(line.GetEndPoint(0));
                allXyzPath.Add(line.GetEndPoint(1));
            }
            List<XYZ> resultXyzPath = new List<XYZ>();
            // Keeps the loose ends, which are points matched by no other endpoint within 0.001.
            // num counts the point itself, so a shared joint gives 2 and a free end gives 1. The
            // chain's outer start and end are skipped even when free.
            for (int i1 = 0; i1 < allXyzPath.Count; i1++)
            {
                int num = 0;
                if (JtXYZ.IsEqual(allXyzPath[i1], firEndPoint,0.001) || JtXYZ.IsEqual(allXyzPath[i1], lastEndPoint,0.001)) continue;
                for (int j = 0; j < allXyzPath.Count; j++)
                {
                    if (JtXYZ.IsEqual(allXyzPath[i1], allXyzPath[j],0.001))
                    {
                        num++;
                    }
                }
                if (num < 2)
                {
                    resultXyzPath.Add(allXyzPath[i1]);
                }
            }

            bool flag = true;
            // Pairs loose ends greedily. farPoint is in fact the closest other point, and
            // nearPoint is the current point. After each new segment both points are removed and
            // i1 = -1 restarts from the front. Example: with A(0,0), B(1,0), C(10,0) and D(10,2),
            // A joins B at distance 1, then C joins D. A single leftover point stays unjoined.
            for (int i1 = 0; i1 < resultXyzPath.Count; i1++)
            {
                XYZ farPoint = null;
                XYZ nearPoint=null;
                double distance = double.MaxValue;

                for (int j = 0; j < resultXyzPath.Count; j++)
                {
                    if (JtXYZ.IsEqual(resultXyzPath[i1], resultXyzPath[j],0.001))
                    {
                        nearPoint = resultXyzPath[i1];
                    }
                    else if (resultXyzPath[i1].DistanceTo(resultXyzPath[j]) < distance)
                    {
                        distance = resultXyzPath[i1].DistanceTo(resultXyzPath[j]);
                        farPoint = resultXyzPath[j];
                    }
                }

                if (farPoint != null && nearPoint != null)
                {
                    allNeedLines.Add(Line.CreateBound(nearPoint, farPoint));
                    resultXyzPath.Remove(farPoint);
                    resultXyzPath.Remove(nearPoint);
                    i1 = -1;
                }
            }

            bool isTest = false;
            // The dialog titled "a" is modal, so the method returns only after the user closes it.
            TaskDialog.Show("a", sb.ToString());
            return allNeedLines;
        }
        /// <summary>
        /// 房间墙面转换为封闭回路
        /// </summary>
        /// <param name="rooms"></param>
        /// <returns></returns>
        public static List<Curve> RoomLineBuckleWall(Document Doc, List<Room> rooms, double zValue, out StringBuilder errorMessage, out StringBuilder useMessage)
        {
            // The out builders are created first so that they exist even when an exception is
            // caught below.
            errorMessage = new StringBuilder();
            useMessage = new StringBuilder();
            List<Curve> closedCurves = new List<Curve>();
            try
            {
                //获取房间下的墙面
                List<Wall> allWall = new List<Wall>();
                // allWall collects, once each, the walls that bound at least two of the given
                // rooms. The Id check stops a room from matching its own walls.
                foreach (Room room in rooms)
                {
                    List<Wall> boundWalls = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room, Doc));
                    if (boundWalls != null && boundWalls.Count > 0)
                    {
                        foreach (Room room2 in rooms)
                        {
                            if (room2.Id == room.Id) continue;
                            List<Wall> boundWalls2 = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(room2, Doc));
                            if (boundWalls2 != null && boundWalls2.Count > 0)
                            {
                                foreach (Wall bw in boundWalls)
                                {
                                    if (JtWall.IsContains(boundWalls2, bw))
                                    {
                                        if (JtWall.IsContains(allWall, bw)) continue;
                                        allWall.Add(bw);
                                    }
                                }
                            }
                        }
                    }
                }
                StringBuilder lineErrorMessage;
                StringBuilder lineUseMessage;
                // Wall curves come paired with their wall or door at offset 0. An entry is left
                // out when its wall, or the wall hosting its door, is in allWall, so only walls
                // bounding a single listed room remain.
                List<WallCorrespondenceEntity> wallCorrespondenceEntities = WallCorrespondenceClass.GetRoomLineList2(rooms, Doc, 0, out lineErrorMessage, out lineUseMessage);
                List<Curve> rightWalls = new List<Curve>();
                foreach (WallCorrespondenceEntity wallCorrespondenceEntity in wallCorrespondenceEntities)
                {
                    bool isAdd = false;
                    if (Doc.GetElement(wallCorrespondenceEntity.elementId) is Wall)
                    {
                        Wall wallA = Doc.GetElement(wallCorrespondenceEntity.elementId) as Wall;
                        if (JtWall.IsContains(allWall, wallA))
                        {
                            isAdd = true;
                        }
                    }
                    if (wallCorrespondenceEntity.door != null)
                    {
                        FamilyInstance familyInstance = wallCorrespondenceEntity.door;
                        Wall wallDoor = familyInstance.Host as Wall;
                        if (JtWall.IsContains(allWall, wallDoor))
                        {
                            isAdd = true;
                        }
                    }
                    if (!isAdd)
                    {
                        rightWalls.Add(wallCorrespondenceEntity.wallCurve);
                    }
                }

                // ClosedArea2 joins the remaining wall curves into a closed loop, and then every
                // curve is moved to height zValue.
                closedCurves = ClosedArea2(rightWalls);
                closedCurves.SetCurvesZ(zValue);
                List<Line> lines = new List<Line>();
                 foreach (WallCorrespondenceEntity wallCorrespondenceEntity in wallCorrespondenceEntities)
                 {
                    lines.Add(JtCurve.GetLine(wallCorrespondenceEntity.wallCurve));
                  }
            }
            catch (Exception e)
            {
                // A failure records only the stack trace and returns whatever closedCurves held at
                // that moment, which is the empty list if ClosedArea2 was not reached.
                errorMessage.AppendLine(e.StackTrace);
            }

            return closedCurves;
        }

        public static FamilyInstance NewTeeFittingAuto(MEPCurve mepCurve, MEPCurve mepCurve2, MEPCurve mepCurve3)
        {
            // The parallel pair is passed as the first and third arguments and the remaining curve
            // as the second, checking pairs (1,2), (1,3), then (2,3). NewTeeFitting may reassign
            // the ref variables, but these are this method's own parameters, so the caller's
            // references stay unchanged.
            if (MepCurveRelationship.IsParallel(mepCurve, mepCurve2))
            {
                return NewTeeFitting(mepCurve.Document,ref mepCurve, mepCurve3,ref mepCurve2, null);
            }
            else if (MepCurveRelationship.IsParallel(mepCurve, mepCurve3))
            {
                return NewTeeFitting(mepCurve.Document, ref mepCurve,mepCurve2,ref mepCurve3, null);
            }
            else if (MepCurveRelationship.IsParallel(mepCurve2, mepCurve3))
            {
                return NewTeeFitting(mepCurve.Document,ref mepCurve2,mepCurve, ref mepCurve3, null);
            }
            // No two of the curves are parallel, so no fitting is made.
            return null;
        }
    }
}
