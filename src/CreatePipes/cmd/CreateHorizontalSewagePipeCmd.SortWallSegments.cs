/*
 * Reshapes a list of wall-aligned segments so that together they form a horizontal sewage route
 * leading to the start point of the given pipe. The caller's list is changed in place. A trailing
 * wall run that ends in a single drain or cleanout is dropped. Each segment is then moved off its
 * wall, oriented, joined to its neighbour, stretched to fixture connectors and cut back around a
 * "烟气道" shaft. HandleEndLine builds the result list, whose corners are then pulled back by 150 mm,
 * and whose last segment is redirected to the pipe point if no segment already ends there.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using ObnoRex.ResidentialWaterMonomer.CreateSewer.cmd;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.CreateGeneralArrangement;
using ObnoRex.ResidentialWaterMonomer.Selector;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class CreateHorizontalSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// Returns the list from HandleEndLine, or an empty list when C is null or empty. The lines
        /// of C's elements are overwritten in place, so the caller sees them moved. nearWall,
        /// nearWall2 and room are used only to decide which segments are moved all the way to the
        /// pipe point and to find the shaft.
        /// </summary>
        public List<WallAndCurveClass> SortEntityClasses(Pipe pipe, List<WallAndCurveClass> C, Room room, Wall nearWall, Wall nearWall2, out StringBuilder catchMessgae, out StringBuilder userMessage)
        {
            // Both message builders are assigned before any other work, so the caller gets
            // non-null builders even when C is empty.
            catchMessgae = new StringBuilder();
            userMessage = new StringBuilder();

            List<WallAndCurveClass> sortedResult = new List<WallAndCurveClass>();

            // The start of the pipe's curve is the point the route must reach, and its Z is the
            // working elevation for the offset pass.
            XYZ pipePoint = pipe.GetCurve().GetEndPoint(0);

            //开始对排序结果进行处理



            if (C != null && C.Count > 0)
            {
                WallAndCurveClass lastElement = C.Last();
                List<FamilyInstance> lastFamilyInstanceList = lastElement.familyInstanceList;

                // Only a last entry holding exactly one instance is tested. If that instance's
                // family name contains "清扫口" or "地漏", every entry sharing the last entry's wall is
                // removed, not just the last entry.
                if (lastFamilyInstanceList != null && lastFamilyInstanceList.Count == 1)
                {
                    foreach (FamilyInstance fam in lastFamilyInstanceList)
                    {
                        string fanName = fam.GetParameter("族").AsValueString();
                        if (fanName.Contains("清扫口") || fanName.Contains("地漏"))
                        {
                            for (int m = C.Count - 1; m >= 0; m--)
                            {
                                // Removing inside a descending index loop leaves the items still
                                // to be tested in place.
                                if (C[m].wall.Id == lastElement.wall.Id)
                                {
                                    C.Remove(C[m]);
                                }
                            }
                            break;
                        }

                    }
                }
            }

            // Related walls are the two near walls plus each room boundary wall whose line gives a
            // non-null GetParallelLinesPoint result against either near wall's line at tolerance
            // 0. Segments on these walls are shifted the whole way onto the pipe point.
            List<Wall> roomWalls = room.GetBoundsIsWall(YjBaseCommand.Doc).MergeCollection<Wall>();
            List<Wall> relatedWalls = new List<Wall>();
            relatedWalls.Add(nearWall);
            relatedWalls.Add(nearWall2);
            foreach (Wall roomWall in roomWalls)
            {
                if (roomWall.Id == nearWall.Id || roomWall.Id == nearWall2.Id)
                {
                }
                else
                {
                    Line nearLine = nearWall.GetCurve().GetLine();
                    Line nearLine2 = nearWall2.GetCurve().GetLine();
                    Line wallLine = roomWall.GetCurve().GetLine();
                    if (wallLine.GetParallelLinesPoint(nearLine, 0) != null || wallLine.GetParallelLinesPoint(nearLine2, 0) != null)
                    {
                        relatedWalls.Add(roomWall);
                    }
                }
            }

            if (C != null && C.Count > 0)
            {
                for (int i = 0; i < C.Count; i++)
                {
                    Line fLine = C[i].line;
                    fLine = fLine.UniteZ(pipePoint.Z);
                    double offset = 0;
                    // Segments whose flattened line already passes within 0.01 ft of the pipe
                    // point keep their line; all others are shifted toward it.
                    XYZ projectPoint = pipePoint.GetProject(fLine);
                    if (projectPoint.DistanceTo(pipePoint) > 0.01)
                    {
                        Line offsetLine = Line.CreateBound(projectPoint, pipePoint);
                        // Direction is the unit vector from the line toward the pipe point, so a
                        // positive offset always moves the segment toward the pipe.
                        XYZ direction = offsetLine.Direction;
                        List<FamilyInstance> otherInstances = new List<FamilyInstance>();
                        if (C[i].familyInstanceList != null && C[i].familyInstanceList.Count > 0)
                        {
                            foreach (FamilyInstance instance in C[i].familyInstanceList)
                            {
                                string instanceName = instance.GetParameter("族").AsValueString();
                                if (!instanceName.Contains("地漏") && !instanceName.Contains("清扫口"))
                                {
                                    otherInstances.Add(instance);
                                }
                            }
                        }

                        bool isRelatedWall = false;
                        foreach (Wall relatedWall in relatedWalls)
                        {
                            if (C[i].wall.Id == relatedWall.Id)
                            {
                                isRelatedWall = true;
                                break;
                            }
                        }

                        if (isRelatedWall)
                        {
                            offset = offsetLine.Length;
                        }
                        else if (otherInstances.Count == 0 || otherInstances.Count > 1)
                        {
                            offset = 200.MmToFoot();
                        }
                        else
                        {
                            FamilyInstance singleInstance = otherInstances.First();
                            Connector sanitaryConn = null;
                            // Only the first connector with the Sanitary system type is used.
                            foreach (Connector conn in singleInstance.MEPModel.ConnectorManager.Connectors)
                            {
                                if (conn.PipeSystemType == PipeSystemType.Sanitary)
                                {
                                    sanitaryConn = conn;
                                    break;
                                }
                            }
                            // Without a sanitary connector the default offset is used.
                            offset = 200.MmToFoot();
                            if (sanitaryConn != null)
                            {
                                XYZ connPoint = sanitaryConn.Origin;
                                connPoint = connPoint.UniteZ(pipePoint.Z);
                                offset = connPoint.DistanceTo(connPoint.GetProject(fLine));
                            }
                        }

                        // Both ends move by the same vector, so the segment stays parallel to its
                        // wall and keeps its length.
                        XYZ newStart = fLine.GetEndPoint(0) + offset * direction;
                        XYZ newEnd = fLine.GetEndPoint(1) + offset * direction;
                        fLine = Line.CreateBound(newStart, newEnd);
                        C[i].line = fLine;
                    }
                }

                // Segments on the first entry's wall are rebuilt to end at the pipe point,
                // starting from whichever end was farther; ends 2 ft and 5 ft away give a line
                // from the 5 ft end. Other segments are reversed when their start is nearer the
                // previous segment's start than their end is. This check uses the previous segment
                // as already rewritten in this pass.
                for (int i = 0; i < C.Count; i++)
                {
                    Line fLine = C[i].line;
                    XYZ startPoint1 = fLine.GetEndPoint(0);
                    XYZ endPoint2 = fLine.GetEndPoint(1);
                    if (C[i].wall.Id == C.First().wall.Id)
                    {
                        if (endPoint2.DistanceTo(pipePoint) < startPoint1.DistanceTo(pipePoint))
                        {
                            C[i].line = Line.CreateBound(startPoint1, pipePoint);
                        }
                        else
                        {
                            C[i].line = Line.CreateBound(endPoint2, pipePoint);
                        }
                    }
                    else
                    {
                        // C[0] always shares the first wall, so this branch runs only for i of 1
                        // or more and i - 1 is valid.
                        XYZ lastStartPoint = C[i - 1].line.GetEndPoint(0);
                        if (startPoint1.DistanceTo(lastStartPoint) < endPoint2.DistanceTo(lastStartPoint))
                        {
                            C[i].line = Line.CreateBound(endPoint2, startPoint1);
                        }
                    }
                }

                // Each segment not on the first wall is trimmed or extended to its intersection
                // with the previous segment. For each of the two lines, the endpoint nearer the
                // intersection is replaced and the other is kept. Pairs with no intersection are
                // left unchanged.
                if (C != null && C.Count > 1)
                {
                    for (int i = 0; i < C.Count; i++)
                    {
                        if (C[i].wall.Id == C.First().wall.Id)
                        {

                        }
                        else
                        {
                            Line firstElement = C[i].line;
                            Line lastElements = C[i - 1].line;

                            XYZ intPoint = firstElement.GetInterPoint(lastElements, true, null);
                            if (intPoint != null)
                            {
                                intPoint = intPoint.UniteZ(pipePoint.Z);
                                if (intPoint != null)
                                {
                                    if (intPoint.DistanceTo(firstElement.GetEndPoint(0)) < intPoint.DistanceTo(firstElement.GetEndPoint(1)))
                                    {
                                        firstElement = Line.CreateBound(intPoint, firstElement.GetEndPoint(1));
                                        C[i].line = firstElement;
                                    }
                                    else
                                    {
                                        firstElement = Line.CreateBound(firstElement.GetEndPoint(0), intPoint);
                                        C[i].line = firstElement;
                                    }
                                    if (intPoint.DistanceTo(lastElements.GetEndPoint(0)) < intPoint.DistanceTo(lastElements.GetEndPoint(1)))
                                    {
                                        firstElement = Line.CreateBound(intPoint, lastElements.GetEndPoint(1));
                                        // firstElement is reused here to hold the previous
                                        // segment's new line; only the value written to C[i - 1]
                                        // matters.
                                        C[i - 1].line = firstElement;
                                    }
                                    else
                                    {
                                        firstElement = Line.CreateBound(lastElements.GetEndPoint(0), intPoint);
                                        C[i - 1].line = firstElement;
                                    }
                                }
                            }
                        }
                    }
                }

                // Instances are ordered by their point's distance from the segment start, and each
                // connector from ReturnConn is flattened and projected onto the line. A projection
                // lying outside the line, for a family that is neither "地漏" nor "清扫口", moves the
                // nearer endpoint out to it. Each new line is built from endpoints taken before
                // the instance loop. So when several instances qualify, the last one in distance
                // order decides the result.
                for (int i = C.Count - 1; i >= 0; i--)
                {
                    Line fLine = C[i].line;
                    XYZ startPoint1 = fLine.GetEndPoint(0);
                    XYZ endPoint2 = fLine.GetEndPoint(1);

                    List<FamilyInstance> familyInstanceList = C[i].familyInstanceList ?? new List<FamilyInstance>();
                    // A null familyInstanceList is treated as empty.
                    familyInstanceList = familyInstanceList.OrderBy(x => x.GetPoint().DistanceTo(startPoint1)).ToList();
                    foreach (FamilyInstance familyInstance in familyInstanceList)
                    {
                        Connector conn = ReturnConn(familyInstance);
                        if (conn != null && conn.Origin != null)
                        {
                            XYZ fin = conn.Origin;
                            fin = fin.UniteZ(fLine.GetEndPoint(0).Z);
                            XYZ point = fin.GetProject(fLine);

                            if (!point.IsInLine(fLine, false))
                            {
                                string famName = familyInstance.GetParameter("族").AsValueString();
                                if (!famName.Contains("地漏") && !famName.Contains("清扫口"))
                                {
                                    if (startPoint1.DistanceTo(point) < endPoint2.DistanceTo(point))
                                    {
                                        C[i].line = Line.CreateBound(point, endPoint2);
                                    }
                                    else
                                    {
                                        C[i].line = Line.CreateBound(startPoint1, point);
                                    }
                                }
                            }
                        }
                    }
                }

                // 修正烟道
                FamilyInstance ganshuitong = null;
                // Room elements are gathered through the view plan named "给排水建模", with 2000 mm
                // passed as the range. The first family instance whose family name contains "烟气道"
                // is taken as the shaft, and any later ones are ignored.
                ViewPlan viewPlan = room.GetViewPlan(YjBaseCommand.Doc, null, "给排水建模", null);
                List<Element> roomElems = TestClass1.GetRoomElems(room, YjBaseCommand.Doc, viewPlan, 2000.MmToFoot(), 0);
                foreach (Element elem in roomElems)
                {
                    if (elem is FamilyInstance)
                    {
                        FamilyInstance faElem = elem as FamilyInstance;
                        string faName = faElem.GetParameter("族").AsValueString();
                        if (faName.Contains("烟气道"))
                        {
                            ganshuitong = faElem;
                            break;
                        }
                    }
                    else
                    {
                    }
                }

                if (ganshuitong!=null&&ganshuitong.Id!=null)
                {
                    
                    List<Curve> lines = WaterLine.GetCurvesByLines(ganshuitong.GetBoxLines(YjBaseCommand.Doc));
                    // The box outline of the shaft is moved to the route elevation and ordered
                    // into a closed loop. It is then offset by 50 mm to give a clearance boundary.
                    // Any segment crossing that boundary is cut back at the crossing, on the side
                    // nearer the crossing point; each cut works on the segment as already cut.
                    WaterLine.SetCurvesZ(lines, C.First().line.GetEvaluate().Z);
                    lines.LineGroupSorting(null, 0.001);
                    CurveLoop cl = new CurveLoop();
                    lines.ForEach(x => cl.Append(x));
                    List<Curve> offCrvsWindow = CurveLoop.CreateViaOffset(cl, 50.MmToFoot(), new XYZ(0.0, 0.0, 1.0)).ToList();
                    for (int i = 0; i < C.Count; i++)
                    {
                        foreach (Curve curveterm in offCrvsWindow)
                        {
                            Line fLine = C[i].line;
                            XYZ startPoint1 = fLine.GetEndPoint(0);
                            XYZ endPoint2 = fLine.GetEndPoint(1);
                            // Each segment is tested against every offset boundary curve in turn.
                            // Because fLine is re-read from C[i] on each pass, a second crossing
                            // trims the already shortened segment.
                            XYZ intPoint = fLine.GetInterPoint(curveterm.GetLine(), false, null);
                            if (intPoint!=null)
                            {
                                intPoint = intPoint.UniteZ(startPoint1.Z);
                                if (startPoint1.DistanceTo(intPoint)<endPoint2.DistanceTo(intPoint))
                                {
                                    C[i].line = Line.CreateBound(intPoint, endPoint2);
                                }
                                else
                                {
                                    C[i].line = Line.CreateBound(startPoint1, intPoint);
                                }
                            }
                            else
                            {
                            }
                        }
                    }
                }


                // All later steps work on the list HandleEndLine returns, not on C.
                sortedResult = HandleEndLine(C);


                if (sortedResult != null && sortedResult.Count > 1)
                {
                    for (int i = 0; i < sortedResult.Count; i++)
                    {
                        if (sortedResult[i].wall.Id == sortedResult.First().wall.Id)
                        {

                        }
                        else
                        {
                            Line FirstElem = sortedResult[i].line;
                            Line LastElem = sortedResult[i - 1].line;

                            // commonPo is the current segment's end, and commonPo2 is the previous
                            // segment's start. When neither point lies on the other segment, and
                            // neither matches the pipe point within 0.001 ft, both lines get
                            // Extend with -150 mm: end 1 for the current segment and 2 for the
                            // previous one. pipePoint takes each segment's end Z, so only the plan
                            // position is compared.
                            XYZ commonPo = FirstElem.GetEndPoint(1);
                            XYZ commonPo2 = LastElem.GetEndPoint(0);
                            pipePoint = pipePoint.UniteZ(commonPo.Z);
                            if (!commonPo.IsInLine(sortedResult[i - 1].line, false) && !commonPo2.IsInLine(sortedResult[i].line, false))
                            {
                                if (commonPo.IsEqual(pipePoint, 0.001) || commonPo2.IsEqual(pipePoint, 0.001))
                                {

                                }
                                else
                                {
                                    Line firstExtend = sortedResult[i].line.Extend(-150.MmToFoot(), 1);

                                    sortedResult[i].line = firstExtend;
                                    Line lastExtend = sortedResult[i - 1].line.Extend(-150.MmToFoot(), 2);
                                    sortedResult[i - 1].line = lastExtend;
                                }
                            }
                            else
                            {
                            }
                        }
                    }

                }

                // Points match when X and Y agree after rounding to two decimal feet. So 1.226 and
                // 1.234 both give 1.23 and count as equal, while 1.234 and 1.236 give 1.23 and
                // 1.24 and count as different.
                bool contain = false;
                foreach (WallAndCurveClass wcc in sortedResult)
                {
                    XYZ point = wcc.line.GetEndPoint(1);
                    if (Math.Round(pipePoint.X, 2) == Math.Round(point.X, 2) && Math.Round(pipePoint.Y, 2) == Math.Round(point.Y, 2))
                    {
                        contain = true;
                        break;
                    }
                }

                if (!contain)///---此处改地漏所在的空间轴线，上述代码有所改动，以防止不明原因的管段出现交叉钩缠
                {
                    List<Line> lines = new List<Line>();
                    foreach (WallAndCurveClass item in sortedResult)
                    {
                        lines.Add(item.line);
                    }
                    lines = lines.OrderByDescending(x => x.Distance(pipePoint)).ToList();
                    // When no segment ends at the pipe point, the last entry's line is replaced by
                    // one running from its old end to the pipe point, lifted to that end's Z. The
                    // old start is discarded.
                    Line lastLine = sortedResult.Last().line;
                    XYZ lastLine_endPoint = lastLine.GetEndPoint(1);
                    if (Math.Round(pipePoint.X, 2) == Math.Round(lastLine_endPoint.X, 2) && Math.Round(pipePoint.Y, 2) == Math.Round(lastLine_endPoint.Y, 2))
                    {
                    }
                    else
                    {
                        pipePoint = pipePoint.UniteZ(lastLine_endPoint.Z);
                        for (int i = 0; i < sortedResult.Count; i++)
                        {
                            if (sortedResult[i].line.Equals(lastLine))
                            {
                                sortedResult[i].line = Line.CreateBound(lastLine.GetEndPoint(1), pipePoint);
                                break;
                            }
                        }
                    }
                }
            }
            return sortedResult;
        }
    }
}
