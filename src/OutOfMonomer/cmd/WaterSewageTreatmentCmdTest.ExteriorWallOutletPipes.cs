/*
 * Draws drainage pipes out through exterior walls for risers that have each been matched to a
 * wall, then hands each resulting UL pipe to FollowUpMethod. Inside one transaction, each
 * riser/wall pair gets a pipe from the riser point across the wall line, joined to the riser by an
 * elbow. The riser's room is then looked up in roomsByF1 and in the plan view's rooms, a point 300
 * mm along the wall is chosen, and a second UL pipe is drawn from it through the wall. Problems
 * are collected in errorMessage rather than thrown, created elements go to allElem, and each
 * pair's wall is added to barrierWall. After the commit, when isin is false, each UL pipe recorded
 * per room is passed on.
 */
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.GeometryJudgment;
using ObnoRex.RevitCommon.FunctionalModule.GeometryJudgment.LengthAdjustment;
using ObnoRex.RevitCommon.FunctionalModule.GeometryJudgment.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Analysis;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.FunctionalModule.CurvesManagement;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.PipingSystem;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        /// <summary>
        /// 根据向外立管点位，生成UL管，透底的管道
        /// </summary>
        public void LineCreatePipe(Dictionary<Pipe, Wall> itHasExternalWalls, List<Room> roomsByF1,
            Level level, List<Wall> exteriorWalls, out StringBuilder errorMessage,
            out StringBuilder userMessage, out List<Element> allElem, bool isin)
        {
            // The three outputs are created before any work, so callers always get non-null
            // builders and a list even when some pairs fail and are only logged.
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            allElem = new List<Element>();

            // 获取 类型 和 系统
            var mepCurveTypeId = itHasExternalWalls.First().Key.GetMEPCurveType(Doc).Id;
            // The pipe type and system type come from the first riser only and are reused for
            // every pipe created below. First throws InvalidOperationException when
            // itHasExternalWalls is empty, before the transaction starts.
            var mepSystemTypeId = itHasExternalWalls.First().Key.GetMepSystemType(Doc).Id;
            //立管和UL管的链接关系
            Dictionary<Room, Pipe> lqandoul = new Dictionary<Room, Pipe> { };
            //获取可能相关的房间
            ViewPlan planF1ViewPlan = level.GetViewPlan(Doc, null, "给排水建模", null);
            // rooms holds every room of the level's plan view, while roomsByF1 is supplied by the
            // caller; the riser is located in both sets below.
            var rooms = JtRoom.GetRooms(Doc, planF1ViewPlan);

            // All pipes and elbows for every pair are created in this one transaction. An
            // exception before Commit leaves it uncommitted, so disposing it rolls back everything
            // created so far.
            using (Transaction t1 = new Transaction(Doc, "创建管道，直接除外墙时"))
            {
                t1.Start();
                foreach (var item in itHasExternalWalls)
                {
                    Pipe key = item.Key;
                    Wall value = item.Value;
                    Line wLine = value.GetCurve().GetLine();
                    XYZ startP = key.GetCurve().GetLine().GetEndPoint(0);
                    // The riser start point and the wall line are both flattened to lowAltitude,
                    // so the projection below is taken in a common horizontal plane.
                    startP = startP.UniteZ(lowAltitude);
                    wLine = wLine.UniteZ(lowAltitude);

                    // 立管线的投影点
                    XYZ startLineP = startP.GetProject(wLine);
                    // A null projection skips both pipes for this riser, but the wall is still
                    // added to barrierWall at the end of the loop.
                    if (startLineP != null)
                    {
                        // Both points are dropped to -900 mm (about -2.953 ft), so the outgoing
                        // pipe sits below the level as the rework note requires.
                        startP = startP.UniteZ(-JtUnitConversion.MmToFoot(900));
                        startLineP = startLineP.UniteZ(-JtUnitConversion.MmToFoot(900));
                        //获取外立管直径
                        var dia = key.GetParameter("直径").AsDouble() * 304.8;
                        // The pipe runs from the riser point to its foot on the wall line and
                        // continues past it by distanceBetweenTwoUnits in the same direction, so
                        // it crosses the wall.
                        XYZ endP = startLineP + distanceBetweenTwoUnits *
                                   Line.CreateBound(startP, startLineP).Direction;
                        Pipe pipe = Pipe.Create(Doc, mepSystemTypeId, mepCurveTypeId, level.Id, startP, endP);
                        //修改生成的管道的直径
                        pipe.UpdateMepCurveDiameter(UnitConversion.ToFoot(dia));
                        allElem.Add(pipe);
                        //使得立管达到透底的效果
                        pipe.GetParameter("偏移").Set(-JtUnitConversion.MmToFoot(900));
                        //进行弯头的连接
                        var elbow = WaterPipe.CreateElbowInstance(Doc, key, pipe, out var errormessage, out var usermessage);
                        // Messages from elbow creation are merged into the outputs only when
                        // non-empty, so an empty builder adds no blank line.
                        if (errormessage.Length > 0)
                        {
                            errorMessage.AddLine(errormessage);
                        }

                        if (usermessage.Length > 0)
                        {
                            userMessage.AddLine(usermessage);
                        }

                        // The elbow is recorded whether or not any messages were produced.
                        allElem.Add(elbow);
                        //升返工：将生成管道的标高距离模型一层底部900毫米距离，放在透底一层的类型里面--
                        Room targetRoom1 = null;
                        // The riser's room is the first room in roomsByF1 whose merged boundary,
                        // moved to the riser's height, contains the point; later matches are
                        // ignored.
                        foreach (var room in roomsByF1)
                        {
                            List<Curve> curves = room.GetCurve().MergeCollection();
                            curves.SetCurvesZ(startP.Z);
                            if (startP.IsInPolygon(curves, false))
                            {
                                targetRoom1 = room;
                                break;
                            }
                        }

                        // Without a room from roomsByF1 no UL pipe is made for this riser, and it
                        // cannot enter lqandoul.
                        if (targetRoom1 == null || targetRoom1.Id == null)
                        {
                            errorMessage.AddLine("没有找到立管点位所在的有水房间，请检查房间是否符合规范" +
                                                 key.Id);
                        }
                        else
                        {
                            //将整个F1层的room复制一份出来，用于求出，立管点位相邻的两个room
                            Room targetRoom2 = null;
                            // The same containment test is repeated over the plan view's rooms. A
                            // room must be found in both sets before a UL point is sought.
                            foreach (var room in rooms)
                            {
                                List<Curve> curves = room.GetCurve().MergeCollection();
                                curves.SetCurvesZ(startP.Z);
                                if (startP.IsInPolygon(curves, false))
                                {
                                    targetRoom2 = room;
                                    break;
                                }
                            }

                            if (targetRoom2 != null && targetRoom2.Id != null)
                            {
                                // 沿外墙方向左右各偏移300mm，从而获取点位
                                XYZ tempStartP = null;
                                XYZ tempEndP = null;
                                var xyzs = new List<XYZ>();
                                xyzs.Add(wLine.Direction);
                                xyzs.Add(wLine.Direction.Negate());
                                // The candidate points lie 300 mm (about 0.984 ft) on either side
                                // of the riser along the wall direction. For a wall running along
                                // +X, they are startP.X ± 0.984 ft.
                                tempStartP = startP + JtUnitConversion.MmToFoot(300) * xyzs.First();
                                tempEndP = startP + JtUnitConversion.MmToFoot(300) * xyzs.Last();
                                // 判断立管是否在所在房间的内部
                                var endPLine = Line.CreateBound(startP, endP);
                                var endPDir = endPLine.Direction;
                                List<Curve> curves1 = targetRoom1.GetCurve().MergeCollection();
                                curves1.SetCurvesZ(startP.Z);
                                List<Curve> curves2 = targetRoom2.GetCurve().MergeCollection();
                                curves2.SetCurvesZ(startP.Z);
                                // 判断两点是否都在两个房间内
                                XYZ targetpoint = null;
                                // A candidate inside both room boundaries is preferred, tempStartP
                                // first. isD then records this case, and the later room check is
                                // skipped.
                                if (tempStartP.IsInPolygon(curves1, false) && tempStartP.IsInPolygon(curves2, false))
                                {
                                    targetpoint = tempStartP;
                                }
                                else if (tempEndP.IsInPolygon(curves1, false) && tempEndP.IsInPolygon(curves2, false))
                                {
                                    targetpoint = tempEndP;
                                }

                                bool isD = false;
                                // 如果仍然没有找到同时在两个房间的点，继续找独立的点
                                if (targetpoint == null)
                                {
                                    // The fallback accepts tempStartP when it lies in just one of
                                    // the two rooms; tempEndP is not tested in this branch.
                                    if (tempStartP.IsInPolygon(curves1, false))
                                    {
                                        targetpoint = tempStartP;
                                    }
                                    else if (tempStartP.IsInPolygon(curves2, false))
                                    {
                                        targetpoint = tempStartP;
                                    }
                                }
                                else
                                {
                                    isD = true;
                                }


                                // No usable point means no UL pipe and no lqandoul entry for this
                                // riser.
                                if (targetpoint == null)
                                {
                                    errorMessage.AddLine("没有找到管道点对应的一层位置点，请检查房间和管道信息" +
                                                         key.Id);
                                }
                                else
                                {
                                    // The wall line is moved to startP's lowered height, so the
                                    // projection of targetpoint stays at -900 mm.
                                    wLine = wLine.UniteZ(startP.Z);
                                    //求出外立管点投射在外墙上的点，定出UL管的方向
                                    XYZ startLineP_1 = targetpoint.GetProject(wLine);
                                    //创建一个UL管道，
                                    Line projectUlLine = Line.CreateBound(targetpoint, startLineP_1);
                                    //这条线的方向
                                    Line prolineExtend = projectUlLine.Extend(distanceBetweenTwoUnits, 1);
                                    // The projected line is extended with distanceBetweenTwoUnits
                                    // at end index 1 and kept at -900 mm. The UL pipe is then
                                    // created along it with the riser's diameter.
                                    prolineExtend = prolineExtend.UniteZ(-JtUnitConversion.MmToFoot(900));
                                    Pipe ulPipe = Pipe.Create(Doc, mepSystemTypeId, mepCurveTypeId, level.Id,
                                        prolineExtend.GetEndPoint(0), prolineExtend.GetEndPoint(1)) as Pipe;
                                    //修改生成的管道的直径
                                    ulPipe.UpdateMepCurveDiameter(UnitConversion.ToFoot(dia));
                                    // Only the first UL pipe per targetRoom1 is kept for the
                                    // follow-up step.
                                    if (!lqandoul.ContainsKey(targetRoom1))
                                        lqandoul.Add(targetRoom1, ulPipe);
                                    // The offset parameter is set to the same -900 mm as the first
                                    // pipe's.
                                    ulPipe.GetParameter("偏移").Set(-JtUnitConversion.MmToFoot(900));
                                    allElem.Add(ulPipe);
                                    //主要是判断标高是否正确：只要首层的点还在房间内，就认为是正确的
                                    if (!isD)
                                    {
                                        // Only for a point found in a single room, its room is
                                        // looked up again among the plan view's rooms to check
                                        // that the room can be passed through.
                                        Room targetRoom = null;
                                        foreach (var room in rooms)
                                        {
                                            List<Curve> curves = room.GetCurve().MergeCollection();
                                            curves.SetCurvesZ(targetpoint.Z);
                                            if (targetpoint.IsInPolygon(curves, false))
                                            {
                                                targetRoom = room;
                                                break;
                                            }
                                        }

                                        if (targetRoom == null || targetRoom.Id == null)
                                        {
                                            errorMessage.AddLine("立管判断出来的点位有问题" + key.Id);
                                        }
                                        else
                                        {
                                            // The test amounts to: the room is an elevator,
                                            // elevator hall, tube well or store room. Any of these
                                            // logs a warning, but the UL pipe already created is
                                            // kept.
                                            if (!(!targetRoom.IsElevator() && !targetRoom.IsElevatorHall() &&
                                                !targetRoom.IsTubeWell()) || targetRoom.IsStoreRoom())
                                            {
                                                errorMessage.AddLine("所在的点位在该不可穿房间，请检查是否需要进行修改" +
                                                                     targetRoom.Id);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This is reached when the riser lies in a roomsByF1 room but in
                                // no room of the plan view.
                                errorMessage.AddLine("立管可能处在F1的两个房间之间，请检查" + key.Id);
                            }
                        }
                    }
                    else
                    {
                        // This message uses Append, so unlike the others it is not followed by a
                        // line break.
                        errorMessage.Append("管点映射点是空的");
                    }

                    // Each pair's wall is recorded in barrierWall regardless of which branch above
                    // ran.
                    barrierWall.Add(item.Value);
                }

                t1.Commit();
            }

            // When isin is true the follow-up is skipped, and only the pipes created in the
            // transaction remain.
            if (isin)
            {
            }
            else
            {
                // This loop runs after the commit, outside t1, once for each room that received a
                // UL pipe.
                foreach (var pairs in lqandoul)
                {
                    List<Room> roomsend = new List<Room>();
                    roomsend.Add(pairs.Key);
                    // When the room has no doors, only the room itself is passed on. Only the first
                    // door's rooms are looked at.
                    var doors = pairs.Key.GetDoors(Doc).FirstOrDefault();
                    // The null-conditional access leaves toroom and fromroom null when the room
                    // has no door.
                    var toroom = doors?.ToRoom;
                    var fromroom = doors?.FromRoom;
                    // A door-side room is added only when its name contains the keyword tested. If
                    // that side is the key room itself, it appears twice in roomsend.
                    if (toroom != null && toroom.Name.Contains("盥洗室"))
                    {
                        roomsend.Add(toroom);
                    }

                    if (fromroom != null && fromroom.Name.Contains("盥洗室"))
                    {
                        roomsend.Add(fromroom);
                    }

                    // roomsend.First() is always the key room, so its level is the one passed.
                    // FollowUpMethod's messages are appended after those from the transaction.
                    FollowUpMethod(roomsend, roomsend.First().Level, pairs.Value, out var errormessage, out var usermessage);
                    if (errormessage.Length > 0)
                    {
                        errorMessage.AddLine(errormessage.ToString());
                    }

                    if (usermessage.Length > 0)
                    {
                        userMessage.AddLine(usermessage.ToString());
                    }
                }
            }
        }
    }
}
