/*
 * Lays out horizontal sewage pipe runs for a room and joins pipes at their meeting points.
 * ToiletOperation first looks up the riser pipe stored for the room, or for a room stacked
 * vertically above or below it. It then takes the room's walls and curves and splits them into two
 * sides, each with fixture lists. It trims unusable trailing runs, orders the sides, shortens the
 * last run of each with HandleEndLine, removes duplicate lines and snaps runs onto nearby wall
 * curves. Finally it sorts the runs and hands them to CreatingPipeFittings. Failures are kept as
 * text in two StringBuilder outputs, catch messages and user messages, and are never thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalOperation;
using ObnoRex.RevitCommon.FunctionalModule.FunctionArchitecture;
using Application = Autodesk.Revit.ApplicationServices.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using Grid = System.Windows.Controls.Grid;
using TextBox = System.Windows.Controls.TextBox;
using MessageBox = System.Windows.MessageBox;
using FontFamily = System.Drawing.FontFamily;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class CreateHorizontalSewagePipeCmd : YjBaseCommand
    {
        /// <summary>
        /// Joins two pipes that meet at point. Parallel pipes are linked directly through their
        /// coincident connectors, and any other pair gets an elbow fitting.
        /// </summary>
        public void ConnectingOrCreatingElbows(Pipe pipe, Pipe pipe2, XYZ point, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            Line line = JtElement.GetCurve(pipe).GetLine();
            Line line2 = JtElement.GetCurve(pipe2).GetLine();
            // Parallel pipes cannot take an elbow, so they are joined end to end instead.
            if (JtLine.IsParallel(line, line2))
            {
                Connector current = null;
                Connector current2 = null;
                foreach (Connector item in pipe.ConnectorManager.Connectors)
                {
                    // Takes the first connector lying within 1E-3 internal units of the point, so
                    // the connector at the pipe's other end is ignored.
                    if (JtXYZ.IsEqual(item.Origin, point, 1E-3))
                    {
                        current = item;
                        break;
                    }
                }
                foreach (Connector item2 in pipe2.ConnectorManager.Connectors)
                {
                    if (JtXYZ.IsEqual(item2.Origin, point, 1E-3))
                    {
                        current2 = item2;
                        break;
                    }
                }
                // If either pipe has no connector at the point, nothing is joined and no message
                // is recorded.
                if (current != null && current2 != null)
                {
                    current.ConnectTo(current2);
                }
                return;
            }
            // Non-parallel pipes go to the shared elbow helper, and its two message outputs are
            // forwarded only when they are non-empty.
            WaterPipe.CreateElbowInstance(Doc, pipe, pipe2, out var message, out var message2);
            if (message.Length > 0)
            {
                catchMessage.AddLine(message);
            }
            if (message2.Length > 0)
            {
                userMessage.AddLine(message2);
            }
        }

        /// <summary>
        /// Builds the drainage runs for one room at the given offset and level. When no usable pipe
        /// is passed in, it reads the riser pipe id stored on the room. The outer while loop runs
        /// at most twice in effect: once to look up a pipe in stacked rooms, and once to lay out
        /// the runs.
        /// </summary>
        public void ToiletOperation(Room room, double offset, Level level, out StringBuilder catchMessage, out StringBuilder userMessage, Pipe pipe = null)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            string pipeId;
            SewageVentRiserCmd.RoomPipingInformation information;
            int elementId;
            Element element;
            if (pipe == null || pipe.Id == null)
            {
                information = new SewageVentRiserCmd.RoomPipingInformation();
                // The stored pipe id is text holding an integer element id. A value that is not
                // numeric makes int.Parse throw.
                SewageVentRiserCmd.RevitDateGet(Doc, room.Id, information);
                pipeId = information.pipeId;
                if (pipeId != null)
                {
                    elementId = int.Parse(pipeId);
                    element = Doc.GetElement(new ElementId(elementId));
                    pipe = element as Pipe;
                }
            }
            while (true)
            {
                if (pipe != null && pipe.Id != null)
                {
                    // Gets the room's walls keyed to their curves, leaving out walls behind the
                    // pipe shaft. An empty or null result ends the work with a catch message
                    // further down.
                    Dictionary<Wall, Curve> dictionary = RemoveWallsBehindTubeWellAndCurves(room, pipe, level, out var message);

                    if (message.Length > 0)
                    {
                        catchMessage.AddLine(message.ToString());
                    }
                    if (dictionary != null && dictionary.Count > 0)
                    {
                        Wall wall = null;
                        Wall wall2 = null;
                        Dictionary<List<Wall>, Curve> dictionary2 = new Dictionary<List<Wall>, Curve>();
                        Dictionary<List<Wall>, Curve> wallClosesLine = new Dictionary<List<Wall>, Curve>();
                        // Splits the walls into the two sides relative to the pipe. It fills wall
                        // and wall2, which are reused later by SortEntityClasses, and fills
                        // wallClosesLine, which is read when fixtures are matched to walls.
                        dictionary2 = PositiveAndNegativeWalls(dictionary, pipe, level, ref wall, ref wall2, out var message2, out var message3, ref wallClosesLine);
                        if (message2.Length > 0)
                        {
                            catchMessage.AddLine(message2);
                        }
                        if (message3.Length > 0)
                        {
                            userMessage.AddLine(message3);
                        }
                        List<WallAndCurveClass> positiveWall = new List<WallAndCurveClass>();
                        List<WallAndCurveClass> negativeWall = new List<WallAndCurveClass>();
                        List<FamilyInstance> list = new List<FamilyInstance>();
                        // Matches fixtures to each wall run. The returned list is the positive
                        // side, and negativeWall is filled through ref.
                        positiveWall = WallsCorrespondingToFamilies(pipe, room, dictionary2, level, wallClosesLine, ref negativeWall, ref list, out var message4, out var message5);
                        if (message4.Length > 0)
                        {
                            catchMessage.AddLine(message4.ToString());
                        }
                        if (message5.Length > 0)
                        {
                            userMessage.AddLine(message5.ToString());
                        }
                        // Trims the ends of both sides until each last entry can start a run.
                        // Trailing entries with no fixtures are dropped from either side. A
                        // trailing entry whose only fixture's 族 value contains 清扫口 or 地漏 is
                        // dropped too. The loop only breaks once the negative side is empty or its
                        // last entry is not such a lone fixture, so the positive side is always
                        // fully trimmed first.
                        while (true)
                        {
                            if (negativeWall.Count > 0)
                            {
                                WallAndCurveClass lastNegative = negativeWall[negativeWall.Count - 1];
                                if (lastNegative.familyInstanceList == null || lastNegative.familyInstanceList.Count == 0)
                                {
                                    negativeWall.Remove(lastNegative);
                                    continue;
                                }
                            }
                            if (positiveWall.Count > 0)
                            {
                                WallAndCurveClass lastPositive = positiveWall[positiveWall.Count - 1];
                                if (lastPositive.familyInstanceList == null || lastPositive.familyInstanceList.Count == 0)
                                {
                                    positiveWall.Remove(lastPositive);
                                    continue;
                                }
                            }
                            List<FamilyInstance> familyInstanceList = new List<FamilyInstance>();
                            if (positiveWall != null && positiveWall.Count > 0)
                            {
                                familyInstanceList = positiveWall[positiveWall.Count - 1].familyInstanceList;
                                if (familyInstanceList != null && familyInstanceList.Count == 1)
                                {
                                    FamilyInstance familyInstance = familyInstanceList.First();
                                    string asValueString = familyInstance.GetParameter("族").AsValueString();
                                    if (asValueString.Contains("清扫口") || asValueString.Contains("地漏"))
                                    {
                                        positiveWall.Remove(positiveWall[positiveWall.Count - 1]);
                                        continue;
                                    }
                                }
                            }
                            if (negativeWall == null || negativeWall.Count <= 0)
                            {
                                break;
                            }
                            familyInstanceList = negativeWall[negativeWall.Count - 1].familyInstanceList;
                            if (familyInstanceList == null || familyInstanceList.Count != 1)
                            {
                                break;
                            }
                            FamilyInstance familyInstance2 = familyInstanceList.First();
                            string asValueString2 = familyInstance2.GetParameter("族").AsValueString();
                            if (!(asValueString2.Contains("清扫口") || asValueString2.Contains("地漏")))
                            {
                                break;
                            }
                            negativeWall.Remove(negativeWall[negativeWall.Count - 1]);
                        }
                        // num and num2 become the largest fixture count of any single entry on the
                        // positive and negative side.
                        int num = 0;
                        int num2 = 0;
                        if (positiveWall != null && positiveWall.Count > 0)
                        {
                            foreach (WallAndCurveClass item in positiveWall)
                            {
                                if (item.familyInstanceList != null && item.familyInstanceList.Count > 0)
                                {
                                    if (item.familyInstanceList.Count > num)
                                    {
                                        num = item.familyInstanceList.Count;
                                        continue;
                                    }
                                }
                            }
                        }
                        if (negativeWall != null && negativeWall.Count > 0)
                        {
                            foreach (WallAndCurveClass item2 in negativeWall)
                            {
                                if (item2.familyInstanceList != null && item2.familyInstanceList.Count > 0)
                                {
                                    if (item2.familyInstanceList.Count > num2)
                                    {
                                        num2 = item2.familyInstanceList.Count;
                                        continue;
                                    }
                                }
                            }
                        }
                        List<WallAndCurveClass> list2 = new List<WallAndCurveClass>();
                        List<WallAndCurveClass> list3 = new List<WallAndCurveClass>();
                        // The side holding the larger fixture group becomes list2, the primary
                        // side. On a tie, for example 3 against 3, the negative side is primary.
                        if (num > num2)
                        {
                            list2.AddRange(positiveWall);
                            list3.AddRange(negativeWall);
                        }
                        else
                        {
                            list3.AddRange(positiveWall);
                            list2.AddRange(negativeWall);
                        }
                        // The foreach always matches the first entry on its first pass, since an
                        // entry's wall id equals itself. So this only checks whether the first
                        // secondary entry has no fixtures, and if so the secondary side is
                        // discarded.
                        if (list3 != null && list3.Count > 0 && list3.Count > 1)
                        {
                            bool flag = false;
                            foreach (WallAndCurveClass item3 in list3)
                            {
                                if (item3.wall.Id == list3.First().wall.Id)
                                {
                                    if (item3.familyInstanceList == null || item3.familyInstanceList.Count == 0)
                                    {
                                        flag = true;
                                    }
                                    break;
                                }
                            }
                            if (flag)
                            {
                                list3 = null;
                            }
                        }
                        // The pipe type and system type of the riser are reused for every pipe
                        // created in this room.
                        ElementId id = WaterPipe.GetMEPCurveType(pipe, Doc).Id;
                        ElementId id2 = WaterPipe.GetMepSystemType(pipe, Doc).Id;
                        List<WallAndCurveClass> list4 = new List<WallAndCurveClass>();
                        // HandleEndLine changes the last entry of each side in place, so list4
                        // holds the same objects as list2 and list3.
                        if (list2 != null && list2.Count > 0)
                        {
                            List<WallAndCurveClass> collection = HandleEndLine(list2);
                            list4.AddRange(collection);
                        }
                        if (list3 != null && list3.Count > 0)
                        {
                            List<WallAndCurveClass> collection2 = HandleEndLine(list3);
                            list4.AddRange(collection2);
                        }
                        if (list4 != null && list4.Count > 0)
                        {
                            // Removes duplicate runs whose lines match within 0.01. The count
                            // includes the entry itself, so num3 of 2 or more means it has a twin.
                            // Only one copy is removed, and k is reset to -1 so the scan restarts
                            // from index 0. Example: with lines A, B, A, the first A is removed.
                            // On the rescan the remaining A counts 1 and is kept.
                            for (int k = 0; k < list4.Count; k++)
                            {
                                int num3 = 0;
                                foreach (WallAndCurveClass item4 in list4)
                                {
                                    if (JtCurve.IsEqual(item4.line, list4[k].line, 0.01))
                                    {
                                        num3++;
                                    }
                                }

                                if (num3 >= 2)
                                {
                                    list4.Remove(list4[k]);
                                    k = -1;
                                }
                            }

                            List<Curve> list5 = new List<Curve>();
                            foreach (Curve curve in dictionary.Values)
                            {
                                list5.Add(curve);
                            }
                            // Each run line is replaced by the first room wall curve that is
                            // parallel to it and less than 150 mm away, about 0.49 ft in Revit's
                            // internal feet. Lines with no such curve keep their own geometry.
                            for (int l = 0; l < list4.Count; l++)
                            {
                                Line line = list4[l].line;
                                Line line2 = null;
                                foreach (Curve item5 in list5)
                                {
                                    Line line3 = JtCurve.GetLine(item5);
                                    if (JtLine.IsParallel(line, line3) && JtLine.GetDistance(line, line3) < JtUnitConversion.MmToFoot(150.0))
                                    {
                                        line2 = line3;
                                        break;
                                    }
                                }
                                if (line2 != null && line2.Origin != null)
                                {
                                    list4[l].line = line2;
                                }
                            }
                            List<WallAndCurveClass> entityClasses = SortEntityClasses(pipe, list4, room, wall, wall2, out var message6, out var message7);
                            // Creates the actual pipes and fittings from the sorted runs, using
                            // the riser's types. Only this call's messages are forwarded to the
                            // outputs.
                            CreatingPipeFittings(entityClasses, offset, level, room, id, id2, out var message8, out var message9, pipe);
                            if (message8.Length > 0)
                            {
                                catchMessage.AddLine(message8);
                            }
                            if (message9.Length > 0)
                            {
                                userMessage.AddLine(message9);
                            }
                        }
                    }
                    else
                    {
                        string message10 = "判断找到该房间的墙和墙线时出现问题，请检查" + room.Id.ToString();
                        catchMessage.AddLine(message10);
                    }
                }
                else
                {
                    // No pipe was found on the room itself, so the rooms stacked vertically at the
                    // room's point are searched. The first one that has a stored pipe id supplies
                    // the pipe.
                    XYZ point = JtElement.GetPoint(room);
                    List<Room> verticalRooms = JtRoom.GetVerticalRooms(Doc, point);
                    foreach (Room item6 in verticalRooms)
                    {
                        SewageVentRiserCmd.RoomPipingInformation information2 = new SewageVentRiserCmd.RoomPipingInformation();
                        SewageVentRiserCmd.RevitDateGet(Doc, item6.Id, information2);
                        pipeId = information2.pipeId;
                        if (pipeId != null)
                        {
                            elementId = int.Parse(pipeId);
                            Element element2 = Doc.GetElement(new ElementId(elementId));
                            pipe = element2 as Pipe;
                            break;
                        }
                    }
                    // A pipe found this way sends control back to the top of the loop to lay out
                    // the runs. Otherwise a catch message with the room id is recorded and the
                    // method ends.
                    if (pipe != null && pipe.Id != null)
                    {
                        continue;
                    }
                    string message11 = "没有管道" + room.Id.ToString();
                    catchMessage.AddLine(message11);
                }
                break;
            }
        }

        /// <summary>
        /// Shortens the start of the last run in wList so that it begins at the fixture drain lying
        /// farthest from the run's end point. It changes that entry's line in place and returns a
        /// new list holding the same entries. wList must be non-empty, and callers check Count &gt;
        /// 0 first.
        /// </summary>
        public List<WallAndCurveClass> HandleEndLine(List<WallAndCurveClass> wList)
        {
            List<WallAndCurveClass> list = new List<WallAndCurveClass>();
            int index = wList.Count - 1;
            List<FamilyInstance> familyInstanceList = wList[index].familyInstanceList;
            Line line = wList[index].line;
            XYZ endPoint = line.GetEndPoint(1);
            XYZ xYZ = null;
            double num = double.MinValue;
            foreach (FamilyInstance item in familyInstanceList)
            {
                // A fixture without a drain connector is reported in a dialog and skipped. If
                // every fixture is skipped, the line stays as it was.
                Connector connector = ReturnConn(item);
                if (connector == null)
                {
                    TaskDialog.Show("a", item.Id.ToString() + ";该设备没有排水连接口，请检查");
                    continue;
                }
                XYZ origin = connector.Origin;
                // The connector origin is moved to the height of the line's start point, then
                // projected onto the line, so only its position along the run counts.
                origin = JtXYZ.UniteZ(origin, line.GetEndPoint(0).Z);
                XYZ n = JtXYZ.GetProject(origin, line);
                origin = n;
                // num starts at double.MinValue, so the first valid projection is always taken.
                // Ties keep the earlier fixture. Example: with the end point at (10,0,0) and
                // projections at (2,0,0) and (6,0,0), the distances are 8 and 4, so (2,0,0) is
                // kept.
                if (num >= origin.DistanceTo(endPoint))
                {
                    continue;
                }
                num = origin.DistanceTo(endPoint);
                xYZ = origin;
            }
            // The line is rebuilt only when the chosen point differs from the end point by more
            // than 1E-3. In the example above it becomes the segment from (2,0,0) to (10,0,0).
            if (xYZ != null && !JtXYZ.IsEqual(xYZ, endPoint, 1E-3))
            {
                wList[index].line = Line.CreateBound(xYZ, line.GetEndPoint(1));
            }
            list.AddRange(wList);
            return list;
        }
    }
}
