/*
 * Places a fire hydrant family instance in a room, using two strategies. For rooms with a window,
 * BrightInstance takes each free wall segment longer than 900 mm in turn. It creates the instance
 * inside a transaction group, checks it against door and window lines, clearance widths and the
 * surrounding public area, and rolls back and slides the point along the segment until it passes
 * or runs out of room. For rooms without a window, DarkInstance trims the segments where
 * structural walls overlap and hands each long enough piece to GetDarkPoint. Both return their
 * result through ref parameters, and the first segment that succeeds ends the search.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{

    /// <summary>
    /// 自动布置消防栓功能
    /// </summary>
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {

        /// <summary>
        /// 计算明卫生间消防栓放置点
        /// </summary>
        /// <param name="roomCurveAndWallEntity">确定图形实体(墙)</param>
        /// <param name="placeXyz">消防栓放置点</param>
        /// <param name="symbolType">图形类型,先计算单排图形(true),再计算双排图形(false)</param>
        /// <param name="singleOrDoube">0 ：不连续层，右侧放置,1  ：不连续层，左侧放置,2  : 连续层，右侧放置, 3： 连续层，左侧放置</param>
        /// <param name="lines">消防栓宽带线</param>
        /// <param name="doorLines1">门和窗集合</param>
        /// <param name="familySymbol">族类型</param>
        /// <param name="fireHydrantClass">票据管的信息</param>
        /// <param name="roomCurveAndWallEntities">墙体实体集合</param>
        /// <param name="room">房间</param>
        /// <param name="winADoorsInstances">窗户和门实体集合</param>
        /// <param name="liftWalls">电梯井集合</param>
        /// <param name="publicRoomIds">公共区域</param>
        /// <param name="roomElds">当前层内的所有公共区域房间</param>
        /// <param name="isFireFront">是否是起始的消防栓</param>
        public static void BrightInstance(RoomCurveAndWallEntity roomCurveAndWallEntity, ref XYZ placeXyz, bool symbolType, int singleOrDoube, ref List<Line> lines, List<Line> doorLines1, FamilySymbol familySymbol, ref FireHydrantClass fireHydrantClass, List<RoomCurveAndWallEntity> roomCurveAndWallEntities, Autodesk.Revit.DB.Architecture.Room room, List<FamilyInstance> winADoorsInstances, List<ElementId> liftWalls, List<ElementId> publicRoomIds, List<ElementId> roomElds, bool isFireFront)
        {
            FamilyInstance familyInstance = null;
            // Every trial instance is created on the room's own level, whichever wall segment it
            // sits on.
            Level level = room.Level;

            // A null or empty RemainCurves list leaves placeXyz, lines and fireHydrantClass
            // exactly as the caller passed them.
            if (roomCurveAndWallEntity.RemainCurves != null && roomCurveAndWallEntity.RemainCurves.Count > 0)
            {
                foreach (var curve in roomCurveAndWallEntity.RemainCurves)
                {
                    // Only segments longer than 900 mm are tried. placeXyz is not reassigned for
                    // shorter ones, so the check after this block sees whatever value it held
                    // before.
                    if (curve.Length > 900.MmToFoot())
                    {
                        // By default placement runs from end point 0 toward end point 1. The
                        // neighbour search below may swap these.
                        XYZ xyz1 = curve.GetEndPoint(0), xyz2 = curve.GetEndPoint(1);
                        XYZ startXyz1 = xyz1, endXyz1 = xyz2;
                        // Despite its name, normal holds the segment's own direction through
                        // GetNormal. It is the axis that every later slide along the wall uses.
                        XYZ normal = curve.GetLine().Direction.GetNormal();
                        // Looks for an adjacent wall entity that shares an end point with this
                        // segment, so that placement starts from the shared corner.
                        foreach (RoomCurveAndWallEntity curve1 in roomCurveAndWallEntities)
                        {
                            bool isHave2 = false;
                            // An entity with the same wall set is this entity itself, so it is
                            // skipped.
                            if (curve1.Walls.IsEquals(roomCurveAndWallEntity.Walls))
                            {
                                continue;
                            }
                            else
                            {
                                foreach (Curve cur1 in curve1.RemainCurves)
                                {

                                    // The end point is compared against the tessellated points of
                                    // the neighbour's segment, not against the curve as a whole.
                                    if (xyz1.IsContains(cur1.Tessellate().ToList()))
                                    {
                                        startXyz1 = xyz1;
                                        endXyz1 = xyz2;
                                        normal = curve.GetLine().Direction.GetNormal();
                                        isHave2 = true;
                                        break;
                                    }
                                    else if (xyz2.IsContains(cur1.Tessellate().ToList()))
                                    {
                                        // The shared corner is end point 1, so start and end are
                                        // swapped and the direction is negated. The point then
                                        // moves from that corner into the segment.
                                        startXyz1 = xyz2;
                                        endXyz1 = xyz1;
                                        normal = curve.GetLine().Direction.GetNormal().Negate();
                                        isHave2 = true;
                                        break;
                                    }
                                }
                                // The first neighbour that touches either end decides the start.
                                // If none touches, placement starts at end point 0.
                                if (isHave2)
                                {
                                    break;
                                }
                            }



                        }

                        // xyz3 is end point 0 projected onto the location line of the entity's
                        // first wall. yz1 points from the segment, flattened to that line's
                        // height, toward the wall. It serves as the orientation for creating the
                        // instance and for the width check.
                        XYZ xyz3 = xyz1.GetProject(document.GetElement(roomCurveAndWallEntity.Walls.First()).GetCurve().GetLine()), yz1 = Line.CreateBound(xyz1.UniteZ(xyz3.Z), xyz3).Direction.GetNormal();
                        // 工具族从左往右偏移
                        if (curve.Length > 1100.MmToFoot())
                        {
                            // Segments over 1100 mm start at half their length from the start
                            // corner. For example, a 2000 mm segment starts at 1000 mm.
                            placeXyz = startXyz1.GetExtendPoint(normal, curve.Length / 2);
                        }
                        else
                        {
                            // Segments of 900 to 1100 mm start 630 mm from the start corner. For
                            // example, a 1000 mm segment starts at 630 mm, which leaves 370 mm to
                            // the end.
                            placeXyz = startXyz1.GetExtendPoint(normal, 630.MmToFoot());
                        }
                        //提交事务
                        using (TransactionGroup transaction = new TransactionGroup(document, "Transaction"))
                        {
                            // nearXyz and xyzs are filled inside the retry loop and read after it
                            // to build the pipe and looping-pipe points.
                            XYZ nearXyz = null;
                            List<XYZ> xyzs = null;
                            // Set when sliding would leave the segment or come within 400 mm of
                            // its end. This segment is then abandoned and the next one is tried.
                            bool isOffsetFailed = false;
                            // Each pass creates the instance at the current placeXyz. It either
                            // rolls the group back and moves the point with continue, gives up
                            // with break, or accepts the placement with the break at the end.
                            while (true)
                            {
                                // The group is started on every pass because each failed pass has
                                // rolled it back.
                                transaction.Start();
                                double angel = 0;
                                using (Transaction trans = new Transaction(document, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    // angel receives the rotation chosen while creating the
                                    // instance. The width check below uses it.
                                    familyInstance = FireHydrantUtil.CreateInstance(document, placeXyz, level, yz1, true, familySymbol, ref angel);
                                    trans.Commit();
                                }

                                // The facing direction is used later to exclude the connector that
                                // points straight out of the hydrant's front.
                                var vecNormal = familyInstance.FacingOrientation.GetNormal();

                                // When symbolType is true, the footprint comes from the family's
                                // side lines drawn in the named line style. Otherwise it comes
                                // from the instance's bounding-box lines. The result is also
                                // written back to the caller through lines.
                                if (symbolType)
                                {
                                    List<string> strings = new List<string>();
                                    strings.Add("大风_单双栓专用线");
                                    lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document, familyInstance, strings, "辅助线");
                                }
                                else
                                {
                                    lines = familyInstance.GetBoxLines(document);
                                }
                                // The footprint is moved to the shared height Z so that 2D
                                // intersection tests against the door and window lines are
                                // meaningful.
                                WaterLine.SetCurvesZ(lines, Z);

                                // A footprint crossing a door or window line counts as a
                                // collision.
                                bool isInterLine = WaterLine.IsIntersetLines(lines, doorLines1);
                                if (!isInterLine)
                                {
                                    // With no crossing, the hydrant may still lie completely
                                    // inside a door or window outline. So each combined group of
                                    // those lines is tested as a polygon around the instance
                                    // point.
                                    var newlines = doorLines1.CombinationLine();
                                    foreach (var l in newlines)
                                    {
                                        var isInPolyon = familyInstance.GetPoint().UniteZ(Z).IsInPolygon(WaterLine.GetCurvesByLines(l), false);
                                        if (isInPolyon)
                                        {
                                            isInterLine = true;
                                            break;
                                        }
                                    }
                                }
                                // 消防栓前方大于2.39，其余大于1.19
                                var motherJudge = false;
                                if (isFireFront)
                                {
                                    // The hydrant that starts the run needs 2390 mm clear in
                                    // front. Any other needs 1190 mm. IsMinWidth returning true is
                                    // treated as a failure in the same way as a collision.
                                    motherJudge = FireHydrantUtil.IsMinWidth(placeXyz, yz1, roomCurveAndWallEntities, angel, roomCurveAndWallEntity, 2390.MmToFoot());
                                }
                                else
                                {
                                    motherJudge = FireHydrantUtil.IsMinWidth(placeXyz, yz1, roomCurveAndWallEntities, angel, roomCurveAndWallEntity, 1190.MmToFoot());
                                }
                                //判断放置点是否与附近线碰撞
                                if (isInterLine || motherJudge)
                                {
                                    // A failed check slides the point 200 mm further along the
                                    // segment. For a 2000 mm segment starting at 1000 mm, the
                                    // tries are 1200, 1400 and 1600 mm. The 1800 mm point is only
                                    // 200 mm from the end, which is under 400 mm, so the segment
                                    // fails.
                                    var pooint = placeXyz.GetExtendPoint(normal, 200.MmToFoot());
                                    // 将布置点偏移出墙体
                                    if (pooint.IsInLine(curve) && pooint.DistanceTo(endXyz1) >= 400.MmToFoot())
                                    {
                                        placeXyz = pooint;
                                        // Rolling back the group removes the instance that was
                                        // just created before the next pass creates it again.
                                        transaction.RollBack();
                                        continue;
                                    }
                                    else
                                    {
                                        // placeXyz is set to null to tell the caller's loop and
                                        // the check after this block that this segment produced
                                        // nothing.
                                        placeXyz = null;
                                        transaction.RollBack();
                                        isOffsetFailed = true;
                                        break;
                                    }

                                }
                                else
                                {
                                    // 判断横管竖管穿处
                                    xyzs = new List<XYZ>();
                                    // Gathers the origins of the horizontal connectors, which are
                                    // the candidate pipe entry points.
                                    foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                                    {
                                        var bizZ = connector.CoordinateSystem.BasisZ;
                                        // Connectors whose Z axis has a magnitude between 0.99 and
                                        // 1 point vertically and are skipped.
                                        if (System.Math.Abs(bizZ.Z) <= 1 && System.Math.Abs(bizZ.Z) >= 0.99)
                                        {
                                            continue;
                                        }
                                        // A connector pointing the same way as the instance's
                                        // facing is also left out.
                                        if (!bizZ.IsVectorsEqual(vecNormal))
                                        {

                                            xyzs.Add(connector.Origin);
                                        }

                                    }
                                    // The connector nearest the start corner becomes the pipe
                                    // point.
                                    nearXyz = XYZHelp.GetNearPointByPoint(startXyz1, xyzs);

                                    // The pipe point is pushed 150 mm back against the slide
                                    // direction and brought to the height of the door and window
                                    // lines. This keeps the test in the same plane.
                                    nearXyz = nearXyz.GetExtendPoint(normal.Negate(), 150.MmToFoot()).UniteZ(doorLines1.First().GetEndPoint(0).Z);
                                    // 生成一个圆弧用于判断放置消防栓是否碰到 墙体
                                    Arc tempArc = WaterLine.CreateArc(document, nearXyz, 55.MmToFoot());
                                    // 判断背风侧是否为公共区域
                                    bool motherJudgej = false;
                                    // A 55 mm circle around the pipe point is tested against the
                                    // public areas. A false result from JudgeAccordWithByCurve
                                    // rejects this placement.
                                    var isGoTo = JudgeAccordWithByCurve(publicRoomIds, nearXyz, tempArc);
                                    if (!isGoTo)
                                    {
                                        motherJudgej = true;
                                    }
                                    // The pipe circle touching any door or window line also
                                    // rejects it.
                                    foreach (Line l in doorLines1)
                                    {
                                        if (tempArc.IsIntersect(l))
                                        {
                                            motherJudgej = true;
                                            break;
                                        }
                                    }
                                    // A rejected pipe point uses a finer 50 mm slide. The same
                                    // bounds apply: the point must stay on the segment and at
                                    // least 400 mm from its end.
                                    if (motherJudgej)
                                    {
                                        //将点向地侧偏移离管道 
                                        var po = placeXyz.GetExtendPoint(normal, 50.MmToFoot());
                                        // 将布置点偏移出墙体
                                        if (po.IsInLine(curve) && po.DistanceTo(endXyz1) >= 400.MmToFoot())
                                        {
                                            placeXyz = po;
                                            transaction.RollBack();
                                            continue;
                                        }
                                        else
                                        {
                                            placeXyz = null;
                                            transaction.RollBack();
                                            isOffsetFailed = true;
                                            break;
                                        }

                                    }



                                }


                                // Reached only when every check passed. The current instance is
                                // kept and the loop ends.
                                break;
                            }
                            if (isOffsetFailed)
                            {
                                // Moves on to the next remain curve. Disposing the group here does
                                // not undo anything, because the failing pass already rolled it
                                // back.
                                continue;
                            }
                            // A new result object is made for each accepted placement. It replaces
                            // whatever the caller passed in.
                            fireHydrantClass = new FireHydrantClass();

                            // 大于两排消防栓放置循环管,判断条件为：消防栓的背风侧连接点不在房间内的房间点上
                            if (singleOrDoube == 1 || singleOrDoube == 3)
                            {
                                // For modes 1 and 3, a second, looping pipe is needed. It starts
                                // from the connector farthest from the pipe point, pushed 150 mm
                                // forward along the segment at the door and window height.
                                var kxyz1 = WaterXyz.GetFarPointByPoint(nearXyz, xyzs);
                                kxyz1 = kxyz1.GetExtendPoint(normal, 150.MmToFoot()).UniteZ(doorLines1.First().GetEndPoint(0).Z);
                                // bxyz3 is the looping point moved another 50 mm and projected
                                // onto the segment's line. It checks whether that pipe still runs
                                // along this wall.
                                var bxyz3 = kxyz1.GetExtendPoint(normal, 50.MmToFoot()).GetProject(curve.GetLine());
                                Arc bigArc = WaterLine.CreateArc(document, kxyz1, 55.MmToFoot());
                                bool isTransfer = false;
                                var accords = JudgeAccordWithByCurve(publicRoomIds, kxyz1, bigArc);
                                if (!accords)
                                {
                                    isTransfer = true;
                                }
                                foreach (Line l in doorLines1)
                                {
                                    if (bigArc.IsIntersect(l))
                                    {
                                        isTransfer = true;
                                        break;
                                    }
                                }

                                // If the looping pipe leaves the segment, or its 55 mm circle
                                // fails the public-area or door and window test, it must transfer
                                // to another spot in the room.
                                if (!bxyz3.IsInLine(curve) || isTransfer)
                                {
                                    fireHydrantClass.IsTransfer = true;
                                    bool boolJudge = false;
                                    // Searches pairs of other walls' segments for a corner that
                                    // can take the looping pipe.
                                    for (int j = 0; j < roomCurveAndWallEntities.Count; j++)
                                    {
                                        var roomCurveAndWallEntityQuShanZi = roomCurveAndWallEntities[j];
                                        // Entities on lift walls and this hydrant's own wall are
                                        // never used.
                                        if (roomCurveAndWallEntityQuShanZi.liftOnWall || roomCurveAndWallEntityQuShanZi.Walls.IsEquals(roomCurveAndWallEntity.Walls))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            foreach (Curve lines1 in roomCurveAndWallEntityQuShanZi.RemainCurves)
                                            {
                                                for (int i = 0; i < roomCurveAndWallEntities.Count; i++)
                                                {
                                                    var roomCurveAndWallEntity1 = roomCurveAndWallEntities[i];
                                                    // A segment is not paired with one from the same
                                                    // entity or with excluded walls.
                                                    if (roomCurveAndWallEntity1.liftOnWall || j == i || roomCurveAndWallEntity1.Walls.IsEquals(roomCurveAndWallEntity.Walls))
                                                    {
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        foreach (Curve curve2 in roomCurveAndWallEntity1.RemainCurves)
                                                        {
                                                            // A null intersection means these two segments do
                                                            // not meet. Both must also be longer than 200 mm to
                                                            // be used.
                                                            var m = lines1.GetLine().GetIntersectionPoint(curve2.GetLine());
                                                            if (m != null)
                                                            {
                                                                // 求交点

                                                                if (curve2.Length > 200.MmToFoot() && lines1.Length > 200.MmToFoot())
                                                                {
                                                                    Line line1 = lines1.GetLine();
                                                                    Line line2 = curve2.GetLine();
                                                                    // 求交点
                                                                    XYZ interlineXyz = JtLine.UniteInsterLine(ref line1, ref line2);

                                                                    // vec comes from the two meeting lines. The
                                                                    // candidate point sits 184 mm along it from their
                                                                    // shared corner, at the room's height.
                                                                    var vec = WaterXyz.GetVectorByLines(line1, line2);
                                                                    // 求垂直向量
                                                                    kxyz1 = interlineXyz.GetExtendPoint(vec, 184.MmToFoot()).UniteZ(room.GetPoint().Z);
                                                                    //判断交点垂直向量是否在此房间内
                                                                    if (room.IsPointInRoom(kxyz1))
                                                                    {
                                                                        // The first candidate that lies inside the room is
                                                                        // accepted. The breaks below then leave all three
                                                                        // nested loops.
                                                                        boolJudge = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }

                                                        }
                                                    }
                                                    if (boolJudge)
                                                    {
                                                        break;
                                                    }
                                                }

                                                if (boolJudge)
                                                {
                                                    break;
                                                }
                                            }
                                            if (boolJudge)
                                            {
                                                break;
                                            }



                                        }
                                    }
                                    if (!boolJudge)
                                    {
                                        // With no usable corner, LoopingPipe picks the looping
                                        // point from the room, the public areas, the doors,
                                        // windows and lift walls.
                                        kxyz1 = LoopingPipe(room, publicRoomIds, roomElds, winADoorsInstances, liftWalls);
                                    }

                                }
                                else
                                {
                                    // The looping pipe fits on this wall, so kxyz1 from the far
                                    // connector is kept as it is.
                                    fireHydrantClass.IsTransfer = false;
                                }
                                fireHydrantClass.LoopingPipeXyz = kxyz1;
                            }

                            else
                            {
                                // Modes 0 and 2 have no looping pipe.
                                fireHydrantClass.LoopingPipeXyz = null;
                            }
                            fireHydrantClass.familyInstance = familyInstance;
                            // Records the rooms given by GetListRoom for the instance's room,
                            // stored as VerticalRooms.
                            fireHydrantClass.VerticalRooms = GetListRoom(Doc, familyInstance.Room);
                            fireHydrantClass.PipeXyz = nearXyz;
                            // Assimilate merges the creating transaction into one undo step and
                            // keeps the instance.
                            transaction.Assimilate();
                        }
                    }

                    // 推出for循环
                    if (placeXyz != null)
                    {
                        // The first segment that leaves a non-null placeXyz ends the search.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 计算暗卫生间消防栓放置点
        /// </summary>
        /// <param name="roomCurveAndWallEntity">确定图形实体(墙)</param>
        /// <param name="structureWalls">结构墙</param>
        /// <param name="fireHydrantClass">暗管实体</param>
        /// <param name="room">房间</param>
        /// <param name="publicRooms">当前层公共区域内所有房间</param>
        /// <param name="singleOrDoube">0 ：不连续层，右侧放置,1  ：不连续层，左侧放置,2  : 连续层，右侧放置, 3： 连续层，左侧放置</param>
        /// <param name="publicRoomIds">公共区域集合</param>
        /// <param name="liftWalls">电梯井集合</param>
        /// <param name="roomCurveAndWallEntities">房间</param>
        /// <param name="winADoorsInstances">窗户和门</param>
        /// <param name="isWellPlacePipe">是否是井放置管道</param>
        public static void DarkInstance(RoomCurveAndWallEntity roomCurveAndWallEntity, List<Wall> structureWalls, ref FireHydrantClass fireHydrantClass, Autodesk.Revit.DB.Architecture.Room room, List<Autodesk.Revit.DB.Architecture.Room> publicRooms, int singleOrDoube, List<ElementId> publicRoomIds, List<ElementId> liftWalls, List<RoomCurveAndWallEntity> roomCurveAndWallEntities, List<ElementId> roomElds, List<FamilyInstance> winADoorsInstances, FamilySymbol familySymbol, ref bool isWellPlacePipe)
        {
            // sb is passed by reference to GetNointersectLines, which may fill it.
            StringBuilder sb = null;
            try
            {
                if (roomCurveAndWallEntity.RemainCurves != null && roomCurveAndWallEntity.RemainCurves.Count > 0)
                {
                    for (int i = 0; i < roomCurveAndWallEntity.RemainCurves.Count; i++)
                    {
                        // Dark rooms accept shorter segments than bright rooms: more than 700 mm,
                        // against 900 mm.
                        if (roomCurveAndWallEntity.RemainCurves[i].Length > 700.MmToFoot())
                        {
                            // Without structural walls, the whole segment goes to GetDarkPoint.
                            if (structureWalls.Count == 0)
                            {
                                fireHydrantClass = GetDarkPoint(roomCurveAndWallEntity.Walls, roomCurveAndWallEntity.RemainCurves[i], publicRooms, room, singleOrDoube, roomCurveAndWallEntities, publicRoomIds, roomElds, winADoorsInstances, liftWalls, familySymbol, ref isWellPlacePipe);
                            }
                            else
                            {
                                // The segment's height is used to bring each structural wall line
                                // into the same plane.
                                var z = roomCurveAndWallEntity.RemainCurves[i].GetEndPoint(0).Z;
                                bool isHave = false;
                                foreach (var structureWall in structureWalls)
                                {
                                    var line = structureWall.GetCurve().GetLine();
                                    var v = WaterLine.GetVectorByRoom(line, room);
                                    // The structural wall's location line is moved half the wall's
                                    // width toward the room, onto its room-side face, before the
                                    // overlap test.
                                    Line line3 = line.Move(v, structureWall.Width / 2).UniteZ(z);
                                    // A null overlap means this structural wall does not sit along
                                    // the segment.
                                    Line line4 = line3.GetOverlappingLine(roomCurveAndWallEntity.RemainCurves[i].GetLine());
                                    if (line4 != null)
                                    {
                                        isHave = true;
                                        // The parts of the segment not covered by the structural
                                        // wall face are the only places a hydrant may go.
                                        var curves = WaterLine.GetNointersectLines(line3, roomCurveAndWallEntity.RemainCurves[i].GetLine(), ref sb);

                                        foreach (var curve in curves)
                                        {
                                            if (curve.Length > 700.MmToFoot())
                                            {
                                                // Each uncovered part longer than 700 mm is tried.
                                                // The first that gives an instance stops the loop.
                                                // Each attempt overwrites fireHydrantClass, so a
                                                // failed later part can leave it null or empty.
                                                fireHydrantClass = GetDarkPoint(roomCurveAndWallEntity.Walls, curve, publicRooms, room, singleOrDoube, roomCurveAndWallEntities, publicRoomIds, roomElds, winADoorsInstances, liftWalls, familySymbol, ref isWellPlacePipe);
                                                if (fireHydrantClass != null && fireHydrantClass.familyInstance != null)
                                                {
                                                    break;
                                                }
                                            }

                                        }
                                        // Only the first structural wall that overlaps the segment
                                        // is considered, whether or not its parts gave a
                                        // placement.
                                        break;
                                    }
                                }
                                // No structural wall overlaps, so the whole segment is used as in
                                // the no-wall case.
                                if (!isHave)
                                {
                                    fireHydrantClass = GetDarkPoint(roomCurveAndWallEntity.Walls, roomCurveAndWallEntity.RemainCurves[i], publicRooms, room, singleOrDoube, roomCurveAndWallEntities, publicRoomIds, roomElds, winADoorsInstances, liftWalls, familySymbol, ref isWellPlacePipe);
                                }
                            }
                            // A result holding an instance ends the search. Otherwise the next
                            // segment is tried with a fresh GetDarkPoint result.
                            if (fireHydrantClass != null && fireHydrantClass.familyInstance != null)
                            {
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the placement is reported through ShowExceptionMessage and
                // not rethrown. fireHydrantClass keeps whatever value it had when the exception
                // occurred.
                e.ShowExceptionMessage();
            }
        }
    }
}
