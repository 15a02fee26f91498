/*
 * For every fixture connector in coldPointAndCon, CreatePipeAndBranch builds a short stub out of
 * the connector and a vertical riser to the elevation of the existing pipes. It then runs a branch
 * to a main chosen from allPipes, joining the pieces with elbows from
 * WaterPipe.CreateElbowInstance and adjusting mains through isMovePipemain. A connector takes the
 * door-line route when the large condition holds, and the non-parallel-main route otherwise. All
 * elements are made in one transaction. explorInSidePoint collects the points where branches reach
 * mains, so later connectors keep 90 mm apart, and it is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.CommonClass;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionConMem.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionFitting;
using ObnoRex.RevitCommon.FunctionalModule.FunctionFitting.Class;
using ObnoRex.RevitCommon.FunctionalModule.FunctionPopulation;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.UiClass;
using ObnoRex.RevitCommon.UiModule;
using ObnoRex.ResidentialWaterMonomer.Common;
using ObnoRex.ResidentialWaterMonomer.FittingMembers.FittingInsert;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.window;
using ObnoRex.ResidentialWaterMonomer.ConnectionMembers.Utils;
using System.Windows.Forms;
using System.Xml.Linq;
using ObnoRex.RevitCommon.FunctionalModule.FunctionVisiableValue.VisiuableValue;
using ObnoRex.ResidentialWaterMonomer.Utils;


namespace ObnoRex.ResidentialWaterMonomer.ConnectionMembers.cmd
{
    public partial class ComponentConCmd : YjBaseCommand
    {
        //创建立管
        public Dictionary<XYZ, Pipe> CreatePipeAndBranch(Dictionary<XYZ, Connector> coldPointAndCon, PipeType pipeType, Room room, Level level, List<Pipe> allPipes, ref List<Pipe> pipes, bool isExist, out StringBuilder errorMessage, out StringBuilder userMessage)
        {
            // Both message builders are created before any early return, so the caller always
            // receives non-null builders. errorMessage gathers elbow errors and exception text,
            // and userMessage gathers notes for the user.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var doors = room.GetDoors(Doc);
            // Maps each point where a branch meets a main to that main pipe. It is both the return
            // value and the spacing record that later connectors in the same call check against.
            Dictionary<XYZ, Pipe> explorInSidePoint = new Dictionary<XYZ, Pipe>();
            // Only the first door of the room is used. A room without doors is reported and no
            // pipe is created in it.
            if (doors.Count == 0)
            {
                userMessage.AddLine(room.Id + "房间内没有门，未连接，请检查");
                return explorInSidePoint;
            }
            // Only the first door's line is kept. Inside the loop it is flattened to the mains'
            // elevation before anything is projected onto it.
            Line doorLine = doors.First().GetWinDoorLine();

            // Every riser ends at this Z, the Z of the point GetEvaluate gives for the first pipe
            // in allPipes. allPipes must be non-empty, because First() throws outside the
            // per-connector try and before the transaction starts.
            double evaluate = allPipes.First().GetCurve().GetEvaluate().Z;
            // One transaction wraps all connectors and is committed after the loop. Elements made
            // for a connector that later threw are therefore kept, not rolled back.
            using (Transaction transaction = new Transaction(Doc, "创建管道"))
            {
                transaction.Start();
                // Each entry is handled in its own try block. Only its Value, the fixture
                // connector, is read; the key is not used.
                foreach (var item in coldPointAndCon)
                {
                    try
                    {
                        // The connector radius doubled gives the diameter that
                        // UpdateMepCurveDiameter later applies to the branch pipes of the non-door
                        // route.
                        double diameter = item.Value.Radius * 2;
                        var origin = item.Value.Origin;
                        double originZ = origin.Z;
                        var con = item.Value;
                        // The stub follows the connector's BasisZ. The door route later compares
                        // BasisZ with the main's direction to choose how to join.
                        XYZ basisZ = con.CoordinateSystem.BasisZ;

                        //先创建接管立管向下的长度 然后计算标高找到基础立管
                        XYZ pointDown = origin + 80 / 304.8 * basisZ;
                        // 80 / 304.8 converts 80 mm to Revit's internal feet (about 0.262 ft).
                        // pipe1 is created attached to the fixture connector and ends at
                        // pointDown.
                        Pipe pipe1 = Pipe.Create(Doc, pipeType.Id, level.Id, con, pointDown);
                        Connector conDown = null;
                        // The stub's free end is found by matching connector origins to pointDown
                        // within 0.001 ft. The riser pipe2 is then started from that connector, so
                        // it is attached to the stub.
                        foreach (Connector item1 in pipe1.ConnectorManager.Connectors)
                        {
                            if (item1.Origin.IsEqual(pointDown, 0.001))
                            {
                                conDown = item1;
                                break;
                            }
                        }
                        // The riser end keeps the stub end's X and Y and takes the mains'
                        // elevation, so pipe2 is vertical.
                        XYZ newpoint = new XYZ(pointDown.X, pointDown.Y, evaluate);
                        Pipe pipe2 = Pipe.Create(Doc, pipeType.Id, level.Id, conDown, newpoint);
                        //连接弯头
                        FamilyInstance pipeFITT = WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out StringBuilder error, out StringBuilder message);
                        // Elbow failures are only recorded. Work on this connector continues even
                        // when the stub-to-riser elbow could not be made.
                        if (error.Length > 0)
                        {
                            errorMessage.AddLine(error);
                        }
                        if (message.Length > 0)
                        {
                            userMessage.AddLine(message);
                        }

                        //找到管道方向的基础立管
                        doorLine = doorLine.UniteZ(evaluate);
                        // mainPoint is the connector origin projected onto the flattened door
                        // line. Whether it falls on that line is part of the route test below.
                        XYZ mainPoint = origin.GetProject(doorLine);

                        // The riser's 系统类型 text is the key for picking mains. In either route,
                        // only pipes with the same value are considered.
                        string sysType = pipe2.GetParameter("系统类型").AsValueString();
                        // The fixture that owns the connector. Its family name is tested for
                        // 角阀-冷水, and its point is used for the distance checks.
                        var item1FamilyInst = item.Value.Owner as FamilyInstance;//获取连接件

                        // && binds tighter than ||. The door route is taken when (a) the room
                        // passes IsCf, isFixGlobeValue is false and the family name contains
                        // 角阀-冷水, or (b) mainPoint lies on the door line and, if isExist is true,
                        // the family name does not contain 角阀-冷水. Example: with isExist false, any
                        // connector whose projection falls on the door line takes this route.
                        if (room.IsCf() && !isFixGlobeValue && item1FamilyInst.GetParameter("族").AsValueString().Contains("角阀-冷水") || mainPoint.IsInLine(doorLine, false) && (!isExist || !item1FamilyInst.GetParameter("族").AsValueString().Contains("角阀-冷水")))
                        {
                            bool isConnect = false;
                            // dis starts at double.MaxValue, so the first horizontal same-system
                            // pipe always becomes the candidate. A later pipe replaces it only
                            // when strictly closer.
                            double dis = double.MaxValue;
                            Pipe minePipe = null;
                            foreach (Pipe item3 in allPipes)
                            {
                                string item3SysType = item3.GetParameter("系统类型").AsValueString();
                                if (item3SysType.Equals(sysType))
                                {
                                    // Only pipes that IsHorizontal_Kz accepts can be chosen as the
                                    // main here.
                                    if (item3.IsHorizontal_Kz())
                                    {
                                        Line itemline = item3.GetCurve().GetLine();
                                        //将判断的主管水平化
                                        itemline = itemline.UniteZ(item1FamilyInst.GetPoint().Z);
                                        //判断直线最近的水平管作为主管
                                        if (itemline.Distance(item1FamilyInst.GetPoint()) < dis)
                                        {
                                            // Distance is taken from the fixture's point to the
                                            // main flattened to that point's Z. Mains at other
                                            // heights therefore compete by plan distance only.
                                            dis = itemline.Distance(item1FamilyInst.GetPoint());
                                            minePipe = item3;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            //判断找到的主管是不是垂直的
                            //创建弯头
                            if (minePipe != null)
                            {
                                Line minePipeLine = minePipe.GetCurve().GetLine();
                                // If the connector direction differs from the main's direction,
                                // the riser reaches the main through a new pipe, pipe4. If they
                                // match, the riser is elbowed directly to the main.
                                if (!basisZ.GetNormal().IsVectorsEqual(minePipeLine.Direction.GetNormal()))
                                {
                                    Connector conMine = null;
                                    foreach (Connector item2 in minePipe.ConnectorManager.Connectors)
                                    {
                                        if (item2.Origin.IsEqual(minePipe.GetCurve().GetEndPoint(1), 0.001))
                                        {
                                            conMine = item2;
                                            break;
                                        }
                                    }
                                    Line line2 = minePipe.GetCurve().GetLine();

                                    // projectPoint is the riser end projected onto the main's
                                    // line, the point where pipe4 will end.
                                    XYZ projectPoint = newpoint.GetProject(line2);

                                    XYZ oringinPoint = line2.GetEndPoint(0);
                                    XYZ endPoint = line2.GetEndPoint(1);

                                    Connector pipe4Con = null;
                                    // pipe4 starts from the riser's connector at newpoint, so it
                                    // is attached to pipe2 from creation.
                                    foreach (Connector item2 in pipe2.ConnectorManager.Connectors)
                                    {
                                        if (item2.Origin.IsEqual(newpoint, 0.001))
                                        {
                                            pipe4Con = item2;
                                            break;
                                        }
                                    }
                                    Pipe pipe4 = null;
                                    // If the door-line projection coincides with either end of the
                                    // main, a pipe is created ending at the riser's projection on
                                    // the main, and the main is not adjusted. Otherwise the main is adjusted at
                                    // the projection point before the branch reaches it.
                                    if (mainPoint.IsEqual(oringinPoint, 0.001) || mainPoint.IsEqual(endPoint, 0.001))
                                    {

                                        pipe4 = Pipe.Create(Doc, pipeType.Id, level.Id, pipe4Con, projectPoint);
                                    }
                                    else
                                    {
                                        isMovePipemain(projectPoint, minePipe);
                                        pipe4 = Pipe.Create(Doc, pipeType.Id, level.Id, pipe4Con, projectPoint);
                                    }
                                    // A main running on past the drop cannot end there (the elbow would cut it
                                    // back to the drop): the drop is teed in by the tee loop, as the others are.
                                    if (projectPoint.IsInLine(line2) && !projectPoint.IsEqual(oringinPoint, 0.001) && !projectPoint.IsEqual(endPoint, 0.001))
                                    {
                                        // pipe4 is left without an elbow here. The junction and
                                        // main are recorded, pipe4 goes into pipes, and the next
                                        // connector starts.
                                        explorInSidePoint.Add(projectPoint, minePipe);
                                        pipes.Add(pipe4);
                                        continue;
                                    }

                                    // Reached only when projectPoint is at an end of the main or
                                    // off its line. In that case an elbow between pipe4 and the
                                    // main closes the run.
                                    FamilyInstance fitting1 = WaterPipe.CreateElbowInstance(Doc, pipe4, minePipe, out StringBuilder error1, out StringBuilder message1);
                                    if (error1.Length > 0)
                                    {
                                        errorMessage.AddLine(error1);
                                    }
                                    if (message1.Length > 0)
                                    {
                                        userMessage.AddLine(message1);
                                    }
                                    // isConnect is set in both branches once a main was found. The
                                    // failure message below therefore appears only when no
                                    // horizontal same-system pipe existed.
                                    isConnect = true;
                                }
                                else
                                {
                                    // isMovePipemain gets the riser end, and then pipe2 is elbowed
                                    // straight to the main. No extra pipe is made, and nothing is
                                    // added to pipes or explorInSidePoint.
                                    isMovePipemain(newpoint, minePipe);
                                    FamilyInstance fitting1 = WaterPipe.CreateElbowInstance(Doc, pipe2, minePipe, out StringBuilder error2, out StringBuilder message2);
                                    if (error2.Length > 0)
                                    {
                                        errorMessage.AddLine(error2);
                                    }
                                    if (message2.Length > 0)
                                    {
                                        userMessage.AddLine(message2);
                                    }
                                    isConnect = true;
                                }
                            }
                            if (!isConnect)
                            {
                                userMessage.AddLine(item1FamilyInst.Id + "未连接成功，请检查");
                                continue;
                            }
                        }
                        else
                        {
                            // Non-door route: candidate mains are same-system pipes not parallel
                            // to the stub, so a pipe running in the stub's own direction is never
                            // picked.
                            Line pipe1Line = pipe1.GetCurve().GetLine();
                            List<Pipe> otherPipes = new List<Pipe>();

                            bool isOther = false;
                            foreach (Pipe item2 in allPipes)
                            {

                                if (item2.GetParameter("系统类型").AsValueString().Equals(sysType))
                                {
                                    Line otherLine = item2.GetCurve().GetLine();
                                    if (!otherLine.IsParallel(pipe1Line))
                                    {
                                        otherPipes.Add(item2);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                    // Parallel pipes hit continue first, so isOther is set only
                                    // after a pipe is added to otherPipes. It therefore means
                                    // otherPipes is non-empty.
                                    isOther = true;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            if (!isOther)
                            {
                                userMessage.AddLine(item1FamilyInst.Id + "未连接成功，请检查");
                                continue;
                            }

                            //计算主管上找到离立管最近的位置
                            Dictionary<Pipe, double> pintandDis = new Dictionary<Pipe, double>();
                            // Two passes fill pintandDis with distances from the riser end to each
                            // candidate. The first keeps only mains whose line holds the
                            // projection or whose end it meets. If none qualify, the second keeps
                            // every candidate that is not vertical.
                            if (otherPipes != null && otherPipes.Count > 0)
                            {
                                bool isMove = false;
                                //如果还存在和主管不平行的管子那就是有横管 
                                foreach (Pipe item2 in otherPipes)
                                {
                                    Line otherLine = item2.GetCurve().GetLine();
                                    XYZ projectPoint = newpoint.GetProject(otherLine);
                                    // The projection's Z is set to the Z of the main's end point
                                    // before the containment test and the distance measurement.
                                    projectPoint = projectPoint.UniteZ(otherLine.GetEndPoint(1).Z);
                                    if (projectPoint.IsInLine(otherLine, false) || projectPoint.IsEqual(otherLine.GetEndPoint(1), 0.001) || projectPoint.IsEqual(otherLine.GetEndPoint(0), 0.001))
                                    {
                                        Line line = Line.CreateBound(newpoint, projectPoint);
                                        otherLine = otherLine.UniteZ(projectPoint.Z);
                                        pintandDis.Add(item2, line.Length);
                                        isMove = true;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                //点不在上面 或者离管线比较近那么就调微调
                                if (!isMove)
                                {
                                    foreach (Pipe item2 in otherPipes)
                                    {
                                        Line otherLine = item2.GetCurve().GetLine();
                                        XYZ projectPoint = newpoint.GetProject(otherLine);
                                        projectPoint = projectPoint.UniteZ(otherLine.GetEndPoint(1).Z);
                                        Line line = Line.CreateBound(newpoint, projectPoint);

                                        // p1 and p2 are the main's ends brought to one height.
                                        // Ends within 0.01 ft of each other in plan mark a
                                        // vertical pipe, which gets no distance.
                                        XYZ p1 = new XYZ(otherLine.GetEndPoint(0).X, otherLine.GetEndPoint(0).Y, projectPoint.Z);
                                        XYZ p2 = new XYZ(otherLine.GetEndPoint(1).X, otherLine.GetEndPoint(1).Y, projectPoint.Z);
                                        //不是两个点相同
                                        if (p1.DistanceTo(p2) > 0.01)
                                        {
                                            otherLine = otherLine.UniteZ(projectPoint.Z);
                                            pintandDis.Add(item2, line.Length);
                                            isMove = true;
                                        }
                                    }
                                }
                            }


                            //取最小值
                            pintandDis = pintandDis.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);

                            // After sorting by distance, the nearest candidate is the main.
                            // Example: distances of 0.8 ft and 0.5 ft put the 0.5 ft pipe first.
                            Pipe minepipe = pintandDis.First().Key;
                            Line otherpipeLine = minepipe.GetCurve().GetLine();

                            // targetPoint is the riser end projected onto the chosen main; unlike
                            // in the distance passes, its Z is not changed.
                            XYZ targetPoint = newpoint.GetProject(otherpipeLine);
                            #region//计算后续支管
                            bool isHave = true;
                            //如果存在支管点进行比对
                            //需要取绕开点，先找到第一个点再算第二个点
                            if (explorInSidePoint != null && explorInSidePoint.Count > 0)
                            {
                                bool isAdd = true;
                                bool isAdd2 = true;
                                // Only junctions on mains of the same system type count. Any of
                                // them within 90 mm (90 / 304.8, about 0.295 ft) of targetPoint
                                // blocks it.
                                foreach (var item2 in explorInSidePoint)
                                {
                                    string item2SysType = item2.Value.GetParameter("系统类型").AsValueString();
                                    if (!item2SysType.Equals(sysType))
                                    {
                                        continue;
                                    }
                                    if (targetPoint.DistanceTo(item2.Key) < 90 / 304.8)
                                    {
                                        isAdd2 = false;
                                        break;
                                    }
                                }
                                //到这地方把横管连到管子上就行 管子从下方管道被分割
                                if (isAdd2)
                                {
                                    // For a clear point, the main is adjusted at targetPoint and
                                    // the point is recorded. pipe3 then runs from the riser end
                                    // straight to the main, with pipe1's MEP system type and the
                                    // fixture's diameter.
                                    isMovePipemain(targetPoint, minepipe);
                                    explorInSidePoint.Add(targetPoint, minepipe);
                                    Pipe pipe3 = Pipe.Create(Doc, WaterPipe.GetMepSystemType(pipe1, Doc).Id, pipeType.Id, level.Id, newpoint, targetPoint);
                                    pipe3.UpdateMepCurveDiameter(diameter);

                                    FamilyInstance fitting1 = WaterPipe.CreateElbowInstance(Doc, pipe3, pipe2, out StringBuilder error1, out StringBuilder message1);
                                    if (error1.Length > 0)
                                    {
                                        errorMessage.AddLine(error1);
                                    }
                                    if (message1.Length > 0)
                                    {
                                        userMessage.AddLine(message1);
                                    }
                                    pipes.Add(pipe3);
                                }
                                else
                                {
                                    // For a blocked point, the branch is shifted 100 mm along the
                                    // main's direction and re-checked with the same 90 mm rule.
                                    // Example: with a junction at 0 mm and targetPoint at 50 mm, a
                                    // shift to 150 mm clears it. If the main's direction is
                                    // reversed, the shift lands at -50 mm, which is still blocked,
                                    // so the opposite shift to 150 mm is used.
                                    XYZ targetPoint2 = targetPoint + 100 / 304.8 * otherpipeLine.Direction;
                                    bool isAdd3 = true;
                                    foreach (var item2 in explorInSidePoint)
                                    {
                                        string item2SysType = item2.Value.GetParameter("系统类型").AsValueString();
                                        if (!item2SysType.Equals(sysType))
                                        {
                                            continue;
                                        }
                                        if (targetPoint2.DistanceTo(item2.Key) < 90 / 304.8)
                                        {
                                            isAdd3 = false;
                                            break;
                                        }
                                    }
                                    if (isAdd3)
                                    {
                                        // A jog is built. pipe3 runs 100 mm from the riser end
                                        // parallel to the main, and pipe4 runs from there to the
                                        // shifted point; elbows join riser to pipe3 and pipe3 to
                                        // pipe4.
                                        XYZ newPointDown = newpoint + 100 / 304.8 * otherpipeLine.Direction;
                                        Pipe pipe3 = Pipe.Create(Doc, WaterPipe.GetMepSystemType(pipe1, Doc).Id, pipeType.Id, level.Id, newpoint, newPointDown);
                                        pipe3.UpdateMepCurveDiameter(diameter);
                                        Pipe pipe4 = Pipe.Create(Doc, WaterPipe.GetMepSystemType(pipe1, Doc).Id, pipeType.Id, level.Id, newPointDown, targetPoint2);
                                        pipe4.UpdateMepCurveDiameter(diameter);
                                        FamilyInstance fitting1 = WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out StringBuilder error1, out StringBuilder message1);
                                        FamilyInstance fitting2 = WaterPipe.CreateElbowInstance(Doc, pipe3, pipe4, out StringBuilder error2, out StringBuilder message2);
                                        if (error1.Length > 0)
                                        {
                                            errorMessage.AddLine(error1);
                                        }
                                        if (error2.Length > 0)
                                        {
                                            errorMessage.AddLine(error2);
                                        }
                                        if (message1.Length > 0)
                                        {
                                            userMessage.AddLine(message1);
                                        }
                                        if (message2.Length > 0)
                                        {
                                            userMessage.AddLine(message2);
                                        }
                                        // isMovePipemain receives targetPoint, while targetPoint2
                                        // is what is recorded and pipe4 is what goes into pipes.
                                        isMovePipemain(targetPoint, minepipe);
                                        explorInSidePoint.Add(targetPoint2, minepipe);
                                        pipe3.UpdateMepCurveDiameter(diameter);
                                        pipe4.UpdateMepCurveDiameter(diameter);
                                        pipes.Add(pipe4);
                                    }
                                    else
                                    {

                                        // The mirrored shift is taken without checking it against
                                        // recorded junctions.
                                        XYZ targetPoint3 = targetPoint + 100 / 304.8 * otherpipeLine.Direction.Negate();
                                        XYZ newPointDown = newpoint + 100 / 304.8 * otherpipeLine.Direction.Negate();

                                        Pipe pipe3 = Pipe.Create(Doc, WaterPipe.GetMepSystemType(pipe1, Doc).Id, pipeType.Id, level.Id, newpoint, newPointDown);
                                        Pipe pipe4 = Pipe.Create(Doc, WaterPipe.GetMepSystemType(pipe1, Doc).Id, pipeType.Id, level.Id, newPointDown, targetPoint3);
                                        pipe3.UpdateMepCurveDiameter(diameter);
                                        pipe4.UpdateMepCurveDiameter(diameter);

                                        // Same jog as above, mirrored. The second elbow is
                                        // requested with pipe4 first and pipe3 second.
                                        FamilyInstance fitting1 = WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out StringBuilder error3, out StringBuilder message3);
                                        FamilyInstance fitting2 = WaterPipe.CreateElbowInstance(Doc, pipe4, pipe3, out StringBuilder error4, out StringBuilder message4);

                                        if (error3.Length > 0)
                                        {
                                            errorMessage.AddLine(error3);
                                        }
                                        if (error4.Length > 0)
                                        {
                                            errorMessage.AddLine(error4);
                                        }

                                        if (message3.Length > 0)
                                        {
                                            userMessage.AddLine(message3);
                                        }
                                        if (message4.Length > 0)
                                        {
                                            userMessage.AddLine(message4);
                                        }

                                        // As in the other jog, isMovePipemain receives
                                        // targetPoint, while targetPoint3 is recorded.
                                        isMovePipemain(targetPoint, minepipe);
                                        explorInSidePoint.Add(targetPoint3, minepipe);
                                        pipes.Add(pipe4);
                                    }
                                }
                            }
                            else//计算第一个管子连接的位置
                            {
                                // This is the first junction recorded in this call, so there is
                                // nothing to keep clear of. The main is adjusted and the point
                                // recorded directly.
                                isMovePipemain(targetPoint, minepipe);
                                explorInSidePoint.Add(targetPoint, minepipe);
                                //这地方创建的是从基础立管上斜下来的管子
                                XYZ point5 = pipe2.GetCurve().GetEndPoint(1);
                                // pipe3 runs from the riser's second end point to targetPoint. It
                                // is added to pipes before its elbow to the riser is tried.
                                Pipe pipe3 = Pipe.Create(Doc, WaterPipe.GetMepSystemType(pipe1, Doc).Id, pipeType.Id, level.Id, point5, targetPoint);
                                pipe3.UpdateMepCurveDiameter(diameter);
                                pipes.Add(pipe3);
                                FamilyInstance fitting1 = WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out StringBuilder error1, out StringBuilder message1);
                                if (error1.Length > 0)
                                {
                                    errorMessage.AddLine(error1);
                                }
                                if (message1.Length > 0)
                                {
                                    userMessage.AddLine(message1);
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception ends only this connector's work. Its message goes to
                        // errorMessage, and anything already created for the connector remains.
                        errorMessage.AddLine(e.ExceptionMessage());
                    }
                }
                // The commit happens even when some connectors failed, so partial results stay in
                // the model.
                transaction.Commit();
            }
            // The returned points are door-route junctions that lie inside a main plus every
            // non-door-route junction. Door-route elbow joins and direct riser joins are not
            // included.
            return explorInSidePoint;
        }
    }
}
