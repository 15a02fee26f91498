/*
 * Places a fire hydrant family instance beside a wall that the current room shares with a
 * neighbouring public room, and works out where its supply pipe and looping pipe should start.
 * GetDarkPoint tries the given walls in order and keeps one whose overlap with the guide curve is
 * longer than 700 mm and that bounds a staircase, front room, equipment room or plumbing well. It
 * trims that shared stretch through isYJofesst and sets the insertion point 400 or 450 mm along
 * it. Each placement is committed in its own transaction, checked against the staircase geometry,
 * and deleted again if a check fails, after which the next room is tried. The ref flag
 * isWellPlacePipe is raised once a hydrant sits by a plumbing well, and while it is set, plumbing
 * wells no longer qualify.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using DesignTaskBook;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.Resource;
using ObnoRex.RevitCommon.RevitManage;
using ResidentialWaterMonomer2018.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 自动地下室消火栓布置（F4008）
    /// </summary>
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {

        /// <summary>
        /// 获取满足组合情况的点的方法
        /// </summary>
        /// <param name="wallIds">求交的墙</param>
        /// <param name="curve">导线</param>
        /// <param name="publicRooms">公共房间集合</param>
        /// <param name="room">当前房间</param>
        /// <param name="singleOrDoube">判断</param>
        /// <param name="roomCurveAndWallEntities">剪切集合</param>
        /// <param name="publicRoomIds">公共空间集合</param>
        /// <param name="roomElds">房间集合</param>
        /// <param name="winInstances">窗集合</param>
        /// <returns></returns>
        public static FireHydrantClass GetDarkPoint(List<ElementId> wallIds, Curve curve, List<Room> publicRooms, Room room, int singleOrDoube, List<RoomCurveAndWallEntity> roomCurveAndWallEntities,
            List<ElementId> publicRoomIds, List<ElementId> roomElds, List<FamilyInstance> winInstances, List<ElementId> liftWalls, FamilySymbol familySymbol, ref bool isWellPlacePipe)
        {
            // fireObj is returned only if a family instance ended up attached to it, so an object
            // left without an instance after a rejected placement is discarded at the end.
            FireHydrantClass fireObj = null;
            FamilyInstance familyInstance = null;//消火栓的实例
            // The hydrant is placed on the current room's level, not on the level of the
            // neighbouring public room whose wall it shares.
            Level level = room.Level;//房间的标高
            try
            {
                XYZ doorXyz = null;
                XYZ startXyz = curve.GetEndPoint(0); //导线起点
                XYZ endXyz = curve.GetEndPoint(1);//导线终点
                // These working values are declared outside the wall loop and are not reset for
                // each wall, so values chosen while testing an earlier wall are still set when
                // later wall ids are tried.
                Wall findWall = null;//求交墙
                XYZ intersectionPoint = null;//房间求交点
                Line shrinkLine = null;
                XYZ normal = null;
                Line needLine = null;
                // Walls are tried in list order, and the first wall that yields a placed hydrant
                // ends the search (see the check after the room loop).
                foreach (ElementId wid in wallIds)
                {
                    Wall wall = document.GetElement(wid) as Wall;
                    Line wallLine = wall.GetCurve().GetLine();
                    needLine = wallLine;
                    // Projecting both ends of the guide curve onto the wall line gives the foot
                    // points that decide which end of the shared stretch lies on the wall.
                    XYZ sTempPoi = startXyz.GetProject(wallLine);
                    XYZ eTempPoi = endXyz.GetProject(wallLine);
                    // normal points horizontally from the guide curve's start toward its foot on
                    // the wall line, that is, from the room side toward the wall. It is passed to
                    // CreateInstance as the orientation and later used to push pipe points 150 mm
                    // further out. If the guide start already lies on the wall line, this line has
                    // zero length and CreateBound throws, and the catch turns that into a null
                    // result.
                    normal = Line.CreateBound(startXyz.UniteZ(sTempPoi.Z), sTempPoi).Direction.GetNormal();
                    Line overLine = WaterLine.GetOverlappingLine2(wallLine, curve.GetLine());
                    // Only walls whose overlap with the guide curve is longer than 700 mm are
                    // considered, and shorter overlaps are skipped.
                    if (overLine != null && overLine.Length > JtUnitConversion.MmToFoot(700))
                    {
                        // du is the guide line dropped to the wall's elevation, so the four
                        // projections below are compared in one plane.
                        Line du = curve.GetLine().UniteZ(sTempPoi.Z);
                        XYZ sdPoi = wallLine.GetEndPoint(0).GetProject(du);
                        XYZ ePoi = wallLine.GetEndPoint(1).GetProject(du);
                        XYZ sPoi = sTempPoi.GetProject(du);
                        XYZ ePoi2 = eTempPoi.GetProject(du);
                        // Four cases pick the stretch. If a guide-curve end projects inside the
                        // wall, its foot becomes intersectionPoint and shrinkLine runs to the
                        // other guide end. Otherwise, a wall end that projects inside the guide
                        // line is used and shrinkLine runs to the other wall end. Example: a guide
                        // curve from 0 to 5000 mm and a wall from -1000 to 3000 mm along X give
                        // intersectionPoint 0 and a shrinkLine from 0 to 5000 mm.
                        if (sTempPoi.IsInLine(wallLine)) //延长线在墙线上
                        {
                            findWall = wall;
                            intersectionPoint = sPoi;
                            shrinkLine = Line.CreateBound(sPoi, ePoi2);
                        }
                        else if (eTempPoi.IsInLine(wallLine))
                        {
                            findWall = wall;
                            intersectionPoint = ePoi2;
                            shrinkLine = Line.CreateBound(ePoi2, sPoi);
                        }
                        else if (sdPoi.IsInLine(du))
                        {
                            findWall = wall;
                            intersectionPoint = sdPoi;
                            shrinkLine = Line.CreateBound(sdPoi, ePoi);
                        }
                        else if (ePoi.IsInLine(du))
                        {
                            findWall = wall;
                            intersectionPoint = ePoi;
                            shrinkLine = Line.CreateBound(ePoi, sdPoi);
                        }
                        if (findWall != null)
                        {
                            // Every other public room is checked for whether findWall is one of
                            // its bounding walls. The current room itself is skipped.
                            foreach (Room tempRoom in publicRooms)
                            {
                                if (tempRoom.Id == room.Id)
                                {
                                    continue;
                                }
                                List<List<Wall>> wallGroups = tempRoom.GetBoundsIsWall(document);
                                List<Wall> bounds = wallGroups.MergeCollection();
                                if (WaterWall.IsConWall(findWall, bounds))
                                {

                                    String name = tempRoom.GetName();

                                    bool isRun = false;

                                    List<Line> lines = new List<Line>();

                                     // Staircases, front rooms and rooms whose name contains "设备"
                                     // always qualify. Plumbing wells qualify only while
                                     // isWellPlacePipe is still false, so once a hydrant has been
                                     // placed by a plumbing well, further plumbing wells are
                                     // passed over, both in this call and in later calls that
                                     // share the flag.
                                     if (isWellPlacePipe && (name.IsStaircase() || name.IsFrontRoom() || name.Contains("设备"))) {
                                          isRun = true;
                                     }
                                     else if (!isWellPlacePipe && (name.IsStaircase() || name.IsFrontRoom() || name.Contains("设备") || name.IsPlumbingWell())) {
                                          isRun = true;
                                    }
                                    FamilyInstance door = null;
                                    // For a plumbing well, the first door of that room is looked
                                    // up. It later steers both the hydrant position and its supply
                                    // connector away from the door.
                                    if (name.IsPlumbingWell())
                                    {
                                        door = tempRoom.GetDoors(Doc).FirstOrDefault();
                                    }

                                    List<Curve> stairsCurves = null;
                                    // For a staircase, the run outline of the stair is collected
                                    // and used below to reject placements that fall inside the
                                    // run. If no entry is returned, First throws and the catch
                                    // makes the whole call return null.
                                    if (name.IsStaircase())
                                    {
                                        Dictionary<ElementId, List<Line>> dics = GetStairsRunCurve(new List<Room>() { tempRoom });
                                        lines = dics.First().Value;
                                        stairsCurves = WaterLine.GetCurvesByLines(lines);
                                    }

                                    if (isRun)
                                    {
                                        String stairPointArg = " ";

                                        // secondLine is the overlap of the current wall line with
                                        // the untrimmed stretch. Its far end gives the alternative
                                        // position used for plumbing wells.
                                        Line secondLine = WaterLine.GetOverlappingLine2(needLine, shrinkLine);
                                        // isYJofesst returns an adjusted stretch from the wall
                                        // entities and the room's boundary curves. Any message it
                                        // reports is forwarded to cathMessage and this room is
                                        // skipped, as is a result shorter than 700 mm. The
                                        // accepted line replaces shrinkLine and stays there for
                                        // later rooms and walls.
                                        Line shrinkLine2 = isYJofesst(Doc, roomCurveAndWallEntities, shrinkLine, room.GetCurve().MergeCollection(), out StringBuilder builder);
                                        if (builder.Length > 0)
                                        {
                                            cathMessage.AddLine(builder);
                                            continue;
                                        }
                                        if (shrinkLine2.Length < JtUnitConversion.MmToFoot(700))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            shrinkLine = shrinkLine2;
                                        }
                                        // The insertion point is 400 mm from intersectionPoint
                                        // along the stretch. If that leaves the stretch, the
                                        // opposite direction is used. Example: a stretch running
                                        // from 3000 back to 0 mm with intersectionPoint at 0 first
                                        // gives -400, which lies off the line, so +400 is used.
                                        doorXyz = intersectionPoint.GetExtendPoint(shrinkLine.Direction.GetNormal(), JtUnitConversion.MmToFoot(400));
                                        if (!doorXyz.IsInLine(shrinkLine))
                                        {
                                            doorXyz = intersectionPoint.GetExtendPoint(shrinkLine.Direction.GetNormal().Negate(), JtUnitConversion.MmToFoot(400));
                                        }

                                        // For a plumbing well, backXyz is 400 mm back from the far
                                        // end of secondLine. If the door is no farther from the
                                        // current point than from backXyz, the hydrant moves to
                                        // backXyz, provided that point lies on the stretch
                                        // flattened to its height. Example: with a stretch from 0
                                        // to 3000 mm and a door near 0, the hydrant moves from 400
                                        // to 2600 mm.
                                        if (name.IsPlumbingWell())
                                        {
                                            XYZ overEndXyz = secondLine.GetEndPoint(1);
                                            XYZ lineNormal = shrinkLine.Direction.GetNormal();
                                            XYZ lineNegate = shrinkLine.Direction.GetNormal().Negate();
                                            if (door != null && door.Id != null)
                                            {
                                                XYZ doorPoint = door.GetPoint();
                                                XYZ backXyz = overEndXyz + JtUnitConversion.MmToFoot(400) * lineNegate;
                                                if (doorPoint.DistanceTo(doorXyz) <= doorPoint.DistanceTo(backXyz)
                                                    && backXyz.IsInLine(shrinkLine.UniteZ(backXyz.Z)))
                                                {
                                                    doorXyz = backXyz;
                                                }
                                            }
                                            // The flag is returned to the caller through ref and
                                            // stays set for the rest of this call as well.
                                            isWellPlacePipe = true;
                                            // For singleOrDoube == 3, the code collects remaining
                                            // boundary curves from other wall groups (those whose
                                            // walls differ from wallIds). It keeps curves that
                                            // IsVertical reports against the stretch direction and
                                            // whose tessellated points include either guide-curve
                                            // end, taking at most one curve per group.
                                            if (singleOrDoube == 3)
                                            {
                                                XYZ directZ = shrinkLine2.Direction.GetNormal();
                                                List<Line> recLine = new List<Line>();
                                                foreach (var item in roomCurveAndWallEntities)
                                                {
                                                    if (item.Walls.IsEquals(wallIds))
                                                    {
                                                        continue;
                                                    }

                                                    if (item.RemainCurves != null && item.RemainCurves.Count > 0)
                                                    {
                                                        foreach (var itemCurve in item.RemainCurves)
                                                        {
                                                            if (directZ.IsVertical(itemCurve.GetLine().Direction.GetNormal()))
                                                            {
                                                                if (itemCurve.Tessellate().ToList().IsContains(startXyz) || itemCurve.Tessellate().ToList().IsContains(endXyz))
                                                                {
                                                                    recLine.Add(itemCurve.GetLine());
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                                shrinkLine = shrinkLine2;
                                                // A touching line longer than 200 mm moves the
                                                // insertion point 450 mm from intersectionPoint
                                                // along the stretch. A stretch over 1000 mm records
                                                // SMatchCondition and stops the loop. A stretch of
                                                // 800 to 1000 mm records SNoMatchCondition and keeps
                                                // looking. Anything else records SNoMatchCondition
                                                // without moving the point. If no touching line is
                                                // found, stairPointArg stays " ".
                                                foreach (Line touchingLine in recLine)
                                                {
                                                    if (touchingLine != null && shrinkLine2.Length > JtUnitConversion.MmToFoot(1000) && touchingLine.Length > JtUnitConversion.MmToFoot(200))
                                                    {
                                                        doorXyz = intersectionPoint.GetExtendPoint(lineNormal, JtUnitConversion.MmToFoot(450));
                                                        stairPointArg = "SMatchCondition";
                                                        break;
                                                    }
                                                    else if (touchingLine != null && shrinkLine2.Length >= JtUnitConversion.MmToFoot(800) && touchingLine.Length > JtUnitConversion.MmToFoot(200))
                                                    {
                                                        doorXyz = intersectionPoint.GetExtendPoint(lineNormal, JtUnitConversion.MmToFoot(450));
                                                        stairPointArg = "SNoMatchCondition";
                                                    }
                                                    else
                                                    {
                                                        stairPointArg = "SNoMatchCondition";
                                                    }
                                                }
                                            }
                                        }
                                        // fireObj is created before placement. If a staircase
                                        // check later deletes the instance, this object is left
                                        // without an instance and is either replaced by a later
                                        // room or discarded at the end.
                                        fireObj = new FireHydrantClass();

                                        // The instance is created and committed in its own
                                        // transaction, so the following steps can read its
                                        // connectors and outline lines.
                                        using (var ts = new Autodesk.Revit.DB.Transaction(document, "Transaction"))
                                        {
                                            ts.Start();
                                            ts.HandleError();
                                            double angle = 0;
                                            familyInstance = FireHydrantUtil.CreateInstance(document, doorXyz, level, normal, false, familySymbol, ref angle);
                                            ts.Commit();
                                        }
                                        // The outline of the placed hydrant is kept for the
                                        // crossing test against the stair run.
                                        List<Curve> hydrantCurves = WaterLine.GetCurvesByLines(GetFireHydrantLines(Doc, familyInstance));
                                        using (Autodesk.Revit.DB.Transaction ts = new Autodesk.Revit.DB.Transaction(Doc, "Transaction"))
                                        {
                                            ts.Start();
                                            ts.HandleError();

                                            XYZ nend = familyInstance.FacingOrientation.GetNormal(); //消火栓的朝向
                                            List<XYZ> xyzs = new List<XYZ>();

                                            // Only connectors whose Z axis matches the hydrant's
                                            // facing direction within 0.01 are collected as
                                            // candidate pipe points.
                                            foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (connector.CoordinateSystem.BasisZ.IsVectorsEqual(nend, false, 0.01))
                                                {
                                                    xyzs.Add(connector.Origin);
                                                }
                                            }
                                            XYZ point = XYZHelp.GetNearPointByPoint(intersectionPoint, xyzs); //当前遍历的点

                                            XYZ re = null;

                                            // When a well door exists, the supply point is the
                                            // collected connector farthest from the door in plan,
                                            // with Z ignored. Otherwise it is the connector
                                            // nearest intersectionPoint.
                                            if (door != null && door.Id != null)
                                            {
                                                XYZ doorXy = door.GetPoint();
                                                double vale = double.MinValue;
                                                foreach (var doc in xyzs)
                                                {
                                                    if (doc.UniteZ(0).DistanceTo(doorXy.UniteZ(0)) > vale)
                                                    {
                                                        vale = doc.UniteZ(0).DistanceTo(doorXy.UniteZ(0));
                                                        re = doc;
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                re = XYZHelp.GetNearPointByPoint(intersectionPoint, xyzs);
                                            }

                                            // Both candidate points are pushed 150 mm further
                                            // along normal, away from the hydrant toward the wall.
                                            re = re.GetExtendPoint(normal, JtUnitConversion.MmToFoot(150)); //延长 长度
                                            point = point.GetExtendPoint(normal, JtUnitConversion.MmToFoot(150));
                                            XYZ sub = null;
                                            // For a staircase, every collected connector is pushed
                                            // 150 mm along normal, checked with IsPutPipe, and
                                            // tested against the stair run outline at the run's
                                            // height. Points outside the run are stored in sub,
                                            // and the last one found is kept. The placement is
                                            // undone if the count passing IsPutPipe is not exactly
                                            // two, if HalfSpaceCurves reports a message, if more
                                            // than one point lies inside the run, or if the
                                            // hydrant outline crosses the run.
                                            if (name.IsStaircase())
                                            {
                                                List<Curve> arc = FireHydrantUtil.HalfSpaceCurves(tempRoom, level, Doc, Z, out StringBuilder stringBuilder);
                                                bool isPut = true;
                                                int whichCount = 0;
                                                int isCount = 0;

                                                foreach (XYZ item in xyzs)
                                                {
                                                    bool isPutPipe = true;
                                                    point = item.GetExtendPoint(normal, JtUnitConversion.MmToFoot(150)); //检查范围，将距离消防栓较远的值带入，防止创建范围不够，无法生成管道问题
                                                    IsPutPipe(Doc, point, tempRoom, ref isPutPipe);
                                                    if (point.UniteZ(stairsCurves.First().GetEvaluate().Z).IsInPolygon(stairsCurves, false))
                                                    {
                                                        whichCount++;
                                                    }
                                                    else
                                                    {
                                                        sub = point;
                                                    }
                                                    if (isPutPipe)
                                                    {
                                                        isCount++;
                                                    }
                                                }

                                                if (isCount != 2)
                                                {
                                                    isPut = false;
                                                }

                                                if (!isPut)
                                                {
                                                    // The open transaction is rolled back. The instance,
                                                    // committed earlier, is then deleted in a separate
                                                    // transaction, and the next public room is tried.
                                                    ts.RollBack();
                                                    using (var ot = new Autodesk.Revit.DB.Transaction(Doc, "Transaction"))
                                                    {
                                                        ot.Start();
                                                        ot.HandleError();
                                                        Doc.Delete(familyInstance.Id);
                                                        familyInstance = null;
                                                        ot.Commit();
                                                    }
                                                    continue;
                                                }

                                                if (stringBuilder.Length > 0)
                                                {
                                                    ts.RollBack();
                                                    using (var ot = new Autodesk.Revit.DB.Transaction(Doc, "Transaction"))
                                                    {
                                                        ot.Start();
                                                        ot.HandleError();
                                                        Doc.Delete(familyInstance.Id);
                                                        familyInstance = null;
                                                        ot.Commit();
                                                    }
                                                    continue;
                                                }

                                                if (whichCount > 1)
                                                {
                                                    ts.RollBack();
                                                    using (var ot = new Autodesk.Revit.DB.Transaction(Doc, "Transaction"))
                                                    {
                                                        ot.Start();
                                                        ot.HandleError();
                                                        Doc.Delete(familyInstance.Id);
                                                        familyInstance = null;
                                                        ot.Commit();
                                                    }
                                                    continue;
                                                }
                                                // The hydrant outline is moved to the stair run's
                                                // height so both outlines are compared in one plane.
                                                hydrantCurves = hydrantCurves.UniteZ(stairsCurves.First().GetEvaluate().Z);//合并起始点Z 参考点
                                                if (hydrantCurves.IsCrocess(stairsCurves))
                                                {
                                                    ts.RollBack();
                                                    using (var ot = new Autodesk.Revit.DB.Transaction(Doc, "Transaction"))
                                                    {
                                                        ot.Start();
                                                        ot.HandleError();
                                                        Doc.Delete(familyInstance.Id);
                                                        familyInstance = null;
                                                        ot.Commit();
                                                    }
                                                    continue;
                                                }
                                            }
                                            // A staircase point lying outside the run takes
                                            // precedence over re as the supply pipe point.
                                            if (sub != null)
                                            {
                                                fireObj.PipeXyz = sub;
                                            }
                                            else
                                            {
                                                fireObj.PipeXyz = re;
                                            }
                                            ts.Commit();
                                        }

                                        // The looping pipe start depends on stairPointArg and
                                        // singleOrDoube. SMatchCondition takes it from getPoint
                                        // and marks the hydrant as a transfer.
                                        if (stairPointArg.Equals("SMatchCondition"))
                                        {
                                            fireObj.LoopingPipeXyz = getPoint(roomCurveAndWallEntities, room, familyInstance, publicRoomIds, roomElds, winInstances, liftWalls);
                                            fireObj.IsTransfer = true;
                                        }
                                        else if (stairPointArg.Equals("SNoMatchCondition") || singleOrDoube == 1)
                                        {
                                            bool isEnd = false;
                                            XYZ end = null;
                                            for (int i = 0; i < roomCurveAndWallEntities.Count; i++)
                                            {
                                                RoomCurveAndWallEntity item = roomCurveAndWallEntities[i];
                                                if (item.liftOnWall)
                                                {
                                                    continue;
                                                }

                                                if (item.RemainCurves != null && item.RemainCurves.Count > 0)
                                                {
                                                    foreach (var itemCurve in item.RemainCurves)
                                                    {
                                                        for (int j = 0; j < roomCurveAndWallEntities.Count; j++)
                                                        {
                                                            RoomCurveAndWallEntity otherEntity = roomCurveAndWallEntities[j];
                                                            if (otherEntity.liftOnWall || i == j)
                                                            {
                                                                continue;
                                                            }
                                                            if (otherEntity.RemainCurves != null && otherEntity.RemainCurves.Count > 0)
                                                            {
                                                                foreach (Curve otherCurve in otherEntity.RemainCurves)
                                                                {
                                                                    if (itemCurve.GetLine().GetIntersectionPoint(otherCurve.GetLine(), 0d, false) != null)
                                                                    {
                                                                        if (otherCurve.Length > JtUnitConversion.MmToFoot(200) && itemCurve.Length > JtUnitConversion.MmToFoot(200))
                                                                        {
                                                                            Line itemLine = itemCurve.GetLine();

                                                                            Line crossLine = otherCurve.GetLine();

                                                                            // UniteInsterLine takes both lines by ref and
                                                                            // returns their joined corner.
                                                                            end = JtLine.UniteInsterLine(ref itemLine, ref crossLine);
                                                                            XYZ vector = WaterXyz.GetVectorByLines(itemLine, crossLine);

                                                                            end = end.GetExtendPoint(vector, JtUnitConversion.MmToFoot(210))
                                                                                   .UniteZ(room.GetPoint().Z);

                                                                            if (room.IsPointInRoom(end))
                                                                            {
                                                                                bool isRun1 = IsPipePoint(Doc, end, familyInstance, room, null);

                                                                                // A rejected corner moves the search on to the next
                                                                                // curve of the other group.
                                                                                if (!isRun1)
                                                                                {
                                                                                    continue;
                                                                                }

                                                                                isEnd = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // isEnd carries the break out through each enclosing
                                                                // loop once a point is accepted.
                                                                if (isEnd)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        if (isEnd)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    if (isEnd)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }


                                            if (!isEnd)
                                            {
                                                end = LoopingPipe(room, publicRoomIds, roomElds, winInstances, liftWalls);
                                            }
                                            fireObj.LoopingPipeXyz = end;
                                            fireObj.IsTransfer = true;
                                        }
                                        else if (stairPointArg == " " && singleOrDoube == 3)
                                        {
                                            // For singleOrDoube == 3 with no condition recorded,
                                            // the looping point lies half the symbol's "宽度" value
                                            // plus 150 mm along normal from the instance location.
                                            // Example: 700 gives 350 + 150 = 500 mm. Integer
                                            // division turns 701 into 350.
                                            int width = 0;
                                            ParameterSet ts = familyInstance.Symbol.Parameters;
                                            foreach (Parameter para in ts)
                                            {
                                                Definition def = para.Definition;
                                                if (def.Name.Equals("宽度"))
                                                {
                                                    width = int.Parse(para.AsValueString());
                                                    width = width / 2;
                                                }
                                            }
                                            XYZ point = familyInstance.GetPoint();
                                            point = point + JtUnitConversion.MmToFoot(width) * normal;
                                            point = point + JtUnitConversion.MmToFoot(150) * normal;
                                            fireObj.LoopingPipeXyz = point;
                                            fireObj.IsTransfer = false;
                                        }
                                        else
                                        {
                                            // Any other combination leaves the hydrant without a
                                            // looping pipe point.
                                            fireObj.LoopingPipeXyz = null;
                                        }

                                        fireObj.familyInstance = familyInstance;
                                        // The vertically related rooms are recorded for the
                                        // current room, not for the neighbouring public room.
                                        fireObj.VerticalRooms = GetListRoom(Doc, room);
                                        // The first public room that yields a placement ends the
                                        // room loop.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Once an instance is attached, the remaining walls are not tried.
                    if (fireObj != null && fireObj.familyInstance != null)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception discards the result and its message is appended to cathMessage. An
                // instance that was already committed is not removed here.
                fireObj = null;
                familyInstance = null;
                cathMessage.AddLine(ex.ExceptionMessage());
            }
            // Only a result carrying a placed instance is returned; otherwise the caller receives
            // null.
            return fireObj != null && fireObj.familyInstance != null ? fireObj : null;
        }
    }
}
