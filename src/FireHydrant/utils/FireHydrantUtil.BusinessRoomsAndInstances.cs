/*
 * Finds the low business and public-service levels of a non-residential project, groups their unit
 * doors by the rooms reachable from them, and places fire hydrant family instances level by level.
 * BusinessRoom reads the project's use type and checks levels below 5000 mm for matching rooms.
 * When pd is true it also expands from each unit door through nearby rooms and stacked staircases
 * and groups doors that reach the same room set. CreateInstance takes the returned
 * UndergroundBusinessRoom, whose Name and BusinessLevels decide which levels are skipped. For each
 * placement point it finds a host room, derives an orientation and creates an instance in its own
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Entity.JavaScript;
using ObnoRex.RevitCommon.Entity.RevitApiApplication;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Arch.RoomUtil;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Plumbing;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.UI;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.calculation;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.utils
{
    public static partial class FireHydrantUtil
    {
        /// <summary>
        /// Name is set from NatureOfUse in every case; for "居住" nothing else is filled in, and
        /// doorRoom is only filled when pd is true.
        /// </summary>
        public static UndergroundBusinessRoom BusinessRoom(Document Doc,bool pd)
        {
            List<Level> businessLevels = new List<Level>();
            Dictionary<List<FamilyInstance>, List<Room>> keyValuePairs = new Dictionary<List<FamilyInstance>, List<Room>>();
            UndergroundBusinessRoom undergroundBusinessRoom = new UndergroundBusinessRoom();
            DFSingleIndexInfo dfSingleIndexInfo = new DFSingleIndexInfo();
            // Fills dfSingleIndexInfo from the document; NatureOfUse on the next lines is only
            // meaningful after this call.
            StoreDateInfoRepair.RevitDateGet(Doc, dfSingleIndexInfo);

            //获取所有标高
            List<Element> elements = JtLevel.GetLevels(Doc);
            // 强制转换类型
            List<Level> levels = new List<Level>();
            foreach (Element item in elements)
            {
                levels.Add(item as Level);
            }
            string buildType = dfSingleIndexInfo.NatureOfUse;
            undergroundBusinessRoom.Name = buildType;
            if(!buildType.Equals("居住"))
            {
            //筛选出地下经营用房
            List<Level> list = new List<Level>();
            foreach (var level in levels)
            {
                // Revit stores elevations in feet, so 5000 mm is converted (about 16.4 ft) before
                // comparing; basement levels with negative elevations also pass, e.g. -3000 mm is
                // kept and 6000 mm is dropped.
                if (level.Elevation < JtUnitConversion.MmToFoot(5000))
                {
                    list.Add(level);
                }
            }
            // 去除室外标高
            for (int i = 0; i < list.Count; i++)
            {
                // Levels whose name contains "室外" are taken out so only indoor levels are scanned
                // for rooms.
                if (list[i].Name.Contains("室外"))
                {
                    list.RemoveAt(i);
                }
            }
            //遍历标高平面获取经营用房
            List<Level> luDouBusinessLevels = new List<Level>();
            foreach (Level level in list)
            {
                // Rooms are read from the level's plan view, so a level's rooms are found only
                // through the view GetViewPlan returns for it.
                List<Room> rooms = JtRoom.GetRooms(Doc, JtElement.GetViewPlan(level, Doc));
                foreach (Room room in rooms)
                {
                    if (FireHydranPlaceCmd.IsBusinessRoom(room))
                    {
                        luDouBusinessLevels.Add(level);
                        // Stops at the first business room so each level is added at most once to
                        // this list.
                        break;
                    }
                }
            }
            undergroundBusinessRoom.BusinessLevels = luDouBusinessLevels;
            if (luDouBusinessLevels != null && luDouBusinessLevels.Count > 0)
            {
                // businessLevels gathers both lists, so a level with business and public-service
                // rooms appears twice and its doors are scanned twice below.
                businessLevels.AddRange(luDouBusinessLevels);
            }
            //遍历标高平面获取公共服务用房和医务室
            List<Level> completeLevels = new List<Level>();
            foreach (Level level in list)
            {
                List<Room> rooms = JtRoom.GetRooms(Doc, JtElement.GetViewPlan(level, Doc));
                foreach (Room room in rooms)
                {
                    // A level counts here if any room matches the property check, the
                    // community-room check, or has "医务室" in its name.
                    if (JtRoom.IsPropertyMatching(room) || FireHydranPlaceCmd.IsCommunityRoom(room) || room.Name.Contains("医务室"))
                    {
                        completeLevels.Add(level);
                        break;
                    }
                }
            }
            undergroundBusinessRoom.CompleteLevels = completeLevels;
            if (completeLevels != null && completeLevels.Count > 0)
            {
                businessLevels.AddRange(completeLevels);
            }
           
            if (pd)
            {
                //遍历房间获取单元门
                foreach (Level level in businessLevels)
                {
                    // Holds one list per room: the doors of that room whose "单元门" parameter reads
                    // "是".
                    List<List<FamilyInstance>> doorses = new List<List<FamilyInstance>>();
                    List<Room> roomList = JtRoom.GetRooms(Doc, JtElement.GetViewPlan(level, Doc));
                    List<FamilyInstance> windowOrDoors = new List<FamilyInstance>();
                    foreach (Room room in roomList)
                    {
                        List<FamilyInstance> doors = new List<FamilyInstance>();
                        List<FamilyInstance> familyInstances = JtRoom.GetDoors(room, Doc);
                        // Every door of every room on the level is kept here and passed to
                        // GetCloseRooms as the candidate openings for that level.
                        windowOrDoors.AddRange(familyInstances);
                        foreach (FamilyInstance door in familyInstances)
                        {
                            // The null-conditional returns null when the parameter is missing, so
                            // such doors never match "是" and are left out.
                            if (JtElement.GetParameter(door, "单元门")?.AsValueString() == "是")
                            {
                                doors.Add(door);
                            }
                        }
                        if (doors != null && doors.Count > 0)
                        {
                            doorses.Add(doors);
                        }
                    }
                    //筛选后获取单元门图的到(doors,[room1...])的对应关系
                    foreach (var doors in doorses)
                    {
                        // The group's first door decides the starting room: its ToRoom if set,
                        // otherwise its FromRoom.
                        Room room = null;
                        if (doors.First().ToRoom != null)
                        {
                            room = doors.First().ToRoom;
                        }
                        else
                        {
                            room = doors.First().FromRoom;
                        }

                        if (room != null && room.Id != ElementId.InvalidElementId && doors != null && doors.Count > 0 && roomList != null && roomList.Count > 0 && windowOrDoors != null && windowOrDoors.Count > 0)
                        {
                            StringBuilder userMessage = null;
                            StringBuilder cathMessage = null;
                            // Seeds the search with the start room and the first unit door; the
                            // returned rooms form the first frontier and the start of the result
                            // set.
                            List<Room> plumbingWellRooms = RArchRoomUtil.GetCloseRooms(Doc, room, doors.First().Id, roomList, windowOrDoors, ref userMessage, ref cathMessage);
                            List<Room> plumbingWellnearRooms = new List<Room>();
                            plumbingWellnearRooms.AddRange(plumbingWellRooms);
                            List<Room> allwellRooms = new List<Room>();
                            // Breadth-first expansion: each pass takes the frontier's staircase
                            // rooms on business levels, finds the staircases stacked above or
                            // below them, collects the rooms close to those, and makes the new
                            // rooms the next frontier.
                            while (true)
                            {
                                List<Room> wellnearRooms = new List<Room>();
                                // True only on the first pass; later passes either replace the
                                // frontier with a non-empty list or leave the loop.
                                if (allwellRooms.Count == 0)
                                {
                                    allwellRooms = plumbingWellnearRooms;
                                }
                                foreach (Room item in allwellRooms)
                                {
                                    bool flag = false;
                                    // Only frontier rooms on one of the business levels are
                                    // expanded vertically.
                                    foreach (Level businessLevel in businessLevels)
                                    {
                                        if (businessLevel.Id == item.Level.Id)
                                        {
                                            flag = true;
                                            break;
                                        }
                                    }
                                    if (flag)
                                    {
                                        if (JtRoom.IsInTheSetStaircase(item) || JtRoom.IsStaircase(item))
                                        {
                                            List<Room> nearRooms = JtRoom.GetVerticalRooms(Doc, JtElement.GetPoint(item));
                                            foreach (var nearRoom in nearRooms)
                                            {
                                                if (JtRoom.IsInTheSetStaircase(nearRoom) || JtRoom.IsStaircase(nearRoom))
                                                {
                                                    if (item.Id == nearRoom.Id)
                                                        continue;
                                                    string nearRoomName = nearRoom.Name;
                                                    // These checks break out of the whole vertical scan
                                                    // for this item, not just skip the current stacked
                                                    // room, so the first shaft, tube well or unit room
                                                    // ends the search upward and downward from that
                                                    // staircase.
                                                    if (nearRoomName.Contains("风井") || nearRoomName.Contains("电井") || nearRoomName.Contains("水暖"))
                                                        break;
                                                    if (JtRoom.IsTubeWell(nearRoom))
                                                        break;
                                                    // A room carrying a "户型信息" value is treated as a
                                                    // stop, the same as a shaft.
                                                    if (nearRoom.LookupParameter("户型信息") != null && nearRoom.LookupParameter("户型信息").AsString() != null)
                                                        break;
                                                    bool flagEmpty = true;
                                                    foreach (var family in businessLevels)
                                                    {
                                                        if (family.Id == nearRoom.Level.Id)
                                                        {
                                                            flagEmpty = false;
                                                        }
                                                    }
                                                    // A stacked staircase on a level outside
                                                    // businessLevels also ends the scan for this item.
                                                    if (flagEmpty) break;
                                                    List<FamilyInstance> doors1 = new List<FamilyInstance>();
                                                    Level roomlevel = nearRoom.Level;
                                                    // All doors on the stacked room's level are gathered
                                                    // as the candidate openings for the next
                                                    // GetCloseRooms call.
                                                    List<Room> roomList1 = JtRoom.GetRooms(Doc, JtElement.GetViewPlan(roomlevel, Doc));
                                                    foreach (Room room1 in roomList1)
                                                    {
                                                        doors1.AddRange(JtRoom.GetDoors(room1, Doc));
                                                    }
                                                    List<FamilyInstance> familyInstances = JtRoom.GetDoors(nearRoom, Doc);
                                                    Room nearRoom1 = null;
                                                    // Takes the room on the far side of the staircase's
                                                    // first door: FromRoom when ToRoom is the staircase
                                                    // itself, else ToRoom; a door without a valid ToRoom
                                                    // leaves nearRoom1 null and skips the expansion.
                                                    if (familyInstances != null && familyInstances.Count > 0 && familyInstances.First().ToRoom != null && familyInstances.First().ToRoom.Id != ElementId.InvalidElementId)
                                                    {
                                                        if (familyInstances.First().ToRoom.Id == nearRoom.Id)
                                                        {
                                                            nearRoom1 = familyInstances.First().FromRoom;
                                                        }
                                                        else
                                                        {
                                                            nearRoom1 = familyInstances.First().ToRoom;
                                                        }
                                                    }

                                                    if (nearRoom1 != null && nearRoom1.Id != ElementId.InvalidElementId && familyInstances != null && familyInstances.Count > 0 && roomList1 != null && roomList1.Count > 0 && doors1 != null && doors1.Count > 0)
                                                    {
                                                        StringBuilder userMessage1 = null;
                                                        StringBuilder cathMessage1 = null;
                                                        List<Room> wellRooms1 = RArchRoomUtil.GetCloseRooms(Doc, nearRoom1, familyInstances.First().Id, roomList1, doors1, ref userMessage1, ref cathMessage1);
                                                        if (wellRooms1 != null && wellRooms1.Count > 0)
                                                        {
                                                            // Only rooms new to both the result and this pass
                                                            // are queued; for example if wellRooms1 is {A,B,C},
                                                            // A is already in plumbingWellRooms and B is already
                                                            // queued, only C is added.
                                                            wellnearRooms.AddRange(wellRooms1.Where(r => !plumbingWellRooms.Any(p => p.Id == r.Id) && !wellnearRooms.Any(w => w.Id == r.Id)).ToList());
                                                            // The stacked staircase joins the result but not the
                                                            // frontier, so it is not expanded again from there.
                                                            plumbingWellRooms.Add(nearRoom);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    continue;
                                                }

                                            }
                                        }
                                    }
                                }
                                // Each pass queues only rooms absent from plumbingWellRooms and
                                // then adds them to it, so the finite set of rooms guarantees an
                                // empty pass and the loop ends.
                                if (wellnearRooms != null && wellnearRooms.Count > 0)
                                {
                                    plumbingWellRooms.AddRange(wellnearRooms);
                                    allwellRooms = wellnearRooms;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            bool flagWell = false;
                            foreach (var item in plumbingWellRooms)
                            {
                                string name = item.Name;
                                // Any reached room named with "风井", "电井" or "水暖井" disqualifies the
                                // whole door group.
                                if (name.Contains("风井") || name.Contains("电井") || name.Contains("水暖井"))
                                {
                                    flagWell = true;
                                }
                            }
                            // 包含管井就不放
                            if (!flagWell)
                            {
                                // The key is the door list object itself, so each group from each
                                // room is a separate entry even if its rooms repeat another's.
                                keyValuePairs.Add(doors, plumbingWellRooms);
                            }
                        }

                    }
                }

                // 转换房间
                Dictionary<FamilyInstance, List<ElementId>> doorRoomIds = new Dictionary<FamilyInstance, List<ElementId>>();
                foreach (var keyValue in keyValuePairs)
                {
                    List<ElementId> ele = new List<ElementId>();
                    foreach (var roomEle in keyValue.Value)
                    {
                        ele.Add(roomEle.Id);
                    }
                    // Each group is reduced to its first door; the indexer assignment lets a door
                    // seen twice overwrite its earlier entry instead of throwing.
                    doorRoomIds[keyValue.Key.First()] = ele;
                }
                // Keys are List<ElementId> objects, which the dictionary compares by reference, so
                // matching room sets is done by the loop below rather than by key lookup.
                Dictionary<List<ElementId>, List<FamilyInstance>> doorGroups = new Dictionary<List<ElementId>, List<FamilyInstance>>();

                // 需要统一处理
                foreach (var keyValue in doorRoomIds)
                {
                    bool flag = false;
                    List<ElementId> id1 = new List<ElementId>();
                    foreach (var id in doorGroups.Keys)
                    {
                        int maxCount = 0;
                        // Counts how many ids of an existing group's key are among this door's
                        // room ids.
                        foreach (var roomId in id)
                        {
                            if (JtElementId.IsContains(keyValue.Value, roomId))
                            {
                                maxCount++;
                            }
                        }
                        // A door joins a group when every key id is in its set and the sizes
                        // match, e.g. key [r1,r2] with rooms [r2,r1] gives 2 == 2 and joins, while
                        // rooms [r1,r2,r3] gives 2 != 3 and starts a new group.
                        if (maxCount == keyValue.Value.Count)
                        {
                            id1 = id;
                            flag = true;
                            break;
                        }
                    }
                    if (flag)
                    {
                        doorGroups[id1].Add(keyValue.Key);
                        flag = false;
                    }
                    else
                    {
                        List<FamilyInstance> k = new List<FamilyInstance>();
                        k.Add(keyValue.Key);
                        // The first door with a new room set supplies that group's key.
                        doorGroups.Add(keyValue.Value, k);
                    }

                }
                // Each entry maps a reachable room-id set to all unit doors sharing it.
                undergroundBusinessRoom.doorRoom = doorGroups;
                }
            }
            return undergroundBusinessRoom;
        }


        /// <summary>
        /// Returns the instances placed per level; allLevels receives each processed level's
        /// elevation. userMessage gathers per-level notices and cathMessage any exception text. An
        /// exception stops all further placement, leaving earlier transactions committed.
        /// </summary>
        public static Dictionary<Level, List<FamilyInstance>> CreateInstance(Document Doc, ExternalCommandData commandData, ref Dictionary<Level, double> allLevels, UndergroundBusinessRoom undergroundBusinessRoom, List<AutoPlaceFireHydrantEntity> autoPlaceFireHydrantEntitys, FamilySymbol familySymbolUtensil,
            FamilySymbol familySymbol, FamilySymbol familySymbolUtensilAndTest, FamilySymbol testFamilySymbol, out StringBuilder userMessage, out StringBuilder cathMessage)
        {
            userMessage = new StringBuilder();
            cathMessage = new StringBuilder();
            //存放布置的消火栓
            Dictionary<Level, List<FamilyInstance>> placeList = new Dictionary<Level, List<FamilyInstance>>();
            try
            {
                List<Level> BusinessLevels = new List<Level>();
                // For residential projects the list stays empty, so IsExit below is checked
                // against no business levels.
                if(!undergroundBusinessRoom.Name.Equals("居住"))
                {
                    BusinessLevels.AddRange(undergroundBusinessRoom.BusinessLevels);
                }
                // Sorting reassigns only the local parameter, so the caller's list keeps its
                // order; levels are then handled from lowest to highest.
                autoPlaceFireHydrantEntitys = autoPlaceFireHydrantEntitys.OrderBy(x => (Doc.GetElement(x.LevelId) as Level).Elevation).ToList();

                foreach (var item in autoPlaceFireHydrantEntitys)
                {
                    List<FamilyInstance> placedInstances = new List<FamilyInstance>();
                    
                    Level level = Doc.GetElement(item.LevelId) as Level;

                    if (WaterLevel.IsExit(level, BusinessLevels))
                    {
                        continue;
                    }
                    
                    // Rooms come from the level's "给排水建模平面" plan view rather than from the whole
                    // document.
                    ViewPlan viewPlan = JtElement.GetViewPlan(level, Doc, null, "给排水建模平面");
                    double elevation = level.Elevation;

                    // Negative-elevation levels are skipped before allLevels is touched, so they
                    // never appear in it or in the result.
                    if (elevation < 0)
                        continue;
                    // Dictionary.Add throws when a level is already a key, which the catch below
                    // turns into a cathMessage line and ends placement.
                    allLevels.Add(level, elevation);
                    List<Room> allrooms = new FilteredElementCollector(Doc, viewPlan.Id)
                        .OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();

                    List<Room> rooms = new List<Room>();
                    foreach(var room in allrooms)
                    {
                        Parameter parameter = room.LookupParameter("户型信息");
                        string para = parameter?.AsString();
                        // Only rooms without a "户型信息" value, null or empty, are candidates for
                        // hosting a hydrant.
                        if (para == null || para == "")
                        {
                            rooms.Add(room);
                        }
                    }
                    // Set when any non-test point on this level finds no room; it produces one
                    // message for the level, however many points failed.
                    bool flagCathMessage = false;
                    foreach (var xyzAndType in item.XyzsAndType)
                    {
                    XYZ xyz = xyzAndType.XYZ;
                    FamilySymbol familySymbol1 = null;
                    // The entity's Type string selects which of the four symbols to place; a
                    // string matching none leaves familySymbol1 null.
                    if (xyzAndType.Type.Equals("familySymbolUtensil"))
                    {
                        familySymbol1 = familySymbolUtensil;
                    }
                    else if (xyzAndType.Type.Equals("familySymbol"))
                    {
                        familySymbol1 = familySymbol;
                    }
                    else if (xyzAndType.Type.Equals("familySymbolUtensilAndTest"))
                    {
                        familySymbol1 = familySymbolUtensilAndTest;
                    }
                    else if (xyzAndType.Type.Equals("familySymbolTest"))
                    {
                        familySymbol1 = testFamilySymbol;
                    }
                    //所在房间
                    Room placeRoom = null;
                    foreach (var item1 in rooms)
                    {
                        // The point's Z is replaced by the room's own Z so a point at any height
                        // is tested at the room's elevation.
                        if (item1.IsPointInRoom(JtXYZ.UniteZ(xyz, JtElement.GetPoint(item1).Z)))
                        {
                            placeRoom = item1;
                            break;
                        }
                    }
                    // 判断所在房间是否正确
                    if (placeRoom == null || JtRoom.IsPlumbingWell(placeRoom))
                    {

                            // 如果房间为空或为管井,就自动获取其他房间
                            placeRoom = GetFireRoom(Doc, rooms, xyz, commandData);
                        }
                        // Non-test points with no room are dropped; test points go on and get
                        // their orientation from the nearest wall instead.
                        if (placeRoom == null)
                    {
                        if (!xyzAndType.Type.Equals("familySymbolTest"))
                        {
                                flagCathMessage = true;
                                continue;
                        }

                    }

                    //开始布置
                    List<Line> lines = GetInstanceLines(xyzAndType.BoxLines);
                    // The box lines are flattened to the level elevation so distances to room
                    // boundaries are measured in one plane.
                    WaterLine.SetCurvesZ(lines, elevation);
                    XYZ orientation = null;
                    // Without a host room, the nearest boundary wall of any candidate room gives
                    // the direction from the wall to the point; e.g. a wall along the x-axis and a
                    // point at (5,2) project to (5,0), giving (0,1).
                    if (xyzAndType.Type.Equals("familySymbolTest") && placeRoom == null)
                    {

                        Line line = null;
                        Wall wall = null;
                        double f = double.MaxValue;
                        foreach (var item1 in rooms)
                        {
                            List<Wall> walls = JtElementId.MergeCollection(JtRoom.GetBoundsIsWall(item1, Doc));
                            foreach (var item2 in walls)
                            {
                                Line l = JtCurve.GetLine(JtElement.GetCurve(item2));
                                JtLine.UniteZ(l, elevation);
                                double z = l.Distance(xyz);
                                if (z < f)
                                {
                                    f = z;
                                    line = l;
                                    wall = item2;
                                }
                            }
                        }
                        XYZ xYZ = JtXYZ.GetProject(xyz, line);
                        orientation = Line.CreateBound(xYZ, xyz).Direction;
                    }
                    else
                    {
                        //找到对应房间的直线
                        List<Curve> curves = JtElementId.MergeCollection(JtRoom.GetCurve(placeRoom));
                        WaterLine.SetCurvesZ(curves, elevation);
                        List<Line> roomLines = WaterLine.GetLinesByCurves(curves);

                        // With a host room, the boundary line nearest the box lines is picked and
                        // the orientation is derived from it and the room.
                        Line nearLine = GetnearLine(lines, roomLines);
                        orientation = WaterLine.GetVectorByRoom(nearLine, placeRoom);
                    }

                    //开始布置对应的消火栓
                    FamilyInstance rightFamilyInstance = null;
                        // Each instance gets its own committed transaction, so instances placed
                        // before a later failure stay in the model.
                        using (Transaction transaction = new Transaction(Doc, "Transaction"))
                        {
                            transaction.Start();
                        
                            JtTransaction.HandleError(transaction);
                            // The orientation is negated before the instance is created, so the
                            // instance gets the reverse of the derived direction.
                            rightFamilyInstance = CreateInstance(Doc, xyz, level, orientation.Negate(),familySymbol1);

                        transaction.Commit();
                        }

                        placedInstances.Add(rightFamilyInstance);
                }
                if (flagCathMessage)
                    JtString.AddLine(userMessage, level.Name + "未找到布置房间");
                placeList.Add(level, placedInstances);
                }

            }
            catch (Exception e)
            {
                // Only the exception text is recorded; levels already added to placeList are still
                // returned.
                JtString.AddLine(cathMessage, JtException.ExceptionMessage(e));
            }
            return placeList;
        }

    }
}
