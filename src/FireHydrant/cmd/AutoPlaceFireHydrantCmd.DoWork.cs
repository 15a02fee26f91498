/*
 * Lays out indoor fire hydrants in a Revit model level by level and hands the result to a window.
 * DoWork activates five family types, takes the first level of the largest multi-level group from
 * JtLevel.GetEntityLevels as the standard level, sorts each staircase-linked unit's public rooms
 * into four kinds and lets PlaceTwoFire choose hydrant positions there. Those hydrants are copied
 * to the other levels, numbered through a shared "id" parameter and marked with pipe circles; a
 * test hydrant goes onto a roof-related level, and levels with matching device points form
 * partitions. All edits share one transaction group, and each later stage runs only while
 * userMessage is empty.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DesignTaskBook2018.app;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.form;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using RevitProjectInfo = ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class AutoPlaceFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// 程序入口
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Autodesk.Revit.UI.Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Stays null unless the final stage is reached. It is invoked only after the
            // transaction group has been assimilated and disposed, so the window never opens over
            // an open group. Any message added to userMessage earlier keeps it null.
            Action showWindow = null;
            // Everything that touches the model, and the window call too, sits inside this try, so
            // no exception leaves DoWork.
            try
            {
                // userMessage is static: a warning left by an earlier run would block this run's copying and window.
                userMessage.Clear();
                document = YjBaseCommand.Doc;
                #region(激活族)
                // Every transaction of the run is grouped here, so the layout becomes one undo
                // entry when Assimilate is called at the end. A group that is disposed without
                // Assimilate is rolled back by Revit.
                using (TransactionGroup transactionGroup = new TransactionGroup(document, "创建消火栓建筑"))
                {
                    transactionGroup.Start();
                    //载入族
                    JtFamily.Load(document, "单栓带灭火器箱组合式消防柜", BPath.ProgramPath + "\\FamilyLib\\2018\\AutoPlaceFireHydrantFamily\\单栓带灭火器箱组合式消防柜.rfa", out cathMessage);
                    JtFamily.Load(document, "单栓室内消火栓箱", BPath.ProgramPath + "\\FamilyLib\\2018\\AutoPlaceFireHydrantFamily\\单栓室内消火栓箱.rfa", out cathMessage);
                    JtFamily.Load(document, "消火栓兼做试验消火栓", BPath.ProgramPath + "\\FamilyLib\\2018\\AutoPlaceFireHydrantFamily\\消火栓兼做试验消火栓.rfa", out cathMessage);
                    JtFamily.Load(document, "试验消火栓", BPath.ProgramPath + "\\FamilyLib\\2018\\AutoPlaceFireHydrantFamily\\试验消火栓.rfa", out cathMessage);
                    JtFamily.Load(document, "蝶阀", BPath.ProgramPath + "\\FamilyLib\\2018\\AutoPlaceFireHydrantFamily\\蝶阀2018.rfa", out cathMessage);

                    // Types are found by category plus a name fragment; the cabinet type must
                    // match both "700" and "消防柜". A null result here makes the IsActive check
                    // below throw, and the run then ends through the outer catch.
                    FamilySymbol fireHydrantBoxSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "消火栓箱");
                    FamilySymbol fireCabinetSymbol = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "700", "消防柜");
                    FamilySymbol combinedTestSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "兼做");
                    FamilySymbol testFireHydrantSymbol = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "试验消火栓");
                    FamilySymbol butterflyValveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "蝶阀");
                    // Revit does not place instances of an inactive family type, so all five types
                    // are activated before any placement. Activation needs an open transaction,
                    // and the IsActive checks leave types that are already active untouched.
                    using (Transaction t = new Transaction(YjBaseCommand.Doc, "激活族"))
                    {
                        t.Start();
                        JtTransaction.HandleError(t);
                        if (!fireCabinetSymbol.IsActive)
                            fireCabinetSymbol.Activate();
                        if (!fireHydrantBoxSymbol.IsActive)
                            fireHydrantBoxSymbol.Activate();
                        if (!combinedTestSymbol.IsActive)
                            combinedTestSymbol.Activate();
                        if (!testFireHydrantSymbol.IsActive)
                            testFireHydrantSymbol.Activate();
                        if (!butterflyValveSymbol.IsActive)
                            butterflyValveSymbol.Activate();
                        t.Commit();
                    }

                    #endregion
                    //取得所有楼层
                    keyValuePairs = JtLevel.GetEntityLevels(document);
                    // keyValuePairs maps a key to a list of levels. Only groups with two or more
                    // levels are kept, and they are ordered by size. For groups of 5, 3 and 1
                    // levels the dictionary becomes the 5-level and 3-level groups in that order,
                    // and the standard level is the first level of the 5-level group.
                    Dictionary<string, List<Level>> dictionary = new Dictionary<string, List<Level>>();
                    foreach (var item in keyValuePairs)
                    {
                        if (item.Value.Count > 1)
                        {
                            dictionary.Add(item.Key, item.Value);
                        }
                    }
                    var sortedDict = from entry in dictionary orderby entry.Value.Count descending select entry;
                    //找到复制数量最多的一个楼层作为标准层
                    dictionary = sortedDict.ToDictionary(o => o.Key, p => p.Value);
                    // First throws when no group has more than one level, which aborts the run
                    // through the outer catch. The standard level's elevation is kept in Z, the
                    // common height to which curves of all levels are later flattened so they can
                    // be compared in plan.
                    Level standardLevel = dictionary.First().Value.First();
                    //标准层的高度，方便创建管道
                    Z = standardLevel.Elevation;
                    //取得标准层建筑建模平面图
                    ViewPlan dViewPlan = JtElement.GetViewPlan(standardLevel, document, null, "建筑建模平面", null);

                    List<RevitProjectInfo.AutoPlaceFireHydrantEntity> lstRuleInfo = new List<RevitProjectInfo.AutoPlaceFireHydrantEntity>();

                    UndergroundBusinessRoom businessRoom = FireHydrantUtil.BusinessRoom(YjBaseCommand.Doc, false);
                    //所有楼层上要创建的实例的信息
                    List<FireHydrantClass> addMoreFloors = new List<FireHydrantClass>();
                    #region 筛选出屋顶相关的楼层
                    // All levels of the model are collected again, independent of the grouping,
                    // because the roof-related levels and the 54 m split below must cover every
                    // level.
                    ICollection<Element> levels = JtLevel.GetLevels(document);
                    List<Level> reservedLevel = new List<Level>();

                    foreach (Element e in levels)
                    {
                        reservedLevel.Add(e as Level);
                    }
                    List<Level> roofLevels = new List<Level>();
                    foreach (Level l in reservedLevel)
                    {
                        // A level counts as roof-related when its name contains any of these five
                        // keywords. Sorting by elevation makes First the lowest of them, and its
                        // elevation in feet serves as the building height. With no roof-related
                        // level, First throws and the run ends in the outer catch.
                        if (l.Name.Contains("屋顶") || l.Name.Contains("屋面") || l.Name.Contains("机房") ||
                            l.Name.Contains("跃层") || l.Name.Contains("女儿墙"))
                            roofLevels.Add(l);
                    }
                    roofLevels = roofLevels.OrderBy(x => x.Elevation).ToList();//从低到高排序

                    Level roofLevel = roofLevels.First();
                    //建筑高度
                    double buildingHeight = roofLevel.Elevation;
                    //以54米为界，区分低区与高区楼层
                    List<ElementId> lowerLevelIds = new List<ElementId>();
                    List<ElementId> higherLevelIds = new List<ElementId>();
                    // 54 m converted to feet (about 177.17 ft) splits all levels into two lists.
                    // The test is strict, so a level at exactly 54 m goes to the lower list. The
                    // lower list later decides how marker circles are named and which level gets
                    // the test-type swap.
                    double standardHeight = JtUnitConversion.MToFoot(54);
                    foreach (Level l in reservedLevel)
                    {
                        if (l.Elevation > standardHeight)
                            higherLevelIds.Add(l.Id);
                        else
                            lowerLevelIds.Add(l.Id);
                    }

                    #endregion

                    FilteredElementCollector collector = new FilteredElementCollector(document, dViewPlan.Id);
                    List<Room> rooms = collector.OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();

                    // Public rooms are those whose string parameter "户型信息" is null or empty. Rooms
                    // that lack the parameter, or have it with another storage type, are left out
                    // entirely. These rooms and their ids feed the lift-adjacency check and
                    // PlaceTwoFire.
                    List<Room> unitInfoIsNull = new List<Room>();
                    foreach (Room room in rooms)
                    {
                        Parameter p = room.LookupParameter("户型信息");
                        if (p != null && p.StorageType == StorageType.String)
                        {
                            string name = p.AsString();
                            if (name == null || name == "")
                            {
                                unitInfoIsNull.Add(room);
                            }
                        }
                    }
                    List<ElementId> publicRoomIds = new List<ElementId>();
                    unitInfoIsNull.ForEach(x => publicRoomIds.Add(x.Id));
                    // FireHydrantUtil.GetUnitRooms groups the public rooms into a dictionary keyed
                    // by a unit string. These keys are compared with reservedKeys below, so a unit
                    // is processed only when a staircase door reaches it.
                    Dictionary<string, List<Room>> unitRooms = FireHydrantUtil.GetUnitRooms(unitInfoIsNull);
                    List<string> reservedKeys = new List<string>();
                    FilteredElementCollector collector2 = new FilteredElementCollector(YjBaseCommand.Doc, dViewPlan.Id);
                    List<FamilyInstance> doorFamilys = collector2.OfCategory(BuiltInCategory.OST_Doors).Cast<FamilyInstance>().ToList();
                    //根据门判断上层房间与下层房间是否是同一户型
                    List<Room> reservedRoom = rooms.Where(x => (JtRoom.IsStaircase(x))).ToList();
                    foreach (Room room in reservedRoom)
                    {
                        List<FamilyInstance> doors = JtRoom.GetDoors(room, doorFamilys);
                        foreach (FamilyInstance door in doors)
                        {
                            // Both sides count, so the unit on the far side of a staircase door is
                            // recorded as well as the staircase's own unit.
                            Room fromRoom = door.GetHouseDoorRoom(InOutType.FromRoom);
                            Room toRoom = door.GetHouseDoorRoom(InOutType.ToRoom);
                            string fromRoomUnit = fromRoom.LookupParameter("单元信息").AsString();
                            string toRoomUnit = toRoom.LookupParameter("单元信息").AsString();

                            bool fromRoomIsEquals = FireHydrantUtil.IsEquals(fromRoomUnit, reservedKeys);
                            if (fromRoomIsEquals == false) reservedKeys.Add(fromRoomUnit);
                            bool toRoomIsEquals = FireHydrantUtil.IsEquals(toRoomUnit, reservedKeys);
                            if (toRoomIsEquals == false) reservedKeys.Add(toRoomUnit);
                        }
                    }
                    Dictionary<string, List<Room>> filteredUnitRooms = new Dictionary<string, List<Room>>();
                    // Only units whose key appears in reservedKeys are kept, so public rooms of a
                    // unit that no staircase door touches get no hydrants.
                    foreach (KeyValuePair<string, List<Room>> pair in unitRooms)
                    {
                        if (FireHydrantUtil.IsEquals(pair.Key, reservedKeys))
                        {
                            filteredUnitRooms.Add(pair.Key, pair.Value);
                        }
                    }
                    FilteredElementCollector collector3 = new FilteredElementCollector(document, dViewPlan.Id).OfClass(typeof(FamilyInstance));
                    // Lift families are recognised by four keywords in the family name. Their
                    // rooms mark rooms that contain a lift, and their host walls mark walls a lift
                    // sits in. Instances without a host are skipped, so Host.Id is never read on
                    // null.
                    List<FamilyInstance> liftFamilys = collector3.Cast<FamilyInstance>().
                        Where(x => x.Symbol.FamilyName.Contains("客梯") || x.Symbol.FamilyName.Contains("货梯")
                        || x.Symbol.FamilyName.Contains("医梯") || x.Symbol.FamilyName.Contains("住宅梯")).ToList();
                    List<ElementId> liftRoomIds = new List<ElementId>();
                    liftFamilys.ForEach(x => liftRoomIds.Add(x.Room.Id));

                    List<ElementId> wallIdsIncludeLift = new List<ElementId>();
                    foreach (var item in liftFamilys)
                    {
                        if (item.Host == null) continue;
                        wallIdsIncludeLift.Add(item.Host.Id);
                    }
                    List<ElementId> liftInRooms = new List<ElementId>(); //筛选出与电梯关联的房间
                    // A public room that does not itself contain a lift, but is bounded by at
                    // least one lift host wall, is treated as lying next to a lift. One shared
                    // wall is enough: a lift wall that also bounds a corridor puts that corridor
                    // in liftInRooms.
                    foreach (Room room in unitInfoIsNull)
                    {
                        if (liftRoomIds.IsContains(room.Id)) continue;
                        List<ElementId> room1Wallids = new List<ElementId>();
                        room.GetBoundsIsWall(YjBaseCommand.Doc).MergeCollection().ForEach(x => room1Wallids.Add(x.Id));
                        List<ElementId> duplicates = wallIdsIncludeLift.GetIntersectionIds(room1Wallids);
                        if (duplicates.Count > 0)
                        {
                            liftInRooms.Add(room.Id);//此楼层中户型信息为空，而且紧挨着电梯的房间
                        }
                    }

                    // Walls come from the structureWall filter in the standard plan.
                    // FUNCTION_PARAM holds the WallFunction value, where 1 is Exterior, so only
                    // exterior walls on the standard level remain as the outline passed to
                    // PlaceTwoFire.
                    List<Wall> wallList2 = document.GetFilter(structureWall, dViewPlan.Id).Cast<Wall>().ToList();

                    List<Wall> roomBoundsWall = new List<Wall>();//此楼层属于楼体外墙的墙
                    foreach (Wall tempWall in wallList2)
                    {
                        if (tempWall.get_Parameter(BuiltInParameter.FUNCTION_PARAM).AsInteger() == 1)
                        {
                            roomBoundsWall.Add(tempWall);
                        }
                    }
                    roomBoundsWall = roomBoundsWall.Where(x => x.LevelId == standardLevel.Id).ToList();
                    // The category array is kept in a field because the roof stage later collects
                    // windows and doors of other plans with the same filter.
                    winAndDoorsBuiltIns = new BuiltInCategory[]
                            {
                             BuiltInCategory.OST_Windows,
                             BuiltInCategory.OST_Doors
                            };
                    List<FamilyInstance> winAndDoorFamilyInstances = document.GetFilter(winAndDoorsBuiltIns, dViewPlan.Id).Cast<FamilyInstance>().ToList();
                    //存储要创建的相关实例的信息
                    List<FireHydrantClass> addFireHydrantClasses = new List<FireHydrantClass>();
                    // Set to true only when the building height exceeds 54 m. It then selects the
                    // low-zone and high-zone marker circles during copying, and the switch of one
                    // low-zone hydrant to the type found by "消火栓兼做试验消火栓".
                    bool add = false;
                    foreach (KeyValuePair<string, List<Room>> pair in filteredUnitRooms)
                    {
                        // Each unit starts with fresh lists. PlaceTwoFire fills fireHydrantClasses
                        // by ref, and the records are merged into addFireHydrantClasses only at
                        // the end of the iteration, so a unit declined in the dialog contributes
                        // nothing.
                        List<FireHydrantClass> fireHydrantClasses = new List<FireHydrantClass>();
                        List<Room> doubleFireRooms_1 = new List<Room>();//放双消火栓的房间1
                        List<Room> doubleFireRooms_2 = new List<Room>();//放一个消火栓,一个自动排气阀的房间1
                        List<Room> singFireRoom = new List<Room>();//放一个消火栓的房间
                        List<Room> singDeviceRoom = new List<Room>();//放一个自动排气阀的房间

                        foreach (Room room in pair.Value)
                        {
                            // A room lands in the first kind whose test matches, in this order:
                            // next to a lift, staircase, corridor or lobby, then front room or
                            // elevator hall. Rooms matching none of these are ignored.
                            // Lift-adjacent rooms are split by three name keywords into the two
                            // double-hydrant lists, front rooms and halls by two.
                            string roomName = JtRoom.GetName(room);
                            //将房间分为四类
                            if (liftInRooms.IsContains(room.Id))
                            {
                                if (roomName.Contains("合用前室") || roomName.Contains("消防电梯前室") || roomName.Contains("共用前室"))
                                {
                                    doubleFireRooms_1.Add(room);
                                }
                                else
                                {
                                    doubleFireRooms_2.Add(room);
                                }
                            }
                            else if (JtRoom.IsStaircase(roomName))
                            {
                                singFireRoom.Add(room);
                            }
                            else if (JtRoom.IsCorridor(roomName) || JtRoom.IsLobby(roomName))
                            {
                                singDeviceRoom.Add(room);
                            }
                            else if (JtRoom.IsFrontRoom(roomName) || JtRoom.IsElevatorHall(roomName))
                            {
                                if (roomName.Contains("合用前室") || roomName.Contains("消防电梯前室"))
                                {
                                    doubleFireRooms_1.Add(room);
                                }
                                else
                                {
                                    doubleFireRooms_2.Add(room);
                                }
                            }
                        }
                        // The number passed to PlaceTwoFire follows from height and staircases. A
                        // 60 m building gives 3; a 40 m building with two staircases gives 2; a 40
                        // m building with one staircase falls to the next branch with 1; a 15 m
                        // building asks the user first. Only fewer than two results are reported
                        // here, with separate messages for none and for one.
                        if (singFireRoom.Count > 1 || JtUnitConversion.FootToM(buildingHeight) > 54)
                        {
                            int singleFireNumber = 0;
                            if (JtUnitConversion.FootToM(buildingHeight) > 54)
                            {
                                add = true;
                                singleFireNumber = 3;
                            }
                            else
                            {
                                singleFireNumber = 2;
                            }
                            PlaceTwoFire(doubleFireRooms_1, singFireRoom, doubleFireRooms_2, singDeviceRoom, standardLevel, unitInfoIsNull, publicRoomIds
                                , wallIdsIncludeLift, roomBoundsWall, winAndDoorFamilyInstances, fireHydrantBoxSymbol, fireCabinetSymbol
                                , ref fireHydrantClasses, singleFireNumber);
                            if (fireHydrantClasses.Count < 2)
                            {
                                if (fireHydrantClasses.Count == 0)
                                {
                                    userMessage.AddLine($"{pair.Key}:没有合适放置消火栓的位置");
                                }
                                else
                                {
                                    userMessage.AddLine($"{pair.Key}:只有一个合适放置消火栓的位置,还缺一个");
                                }
                            }
                        }
                        else if (JtUnitConversion.FootToM(buildingHeight) < 54 && JtUnitConversion.FootToM(buildingHeight) > 21)//建筑高度小于54米，大于21米
                        {
                            // Between 21 m and 54 m, both bounds exclusive, one hydrant per unit
                            // is requested. An empty result puts the unit key into userMessage,
                            // which stops all later stages.
                            PlaceTwoFire(doubleFireRooms_1, singFireRoom, doubleFireRooms_2, singDeviceRoom, standardLevel, unitInfoIsNull, publicRoomIds
                                , wallIdsIncludeLift, roomBoundsWall, winAndDoorFamilyInstances,
                                fireHydrantBoxSymbol, fireCabinetSymbol, ref fireHydrantClasses, 1);
                            if (fireHydrantClasses.Count < 1)
                            {
                                if (fireHydrantClasses.Count == 0)
                                {
                                    userMessage.AddLine($"{pair.Key}:没有合适放置消火栓的位置");
                                }
                            }
                        }
                        else
                        {
                            // The dialog is shown once for every unit that reaches this branch,
                            // not once per run. Choosing the second link skips to the next unit
                            // with continue, so that unit's records are never added. Choosing the
                            // first places one hydrant, as in the branch above.
                            TaskDialog taskDialog = new TaskDialog("云帆提示");
                            taskDialog.MainContent = "本项目建筑高度≤21m，可不设置室内消火栓，是否继续布置消火栓？";
                            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "是");
                            taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "否");
                            TaskDialogResult result = taskDialog.Show();
                            if (result == TaskDialogResult.CommandLink1)
                            {
                                PlaceTwoFire(doubleFireRooms_1, singFireRoom, doubleFireRooms_2, singDeviceRoom, standardLevel, unitInfoIsNull, publicRoomIds
                                    , wallIdsIncludeLift, roomBoundsWall, winAndDoorFamilyInstances, fireHydrantBoxSymbol, fireCabinetSymbol
                                    , ref fireHydrantClasses, 1);
                                if (fireHydrantClasses.Count < 1)
                                {
                                    if (fireHydrantClasses.Count == 0)
                                    {
                                        userMessage.AddLine($"{pair.Key}:没有合适放置消火栓的位置");
                                    }
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        addFireHydrantClasses.AddRange(fireHydrantClasses);
                    }

                    // Any unit message blocks copying, so a partial standard layout is never
                    // spread to other levels.
                    if (userMessage.Length == 0)
                    {
                        try
                        {

                            // Each record's Id is the integer id of its instance on the standard
                            // level. Copies made below keep this Id, so every hydrant stacked
                            // above one standard position shares one number. That number is later
                            // written into the "id" parameter and appended to the names given to
                            // SetLineColor, such as "立管-".
                            foreach (FireHydrantClass fireHydrantClass in addFireHydrantClasses)
                            {
                                //这里的实例列表
                                fireHydrantClass.Id = fireHydrantClass.familyInstance.Id.IntegerValue;
                            }
                            //将标准层的放置到其余楼层

                            foreach (var pair in keyValuePairs)
                            {
                                // A single-level group is skipped when WaterLevel.IsExit reports
                                // it against the roof-related levels. Otherwise it goes to
                                // CheckInstance if its elevation is zero or above, and
                                // CheckInstance fills its own list from the standard records for
                                // that level. Levels below zero get nothing.
                                if (pair.Value.Count == 1)
                                {
                                    Level level = pair.Value.First();
                                    bool c = WaterLevel.IsExit(level, roofLevels);
                                    if (c)
                                    {
                                        continue;
                                    }
                                    if (level.Elevation >= 0)//负楼层面积不变
                                    {
                                        List<FireHydrantClass> addMoreFloorstemp = new List<FireHydrantClass>();
                                        CheckInstance(addFireHydrantClasses, dViewPlan, level, ref addMoreFloorstemp);
                                        addMoreFloors.AddRange(addMoreFloorstemp);

                                    }

                                }
                                else
                                {
                                    // A multi-level group that contains the standard level
                                    // receives direct copies. Each standard instance is copied
                                    // into the group's other levels, one transaction per copy, and
                                    // wrapped into a new record that keeps room, pipe points and
                                    // flags but carries the target level.
                                    bool tempValue = false;
                                    foreach (Level tt in pair.Value)
                                    {
                                        if (tt.Id == standardLevel.Id) tempValue = true;
                                    }
                                    //是否包含标准层
                                    if (tempValue)
                                    {
                                        foreach (Level level in pair.Value)
                                        {
                                            if (level.Id == standardLevel.Id) continue;

                                            // The plan of each target level is fetched once per
                                            // level and reused for every copy into it.
                                            ViewPlan currentViewiPlan = JtElement.GetViewPlan(level, document, null, "建筑建模平面", null);
                                            //将消火栓复制到相应的楼层
                                            foreach (var temp in addFireHydrantClasses)
                                            {
                                                List<ElementId> alertDeviceId1 = new List<ElementId>();
                                                alertDeviceId1.Add(temp.familyInstance.Id);
                                                FamilyInstance newFireHydrantClassInstance = null;
                                                using (Transaction transaction = new Transaction(document, "Transaction"))
                                                {
                                                    transaction.Start();
                                                    JtTransaction.HandleError(transaction);
                                                    // CopyElements between two views with a null
                                                    // transform keeps the plan position, so the copy
                                                    // stands at the same X and Y on the target level.
                                                    // First takes the single new id, since one element
                                                    // is copied.
                                                    List<ElementId> alertDeviceId2 = ElementTransformUtils.CopyElements(dViewPlan, alertDeviceId1, currentViewiPlan, null, null).ToList();
                                                    newFireHydrantClassInstance = document.GetElement(alertDeviceId2.First()) as FamilyInstance;
                                                    transaction.Commit();
                                                }
                                                List<Line> lines = new List<Line>(); //消火栓旋转后的范围


                                                // The copy's extent lines drive the later collision
                                                // tests. Types marked symbolType use the lines drawn
                                                // in the "大风_单双栓专用线" style, read through
                                                // FireHydrantUtil; other types use the instance's
                                                // box lines.
                                                if (temp.symbolType)
                                                {
                                                    List<string> lineStyleNames = new List<string>();
                                                    lineStyleNames.Add("大风_单双栓专用线");
                                                    lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document, newFireHydrantClassInstance, lineStyleNames, "辅助线");
                                                }
                                                else
                                                {
                                                    lines = newFireHydrantClassInstance.GetBoxLines(document);
                                                }
                                                FireHydrantClass addFireHydrantClassTemp = new FireHydrantClass(newFireHydrantClassInstance, lines, temp.symbolType, temp.InstanceRoom, temp.VerticalRooms, temp.PipeXyz, temp.LoopingPipeXyz, temp.IsFireFront, temp.FamilySymbol, temp.SingleOrDoube, temp.IsWellPlacePipe, level, temp.IsTransfer);
                                                addFireHydrantClassTemp.Id = temp.Id;
                                                addMoreFloors.Add(addFireHydrantClassTemp);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //重新调整各个楼层的标高，默认消火栓复制在最低的楼层上
                                        List<Level> currentLevels = pair.Value;
                                        // Other groups have the standard layout checked on their
                                        // lowest level only, through CheckInstance, and the
                                        // accepted records are then copied up to every higher
                                        // level of the group. For levels at 30, 33 and 36 m, the
                                        // check runs on 30 and its results are copied to 33 and
                                        // 36. The copy source is each record's own level view, so
                                        // CheckInstance's instances are what gets copied.
                                        currentLevels = currentLevels.OrderBy(x => x.Elevation).ToList();
                                        List<FireHydrantClass> others = new List<FireHydrantClass>();
                                        CheckInstance(addFireHydrantClasses, dViewPlan, currentLevels.First(), ref others);
                                        for (int i = 1; i < currentLevels.Count; i++)
                                        {
                                            ViewPlan endViewPlan = JtElement.GetViewPlan(currentLevels[i], document, null, "建筑建模平面", null);
                                            foreach (FireHydrantClass fireHydrantClass in others)
                                            {
                                                ViewPlan startViewPlan = JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null);
                                                List<ElementId> copyIds = new List<ElementId>();
                                                copyIds.Add(fireHydrantClass.familyInstance.Id);

                                                FamilyInstance newFamilyInstance = null;
                                                using (Transaction transaction = new Transaction(document, "Transaction"))
                                                {
                                                    transaction.Start();
                                                    JtTransaction.HandleError(transaction);
                                                    List<ElementId> ids = ElementTransformUtils.CopyElements(startViewPlan, copyIds, endViewPlan, null, null).ToList();
                                                    newFamilyInstance = document.GetElement(ids.First()) as FamilyInstance;
                                                    transaction.Commit();
                                                }
                                                List<Line> lines = new List<Line>(); //消火栓旋转后的范围
                                                if (fireHydrantClass.symbolType)
                                                {
                                                    List<string> lineStyleNames = new List<string>();
                                                    lineStyleNames.Add("大风_单双栓专用线");
                                                    lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(document, newFamilyInstance, lineStyleNames, "辅助线");
                                                }
                                                else
                                                {
                                                    lines = newFamilyInstance.GetBoxLines(document);
                                                }
                                                FireHydrantClass newFireHydrantClass = new FireHydrantClass(newFamilyInstance, lines, fireHydrantClass.symbolType, fireHydrantClass.InstanceRoom, fireHydrantClass.VerticalRooms, fireHydrantClass.PipeXyz, fireHydrantClass.LoopingPipeXyz, fireHydrantClass.IsFireFront, fireHydrantClass.FamilySymbol, fireHydrantClass.SingleOrDoube, fireHydrantClass.IsWellPlacePipe, currentLevels[i], fireHydrantClass.IsTransfer);
                                                newFireHydrantClass.Id = fireHydrantClass.Id;
                                                addMoreFloors.Add(newFireHydrantClass);
                                            }
                                        }
                                        // The checked records of the lowest level are added after
                                        // their copies. Together with the standard records
                                        // appended next, addMoreFloors holds one record per
                                        // hydrant on every processed level.
                                        addMoreFloors.AddRange(others);
                                    }
                                }
                            }
                            addMoreFloors.AddRange(addFireHydrantClasses);

                            //添加共享参数
                            BuiltInCategory[] builtIns = new BuiltInCategory[]
                            { BuiltInCategory.OST_FireAlarmDevices,
                            };
                            // The integer shared parameter "id" is created for the fire alarm
                            // devices category, so that it exists before the loops below write
                            // each record's Id into it.
                            app = commandData.Application.Application;
                            JtParameter.CreateSharInfo(app, Doc, "id", builtIns, ParameterType.Integer, BuiltInParameterGroup.INVALID, SoftWareType.General, out StringBuilder shareMessage, true);
                            if (add)
                            {
                                foreach (FireHydrantClass fireHydrantClass in addMoreFloors)
                                {
                                    // Each record is handled in its own try, so a failure only
                                    // adds a room message. That message still stops the roof stage
                                    // and the window, because userMessage is no longer empty.
                                    try
                                    {
                                        //将管道的端点对准消火栓
                                        int i = fireHydrantClass.Id;
                                        using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                        {
                                            transaction.Start();
                                            JtTransaction.HandleError(transaction);
                                            fireHydrantClass.familyInstance.GetParameter("id").Set(i);
                                            transaction.Commit();
                                        }



                                        // Marker circles have a 55 mm radius and sit at the
                                        // record's pipe point, moved to its level's elevation. A
                                        // second circle is built for the loop pipe point when one
                                        // exists. The circles are created before the transaction
                                        // opens and are drawn on the sketch plane of that level's
                                        // plan.
                                        XYZ tempPoint1 = fireHydrantClass.PipeXyz.UniteZ(fireHydrantClass.Level.Elevation);
                                        Autodesk.Revit.DB.Arc arc = WaterLine.CreateArc(document, tempPoint1, 55.MmToFoot());
                                        XYZ tempPoint2 = null;
                                        Autodesk.Revit.DB.Arc arc1 = null;
                                        if (fireHydrantClass.LoopingPipeXyz != null)
                                        {
                                            tempPoint2 = fireHydrantClass.LoopingPipeXyz.UniteZ(fireHydrantClass.Level.Elevation);
                                            arc1 = WaterLine.CreateArc(document, tempPoint2, 55.MmToFoot());
                                        }


                                        using (Transaction transaction = new Transaction(document, "crate arc"))
                                        {
                                            transaction.Start();
                                            // Low-zone levels get the riser circle under "低区管-"
                                            // and the loop circle under "高区管-". On high-zone
                                            // levels, a record with IsTransfer gets only its
                                            // pipe-point circle under "高区管-", and any other record
                                            // gets only its loop-point circle.
                                            if (lowerLevelIds.Contains(fireHydrantClass.Level.Id))
                                            {
                                                ModelCurve modelCurve = null;
                                                using (SubTransaction subTransaction = new SubTransaction(YjBaseCommand.Doc))
                                                {
                                                    subTransaction.Start();
                                                    modelCurve = document.Create.NewModelCurve(arc, JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "低区管-" + i, new Color(255, 0, 0)) as ModelCurve;
                                                    subTransaction.Commit();
                                                }
                                                if (fireHydrantClass.LoopingPipeXyz != null)
                                                {
                                                    document.Create.NewModelCurve(arc1, JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "高区管-" + i, new Color(255, 0, 0));
                                                }
                                            }
                                            else
                                            {
                                                if (fireHydrantClass.IsTransfer)
                                                {
                                                    //加转接头不用考虑环管

                                                    document.Create.NewModelCurve(arc, JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "高区管-" + i, new Color(255, 0, 0));

                                                }
                                                else
                                                {
                                                    document.Create.NewModelCurve(arc1, JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "高区管-" + i, new Color(255, 0, 0));

                                                }
                                            }
                                            transaction.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        cathMessage.AddLine(ex.ExceptionMessage());
                                        userMessage.AddLine(fireHydrantClass.InstanceRoom.GetName() + "管道生成失败,房间id为:" + fireHydrantClass.InstanceRoom.Id);
                                    }
                                }
                            }
                            else
                            {
                                // Buildings at or below 54 m have no zone split: the pipe-point
                                // circle is named "立管-" and the loop-point circle "环管-", each
                                // followed by the record's Id. There is no per-record try here, so
                                // the first failure jumps to the catch below and ends the loop.
                                foreach (FireHydrantClass fireHydrantClass in addMoreFloors)
                                {
                                    int i = fireHydrantClass.Id;
                                    //将管道的端点对准消火栓
                                    using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                    {
                                        transaction.Start();
                                        JtTransaction.HandleError(transaction);
                                        fireHydrantClass.familyInstance.GetParameter("id").Set(i);
                                        transaction.Commit();
                                    }
                                    Autodesk.Revit.DB.Arc arc1 = WaterLine.CreateArc(document, fireHydrantClass.PipeXyz.UniteZ(fireHydrantClass.Level.Elevation), 55.MmToFoot());
                                    Autodesk.Revit.DB.Arc arc2 = null;
                                    if (fireHydrantClass.LoopingPipeXyz != null)
                                    {
                                        XYZ tempPoint2 = fireHydrantClass.LoopingPipeXyz.UniteZ(fireHydrantClass.Level.Elevation);
                                        arc2 = WaterLine.CreateArc(document, tempPoint2, 55.MmToFoot());
                                    }

                                    using (Transaction transaction = new Transaction(document, "crate arc"))
                                    {
                                        transaction.Start();
                                        ModelCurve modelCurve1 = document.Create.NewModelCurve(arc1, JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "立管-" + i, new Color(255, 0, 0)) as ModelCurve;

                                        if (fireHydrantClass.LoopingPipeXyz != null)
                                        {
                                            //布置环管
                                            ModelCurve modelCurve2 = document.Create.NewModelCurve(arc2, JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "环管-" + i, new Color(255, 0, 0)) as ModelCurve;
                                        }

                                        transaction.Commit();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This generic message marks the whole copy stage as failed, so the
                            // roof stage and the window are skipped. The exception text itself
                            // only goes to cathMessage.
                            userMessage.AddLine("将标准层消火栓复制到其余楼层失败");
                            cathMessage.AddLine(ex.ExceptionMessage());
                        }
                    }
                    //不复杂的情况下创建
                    if (userMessage.Length == 0)
                    {
                        // Records on the level GetBottomLevel returns for the lowest roof-related
                        // level are the hydrants the roof test hydrant is aligned with. Every
                        // placement strategy below starts from them.
                        Level bottomLevel1 = roofLevel.GetBottomLevel(document);
                        List<FireHydrantClass> currentFireHydrantClasses = new List<FireHydrantClass>();
                        foreach (FireHydrantClass fireHydrantClass in addMoreFloors)
                        {
                            if (fireHydrantClass.Level.Id == bottomLevel1.Id)
                            {
                                currentFireHydrantClasses.Add(fireHydrantClass);
                            }
                        }
                        // This type is looked up and activated separately from the five above. It
                        // is assigned to existing instances below, both in the low-zone switch and
                        // in the fallbacks used when no roof position is found.
                        FamilySymbol testSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "消火栓兼做试验消火栓");

                        using (Transaction transaction = new Transaction(document, "Activate"))
                        {
                            transaction.Start();
                            if (testSymbol.IsActive == false)
                            {
                                testSymbol.Activate();
                            }
                            transaction.Commit();
                        }
                        try
                        {
                            if (add)
                            {
                                // Low-zone level ids are ordered by elevation, so Last is the
                                // highest level at or below 54 m. For levels at 0, 3, … 54 m, the
                                // one at 54 m is chosen. Only the first record on that level whose
                                // symbolType is true is switched, so at most one hydrant there
                                // changes type.
                                lowerLevelIds = lowerLevelIds.OrderBy(x => (Doc.GetElement(x) as Level).Elevation).ToList();
                                ElementId topLevelId = lowerLevelIds.Last();
                                foreach (var item in addMoreFloors)
                                {
                                    if (item.Level.Id == topLevelId && item.symbolType == true)
                                    {
                                        using (Transaction transaction = new Transaction(document, "Update FamilySymbol"))
                                        {
                                            transaction.Start();
                                            item.familyInstance.Symbol = testSymbol;
                                            transaction.Commit();
                                        }
                                        break;
                                    }
                                }
                            }

                            #region 在屋顶层布置试验消火栓
                            // This empty record doubles as a found flag. Its familyInstance stays
                            // null until one of the three strategies below places a test hydrant,
                            // and every loop checks it to stop early.
                            FireHydrantClass newFireHydrantClass = new FireHydrantClass();


                            // Roof-related levels are first checked for rooms in their plans. When
                            // none has any, the whole search is skipped and the fallback below
                            // switches one bottom-level hydrant instead.
                            bool tempValue = false;
                            foreach (Level l in roofLevels)
                            {
                                ViewPlan vp = JtElement.GetViewPlan(l, document, null, "建筑建模平面", null);
                                List<Room> roomsTemp = new FilteredElementCollector(document, vp.Id).OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();
                                if (roomsTemp.Count != 0)
                                {
                                    tempValue = true;
                                }
                            }
                            if (tempValue)
                            {
                                // Levels are tried from lowest to highest, and the loop ends at
                                // the first level where a test hydrant is placed. On each level
                                // three strategies run in turn: reuse the exact position above a
                                // hydrant, find a free wall stretch in rooms whose name contains
                                // "楼", then use the wall nearest a pipe point in HVAC or staircase
                                // rooms.
                                foreach (Level l in roofLevels)
                                {
                                    ViewPlan vp = JtElement.GetViewPlan(l, document, null, "建筑建模平面", null);
                                    List<Room> roomsTemp = new FilteredElementCollector(document, vp.Id).OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();
                                    //获得窗和门
                                    List<FamilyInstance> familys = document.GetFilter(winAndDoorsBuiltIns, vp.Id).Cast<FamilyInstance>().ToList();
                                    if (roomsTemp.Count == 0) continue;
                                    List<Room> roomsTemp2 = new List<Room>();
                                    // Only rooms whose name contains "楼" are candidates for the
                                    // first two strategies; all rooms of the level stay in
                                    // roomsTemp for the third.
                                    foreach (Room temp in roomsTemp)
                                    {
                                        if (temp.GetName().Contains("楼"))
                                        {
                                            roomsTemp2.Add(temp);
                                        }
                                    }

                                    // First strategy: for each hydrant below, a room on this level
                                    // that contains its plan point is tested with that hydrant's
                                    // own extent lines, so a copy would land exactly above it. All
                                    // curves are flattened to Z so that lines from different
                                    // levels meet in one plane.
                                    foreach (FireHydrantClass fireHydrantClass in currentFireHydrantClasses)
                                    {
                                        XYZ xYZ = fireHydrantClass.familyInstance.GetPoint();
                                        List<Line> lines_1 = fireHydrantClass.InstanceLines;
                                        //修改和标准层消火栓相同的坐标
                                        lines_1.SetCurvesZ(Z);
                                        foreach (Room room in roomsTemp2)
                                        {
                                            // The point is lifted to the room's own Z before the
                                            // containment test, because the hydrant point lies on
                                            // a lower level.
                                            if (room.IsPointInRoom(xYZ.UniteZ(room.GetPoint().Z)) == false)
                                                continue;
                                            List<Curve> curves = room.GetCurve().MergeCollection();
                                            curves.SetCurvesZ(Z);
                                            // The hydrant must fit against the room boundary. When
                                            // the plain boundary does not fit, the room's maximum
                                            // bounds from JtRoom.GetMaxBounds are tried as a
                                            // second outline.
                                            FireHydrantUtil.IsAccordWith(curves, lines_1, out bool fitsWall, out Line fitWallLine);
                                            if (fitsWall == false)
                                            {
                                                List<Room> roomsTemp3 = new List<Room>();
                                                roomsTemp3.Add(room);
                                                List<Curve> roomMaxBounds = JtRoom.GetMaxBounds(roomsTemp3, document, vp);
                                                roomMaxBounds.SetCurvesZ(Z);
                                                FireHydrantUtil.IsAccordWith(roomMaxBounds, lines_1, out fitsWall, out fitWallLine);
                                            }

                                            if (fitsWall)
                                            {
                                                List<FamilyInstance> doorAndWins = room.GetDoorWindows(familys);
                                                List<FamilyInstance> doors = room.GetDoors(doorAndWins);
                                                List<Line> doorLinesTemp = new List<Line>();
                                                foreach (FamilyInstance door in doors)
                                                {
                                                    doorLinesTemp.AddRange(door.GetBoxLines(document));
                                                }
                                                doorLinesTemp.SetCurvesZ(Z);
                                                // A position whose extent crosses any door box line
                                                // is dropped. A position that passes continues only
                                                // when IsAccordWith reports no accord between its
                                                // extent and the window box lines.
                                                bool isIntersetLines = lines_1.IsIntersetLines(doorLinesTemp);
                                                if (isIntersetLines == false)
                                                {
                                                    List<FamilyInstance> windows = room.GetWindows(doorAndWins);
                                                    List<Line> windowLines = new List<Line>();
                                                    foreach (FamilyInstance familyInstance in windows)
                                                    {
                                                        windowLines.AddRange(familyInstance.GetBoxLines(document));
                                                    }
                                                    windowLines.SetCurvesZ(Z);

                                                    FireHydrantUtil.IsAccordWith(windowLines.GetCurvesByLines(), lines_1, out bool isAccord, out Line maxLine);
                                                    if (isAccord == false)
                                                    {
                                                        //获得放置实例消火栓的参照墙
                                                        List<ElementId> ids = new List<ElementId>();
                                                        // The hydrant is copied view to view from its
                                                        // level's plan into the roof plan, which keeps X and
                                                        // Y; only then is its type changed to the test
                                                        // hydrant type, in a second transaction. The new
                                                        // record keeps the source record's PipeXyz, so the
                                                        // test pipe marker stands directly above that
                                                        // hydrant's pipe point.
                                                        ids.Add(fireHydrantClass.familyInstance.Id);
                                                        FamilyInstance familyInstance2 = null;
                                                        using (Transaction transaction = new Transaction(document, "Transaction"))
                                                        {
                                                            transaction.Start();
                                                            JtTransaction.HandleError(transaction);
                                                            ViewPlan vp1 = JtElement.GetViewPlan(fireHydrantClass.Level, document, null, "建筑建模平面", null);
                                                            List<ElementId> ids2 = ElementTransformUtils.CopyElements(vp1, ids, vp, null, null).ToList();
                                                            familyInstance2 = document.GetElement(ids2.First()) as FamilyInstance;
                                                            transaction.Commit();
                                                        }
                                                        //将实例消火栓改成试验消火栓
                                                        using (Transaction transaction = new Transaction(document, "Update FamilySymbol"))
                                                        {
                                                            transaction.Start();
                                                            familyInstance2.Symbol = testFireHydrantSymbol;
                                                            transaction.Commit();
                                                        }
                                                        List<Line> lines = familyInstance2.GetBoxLines(document);
                                                        newFireHydrantClass = new FireHydrantClass(familyInstance2, lines, false, room, null, fireHydrantClass.PipeXyz, null, false, testFireHydrantSymbol, 1, false, l, false);
                                                        newFireHydrantClass.Id = fireHydrantClass.Id;
                                                    }
                                                }
                                            }

                                            // Once a copy exists, both loops stop: the room loop
                                            // here and the hydrant loop below.
                                            if (newFireHydrantClass.familyInstance != null)
                                            {
                                                break;
                                            }
                                        }
                                        if (newFireHydrantClass.familyInstance != null)
                                        {
                                            break;
                                        }
                                    }
                                    //在整个楼层中没有找到的话
                                    if (newFireHydrantClass.familyInstance == null)
                                    {
                                        // Second strategy: GetPlaceEntity splits each candidate
                                        // room into wall entities, measured on the level
                                        // GetBottomLevel returns for this roof level. It also
                                        // returns the longest room curve and the room's doors and
                                        // windows. Rooms for which it returns null are skipped.
                                        foreach (Room room in roomsTemp2)
                                        {
                                            Level levelTemp = l.GetBottomLevel(document);
                                            List<RoomCurveAndWallEntity> roomCurvesTemp = GetPlaceEntity(room, levelTemp, familys, out Curve maxCurve, out List<FamilyInstance> winAndDoorFamilysTemp, out _);
                                            if (roomCurvesTemp == null) continue;
                                            List<FamilyInstance> doors = room.GetDoors(winAndDoorFamilysTemp);
                                            List<Line> doorLinesTemp = new List<Line>();
                                            foreach (FamilyInstance door in doors)
                                            {
                                                doorLinesTemp.AddRange(door.GetBoxLines(document));
                                            }
                                            doorLinesTemp.SetCurvesZ(Z);
                                            List<Curve> sortedWallCurves = new List<Curve>();
                                            roomCurvesTemp.ForEach(x => sortedWallCurves.AddRange(x.WallCurves));
                                            // Wall curves from all entities are tried longest
                                            // first. Each curve is mapped back to the entity
                                            // holding it, and entities with a lift on their wall,
                                            // or without a line, are passed over.
                                            sortedWallCurves = sortedWallCurves.OrderByDescending(x => x.Length).ToList();
                                            XYZ tempXYZ = null;

                                            foreach (Curve cu in sortedWallCurves)
                                            {
                                                RoomCurveAndWallEntity roomCurveAndWallEntityTemp = null;
                                                foreach (RoomCurveAndWallEntity temp in roomCurvesTemp)
                                                {
                                                    if (temp.WallCurves.IsContains(cu))
                                                    {
                                                        roomCurveAndWallEntityTemp = temp;
                                                        break;
                                                    }
                                                }
                                                if (roomCurveAndWallEntityTemp != null && roomCurveAndWallEntityTemp.Line != null)
                                                {
                                                    if (roomCurveAndWallEntityTemp.liftOnWall == true) continue;
                                                    if (roomCurveAndWallEntityTemp.RemainCurves != null && roomCurveAndWallEntityTemp.RemainCurves.Count > 0)
                                                    {
                                                        foreach (Curve curve in roomCurveAndWallEntityTemp.RemainCurves)
                                                        {
                                                            // Only stretches from the entity's RemainCurves that
                                                            // are longer than 900 mm are used. A wall of the
                                                            // entity must also overlap the stretch by more than
                                                            // 700 mm, measured by WaterLine.GetOverlappingLine2.
                                                            if (curve.Length > 900.MmToFoot())
                                                            {
                                                                XYZ startPoint = curve.GetEndPoint(0);
                                                                XYZ endPoint = curve.GetEndPoint(1);
                                                                foreach (ElementId elementId in roomCurveAndWallEntityTemp.Walls)
                                                                {
                                                                    Wall wall1 = document.GetElement(elementId) as Wall;
                                                                    Line lineTemp1 = wall1.GetCurve().GetLine();
                                                                    XYZ startPiont1 = startPoint.GetProject(lineTemp1);
                                                                    XYZ endPoint1 = endPoint.GetProject(lineTemp1);
                                                                    XYZ worldToProject = null;
                                                                    XYZ endPointNormal1 = null;
                                                                    XYZ endPointNormal = null;
                                                                    Line lineItem5 = WaterLine.GetOverlappingLine2(lineTemp1, curve.GetLine());
                                                                    //取墙的交集，判断交集长度是否大于700
                                                                    if (lineItem5 != null && lineItem5.Length > 700.MmToFoot())
                                                                    {
                                                                        // If the stretch's start projects onto the wall
                                                                        // line, the hydrant goes 630 mm from the start along
                                                                        // the stretch; otherwise the end is tried the same
                                                                        // way. For a stretch from (0, 0) to (2000, 0) mm,
                                                                        // the point is (630, 0) mm. endPointNormal1,
                                                                        // pointing from the stretch point to its projection
                                                                        // on the wall, is the facing passed to
                                                                        // CreateInstance.
                                                                        if (startPiont1.IsInLine(lineTemp1, false))
                                                                        {
                                                                            endPointNormal1 = Line.CreateBound(startPoint.UniteZ(startPiont1.Z), startPiont1).Direction.GetNormal();
                                                                            endPointNormal = Line.CreateBound(startPiont1, endPoint1).Direction.GetNormal();
                                                                            tempXYZ = startPoint.GetExtendPoint(endPointNormal, 630.MmToFoot());
                                                                            worldToProject = startPoint;
                                                                        }
                                                                        else if (endPoint1.IsInLine(lineTemp1, false))
                                                                        {
                                                                            endPointNormal1 = Line.CreateBound(endPoint.UniteZ(startPiont1.Z), endPoint1).Direction.GetNormal();
                                                                            endPointNormal = Line.CreateBound(endPoint1, startPiont1).Direction.GetNormal();
                                                                            tempXYZ = endPoint.GetExtendPoint(endPointNormal, 630.MmToFoot());
                                                                            worldToProject = endPoint;

                                                                        }
                                                                    }
                                                                    if (tempXYZ != null)
                                                                    {
                                                                        XYZ rejectedPoint = null;
                                                                        // Each try runs in its own transaction group, so a
                                                                        // rejected instance can be removed with RollBack
                                                                        // without touching earlier work, while an accepted
                                                                        // one is committed into the outer group.
                                                                        using (TransactionGroup placeGroup = new TransactionGroup(document, "Transaction"))
                                                                        {
                                                                            placeGroup.Start();
                                                                            double floorThickMin = 0;
                                                                            FamilyInstance familyInstance1 = null;
                                                                            using (Transaction transaction = new Transaction(document, "Transaction"))
                                                                            {
                                                                                transaction.Start();
                                                                                JtTransaction.HandleError(transaction);
                                                                                familyInstance1 = FireHydrantUtil.CreateInstance(document, tempXYZ, l, endPointNormal1, true, testFireHydrantSymbol, ref floorThickMin);
                                                                                transaction.Commit();
                                                                            }
                                                                            // The facing is read back from the placed instance
                                                                            // rather than taken from endPointNormal1, so the
                                                                            // connector filter below uses the orientation the
                                                                            // instance actually has.
                                                                            XYZ normal1 = familyInstance1.FacingOrientation.GetNormal();
                                                                            List<Line> lines = familyInstance1.GetBoxLines(document);
                                                                            lines.SetCurvesZ(Z);
                                                                            // A try fails when its box lines cross a door, or
                                                                            // when they cross a circle centred at maxCurve's
                                                                            // GetEvaluate point with half of maxCurve's length
                                                                            // as radius. For a 6 m longest curve, that radius is
                                                                            // 3 m.
                                                                            bool isIntersetLines = lines.IsIntersetLines(doorLinesTemp);
                                                                            bool intersectFlag = false;
                                                                            if (isIntersetLines == false)
                                                                            {
                                                                                double radius = maxCurve.Length / 2;


                                                                                XYZ center = maxCurve.GetEvaluate().UniteZ(Z);
                                                                                double startAngle = 0;
                                                                                double endAngle = Math.PI * Math.PI;
                                                                                XYZ xYX = new XYZ(1, 0, 0);
                                                                                XYZ yXY = new XYZ(0, 1, 0);
                                                                                //判断是否有实例和这个圆有交集
                                                                                Arc circle = Autodesk.Revit.DB.Arc.Create(center, radius, startAngle, endAngle, xYX, yXY);
                                                                                foreach (Line line in lines)
                                                                                {
                                                                                    if (circle.IsIntersect(line))
                                                                                    {
                                                                                        intersectFlag = true;
                                                                                        break;
                                                                                    }
                                                                                }
                                                                            }

                                                                            if (isIntersetLines || intersectFlag)
                                                                            {
                                                                                placeGroup.RollBack();
                                                                                rejectedPoint = tempXYZ;
                                                                                tempXYZ = null;
                                                                            }
                                                                            else
                                                                            {

                                                                                //计算消火栓和接头的共享区域
                                                                                List<XYZ> connectorOrigins = new List<XYZ>();
                                                                                // Connectors whose direction lies within 0.99 of
                                                                                // vertical are skipped, as are those pointing the
                                                                                // same way as the instance's facing. Of the rest,
                                                                                // the one nearest the chosen stretch end gives the
                                                                                // pipe point, which is then moved 150 mm back along
                                                                                // the wall.
                                                                                foreach (Connector connector in familyInstance1.MEPModel.ConnectorManager.Connectors)
                                                                                {
                                                                                    //不考虑位于垂直面的管路
                                                                                    XYZ currentCon = connector.CoordinateSystem.BasisZ;
                                                                                    if (0.99 <= Math.Abs(currentCon.Z) && 1 >= Math.Abs(currentCon.Z))
                                                                                    {
                                                                                        continue;
                                                                                    }
                                                                                    if (!(currentCon.IsVectorsEqual(normal1, false, 0.01)))
                                                                                    {
                                                                                        connectorOrigins.Add(connector.Origin);
                                                                                    }
                                                                                }
                                                                                XYZ tempPoint1 = XYZHelp.GetNearPointByPoint(worldToProject, connectorOrigins);
                                                                                //在此处创建管
                                                                                tempPoint1 = tempPoint1.GetExtendPoint(endPointNormal.Negate(), 150.MmToFoot());
                                                                                newFireHydrantClass = new FireHydrantClass(familyInstance1, lines, false, room, null, tempPoint1, null, false, testFireHydrantSymbol, 1, false, l, false);
                                                                                placeGroup.Commit();
                                                                            }
                                                                        }
                                                                        //位置冲突时向墙内退让，改放消火栓箱
                                                                        if (tempXYZ == null)
                                                                        {
                                                                            // After a rejected test hydrant, a hydrant box is
                                                                            // tried 230 mm further back from the rejected point,
                                                                            // against the stretch direction. It gets the same
                                                                            // door and circle checks, plus a test that its
                                                                            // insertion point is not inside any outline
                                                                            // JtLine.CombinationLine builds from the door lines.
                                                                            tempXYZ = rejectedPoint.GetExtendPoint(endPointNormal.Negate(), 230.MmToFoot());
                                                                            using (TransactionGroup retryGroup = new TransactionGroup(document, "Transaction"))
                                                                            {
                                                                                retryGroup.Start();
                                                                                double floorThick = 0;
                                                                                FamilyInstance boxInstance = null;
                                                                                using (Transaction transaction = new Transaction(document, "Transaction"))
                                                                                {
                                                                                    transaction.Start();
                                                                                    JtTransaction.HandleError(transaction);
                                                                                    boxInstance = FireHydrantUtil.CreateInstance(document, tempXYZ, l, endPointNormal1, true, fireHydrantBoxSymbol, ref floorThick);
                                                                                    transaction.Commit();
                                                                                }
                                                                                XYZ boxNormal = boxInstance.FacingOrientation.GetNormal();
                                                                                List<Line> boxLines = boxInstance.GetBoxLines(document);
                                                                                boxLines.SetCurvesZ(Z);
                                                                                bool boxIntersect = boxLines.IsIntersetLines(doorLinesTemp);
                                                                                if (!boxIntersect)
                                                                                {
                                                                                    List<List<Line>> doorGroups = JtLine.CombinationLine(doorLinesTemp);
                                                                                    foreach (List<Line> doorGroup in doorGroups)
                                                                                    {
                                                                                        if (boxInstance.GetPoint().UniteZ(Z).IsInPolygon(doorGroup.GetCurvesByLines(), false))
                                                                                        {
                                                                                            boxIntersect = true;
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                bool boxInCircle = false;
                                                                                if (!boxIntersect)
                                                                                {
                                                                                    Arc boxCircle = WaterLine.CreateArc(document, maxCurve.GetEvaluate().UniteZ(Z), maxCurve.Length / 2);
                                                                                    foreach (Line line in boxLines)
                                                                                    {
                                                                                        if (boxCircle.IsIntersect(line))
                                                                                        {
                                                                                            boxInCircle = true;
                                                                                            break;
                                                                                        }
                                                                                    }
                                                                                }
                                                                                if (boxIntersect || boxInCircle)
                                                                                {
                                                                                    retryGroup.RollBack();
                                                                                    tempXYZ = null;
                                                                                }
                                                                                else
                                                                                {
                                                                                    List<XYZ> boxConnectorOrigins = new List<XYZ>();
                                                                                    foreach (Connector connector in boxInstance.MEPModel.ConnectorManager.Connectors)
                                                                                    {
                                                                                        XYZ currentCon = connector.CoordinateSystem.BasisZ;
                                                                                        if (0.99 <= Math.Abs(currentCon.Z) && 1 >= Math.Abs(currentCon.Z))
                                                                                        {
                                                                                            continue;
                                                                                        }
                                                                                        if (!(currentCon.IsVectorsEqual(boxNormal, false, 0.01)))
                                                                                        {
                                                                                            boxConnectorOrigins.Add(connector.Origin);
                                                                                        }
                                                                                    }
                                                                                    // The box's pipe point starts 350 mm along the
                                                                                    // stretch from the insertion point, snaps to the
                                                                                    // nearest horizontal connector that does not face
                                                                                    // forward, and moves another 150 mm along the
                                                                                    // stretch. Assimilate then merges the retry group
                                                                                    // into the outer group.
                                                                                    XYZ boxPipePoint = tempXYZ.GetExtendPoint(endPointNormal, 350.MmToFoot());
                                                                                    boxPipePoint = XYZHelp.GetNearPointByPoint(boxPipePoint, boxConnectorOrigins);
                                                                                    boxPipePoint = boxPipePoint.GetExtendPoint(endPointNormal, 150.MmToFoot());
                                                                                    newFireHydrantClass = new FireHydrantClass(boxInstance, boxLines, false, room, null, boxPipePoint, null, false, testFireHydrantSymbol, 1, false, l, false);
                                                                                    retryGroup.Assimilate();
                                                                                }
                                                                            }
                                                                        }
                                                                        // A placed position stops, in turn, the walls,
                                                                        // stretches, wall curves and rooms loops through the
                                                                        // matching breaks below; a failed retry leaves
                                                                        // tempXYZ null, so the search goes on.
                                                                        if (tempXYZ != null) break;
                                                                    }
                                                                }
                                                            }
                                                            if (tempXYZ != null) break;
                                                        }
                                                        if (tempXYZ != null) break;
                                                    }
                                                }
                                            }
                                            if (tempXYZ != null) break;
                                        }
                                    }
                                    // Third strategy, used only when the first two found nothing.
                                    // Each room's boundary wall ids are mapped so that walls
                                    // shared with another room can be excluded, and the plan's
                                    // exterior walls come from GetOutWallIdAndCurves.
                                    if (newFireHydrantClass.familyInstance == null)
                                    {
                                        //如果在任何一层都找不到合适的位置
                                        //在此楼层找一面墙并放上设备
                                        Dictionary<ElementId, List<ElementId>> map = new Dictionary<ElementId, List<ElementId>>();
                                        foreach (Room room in roomsTemp)
                                        {
                                            List<ElementId> wallIds = new List<ElementId>();
                                            room.GetBoundsIsWall(document).MergeCollection().ForEach(x => wallIds.Add(x.Id));
                                            map.Add(room.Id, wallIds);
                                        }

                                        Dictionary<ElementId, Curve> wallWithOutSide = document.GetOutWallIdAndCurves(vp);
                                        List<TestFireHydrantClass> tets = new List<TestFireHydrantClass>();
                                        // For every hydrant below, the search keeps the stretch
                                        // nearest its pipe point among HVAC and staircase rooms.
                                        // The stretch must be longer than 900 mm and lie on walls
                                        // that are neither exterior nor shared with another room.
                                        // A hydrant with no such stretch still gets an entry, with
                                        // null room, line and wall and distance double.MaxValue.
                                        foreach (FireHydrantClass fireHydrantClass in currentFireHydrantClasses)
                                        {
                                            XYZ pipePoiont = fireHydrantClass.PipeXyz;
                                            Room testRoom = null;
                                            Line testLine = null;
                                            Wall testWall = null;
                                            double distance = double.MaxValue;
                                            foreach (Room room in roomsTemp)
                                            {

                                                // Only rooms that IsHVACRooms or IsStaircase accept
                                                // are searched. FillRoomCurveAndWallEntity splits
                                                // them into wall entities at height Z and is given
                                                // the lift host walls.
                                                if (room.IsHVACRooms() || room.IsStaircase())
                                                {
                                                    List<FamilyInstance> winAndDoorFamilysTemp = room.GetDoorWindows(familys);
                                                    List<RoomCurveAndWallEntity> roomCurvesTemp = FireHydrantUtil.FillRoomCurveAndWallEntity(document, room, winAndDoorFamilysTemp, wallIdsIncludeLift, Z);
                                                    foreach (RoomCurveAndWallEntity roomCurveAndWallEntityTemp in roomCurvesTemp)
                                                    {
                                                        bool isOnWall = false;
                                                        foreach (ElementId id in roomCurveAndWallEntityTemp.Walls)
                                                        {
                                                            if (wallWithOutSide.Keys.Contains(id))
                                                            {
                                                                isOnWall = true;
                                                                break;
                                                            }
                                                        }
                                                        if (isOnWall)
                                                        {
                                                            continue;
                                                        }

                                                        foreach (var v in map)
                                                        {
                                                            if (v.Key == room.Id) continue;
                                                            foreach (ElementId id1 in roomCurveAndWallEntityTemp.Walls)
                                                            {
                                                                if (v.Value.Contains(id1))
                                                                {
                                                                    isOnWall = true;
                                                                    break;
                                                                }
                                                            }
                                                            if (isOnWall) break;
                                                        }
                                                        if (isOnWall) continue;


                                                        if (roomCurveAndWallEntityTemp.RemainCurves != null && roomCurveAndWallEntityTemp.RemainCurves.Count > 0)
                                                        {
                                                            foreach (Curve curve in roomCurveAndWallEntityTemp.RemainCurves)
                                                            {
                                                                if (curve.Length > 900.MmToFoot())
                                                                {
                                                                    // A stretch replaces the current best only when it
                                                                    // is strictly closer to the pipe point, so ties keep
                                                                    // the first one found.
                                                                    if (curve.Distance(pipePoiont) < distance)
                                                                    {
                                                                        foreach (ElementId wallId in roomCurveAndWallEntityTemp.Walls)
                                                                        {
                                                                            Wall wall = document.GetElement(wallId) as Wall;
                                                                            Line line = wall.GetCurve().GetLine();
                                                                            XYZ startProject = curve.GetEndPoint(0).GetProject(line);
                                                                            XYZ endProject = curve.GetEndPoint(1).GetProject(line);
                                                                            // The wall kept is the first wall of the entity onto
                                                                            // whose line one of the stretch ends projects.
                                                                            if (startProject.IsInLine(line, true) || endProject.IsInLine(line, true))
                                                                            {
                                                                                testWall = wall;
                                                                                break;
                                                                            }
                                                                        }
                                                                        testRoom = room;
                                                                        testLine = curve.GetLine();

                                                                        distance = curve.Distance(pipePoiont);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            //添加到类中，然后将他们按照距离从近到远排序
                                            TestFireHydrantClass test = new TestFireHydrantClass(testRoom, testLine, testWall, pipePoiont, distance);
                                            tets.Add(test);

                                        }
                                        // Sorting by distance makes the candidate nearest to its
                                        // hydrant's pipe point the first one tried.
                                        tets = tets.OrderBy(x => x.Distance).ToList();
                                        ViewPlan vp2 = JtElement.GetViewPlan(bottomLevel1, document, null, "建筑建模平面", null);

                                        #region


                                        // Unit outlines are rebuilt on the bottom level. Rooms
                                        // with a null "户型信息" string are grouped by "单元信息", and
                                        // each group's maximum bounds, flattened to Z and passed
                                        // through ElectricLine.HandleCurves and GetCloseCurves,
                                        // become one polygon per unit.
                                        FilteredElementCollector collector4 = new FilteredElementCollector(document, vp2.Id).OfCategory(BuiltInCategory.OST_Rooms);
                                        List<Room> rooms2 = collector4.Cast<Room>().ToList();

                                        List<Room> unitInfoIsNull2 = new List<Room>();
                                        foreach (Room room in rooms2)
                                        {
                                            Parameter p = room.LookupParameter("户型信息");
                                            if (p != null && p.StorageType == StorageType.String)
                                            {
                                                string name = p.AsString();
                                                if (name == null)
                                                {
                                                    unitInfoIsNull2.Add(room);
                                                }
                                            }
                                        }
                                        Dictionary<string, List<Room>> unitRooms2 = new Dictionary<string, List<Room>>();
                                        foreach (Room room in unitInfoIsNull2)
                                        {
                                            string unitName = room.LookupParameter("单元信息").AsString();
                                            string roomName = room.LookupParameter("户型信息").AsString();
                                            if ((unitName == "" || unitName == null) && (roomName != "" || roomName != null))
                                                continue;
                                            else
                                            {
                                                if (unitRooms2.ContainsKey(unitName))
                                                {
                                                    unitRooms2[unitName].Add(room);
                                                }
                                                else
                                                {
                                                    List<Room> value = new List<Room>();
                                                    value.Add(room);
                                                    unitRooms2.Add(unitName, value);
                                                }
                                            }
                                        }
                                        Dictionary<string, List<Curve>> unitCurves = new Dictionary<string, List<Curve>>();
                                        foreach (KeyValuePair<string, List<Room>> pair in unitRooms2)
                                        {
                                            List<Curve> unitRoomMaxCurves = JtRoom.GetMaxBounds(pair.Value, YjBaseCommand.Doc, vp2);
                                            unitRoomMaxCurves.SetCurvesZ(Z);
                                            ElectricLine.HandleCurves(unitRoomMaxCurves);
                                            ElectricLine.GetCloseCurves(unitRoomMaxCurves);
                                            unitCurves.Add(pair.Key, unitRoomMaxCurves);
                                        }
                                        #endregion

                                        foreach (TestFireHydrantClass test in tets)
                                        {
                                            //获得中点的标高点
                                            TestFireHydrantClass liftOnWall = test;
                                            // A candidate is accepted only when the point 650 mm
                                            // from its stretch start, along the stretch, lies
                                            // inside one of the unit outlines. That point is then
                                            // moved by the wall's width against the vector from
                                            // WaterLine.GetVectorByRoom, onto the far face of the
                                            // wall, and the test hydrant is placed there facing
                                            // that vector.
                                            XYZ normal = liftOnWall.Line.Direction.GetNormal();
                                            XYZ curvePoint = liftOnWall.Line.GetEndPoint(0);
                                            XYZ curvePointNormal = curvePoint + (normal * 650.MmToFoot());
                                            bool check = false;
                                            foreach (var item in unitCurves)
                                            {
                                                bool isInPolygon = curvePointNormal.UniteZ(Z).IsInPolygon(item.Value, false);
                                                if (isInPolygon)
                                                {
                                                    check = true;
                                                    break;
                                                }
                                            }
                                            if (check == false) continue;
                                            XYZ normal1 = WaterLine.GetVectorByRoom(liftOnWall.Line, liftOnWall.InstanceRoom).GetNormal();
                                            double width = liftOnWall.Wall.Width;
                                            XYZ worldToProject = curvePoint + (normal * 150.MmToFoot());
                                            //将点去在墙的另外一面上
                                            curvePointNormal += (normal1.Negate() * width);
                                            // This strategy places the hydrant without the door
                                            // and circle checks of the second one, and stops after
                                            // the first accepted candidate.
                                            FamilyInstance familyInstance1 = null;
                                            using (Transaction transaction = new Transaction(document, "Transaction"))
                                            {
                                                transaction.Start();
                                                JtTransaction.HandleError(transaction);
                                                familyInstance1 = FireHydrantUtil.CreateInstance(document, curvePointNormal, l, normal1, true, testFireHydrantSymbol, ref width);
                                                transaction.Commit();
                                            }
                                            XYZ normal2 = familyInstance1.FacingOrientation.GetNormal();
                                            //不考虑位于垂直面的管路
                                            //查找垂直于连接件管的投影点
                                            List<XYZ> connectorOrigins = new List<XYZ>();
                                            // The pipe point uses the same connector filter as
                                            // before. It starts 150 mm from the stretch start
                                            // along the stretch, snaps to the nearest connector,
                                            // and ends 150 mm back against the stretch direction.
                                            foreach (Connector connector in familyInstance1.MEPModel.ConnectorManager.Connectors)
                                            {

                                                XYZ currentCon = connector.CoordinateSystem.BasisZ;
                                                if (0.99 <= Math.Abs(currentCon.Z) && 1 >= Math.Abs(currentCon.Z))
                                                {
                                                    continue;
                                                }
                                                if (!(currentCon.IsVectorsEqual(normal2, false, 0.01)))
                                                {

                                                    connectorOrigins.Add(connector.Origin);
                                                }
                                            }
                                            worldToProject = XYZHelp.GetNearPointByPoint(worldToProject, connectorOrigins);
                                            //在此处创建管
                                            worldToProject = worldToProject.GetExtendPoint(normal.Negate(), 150.MmToFoot());

                                            List<Line> lines = familyInstance1.GetBoxLines(document);
                                            newFireHydrantClass = new FireHydrantClass(familyInstance1, lines, false, liftOnWall.InstanceRoom, null, worldToProject, null, false, testFireHydrantSymbol, 1, false, l, false);
                                            break;
                                        }

                                    }
                                    // A test hydrant from any strategy ends the search over the
                                    // remaining roof levels.
                                    if (newFireHydrantClass.familyInstance != null)
                                    {
                                        break;
                                    }


                                }
                            }

                            //找不到跳出
                            if (newFireHydrantClass.familyInstance == null)
                            {
                                // When no roof position exists, the first symbolType hydrant on
                                // the bottom level is switched to the type found by "消火栓兼做试验消火栓"
                                // instead.
                                using (Transaction transaction = new Transaction(document, "Update FamilySymbol"))
                                {
                                    transaction.Start();
                                    foreach (FireHydrantClass fireHydrantClass in currentFireHydrantClasses)
                                    {
                                        if (fireHydrantClass.symbolType)
                                        {
                                            fireHydrantClass.familyInstance.Symbol = testSymbol;
                                            break;
                                        }
                                    }
                                    transaction.Commit();
                                }
                            }
                            else
                            {
                                // With a roof position, one 55 mm marker circle is drawn at its
                                // pipe point on the roof level, named "试验消火栓管道".
                                Autodesk.Revit.DB.Arc arc1 = WaterLine.CreateArc(document, newFireHydrantClass.PipeXyz.UniteZ(newFireHydrantClass.Level.Elevation), 55.MmToFoot());

                                using (Transaction transaction = new Transaction(document, "Transaction"))
                                {
                                    transaction.Start();
                                    JtTransaction.HandleError(transaction);
                                    document.Create.NewModelCurve(arc1, JtElement.GetViewPlan(newFireHydrantClass.Level, document, null, "建筑建模平面", null).SketchPlane).SetLineColor(document, "试验消火栓管道", new Color(255, 0, 0));
                                    transaction.Commit();
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // A failure in the roof stage falls back to the same type switch and
                            // only logs to cathMessage. userMessage stays empty, so the partition
                            // stage and the window still run.
                            using (Transaction transaction = new Transaction(document, "Update FamilySymbol"))
                            {
                                transaction.Start();
                                foreach (FireHydrantClass fireHydrantClass in currentFireHydrantClasses)
                                {
                                    if (fireHydrantClass.symbolType)
                                    {
                                        fireHydrantClass.familyInstance.Symbol = testSymbol;
                                        break;
                                    }
                                }
                                transaction.Commit();
                            }
                            cathMessage.AddLine(ex.ExceptionMessage());
                        }

                    }

                    //创建信息
                    if (userMessage.Length == 0)
                    {
                        // Final stage: SaveFireHydrantInfo collects the placed devices by level.
                        // Levels are then grouped so that each partition holds levels whose type
                        // points and system points both match through isListPoint.
                        List<RevitProjectInfo.AutoPlaceFireHydrantEntity> devices = new List<RevitProjectInfo.AutoPlaceFireHydrantEntity>();
                        SaveFireHydrantInfo saveFireHydrantInfo = new SaveFireHydrantInfo();
                        saveFireHydrantInfo.Doc = YjBaseCommand.Doc;
                        saveFireHydrantInfo.GetCollectInstances2(false, ref devices);
                        if (devices != null && devices.Count > 0)
                        {
                            #region  按消火栓位置划分楼层分区
                            // notIntlude records level ids already used as partition members, so a
                            // level met again as device is skipped. Each remaining level with
                            // points opens a partition, pulls in every other level whose two point
                            // lists match, and is keyed by its lowest and highest level names
                            // joined with "---". If F1 to F3 match and F4 does not, the keys are
                            // "F1---F3" and "F4---F4".
                            List<int> notIntlude = new List<int>();
                            foreach (var device in devices)
                            {
                                if (device.XyzsAndType == null || device.XyzsAndType.Count == 0)
                                {
                                    continue;
                                }
                                List<Level> level = new List<Level>();
                                if (notIntlude.Contains(device.LevelId.IntegerValue))
                                {
                                    continue;
                                }
                                else
                                {
                                    foreach (var current in devices)
                                    {
                                        if (device.LevelId.IntegerValue == current.LevelId.IntegerValue)
                                        {
                                            continue;
                                        }
                                        if (current.XyzsAndType == null || current.XyzsAndType.Count == 0)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            // count reaches 2 only when both comparisons succeed;
                                            // matching type points alone is not enough.
                                            int count = 0;
                                            List<XYZ> xYZsTemp1 = new List<XYZ>();
                                            foreach (var value in device.XyzsAndType)
                                            {
                                                xYZsTemp1.Add(value.XYZ);
                                            }
                                            List<XYZ> xYZsTemp2 = new List<XYZ>();
                                            foreach (var value in current.XyzsAndType)
                                            {
                                                xYZsTemp2.Add(value.XYZ);
                                            }
                                            if (isListPoint(xYZsTemp1, xYZsTemp2))
                                            {
                                                count++;
                                            }

                                            List<XYZ> xYZsTemp3 = new List<XYZ>();
                                            foreach (var value in device.XyzAndSystem)
                                            {
                                                xYZsTemp3.Add(value.XYZ);
                                            }
                                            List<XYZ> xYZsTemp4 = new List<XYZ>();
                                            foreach (var value in current.XyzAndSystem)
                                            {
                                                xYZsTemp4.Add(value.XYZ);
                                            }
                                            if (isListPoint(xYZsTemp3, xYZsTemp4))
                                            {
                                                count++;
                                            }
                                            if (count == 2)
                                            {
                                                notIntlude.Add(current.LevelId.IntegerValue);
                                                level.Add(YjBaseCommand.Doc.GetElement(current.LevelId) as Level);
                                            }
                                        }
                                    }
                                    notIntlude.Add(device.LevelId.IntegerValue);
                                    level.Add(YjBaseCommand.Doc.GetElement(device.LevelId) as Level);
                                    level = level.OrderBy(x => x.Elevation).ToList();
                                    string tempString = level.First().Name + "---" + level.Last().Name;
                                    levelPartition.Add(tempString, level);
                                }
                            }
                            #endregion
                        }

                        // The partitions go into a new SaveFireHydrantInfo for the window, and an
                        // external event is registered so the window can change the model later
                        // from Revit's API context. The lambda only captures commandData, the
                        // event and the info object.
                        SaveFireHydrantInfo saveFireHydrantInfo1 = new SaveFireHydrantInfo(YjBaseCommand.Doc, levelPartition);
                        ExternalEventHandlerBase eventBase = new ExternalEventUtil(document);
                        eventBase.RegisterEvent();
                        showWindow = () => ShowForm(commandData, eventBase, saveFireHydrantInfo1);
                    }
                    // This line is reached even when a stage left messages, so whatever was placed
                    // before the message, such as the standard-level hydrants, stays in the model
                    // as one undo entry.
                    transactionGroup.Assimilate();
                }
                // The review window (modeless) opens once the layout is committed; its code is a method of its own, so the layout runs where WPF cannot load.
                showWindow?.Invoke();
            }
            catch (Exception ex)
            {
                // Only the message is kept. Because the group was not assimilated, Revit rolls
                // back the run's changes when the group is disposed, unless the exception came
                // from the window after the group had ended.
                cathMessage.AddLine(ex.ExceptionMessage());
            }
            // Messages from both collections are exported whether or not the run got through, and
            // Succeeded is returned in every case.
            ExportMessage();
            return Autodesk.Revit.UI.Result.Succeeded;

        }

        /// <summary>Opens the review window, whose confirm stores the layout through the external event.</summary>
        private void ShowForm(ExternalCommandData commandData, ExternalEventHandlerBase eventBase, SaveFireHydrantInfo saveFireHydrantInfo1)
        {
            // Besides the event and info object, the window receives the command itself and the
            // value 1. It is owned through SetWinOwner and placed at a fixed 225, 150 in WPF
            // device-independent units instead of being centred.
            AutoPlaceFireHydrantForm form = new AutoPlaceFireHydrantForm(commandData, eventBase, saveFireHydrantInfo1, 1, this);
            form.SetWinOwner();
            form.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            form.Left = 225;
            form.Top = 150;
            form.Show();
        }
    }
}
