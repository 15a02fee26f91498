/*
 * Helpers for the automatic fire-hydrant placement command that work on Revit rooms, walls and
 * hydrant family instances. Room lookup matches a room by name on each level's plan view and keeps
 * the same-named room nearest in plan. Hydrant outline lines come either from lines in a named
 * line style inside the family or from the instance's box lines, depending on the family name, and
 * they feed the pipe-position test and the wall trimming step. LoopingPipe searches public rooms
 * next to a room for a wall corner where a looped-pipe point can sit. HalfSpace tries DarkInstance
 * placement first and falls back to the room's wall curves, longest first. Several methods read
 * shared command state such as the document, the working elevation Z and the message builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.ResidentialWaterMonomer.FireHydrant;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {

        /// <summary>
        /// </summary>
        /// <param name="Doc">Doc</param>
        /// <param name="room">房间</param>
        /// <returns></returns>
        public static List<Room> GetListRoom(Document Doc, Room room)
        {
            // rooms holds one entry per level, which is null when that level's view has no
            // same-named room; roomsResults keeps only the usable ones.
            var rooms = new List<Room>();
            var roomsResults = new List<Room>();
            // Levels come back as Element and are cast to Level for GetViewPlan, so the result
            // holds at most one room per level.
            List<Element> levels = JtLevel.GetLevels(Doc);
            List<Level> lvs = new List<Level>();
            foreach (var level in levels)
            {
                lvs.Add(level as Level);
            }
            foreach (Level level in lvs)
            {
                // Each level's plan view limits which rooms GetRooms can see on that level.
                ViewPlan viewPlan = level.GetViewPlan(Doc);
                rooms.Add(GetRooms(Doc, viewPlan, room));
            }
            for (int i = 0; i < rooms.Count; i++)
            {
                // Null entries and rooms with an empty name are dropped, so the returned list can
                // be empty but holds no null.
                if (rooms[i] != null && rooms[i].Name.Length > 0)
                {
                    roomsResults.Add(rooms[i]);
                }
            }
            return roomsResults;
        }

        /// <summary>
        /// Returns the room in viewPlan whose name equals rom's name and whose location point is
        /// nearest to rom's point in plan, or null when no room in that view has the name.
        /// </summary>
        public static Room GetRooms(Document Doc, ViewPlan viewPlan, Room rom)
        {
            List<Room> rooms = new List<Room>();
            List<Room> totalRooms = JtRoom.GetRooms(Doc, viewPlan);
            foreach (var totalRoom in totalRooms)
            {

                // Name comparison is exact and case sensitive through string.Equals, and GetName
                // is called on rom for every candidate, so rom must not be null.
                if (totalRoom.GetName().Equals(rom.GetName()))
                {
                    rooms.Add(totalRoom);
                }
            }
            Room roomLast = null;
            double x = double.MaxValue;
            // Both points are flattened to Z = 0 so only plan distance counts; e.g. a same-named
            // room 3 ft away horizontally but one storey up is measured as 3 ft.
            XYZ totalPoint = rom.GetPoint().UniteZ(0);
            foreach (var totalRoom in rooms)
            {
                // Strict less-than keeps the first room found when two candidates are equally
                // close.
                if (totalRoom.GetPoint().UniteZ(0).DistanceTo(totalPoint) < x)
                {
                    x = totalRoom.GetPoint().UniteZ(0).DistanceTo(totalPoint);
                    roomLast = totalRoom;
                }
            }
            return roomLast;
        }
        /// <summary>
        ///     判断点是在管道线的延长线还是垂直延长线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="xYZ">点</param>
        /// <param name="fireHydrant">消防栓</param>
        /// <param name="room">房间</param>
        /// <param name="fireHydrants">消防栓组</param>
        /// <returns></returns>
        public static bool IsPipePoint(Document Doc, XYZ xYZ, FamilyInstance fireHydrant, Room room,
            List<FamilyInstance> fireHydrants)
        {
            List<Curve> roomCurve = room.GetCurve().MergeCollection<Curve>();
            JtCurve.Merge<Curve>(ref roomCurve, 0.001);//合并线段

            // The hydrant's outline is reduced to its instance lines, and the one nearest xYZ,
            // moved to xYZ's height, becomes the reference line for the distance test.
            List<Line> lines = GetFireHydrantLines(Doc, fireHydrant);
            List<Line> lines1 = FireHydrantUtil.GetInstanceLines(lines);
            Line NearLine = WaterLine.GetNearLine(xYZ, lines1).UniteZ(xYZ.Z);
            // pointOfProject is the foot of the perpendicular from xYZ onto the reference line.
            XYZ pointOfProject = xYZ.GetProject(NearLine);
            bool IsPipe = false;
            // With the projection inside the segment, xYZ counts as a pipe position only when it
            // is more than 700 mm from the line; e.g. 500 mm away gives false, 800 mm gives true.
            if (pointOfProject.IsInLine(NearLine, true))
            {
                //在线阔范围,验证长度
                if (xYZ.DistanceTo(pointOfProject) > 700.MmToFoot())
                    IsPipe = true;//环管应放置的位置
            }
            else
            {
                //不在线阔范围
                List<XYZ> lineXyz = new List<XYZ> { NearLine.GetEndPoint(0), NearLine.GetEndPoint(1) };
                // Outside the segment, the nearest endpoint decides: a projection within 60 mm of
                // an end is treated like the inside case and still needs the 700 mm clearance.
                XYZ PointOfProject2 = XYZHelp.GetNearPointByPoint(pointOfProject, lineXyz);

                if (PointOfProject2.DistanceTo(pointOfProject) < 60.MmToFoot())
                {
                    if (xYZ.DistanceTo(pointOfProject) > 700.MmToFoot())
                    {
                        IsPipe = true;
                    }
                }
                else
                {
                    // A projection farther than 60 mm beyond the end returns true at any distance;
                    // e.g. one landing 100 mm past an end gives true even when xYZ is 300 mm from
                    // the line.
                    IsPipe = true;
                }
            }
            WaterLine.SetCurvesZ(roomCurve, xYZ.Z);
            return IsPipe;
        }

        /// <summary>
        /// 获取实例的线
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="fireHydrant"></param>
        /// <returns></returns>
        public static List<Line> GetFireHydrantLines(Document Doc, FamilyInstance fireHydrant)
        {
            // When the family name matches neither branch, this empty list is what gets returned.
            List<Line> lines = new List<Line>();
            List<string> lineStyleNames = new List<string>();
            // The first branch is tested first, so a name containing 兼做试验消火栓 never reaches the
            // exact match on 试验消火栓 below; these families take lines of the given line style from
            // the family.
            if (fireHydrant.Symbol.FamilyName.Contains("消防柜") ||
                      fireHydrant.Symbol.FamilyName.Contains("兼做试验消火栓"))
            {
                lineStyleNames.Add("大风_单双栓专用线");
                lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, fireHydrant, lineStyleNames, "辅助线");
                
            }
            else if (fireHydrant.Symbol.FamilyName.Contains("消火栓箱") ||
                fireHydrant.Symbol.FamilyName.Equals("试验消火栓"))
            {
                // Other hydrant boxes use the instance's box lines; the second name here is an
                // exact match, not a substring test.
                lines = fireHydrant.GetBoxLines(Doc);
            }

            return lines;
        }

        /// <summary>
        /// 角部为换句管线
        /// </summary>
        /// <param name="autoLines"></param>
        /// <param name="roomCurveAndWallEntitys"></param>
        /// <param name="room"></param>
        /// <param name="catchMessage"></param>
        public static void ProcessingLineEntity(List<Line> autoLines,
            ref List<RoomCurveAndWallEntity> roomCurveAndWallEntitys, Room room, out StringBuilder catchMessage)
        {
            // catchMessage always comes back as a new, empty builder created here.
            catchMessage = new StringBuilder();
            // The merged room boundary is the polygon that kept pieces must fall inside.
            List<Curve> mergePublicRoomCurves = room.GetCurve().MergeCollection<Curve>();
            for (int i = 0; i < roomCurveAndWallEntitys.Count; i++)
            {
                if (roomCurveAndWallEntitys[i].RemainCurves != null &&
                    roomCurveAndWallEntitys[i].RemainCurves.Count > 0)
                {
                    // Only the longest remaining curve of each entity is compared, but when a
                    // match is found all of that entity's remaining curves are replaced.
                    List<Curve> curves =
                        roomCurveAndWallEntitys[i].RemainCurves.OrderByDescending(x => x.Length).ToList();

                    Curve curve = curves.First();
                    // Entities whose chosen curve has no evaluated point are skipped and keep
                    // their curves unchanged.
                    if (curve != null && curve.GetEvaluate() != null)
                    {
                        List<Line> screenedAuto = new List<Line>();
                        foreach (Line autoLine in autoLines)
                        {
                            XYZ dir1 = autoLine.Direction.GetNormal();
                            XYZ dir2 = curve.GetLine().Direction.GetNormal();
                            // Candidate automatic lines must share the wall curve's direction
                            // according to IsVectorsEqual and be longer than 800 mm; shorter or
                            // non-parallel lines are ignored.
                            if (dir1.IsVectorsEqual(dir2, false))
                            {
                                if (autoLine.Length > 800.MmToFoot())
                                {
                                    screenedAuto.Add(autoLine);
                                }
                            }
                        }
                        double distance = 0;
                        // Candidates are put at the wall curve's height so the parallel distance
                        // measured below is a plan distance.
                        screenedAuto.SetCurvesZ(curve.GetEvaluate().Z);
                        Line nearLine = WaterLine.GetNearLineByLine(curve.GetLine(), screenedAuto, ref distance);
                        nearLine = nearLine?.UniteZ(curve.GetEvaluate().Z);
                        for (int j = 0; j < screenedAuto.Count; j++)
                        {
                            // 平行的方向
                            // 需要移动的距离
                            XYZ moveDir = CurveRelationUtil.GetDirectionByParallelDoubleLine(screenedAuto[j], curve.GetLine(), ref distance);
                            // Only a line within 350 mm of the wall segment is moved onto it, by
                            // its own measured direction and distance.
                            if (distance < 350.MmToFoot())
                            {
                                // The move uses the direction and distance measured for this
                                // candidate, then Z is reset to the wall line's height.
                                Line newLine = screenedAuto[j].Move(moveDir, distance);
                                newLine = newLine.UniteZ(curve.GetLine().GetEvaluate().Z);

                                var CheackLine = newLine;
                                var CheackCurve = curve.GetLine();
                                var startPoint = CheackLine.GetEndPoint(0);
                                var endPoint = CheackLine.GetEndPoint(1);
                                var startPointA = CheackCurve.GetEndPoint(0);
                                var endPointA = CheackCurve.GetEndPoint(1);
                                // Both lines are rebuilt from endpoints rounded to two decimals,
                                // and only these rounded copies take part in the overlap test and
                                // the splitting.
                                CheackLine = Line.CreateBound(startPoint.SetPrecision(2), endPoint.SetPrecision(2));
                                CheackCurve = Line.CreateBound(startPointA.SetPrecision(2), endPointA.SetPrecision(2));

                                Line overlappingLine = CheackLine.GetOverlappingCurve(CheackCurve);
                                // Only the first candidate that overlaps the wall updates the
                                // entity; the break moves on to the next entity.
                                if (overlappingLine != null && overlappingLine.Origin != null)
                                {
                                    List<Line> lines = CheackLine.GetNotOverlappingLine(CheackCurve);
                                    List<Line> screenedLine = new List<Line>();
                                    foreach (var line in lines)
                                    {
                                        // First() requires the merged room boundary to hold at
                                        // least one curve; its Z is used so each piece's evaluated
                                        // point is tested in plan.
                                        double z = mergePublicRoomCurves.First().GetEvaluate().Z;
                                        if (line.GetEvaluate().UniteZ(z).IsInPolygon(mergePublicRoomCurves, false))
                                        {
                                            screenedLine.Add(line);
                                        }
                                    }
                                    screenedLine.SetCurvesZ(curve.GetEvaluate().Z);
                                    // RemainCurves is cleared and refilled in place, so the caller
                                    // sees the trimmed list through the same entity; if no piece
                                    // lies inside the room the list ends up empty.
                                    roomCurveAndWallEntitys[i].RemainCurves.Clear();
                                    roomCurveAndWallEntitys[i].RemainCurves.AddRange(screenedLine);
                                    break;
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 消防环管的点
        /// </summary>
        /// <param name="room"></param>
        /// <param name="publicRoomIds"></param>
        /// <param name="roomElds"></param>
        /// <param name="winInstances"></param>
        /// <param name="liftWalls"></param>
        /// <returns></returns>
        public static XYZ LoopingPipe(Room room, List<ElementId> publicRoomIds, List<ElementId> roomElds, List<FamilyInstance> winInstances, List<ElementId> liftWalls)
        {
            // Holds the most recent corner candidate and is returned whether or not that candidate
            // passed the in-room test; it stays null when no qualifying curve pair is found.
            XYZ xyZ = null;
            // Rooms that are both an elevator hall and a staircase are removed from the caller's
            // publicRoomIds list itself; setting i to -1 restarts the scan at index 0 after each
            // removal.
            for (int i = 0; i < publicRoomIds.Count; i++)
            {
                Room roomTemp = Doc.GetElement(publicRoomIds[i]) as Room;
                if (roomTemp.IsElevatorHall() && roomTemp.IsStaircase())
                {
                    publicRoomIds.Remove(publicRoomIds[i]);
                    i = -1;
                }
                else
                {
                    continue;
                }
            }
            //获取相邻的房间,获取的是公共走廊
            List<ElementId> nearRoomIds = WaterRoom.GetNearRoom(room, document, publicRoomIds, roomElds);
            bool BreakFlag = false;
            foreach (var publicRoomId in nearRoomIds)
            {
                Room publicRoom = document.GetElement(publicRoomId) as Room;
                //电梯厅不用考虑
                string publicRoomName = publicRoom.GetName();
                // Tube wells and elevators are skipped, as are rooms for which GetDoorWindows
                // returns null.
                if (publicRoomName.IsTubeWell() || publicRoomName.IsElevator())
                {
                    continue;
                }
                List<FamilyInstance> doors = publicRoom.GetDoorWindows(winInstances);
                if (doors == null)
                {
                    continue;
                }
                //找到所有的墙,门和窗
                List<RoomCurveAndWallEntity> roomCurveAndWallEntitys =
                    FireHydrantUtil.FillRoomCurveAndWallEntity(document, publicRoom, doors, liftWalls, Z);
                List<RoomCurveAndWallEntity> roomCurveAndWallEntityNear = new List<RoomCurveAndWallEntity>();
                //获取相邻的房间的 墙
                foreach (RoomCurveAndWallEntity neaerRoomCurveAndWallEntity in roomCurveAndWallEntitys)
                {
                    // Entities whose walls are among roomElds are the ones shared with the room.
                    if (JtElementId.IsContains(roomElds, neaerRoomCurveAndWallEntity.Walls))
                    {
                        roomCurveAndWallEntityNear.Add(neaerRoomCurveAndWallEntity);
                    }
                }

                // Each entity whose walls differ from some listed entity is appended; the break
                // right after Add ends that inner enumeration before it continues. If no entity
                // was shared with the room the list stays empty and no corner is searched.
                foreach (RoomCurveAndWallEntity neaerRoomCurveAndWallEntity in roomCurveAndWallEntitys)
                {
                    foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in roomCurveAndWallEntityNear)
                    {
                        if (!JtElementId.IsEquals(neaerRoomCurveAndWallEntity.Walls,
                                roomCurveAndWallEntity.Walls))
                        {
                            roomCurveAndWallEntityNear.Add(neaerRoomCurveAndWallEntity);
                            break;
                        }
                    }
                }


                // Every ordered pair of distinct non-lift entities is tried, intersecting each
                // remaining curve of one with each remaining curve of the other.
                for (int i = 0; i < roomCurveAndWallEntityNear.Count; i++)
                {
                    RoomCurveAndWallEntity one = roomCurveAndWallEntityNear[i];
                    if (one.liftOnWall)
                    {
                        continue;
                    }
                    if (one.RemainCurves != null && one.RemainCurves.Count > 0)
                    {
                        foreach (Curve curve in one.RemainCurves)
                        {
                            for (int j = 0; j < roomCurveAndWallEntityNear.Count; j++)
                            {
                                RoomCurveAndWallEntity two = roomCurveAndWallEntityNear[j];
                                if (two.liftOnWall || i == j)
                                {
                                    continue;
                                }
                                foreach (Curve roomCurve in two.RemainCurves)
                                {
                                    if (curve.GetLine().GetIntersectionPoint(roomCurve.GetLine()) != null)
                                    {
                                        // Both intersecting curves must be longer than 200 mm to
                                        // form a corner candidate.
                                        if (roomCurve.Length > 200.MmToFoot() && curve.Length > 200.MmToFoot())
                                        {
                                            Line line1 = curve.GetLine();
                                            Line line2 = roomCurve.GetLine();
                                            double z = line1.GetEndPoint(0).Z;
                                            line2 = line2.UniteZ(z);
                                            // The lines are brought to one height and their
                                            // intersection is taken as the corner; the candidate
                                            // is pushed 184 mm from it along GetVectorByLines'
                                            // vector at the room point's height, e.g. a corner at
                                            // (0,0) with unit vector (1,1)/√2 gives about (0.43,
                                            // 0.43) ft.
                                            XYZ temp = JtLine.UniteInsterLine(ref line1, ref line2);
                                            XYZ xyZ1 = WaterXyz.GetVectorByLines(line1, line2);
                                            xyZ = temp.GetExtendPoint(xyZ1, 184.MmToFoot()).UniteZ(room.GetPoint().Z);
                                            // The first candidate inside the public room sets
                                            // BreakFlag, which unwinds every enclosing loop,
                                            // including the loop over rooms.
                                            if (publicRoom.IsPointInRoom(xyZ))
                                            {
                                                BreakFlag = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (BreakFlag)
                                {
                                    break;
                                }
                            }
                            if (BreakFlag)
                            {
                                break;
                            }
                        }
                        if (BreakFlag)
                        {
                            break;
                        }
                    }

                    else
                    {
                        continue;
                    }
                }
                if (BreakFlag)
                {
                    break;
                }
            }
            // With no accepted candidate, a message is added to userMessage.
            if (!BreakFlag)
            {
                userMessage.AddLine($"未找到环管的放置位置");
            }
            return xyZ;
        }

        /// <summary>
        /// 双开门
        /// </summary>
        /// <param name="room"></param>
        /// <param name="winInstances"></param>
        /// <param name="structureWalls"></param>
        /// <param name="publicRooms"></param>
        /// <param name="publicRoomIds"></param>
        /// <param name="liftWalls"></param>
        /// <param name="singleOrDoube"></param>
        /// <param name="familySymbol"></param>
        /// <returns></returns>
        public static FireHydrantClass HalfSpace(Room room, Level level, List<FamilyInstance> winInstances,
            List<Wall> structureWalls,
            List<Room> publicRooms, List<ElementId> publicRoomIds,
            List<ElementId> liftWalls, int singleOrDoube, FamilySymbol familySymbol, bool symbolType, ref bool isWellPlacePipe)
        {
            // Any exception in the try block makes the result null, and its message is appended to
            // cathMessage.
            FireHydrantClass fireHydrantClass = null;
            try
            {
                // GetPlaceEntity also outputs the wall curve, the door list and the door/window
                // entities used by the placement calls below; a null entity list leads to a null
                // result.
                List<RoomCurveAndWallEntity> roomCurveAndWallEntitys = GetPlaceEntity(room, level, winInstances,
                    out Curve curveWall, out List<FamilyInstance> doors, out List<RoomCurveAndWallEntity> dWRoomCurveAndWallEntity);
                if (roomCurveAndWallEntitys != null)
                {

                    Dictionary<ElementId, List<Line>> keyValuePairs = GetStairsRunCurve(new List<Room>() { room });
                    List<Curve> mergeCurves = new List<Curve>();
                    if (keyValuePairs != null && keyValuePairs.Count > 0)
                    {
                        mergeCurves.AddRange(keyValuePairs.First().Value);
                    }

                    List<ElementId> elesList = new List<ElementId>();
                    // elesList collects the Ids of the elements bounding the room and is passed to
                    // both placement paths.
                    WaterRoom.GetRoomElementAndCurve(room, document).ToList().ForEach(x => elesList.Add(x.Key.Id));
                    List<Line> lineList = null;
                    //优先踏步位置放置
                    if (restPlace != 2)
                    {
                        foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in roomCurveAndWallEntitys)
                        {
                            DarkInstance(roomCurveAndWallEntity, structureWalls, ref fireHydrantClass, room, publicRooms, singleOrDoube, publicRoomIds, liftWalls, dWRoomCurveAndWallEntity, elesList, winInstances, familySymbol, ref isWellPlacePipe);
                            if (fireHydrantClass != null && fireHydrantClass.familyInstance != null)
                            {
                                // symbolType picks the outline source: lines of the named line
                                // style from the family, or the instance's box lines.
                                if (symbolType)
                                {
                                    List<string> lineStyleNames = new List<string>();
                                    lineStyleNames.Add("大风_单双栓专用线");
                                    lineList = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document, fireHydrantClass.familyInstance, lineStyleNames, "辅助线");
                                }
                                else
                                {
                                    lineList = fireHydrantClass.familyInstance.GetBoxLines(document);
                                }
                                break;
                            }
                        }
                    }
                    //半层放置
                    if (fireHydrantClass == null || fireHydrantClass.familyInstance == null)
                    {
                        XYZ pxyz = null;
                        // Box lines of the room's doors, set to the shared Z, are handed to
                        // HalfSpaceOpen with the wall data.
                        List<FamilyInstance> famList = room.GetDoors(doors);
                        List<Line> instlines = new List<Line>();
                        for (int i = 0; i < famList.Count; i++)
                        {
                            instlines.AddRange(famList[i].GetBoxLines(document));
                        }
                        instlines.SetCurvesZ(Z);
                        List<Curve> processingCurves = new List<Curve>();
                        roomCurveAndWallEntitys.ForEach(x => processingCurves.AddRange(x.WallCurves));
                        // Wall curves of all entities are tried from longest to shortest, so
                        // longer walls get the first chance at hosting the hydrant.
                        processingCurves = processingCurves.OrderByDescending(x => x.Length).ToList();//按线的长度(从长到短)排序
                        foreach (Curve curve in processingCurves)
                        {
                            RoomCurveAndWallEntity roomCurveAndWallEntity = null;
                            foreach (RoomCurveAndWallEntity curveAndWallEntity in roomCurveAndWallEntitys)
                            {
                                // Each curve is mapped back to the first entity that contains it;
                                // entities with no Line or on a lift wall are skipped.
                                if (curveAndWallEntity.WallCurves.IsContains(curve))
                                {
                                    roomCurveAndWallEntity = curveAndWallEntity;
                                    break;
                                }
                            }
                            if (roomCurveAndWallEntity != null && roomCurveAndWallEntity.Line != null)
                            {
                                if (roomCurveAndWallEntity.liftOnWall)
                                {
                                    continue;
                                }
                                // HalfSpaceOpen may set pxyz, lineList and fireHydrantClass
                                // through ref, and a non-null pxyz stops the search.
                                HalfSpaceOpen(roomCurveAndWallEntity, ref pxyz, symbolType, singleOrDoube, ref lineList,
                                    instlines, familySymbol, curveWall, ref fireHydrantClass, dWRoomCurveAndWallEntity, room, winInstances, liftWalls, publicRoomIds, elesList);
                                if (pxyz != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // The result is stamped with the room, level, symbol data and isWellPlacePipe
                    // as it stood after the placement calls, and IsFireFront is always false here.
                    if (fireHydrantClass != null)
                    {
                        fireHydrantClass.InstanceRoom = room;
                        fireHydrantClass.symbolType = symbolType;
                        fireHydrantClass.IsFireFront = false;
                        fireHydrantClass.InstanceLines = lineList;
                        fireHydrantClass.FamilySymbol = familySymbol;
                        fireHydrantClass.SingleOrDoube = singleOrDoube;
                        fireHydrantClass.IsWellPlacePipe = isWellPlacePipe;
                        fireHydrantClass.Level = level;
                    }
                }
            }
            catch (Exception e)
            {
                fireHydrantClass = null;
                cathMessage.AddLine($"{e.ExceptionMessage()}");
            }

            return fireHydrantClass;
        }
        
    }
}
