using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.CreatePipes;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireCoverage.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireCoverage.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using DesignTaskBook2018.DSH启动.cmd;


namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary> 
    /// 底商消火栓的布置
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class FireHydranPlaceCmd : YjBaseCommand
    {
        /// <summary>
        /// Scratch list used by the same-level fallback in DoubleLayerSingleBolt, which sets it to
        /// the rooms of the door's level and then searches them for a neighbouring room.
        /// TheMainMethodBusiness and SingleLayerSingleBolt2 declare locals named rooms that hide
        /// this field, so their room lists never pass through it.
        /// </summary>
        public List<Room> rooms = null;
        /// <summary>
        /// Piping system for the risers. TheMainMethodBusiness sets it to the first fire system
        /// type whose name contains "DXHS消火栓" when some level stands above 54 m, and "XHS消火栓"
        /// otherwise. It stays null until then, and CreatingHydrantsAndRisers2 reads its Id when it
        /// creates a pipe, so that method relies on TheMainMethodBusiness having run first.
        /// </summary>
        public MEPSystemType wasteWaterSystemType = null;
        /// <summary>
        /// Riser pipe type: the first water pipe type whose name contains "热浸镀锌钢管", or null when
        /// none matches. Like the system type field, it is read by Pipe.Create in
        /// CreatingHydrantsAndRisers2.
        /// </summary>
        public MEPCurveType pipeType = null;
        /// <summary>
        /// Cabinet to riser map, filled by CreatingHydrantsAndRisers2 once it has made both. DoWork
        /// reads it after the main method to build the stored records, so it gathers the pairs from
        /// the layout paths even where their callers drop the return values. Dictionary.Add throws
        /// on a repeated key.
        /// </summary>
        public Dictionary<FamilyInstance, Pipe> allPipes = new Dictionary<FamilyInstance, Pipe>();

        /// <summary>
        /// Route length in feet cached by DoubleLayerSingleBolt from CalculateTheDistance. It
        /// starts at 0, is shared by all doors and calls on this command instance, and no code in
        /// this class sets it back to 0.
        /// </summary>
        public double distanceG = 0;

        /// <summary>
        /// Command entry point. It runs the layout inside a transaction group, turns allPipes into
        /// FireControlPipingInformation records, stores them, and then shows up to two dialogs, one
        /// with diagnostic text and one with user text. It returns Succeeded whatever the messages
        /// hold, so problems reach the user only through those dialogs.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var debugLog = new DebugLog("底商消火栓的布置", SoftWareType.PrivateCloud);

            var showMessage = new StringBuilder();

            var errorMessage = new StringBuilder();

            // The group gathers the many short transactions that the helpers open and commit on
            // their own; Assimilate at the end merges them into one undo step under the group's
            // name, so undoing the command takes back the cabinets, risers and moves together.
            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "底商消火栓的创建"))
            {
                transactionGroup.Start();

                var isText = true;

                StringBuilder catchMessage;
                StringBuilder userMessage;
                // Runs the whole layout. The two builders it hands back are copied below into the
                // dialog texts, diagnostics into showMessage and user text into errorMessage, when
                // they are longer than one character.
                this.TheMainMethodBusiness(out catchMessage, out userMessage);

                if (catchMessage.Length > 1)
                {
                    showMessage.AddLine(catchMessage);
                }

                if (userMessage.Length > 1)
                {
                    errorMessage.AddLine(userMessage);
                }

                //收集创建好的消火栓与立管信息
                var firesetLists = new List<FireControlPipingInformation>();

                // One record per created cabinet and riser. The level comes from the pipe's "参照标高"
                // parameter read as an element id, and the three ids are kept as strings because
                // that is how RevitDateSet stores them.
                foreach (var item in allPipes)
                {
                    var parameterItem = Doc.GetElement(item.Value.GetParameter("参照标高").AsElementId()) as Level;

                    var fireset = new FireControlPipingInformation();
                    fireset.levelId = parameterItem.Id.ToString();
                    fireset.pipeId = item.Value.Id.ToString();
                    fireset.familyInstanceId = item.Key.Id.ToString();
                    firesetLists.Add(fireset);
                }
                // The records are written while the transaction group is still open, before
                // Assimilate, and they name exactly the cabinets and risers left in allPipes.
                RevitDateSet(Doc, firesetLists);
                transactionGroup.Assimilate();
            }

            // Diagnostics are shown first and user messages second, each in its own dialog and
            // only when not empty.
            if (showMessage.Length > 0)
            {
                TaskDialog.Show("a", showMessage.ToString());
            }

            if (errorMessage.Length > 0)
            {
                TaskDialog.Show("a", errorMessage.ToString());
            }
            return Result.Succeeded;
        }


        /// <summary>
        /// 主方法
        /// </summary>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        public void TheMainMethodBusiness(out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Both out builders are created before anything else so callers can test their Length
            // even when nothing gets placed. Order matters below: the family is loaded and its
            // symbol activated before any placement, and the pipe type and system type fields are
            // filled before the per-group loop, because CreatingHydrantsAndRisers2 reads them.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            StringBuilder errorMesage;
            // Loads the cabinet family from the FamilyLib folder under BPath.ProgramPath. A load
            // error is forwarded as a diagnostic, and the run still goes on to look the symbol up.
            JtFamily.Load(Doc, "单栓带灭火器箱组合式消防柜", BPath.ProgramPath + "\\FamilyLib\\2018\\AutoPlaceFireHydrantFamily\\单栓带灭火器箱组合式消防柜.rfa", out errorMesage);

            if (errorMesage.Length > 0)
            {
                catchMessage.AddLine(errorMesage);
            }

            // Finds the cabinet type by category OST_FireAlarmDevices and the names "700" and
            // "消防柜". Its IsActive is read right away, so this lookup has to find a symbol for the
            // command to go on.
            var gateValveSymbol = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "700", "消防柜");

            //激活
            using (Transaction transaction = new Transaction(Doc, "激活族"))
            {
                // Revit requires a family symbol to be activated before instances of it can be
                // placed, and activation changes the document, hence this short transaction of its
                // own.
                transaction.Start();

                if (gateValveSymbol.IsActive == false)
                    gateValveSymbol.Activate();

                transaction.Commit();
            }

            try
            {
                var isRunBuilder = false;
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e, null);
            }

            //根据底商房间创建消火栓
            var venueType = FireHydrantUtil.BusinessRoom(Doc, true);

            // venueType.doorRoom maps a collection of room ids to the doors that serve them. When
            // it is null or empty nothing is placed; the else branch only reports, using
            // venueType.Name to tell a residential model (a name containing "居住") from one where
            // no public room was found.
            if (venueType.doorRoom != null && venueType.doorRoom.Count > 0)
            {
                // The same CoverData instance is handed to the layout call chosen for each group
                // below, and from there into every FireHydrantInfo the coverage checks build.
                var coverData = new CoverData(20000, 7000);

                var allLevels = new List<Level>();
                // JtLevel.GetLevels returns elements that are cast to Level; this list serves only
                // the height test that follows.
                var someLevels = JtLevel.GetLevels(Doc);
                someLevels.ForEach(x => allLevels.Add(x as Level));

                var judge = false;
                // judge turns true when any level's elevation exceeds 54000 mm converted to feet.
                // For example a level at 60 m selects the "DXHS消火栓" system, while a model whose
                // highest level is at 50 m selects "XHS消火栓".
                foreach (var item in allLevels)
                {
                    if (item.Elevation > JtUnitConversion.MmToFoot(54000))
                    {
                        judge = true;
                    }
                }

                //得到给水管类型
                var pipeType_ = PipeWellRiserBranchCmd.AllPipeType(PipeWellRiserBranchCmd.Profession.Water, Doc);

                // FirstOrDefault leaves pipeType null when no water pipe type name contains the
                // text.
                this.pipeType = pipeType_.Where(x => x.Name.Contains("热浸镀锌钢管")).FirstOrDefault();

                //得到消防系统类型
                var systemTypes_ =
                    PipeWellRiserBranchCmd.AllSystemType(
                        PipeWellRiserBranchCmd.WaterSystemType.FireFightingSystem, Doc);

                if (judge)
                {
                    this.wasteWaterSystemType = systemTypes_.Where(x => x.Name.Contains("DXHS消火栓")).FirstOrDefault();
                }
                else
                {
                    this.wasteWaterSystemType = systemTypes_.Where(x => x.Name.Contains("XHS消火栓")).FirstOrDefault();
                }

                // One pass per room group. The rooms are resolved from their ids, their area is
                // summed in m², and they are grouped by level twice: as a distinct level list
                // whose Count picks the branch below, and as LRooms, a Level to rooms map that the
                // layout methods take.
                foreach (var roomLists in venueType.doorRoom)
                {
                    // This local hides the rooms field for the rest of the pass.
                    var rooms = new List<Room>();

                    foreach (var roomId in roomLists.Key)
                    {
                        var roomItem = Doc.GetElement(roomId) as Room;
                        rooms.Add(roomItem);
                    }

                    var sumArea = 0d;
                    foreach (var item in rooms)
                    {
                        // The area in m², from the value in square feet (its display may carry decimals and a unit).
                        var a = item.GetParameter("面积").AsDouble().SquareFeetToSquareMeter();
                        sumArea = sumArea + a;
                    }

                    var firefightingDoors = roomLists.Value;

                    //门点
                    var point = firefightingDoors.First().GetPoint();

                    //得到房间对应的标高
                    var levels = new List<Level>();
                    // IsExit is used to keep levels distinct, so levels ends with one entry per
                    // level the rooms lie on; a group spread over two storeys gives a Count of 2
                    // and goes to the multi-level branch.
                    foreach (var room_ in rooms)
                    {
                        var level_ = room_.Level;

                        if (level_.IsExit(levels) == true)
                        {
                            continue;
                        }
                        else
                        {
                            levels.Add(level_);
                        }
                    }

                    var lRooms = new Dictionary<ElementId, List<Room>>();

                    // Rooms are first grouped by level id; the map is then re-keyed by the Level
                    // element fetched from each id, giving LRooms with one entry per level.
                    foreach (var room_ in rooms)
                    {
                        if (lRooms.ContainsKey(room_.Level.Id))
                        {
                            lRooms[room_.Level.Id].Add(room_);
                        }
                        else
                        {
                            lRooms.Add(room_.Level.Id, new List<Room>() { room_ });
                        }
                    }

                    var LRooms = new Dictionary<Level, List<Room>>();
                    foreach (var item in lRooms)
                    {
                        var idItem = Doc.GetElement(item.Key) as Level;
                        LRooms.Add(idItem, item.Value);
                    }

                    //房间只在一个标高上
                    if (levels != null && levels.Count == 1)
                    {
                        //如果一个消火栓可以满足
                        if (sumArea < 300)
                        {
                            // One level and under 300 m²: a single cabinet is laid out. For
                            // example rooms of 120 m² and 150 m² sum to 270 m² and come here,
                            // while 200 m² and 150 m² sum to 350 m² and go to DoubleBoltCreation.
                            var isFind = true;
                            var findLevel = levels.First();
                            // The rooms returned by JtRoom.GetRooms for that level's plan view,
                            // not just the group's rooms, feed the filled regions that describe
                            // the area to be covered.
                            var findView = findLevel.GetViewPlan(Doc);

                            //房间，用于计算得到单栓覆盖所需要的距离
                            List<Room> findRooms = JtRoom.GetRooms(Doc, findView).ToList();

                            //门廊
                            var partitionFireEntityList = new BasemenFireHydrantCmd().GetFilledRegion(levels.First().Id, findRooms, levels.First().Elevation);
                            //分区的线
                            var partitionFireEntityLine = new List<List<Curve>>();
                            // Each filled region's boundary becomes one curve list;
                            // SingleLayerSingleBolt2 merges these into the outline it offsets and
                            // measures coverage against.
                            foreach (var item in partitionFireEntityList)
                            {
                                partitionFireEntityLine.Add(item.FilledCurves);
                            }

                            //点位
                            var firefightingDoorsPoints = new List<XYZ>();
                            // The single-level search starts from the location point of every door
                            // of the group.
                            foreach (var item in firefightingDoors)
                            {
                                firefightingDoorsPoints.Add(item.GetPoint());
                            }

                            // The points and messages SingleLayerSingleBolt2 hands back stay in
                            // locals here; the cabinets it creates still reach DoWork through
                            // allPipes.
                            StringBuilder singleUserMessage;
                            StringBuilder singleCatchMessage;

                            //返回消火栓点位
                            var fireCoeverPoints = SingleLayerSingleBolt2(partitionFireEntityLine, LRooms, firefightingDoorsPoints, coverData, gateValveSymbol, out singleUserMessage, out singleCatchMessage);
                        }
                        else
                        {
                            // Over 300 m² on one level: DoubleBoltCreation lays out cabinets for
                            // the whole group on that level, and its messages are merged upward.
                            StringBuilder doubleCatchMessage;
                            StringBuilder doubleUserMessage;

                            //创建双栓消火栓
                            DoubleBoltCreation(rooms, gateValveSymbol, coverData, levels.First(), out doubleCatchMessage, out doubleUserMessage);

                            if (doubleCatchMessage.Length > 0)
                            {
                                catchMessage.AddLine(doubleCatchMessage);
                            }

                            if (doubleUserMessage.Length > 0)
                            {
                                userMessage.AddLine(doubleUserMessage);
                            }
                        }
                    }
                    else
                    {
                        //房间分布在两个或两个以上的标高
                        var isFind = true;

                        // Rooms on two or more levels. An exception in this branch is caught and
                        // its stack trace recorded, so one failing group does not stop the loop
                        // from going on to the next group.
                        try
                        {
                            if (sumArea < 300)
                            {
                                // Under 300 m² across levels: one cabinet placed with a route
                                // check through the stairs. The plan view of the first door's
                                // level is used when wall lines are clipped at doors.
                                var findView = firefightingDoors.First().GetViewPlan(Doc);

                                //房间边界墙的厚度
                                var setWalls =
                                    rooms.First().GetBoundsIsWall(Doc).MergeCollection().First().Width;

                                //门与门的点位
                                var dictionaryDoorPoints = new Dictionary<FamilyInstance, XYZ>();
                                // Door to location point map handed to DoubleLayerSingleBolt; Add
                                // throws if the same door appears twice in the group.
                                foreach (var item in firefightingDoors)
                                {
                                    dictionaryDoorPoints.Add(item, item.GetPoint());
                                }

                                // The rooms are trimmed to the first door's level before their
                                // walls are collected.
                                var levelId = firefightingDoors.First().LevelId;

                                //只保留与门同一个标高的房间
                                for (int i = 0; i < rooms.Count; i++)
                                {
                                    // After a removal i is set to -1 so the loop's increment
                                    // restarts the scan at 0. For example with rooms on levels A,
                                    // B, A and the door on A, removing the B room restarts the
                                    // scan at the first room, and it ends with the two A rooms.
                                    var roomLevelId_ = rooms[i].LevelId;

                                    if (levelId != roomLevelId_)
                                    {
                                        rooms.Remove(rooms[i]);
                                        i = -1;
                                    }
                                }

                                // DealWithTheRoom returns the wall-backed boundary segments of
                                // these rooms that are longer than 999 mm, split around doors;
                                // DoubleLayerSingleBolt later snaps the cabinet to the one nearest
                                // a door.
                                var processingLines = new List<Curve>();

                                StringBuilder dealCatchMessage;
                                StringBuilder dealUserMessage;

                                //得到这些房间的外圈
                                processingLines = DealWithTheRoom(rooms, findView, out dealCatchMessage, out dealUserMessage);

                                if (dealCatchMessage.Length > 0)
                                {
                                    catchMessage.AddLine(dealCatchMessage);
                                }

                                if (dealUserMessage.Length > 0)
                                {
                                    userMessage.AddLine(dealUserMessage);
                                }

                                //找到含有楼梯的房间
                                Room stairRoom = null;
                                // The first room that is a staircase or contains one becomes
                                // stairRoom. When none is found this branch places nothing and
                                // adds no message.
                                foreach (var room_ in rooms)
                                {
                                    if (room_.IsInTheSetStaircase() || room_.IsStaircase())
                                    {
                                        stairRoom = room_;
                                        break;
                                    }
                                }

                                //创建单栓消火栓
                                if (stairRoom != null && stairRoom.Id != null)
                                {
                                    StringBuilder layerCatchMessage;
                                    StringBuilder layerUserMessage;

                                    this.DoubleLayerSingleBolt(processingLines, LRooms, stairRoom, coverData, dictionaryDoorPoints, gateValveSymbol, out layerCatchMessage, out layerUserMessage);

                                    if (layerCatchMessage.Length > 0)
                                    {
                                        catchMessage.AddLine(layerCatchMessage);
                                    }

                                    if (layerUserMessage.Length > 0)
                                    {
                                        userMessage.AddLine(layerUserMessage);
                                    }
                                }
                            }
                            else
                            {
                                //创建双栓消火栓
                                foreach (var item in LRooms)
                                {
                                    // Over 300 m² across levels: DoubleBoltCreation runs once per
                                    // level with that level's rooms, and the messages of each run
                                    // are merged upward.
                                    StringBuilder doubleCatchMessage;
                                    StringBuilder doubleUserMessage;

                                    DoubleBoltCreation(item.Value, gateValveSymbol, coverData, item.Key, out doubleCatchMessage, out doubleUserMessage);

                                    if (doubleCatchMessage.Length > 0)
                                    {
                                        catchMessage.AddLine(doubleCatchMessage);
                                    }

                                    if (doubleUserMessage.Length > 0)
                                    {
                                        userMessage.AddLine(doubleUserMessage);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            catchMessage.AddLine(e.StackTrace);
                        }
                    }
                }
            }
            else
            {
                if (venueType.Name.Contains("居住"))
                {
                    userMessage.AddLine("该模型属于居民楼，无需运行此功能");
                }
                else
                {
                    catchMessage.AddLine("为获取到需要创建的公共房间，请检查");
                }
            }
        }

        /// <summary>
        /// 单层单栓
        /// </summary>
        /// <param name="roomCurves">要覆盖的区域</param>
        /// <param name="levelAndRoomList">标高 与 房间</param>
        /// <param name="doorPoints">门点位</param>
        /// <param name="coverData">消火栓覆盖的规则</param>
        /// <param name="gateValveSymbol">消火栓栓头族类型</param>
        /// <param name="userMessage">消火栓布置信息</param>
        /// <param name="catchMessage">消火栓记录的信息</param>
        /// <returns></returns>
        public List<XYZ> SingleLayerSingleBolt2(List<List<Curve>> roomCurves,
            Dictionary<Level, List<Room>> levelAndRoomList, List<XYZ> doorPoints, CoverData coverData, FamilySymbol gateValveSymbol, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            // Places cabinets on one level in up to three rounds. The first round places one for
            // each door whose projected wall point lies inside a room. If none did, the second
            // looks across the rooms from each door through ReturnFitPoint and builds at a point
            // whose coverage alone reaches double coverage. If still nothing, the third pairs
            // those single-coverage candidates with the other doors' points. The returned list
            // holds the points CreatingHydrantsAndRisers2 gave back.
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();

            //用于存放创建成功的点位
            var sucessfulPoints = new List<XYZ>();

            // Only the first entry of levelAndRoomList and its rooms are read, so a map with
            // several levels is handled as its first level alone.
            var level = levelAndRoomList.First().Key;
            var rooms = levelAndRoomList.First().Value;
            var venueView = level.GetViewPlan(Doc);

            // doorsAndcurves holds the cleaned outline of each room of that level;
            // IsDoubleBoltCover tests a coverage result against these outlines in the later
            // rounds.
            var doorsAndcurves = new List<List<Curve>>();
            foreach (var room in rooms)
            {
                var curves = room.GetCurve().MergeCollection();
                curves.HandleCurves();
                doorsAndcurves.Add(curves);
            }

            //判断是否成功
            var judge = false;

            //该容器里面放置着门最近的边线与门的投影点
            var sendMeassageDoor = new Dictionary<Line, XYZ>();

            // First round, per door point: the merged outline of roomCurves is sorted into a loop
            // and offset by -200 mm, the offset line nearest the door is found, and the door point
            // is dropped to that line's height and projected onto it. The line and its projection
            // are remembered in sendMeassageDoor for the later rounds.
            foreach (var item in doorPoints)
            {
                var doorPoint = item;

                //按照该房间顺时针旋转的线条
                var curves = roomCurves.MergeCollection();
                curves.LineGroupSorting();

                CurveLoop curveLoop = new CurveLoop();
                curves.ForEach(x => curveLoop.Append(x));
                // CurveLoop.CreateViaOffset works on one continuous loop, which LineGroupSorting
                // arranges beforehand; the sign of the distance together with the −Z normal sets
                // the side the offset lands on.
                var farCurve = CurveLoop.CreateViaOffset(curveLoop, -JtUnitConversion.MmToFoot(200), XYZ.BasisZ.Negate());
                var farCurves = farCurve.ToList();
                var one = WaterLine.GetNearLine(doorPoint, farCurves.GetLinesByCurves());
                doorPoint = doorPoint.UniteZ(one.GetEvaluate().Z);

                var project = doorPoint.GetProject(one);
                // Add throws on a repeated key; the key is the Line object found for this door,
                // built afresh by this pass's offset.
                sendMeassageDoor.Add(one, project);

                var coverData_ = new FireHydrantInfo(commandData, project, venueView as ViewPlan,
                        roomCurves.MergeCollection(), coverData);

                // Coverage from the projection is computed here, but the first round places a
                // cabinet whenever the projection lies inside a room, without waiting on that
                // coverage result.
                StringBuilder coverMessage;

                //计算该作用域下是否满足双栓覆盖作用域
                var doorspfireCover
                = FireHydrantLayout.GetFireCoverage(coverData_, out coverMessage);

                //该线中双栓覆盖的情况
                var isDoubleBoltCover = doorspfireCover.IsDoubleBoltCover(doorsAndcurves);

                //投影点所在的房间
                Room returnDoorPoints = null;
                // The projection is tested against each room's outline set to the projection's
                // height; with no break, the last room that contains it wins.
                foreach (var room in rooms)
                {
                    var partitionFireEntityLine = room.GetCurve().MergeCollection();
                    partitionFireEntityLine.HandleCurves();
                    partitionFireEntityLine.SetCurvesZ(project.Z);
                    if (project.IsInPolygon(partitionFireEntityLine, true))
                    {
                        returnDoorPoints = room;
                    }
                }

                // The cabinet goes at the start point of the room's trimmed wall segment nearest
                // the projection, as returned by DealWithTheRoom with its default 999 mm limit.
                if (returnDoorPoints != null && returnDoorPoints.Id != null)
                {
                    StringBuilder dealCatchMessage;
                    StringBuilder dealUserMessage;

                    //进行修剪，获取到靠近消火栓的线
                    var searchSuitableLine = DealWithTheRoom(new List<Room> { returnDoorPoints }, venueView, out dealCatchMessage, out dealUserMessage);

                    if (dealCatchMessage.Length > 0)
                    {
                        catchMessage.AddLine(dealCatchMessage);
                    }

                    if (dealUserMessage.Length > 0)
                    {
                        catchMessage.AddLine(dealCatchMessage);
                    }

                    var nearLine = WaterLine.GetNearLine(project, searchSuitableLine.GetLinesByCurves());
                    project = nearLine.GetEndPoint(0);

                    FamilyInstance familyInstance_ = null;

                    Pipe truePipe_ = null;

                    StringBuilder createCatchMessage;
                    StringBuilder createUserMessage;

                    var returnPoint = CreatingHydrantsAndRisers2(level, returnDoorPoints, project, nearLine,
                    gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance_, ref truePipe_);

                    if (createCatchMessage.Length > 0)
                    {
                        catchMessage.AddLine(createCatchMessage);
                    }

                    if (createUserMessage.Length > 0)
                    {
                        userMessage.AddLine(createUserMessage);
                    }

                    sucessfulPoints.Add(returnPoint);
                    judge = true;
                }
                else
                {
                    continue;
                }
            }

            //容器用于存放测试不同房间消火栓覆盖情况
            var infoList = new List<PointInformationClass>();

            // The second round runs only when no door's projection fell inside a room.
            if (judge)
            {

            }
            else
            {
                //存放房间
                var rooms_ = new List<Room>();

                // Per remembered door: ReturnFitPoint looks from the projection toward the
                // farthest parallel edge of the eligible rooms and returns a wall point there,
                // also filling farLine_ and farRoom for the build call.
                foreach (var pointInformation in sendMeassageDoor)
                {
                    var nearLine = pointInformation.Key;
                    //当门对侧无消火栓布置时，找靠近门反方向的房间，进行消火栓布置
                    var project = pointInformation.Value;
                    PointInformationClass pointInfo = new PointInformationClass();
                    Line farLine_ = null;
                    Room farRoom = null;

                    StringBuilder fitCatchMessage;
                    StringBuilder fitUserMessage;

                    //得到房间的位置
                    var returnPoit = this.ReturnFitPoint(project, nearLine, rooms, venueView, ref farLine_, ref farRoom, out fitCatchMessage, out fitUserMessage);

                    if (fitCatchMessage.Length > 0)
                    {
                        catchMessage.AddLine(fitCatchMessage);
                    }

                    if (fitUserMessage.Length > 0)
                    {
                        userMessage.AddLine(fitUserMessage);
                    }

                    // A null point means ReturnFitPoint found no parallel edge, and this door adds
                    // nothing.
                    if (returnPoit != null)
                    {
                        var coverData2 = new FireHydrantInfo(commandData, returnPoit, venueView as ViewPlan,
                             roomCurves.MergeCollection(), coverData);

                        StringBuilder coverMessage;

                        //计算该作用域下是否满足双栓覆盖作用域
                        var returnPoitspfireCover
                        = FireHydrantLayout.GetFireCoverage(coverData2, out coverMessage);

                        //该线中双栓覆盖的情况
                        var isDoubleBoltCover = returnPoitspfireCover.IsDoubleBoltCover(doorsAndcurves);

                        // When coverage from that far point alone reaches double coverage of the
                        // rooms, a cabinet is created there on farLine_ inside farRoom.
                        if (isDoubleBoltCover)
                        {
                            FamilyInstance familyInstance_ = null;

                            Pipe truePipe_ = null;

                            StringBuilder createCatchMessage;
                            StringBuilder createUserMessage;

                            var returnPoint = this.CreatingHydrantsAndRisers2(level, farRoom, returnPoit,
                            farLine_, gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance_, ref truePipe_);

                            if (createCatchMessage.Length > 0)
                            {
                                catchMessage.AddLine(createCatchMessage);
                            }

                            if (createUserMessage.Length > 0)
                            {
                                userMessage.AddLine(createUserMessage);
                            }

                            sucessfulPoints.Add(returnPoint);
                            judge = true;
                        }
                        else
                        {
                            //单栓覆盖情况
                            pointInfo.xyz = returnPoit;
                            // Otherwise the far point becomes a candidate holding its own coverage
                            // polygons, plus the projections and lines of the other doors; the
                            // current door's projection is left out by the 0.001 equality test, so
                            // a single-door group gets a candidate with nothing to pair.
                            pointInfo.room = farRoom;
                            pointInfo.roomCurveList = returnPoitspfireCover;
                            Dictionary<XYZ, Line> sendPointSend = new Dictionary<XYZ, Line>();

                            //过滤
                            foreach (var item in sendMeassageDoor)
                            {
                                var xParameterItem = item.Value;

                                if (project.IsEqual(xParameterItem, 0.001))
                                {
                                    continue;
                                }
                                else
                                {
                                    sendPointSend.Add(item.Value, item.Key);
                                }
                            }
                            pointInfo.xyzListAndLine = sendPointSend;
                            infoList.Add(pointInfo);
                        }
                    }
                }

                //轮流点位
                if (judge)
                {
                    // A cabinet placed in the second round is announced with a dialog here, and
                    // the third round is skipped.
                    TaskDialog.Show(",", "创建成功");
                }
                else
                {
                    // Third round: for a candidate, the coverage from one of the other door
                    // projections is added to the candidate's coverage and merged. At the first
                    // pair that reaches double coverage, a cabinet is made at that door projection
                    // with its stored line, inside the room that contains the point, and the
                    // search for that candidate stops; once one is built, judge ends the outer
                    // loop too.
                    foreach (var item in infoList)
                    {
                        foreach (var informatioItem in item.xyzListAndLine)
                        {
                            var item_ = informatioItem.Key;

                            var item2_ = informatioItem.Value;
                            var coverData_3 = new FireHydrantInfo(commandData, item_, venueView as ViewPlan,
                             roomCurves.MergeCollection(), coverData);

                            StringBuilder coverMessage;

                            //单栓覆盖情况
                            var returnWaterList2 = FireHydrantLayout.GetFireCoverage(coverData_3, out coverMessage);

                            if (coverMessage.Length > 0)
                            {
                                catchMessage.AddLine(coverMessage);
                            }

                            returnWaterList2.AddRange(item.roomCurveList);
                            JtCurve.MergeGroups(ref returnWaterList2);

                            var isDoubleBoltCover = returnWaterList2.IsDoubleBoltCover(doorsAndcurves);

                            if (isDoubleBoltCover)
                            {
                                Room stairRoom = null;
                                foreach (var room in rooms)
                                {
                                    var partitionFireEntityLine = room.GetCurve().MergeCollection();
                                    partitionFireEntityLine.SetCurvesZ(item_.Z);
                                    if (item_.IsInPolygon(partitionFireEntityLine))
                                    {
                                        stairRoom = room;
                                        break;
                                    }
                                }

                                if (stairRoom != null && stairRoom.Id != null)
                                {
                                    FamilyInstance familyInstance_ = null;

                                    Pipe truePipe_ = null;

                                    StringBuilder createCatchMessage;
                                    StringBuilder createUserMessage;

                                    var returnPoint = this.CreatingHydrantsAndRisers2(level, stairRoom, item_,
                                    item2_, gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance_, ref truePipe_);

                                    if (createCatchMessage.Length > 0)
                                    {
                                        catchMessage.AddLine(createCatchMessage);
                                    }

                                    if (createUserMessage.Length > 0)
                                    {
                                        userMessage.AddLine(createUserMessage);
                                    }

                                    sucessfulPoints.Add(returnPoint);
                                    judge = true;
                                }

                                break;
                            }
                        }

                        if (judge)
                        {
                            break;
                        }
                    }

                }

                // When none of the three rounds placed a cabinet, the same text goes into both
                // builders.
                if (!judge)
                {
                    catchMessage.AddLine("该模型满足不了单栓覆盖要求，请检查");

                    userMessage.AddLine("该模型满足不了单栓覆盖要求，请检查");
                }
            }
            return sucessfulPoints;
        }

        /// <summary>
        /// 双层单栓
        /// </summary>
        /// <param name="processingLines"></param>
        /// <param name="levelAndRoomList">标高 与 房间</param>
        /// <param name="stairRoom"></param>
        /// <param name="coverData">消火栓覆盖的规则</param>
        /// <param name="doorAndPoints"></param>
        /// <param name="gateValveSymbol">消火栓栓头族类型</param>
        /// <param name="catchMessage">消火栓记录的信息</param>
        /// <param name="userMessage">消火栓布置信息</param>
        public void DoubleLayerSingleBolt(List<Curve> processingLines,
           Dictionary<Level, List<Room>> levelAndRoomList, Room stairRoom, CoverData coverData, Dictionary<FamilyInstance, XYZ> doorAndPoints,
           FamilySymbol gateValveSymbol, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Places one cabinet for rooms spread over two levels linked by stairRoom, trying
            // three ways in turn. First, a cabinet at the wall nearest a door when the route from
            // it through the stairs to the far corner of the other level is under 27 m. Failing
            // that, a cabinet on the door's level at a stair-room wall that faces a neighbouring
            // room. Finally SingleLayerSingleBolt2 runs for each level on its own.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            var judge = false;

            XYZ nearDoor = null;

            //楼梯间的门
            var returnPoint = stairRoom.GetDoors(Doc).First();

            if (returnPoint == null || returnPoint.Id == null)
            {
                nearDoor = stairRoom.GetPoint();
            }
            else
            {
                nearDoor = returnPoint.GetPoint();
            }


            var processLines_ = new List<Curve>();

            var startGo = true;


            // First way, per door until a cabinet is made.
            foreach (var item in doorAndPoints)
            {
                var doorPoint = item.Value;
                var doorItem = item.Key;

                //得到当前的门的底所在的标高
                var levelItem = Doc.GetElement(doorItem.LevelId) as Level;

                XYZ farRoomFirst = null;

                //查询另一个标高上的房间
                List<Room> farRooms = new List<Room>();

                // farRooms becomes the rooms of the first level in the map that is not the door's
                // level; with two levels that is the other storey.
                foreach (var LevelRoom in levelAndRoomList)
                {
                    if (levelItem.Id == LevelRoom.Key.Id)
                    {
                        continue;
                    }
                    else
                    {
                        farRooms = LevelRoom.Value;
                        break;
                    }
                }

                if (farRooms != null && farRooms.Count > 0)
                {
                    //门对面的边边角角
                    var farCurvesFirst = new List<XYZ>();

                    //房间线
                    var totalFarCurves = new List<Curve>();
                    // The far rooms' outlines are offset by 30 mm and pooled; GetFarLine then
                    // takes the line farthest from nearDoor, and its start point stands for the
                    // far corner of the other level.
                    foreach (var room in farRooms)
                    {
                        var farCurves = room.GetCurve().MergeCollection();

                        //偏移当前房间
                        CurveLoop curveLoop = new CurveLoop();
                        farCurves.ForEach(x => curveLoop.Append(x));
                        var farCurve = CurveLoop.CreateViaOffset(curveLoop, JtUnitConversion.MmToFoot(30), XYZ.BasisZ.Negate());
                        var farCurves_ = farCurve.ToList();
                        totalFarCurves.AddRange(farCurves_);
                    }

                    StringBuilder farMessage;

                    //离楼梯门最远的线条
                    var sortLines = GetFarLine(totalFarCurves, nearDoor, out farMessage);

                    if (farMessage.Length > 0)
                    {
                        catchMessage.AddLine(farMessage);
                    }

                    farRoomFirst = sortLines.GetEndPoint(0);

                    //点位高度不一致
                    nearDoor = nearDoor.UniteZ(0);
                    doorPoint = doorPoint.UniteZ(0);
                    farRoomFirst = farRoomFirst.UniteZ(0);

                    //门所在的房间
                    Room doorFirst = null;

                    // The door's room is its ToRoom, or its FromRoom when ToRoom is null; the door
                    // point is then projected onto that room's boundary line nearest it, so the
                    // route starts on a wall.
                    if (doorItem.ToRoom != null && doorItem.ToRoom.Id != null)
                    {
                        doorFirst = doorItem.ToRoom;
                    }
                    else if (doorItem.FromRoom != null && doorItem.FromRoom.Id != null)
                    {
                        doorFirst = doorItem.FromRoom;
                    }

                    if (doorFirst != null && doorFirst.Id != null)
                    {
                        //该房间下的线段
                        var frontLines_ = doorFirst.GetCurve().MergeCollection();

                        var doorLine = WaterLine.GetNearLine(doorPoint, frontLines_.GetLinesByCurves());

                        doorLine = doorLine.UniteZ(doorPoint.Z);
                        var closestPoint = doorPoint.GetProject(doorLine);

                        doorPoint = closestPoint;
                    }

                    // distanceG is a field and is computed only while it is still 0, so the first
                    // door's result is reused for every later door and later call. A result of 0,
                    // which CalculateTheDistance returns whenever a point falls outside its
                    // polygon, is recomputed next time and does not pass the 27 m test below.
                    if (this.distanceG == 0)
                    {
                        StringBuilder distanceCatchMessage;
                        StringBuilder distanceUserMessage;

                        this.distanceG = CalculateTheDistance(stairRoom, doorPoint, farRoomFirst, levelAndRoomList, out distanceCatchMessage, out distanceUserMessage);

                        if (distanceCatchMessage.Length > 0)
                        {
                            catchMessage.AddLine(distanceCatchMessage);
                        }

                        if (distanceUserMessage.Length > 0)
                        {
                            userMessage.AddLine(distanceUserMessage);
                        }
                    }

                    // 88.58267716535433 is in feet and equals 27 m (27 / 0.3048). The route length
                    // from CalculateTheDistance is compared against it in feet. The risers are
                    // placed here only when that route was found and is shorter than 27 m.
                    if (this.distanceG > 0 && this.distanceG < 88.58267716535433)
                    {
                        //处理墙上的消火栓信息
                        var doorWall = doorItem.Host as Wall;
                        var doorWallLines_ = JtElement.GetCurve(doorWall).GetLine();

                        //靠近的线条
                        var nearLine = WaterLine.GetNearLine(doorPoint, processingLines.GetLinesByCurves());
                        // The insert point is the start of the processingLines entry nearest the
                        // door; the caller built those lines from the trimmed walls of the
                        // same-level rooms.
                        var endPoint = nearLine.GetEndPoint(0);

                        FamilyInstance familyInstance = null;

                        Pipe nearPipe = null;

                        StringBuilder createCatchMessage;
                        StringBuilder createUserMessage;

                        // The cabinet goes on the door's level inside the door's room, and the
                        // first success ends the first way.
                        var point = CreatingHydrantsAndRisers2(levelItem, doorFirst, endPoint,
                            nearLine, gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance, ref nearPipe);

                        if (createCatchMessage.Length > 0)
                        {
                            catchMessage.AddLine(createCatchMessage);
                        }

                        if (createUserMessage.Length > 0)
                        {
                            userMessage.AddLine(createUserMessage);
                        }

                        judge = true;
                        break;
                    }
                }
                else
                {
                    catchMessage.AddLine("没有找到其他楼层的房间，请检查");
                    userMessage.AddLine("没有找到其他楼层的房间，请检查");
                }
            }

            // Success of the first way is reported by a dialog; otherwise the second way searches
            // on the door's level around the stair room.
            if (judge)
            {
                TaskDialog.Show("a", "说明进了");
            }
            else
            {
                //只找同一个层的数据

                //定义默认的值
                nearDoor = stairRoom.GetDoors(Doc).First().GetPoint();

                var venueView = stairRoom.GetViewPlan(Doc);

                StringBuilder dealCatchMessage;
                StringBuilder dealUserMessage;

                //返回的线条
                var returnLines_ =
                    DealWithTheRoom(new List<Room> { stairRoom }, venueView, out dealCatchMessage, out dealUserMessage);

                if (dealCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(dealCatchMessage);
                }

                if (dealUserMessage.Length > 0)
                {
                    userMessage.AddLine(dealUserMessage);
                }

                //门最近的线条
                foreach (var item in doorAndPoints)
                {
                    var doorItem = item.Key;
                    var doorLevel = Doc.GetElement(doorItem.LevelId) as Level;
                    var doorPoint = item.Value;

                    var doorLine = WaterLine.GetNearLine(nearDoor, returnLines_.GetLinesByCurves());
                    //消火栓门打开点
                    var pointDoor = doorLine.GetEndPoint(0);

                    //得到楼梯间的点位
                    var stairRoomPoint = stairRoom.GetPoint();

                    //得到另一个标高中的房间
                    var tureLevel = new List<Room>();
                    // tureLevel is the room list of the first level other than the door's, as in
                    // the first way.
                    foreach (var item_ in levelAndRoomList)
                    {
                        if (doorLevel.Id == item_.Key.Id)
                        {
                            continue;
                        }
                        else
                        {
                            tureLevel = item_.Value;
                            break;
                        }
                    }

                    if (tureLevel != null && tureLevel.Count > 0)
                    {
                        //门对面的边边角角
                        var farCurves = new List<XYZ>();

                        //房间线
                        var totalFarCurves = new List<Curve>();
                        // These outlines are not offset this time; the line farthest from nearDoor
                        // again gives farRoomFirst.
                        foreach (var room in tureLevel)
                        {
                            var farCurves_ = room.GetCurve().MergeCollection();

                            farCurves_.LineGroupSorting();

                            totalFarCurves.AddRange(farCurves_);
                        }

                        StringBuilder farMessage;

                        //距离楼梯门最远的线条
                        var sortLines = GetFarLine(totalFarCurves, nearDoor, out farMessage);

                        if (farMessage.Length > 0)
                        {
                            catchMessage.AddLine(farMessage);
                        }

                        var farRoomFirst = sortLines.GetEndPoint(0);

                        //总距离计算
                        var distanceMeters = stairRoomPoint.DistanceTo(pointDoor) + nearDoor.DistanceTo(farRoomFirst);

                        // The sum is in feet: stair room point to pointDoor plus stair door to far
                        // corner. It is not held against 27 m here; it only skips the door when
                        // both distances are zero.
                        if (distanceMeters == 0)
                            continue;

                        // The stair room outline is cleaned, sorted into a loop and offset by the
                        // width of its first bounding wall, giving lines one wall thickness away
                        // from the room's boundary.
                        var neighborhoodLine_ =
                            stairRoom.GetCurve().MergeCollection();
                        neighborhoodLine_.HandleCurves();

                        neighborhoodLine_.LineGroupSorting();

                        var wall = stairRoom.GetBoundsIsWall(Doc).MergeCollection().First();

                        var wallWidth = wall.Width;

                        CurveLoop curveLoop_ = new CurveLoop();
                        neighborhoodLine_.ForEach(x => curveLoop_.Append(x));
                        var farCurve_ = CurveLoop.CreateViaOffset(curveLoop_, wallWidth, XYZ.BasisZ.Negate());

                        //得到靠近的线条
                        Line farLine_ = null;
                        // farLine_ is the first offset line that is parallel to doorLine and less
                        // than 300 mm from it.
                        foreach (var curve in farCurve_)
                        {
                            var line = curve.GetLine();
                            doorLine = doorLine.UniteZ(line.GetEvaluate().Z);

                            if (line.IsParallel(doorLine) && line.GetDistance(doorLine) < JtUnitConversion.MmToFoot(300))
                            {
                                farLine_ = line;
                                break;
                            }
                        }

                        if (farLine_ != null)
                        {
                            //得到该墙相距的那块区域
                            Room pRoom = null;
                            // The rooms field is set to the rooms of the door's level, and the
                            // first of them with a boundary edge parallel to and overlapping
                            // farLine_ becomes pRoom.
                            foreach (var level in levelAndRoomList)
                            {
                                var tureLevel_ = level.Key;
                                if (doorLevel.Id == tureLevel_.Id)
                                {
                                    rooms = level.Value;
                                    break;
                                }
                            }

                            // A room is accepted as soon as one of its edges overlaps farLine_;
                            // the outer break then stops the search at that room.
                            foreach (var room in rooms)
                            {
                                //得到房间线条
                                var roomLine = room.GetCurve().MergeCollection();
                                roomLine.HandleCurves();

                                foreach (var curve in roomLine)
                                {
                                    var line = curve.GetLine();
                                    if (line.IsParallel(farLine_))
                                    {
                                        if (line.GetOverlappingLine(farLine_) != null)
                                        {
                                            pRoom = room;
                                            break;
                                        }
                                    }
                                }

                                if (pRoom != null && pRoom.Id != null)
                                {
                                    break;
                                }
                            }

                            if (pRoom != null && pRoom.Id != null)
                            {
                                FamilyInstance familyInstance = null;

                                Pipe pipe = null;

                                StringBuilder createCatchMessage;
                                StringBuilder createUserMessage;

                                // The cabinet is created at pointDoor with farLine_ as its
                                // reference line, inside pRoom on the door's level, and the first
                                // success ends the loop.
                                var point_ = CreatingHydrantsAndRisers2(doorLevel, pRoom, pointDoor,
                                farLine_, gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance, ref pipe);

                                if (createCatchMessage.Length > 0)
                                {
                                    catchMessage.AddLine(createCatchMessage);
                                }

                                if (createUserMessage.Length > 0)
                                {
                                    catchMessage.AddLine(createUserMessage);
                                }

                                judge = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

            }

            if (judge)
            {

            }
            else
            {
                // Third way: each level is laid out on its own by SingleLayerSingleBolt2, given
                // that level's filled regions, a one-entry level map, and the points of all doors
                // from both levels.
                foreach (var item in levelAndRoomList)
                {
                    var levelAndRoomList_ = new Dictionary<Level, List<Room>>();
                    levelAndRoomList_.Add(item.Key, item.Value);

                    var doorAndPoints_ = new List<XYZ>();
                    doorAndPoints_.AddRange(doorAndPoints.Values);

                    var partitionFireEntityList = new BasemenFireHydrantCmd().GetFilledRegion(item.Key.Id, item.Value, item.Key.Elevation);
                    //分区的线
                    var partitionFireEntityLine = new List<List<Curve>>();
                    foreach (var partitionFireEntity in partitionFireEntityList)
                    {
                        partitionFireEntityLine.Add(partitionFireEntity.FilledCurves);
                    }

                    StringBuilder userMessage2;
                    StringBuilder catchMessage2;

                    SingleLayerSingleBolt2(partitionFireEntityLine, levelAndRoomList_, doorAndPoints_,
                        coverData, gateValveSymbol, out userMessage2, out catchMessage2);

                    if (userMessage2.Length > 0)
                    {
                        userMessage.AddLine(userMessage2);
                    }

                    if (catchMessage2.Length > 0)
                    {
                        catchMessage.AddLine(catchMessage2);
                    }
                }

            }
        }

        /// <summary>
        /// 计算消火栓距离
        /// </summary>
        /// <param name="stairRoom">楼梯房间线</param>
        /// <param name="firePoint">消火栓点位</param>
        /// <param name="farPointElse">面对面的消火栓信息</param>
        /// <param name="levelAndRoomList">层与房间的值</param>
        /// <param name="catchMessage">消火栓记录的信息</param>
        /// <param name="userMessage">消火栓布置信息</param>
        /// <returns></returns>
        public double CalculateTheDistance(Room stairRoom, XYZ firePoint, XYZ farPointElse, Dictionary<Level, List<Room>> levelAndRoomList, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Measures a route in feet: an A* path from firePoint to the stair outline within the
            // stair-level rooms, plus 1.5 times the stair outline length, plus a second path from
            // farPointElse to the stair outline within the other levels' rooms drawn at the stair
            // level's height. For example paths of 30 ft and 25 ft with a 20 ft stair outline give
            // 30 + 30 + 25 = 85 ft, which is under the 27 m limit DoubleLayerSingleBolt applies.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            //避难距离

            var distanceMeters_ = 0d;


            //算出楼梯所在的标高
            var stairLevel = stairRoom.Level;

            //房间集合
            var stairRooms = new List<Room>();
            //对面的位置
            var farRooms = new List<Room>();

            //点击消火栓门的标高
            Level doorLevel = null;

            var farRoomPoint = new List<Room>();

            //分出这两个房间所在的地方
            foreach (var item in levelAndRoomList)
            {
                if (item.Key.Id == stairLevel.Id)
                {
                    stairRooms = item.Value;
                }
                else
                {
                    //门点击的标高
                    doorLevel = item.Key;

                    farRooms = item.Value;

                    farRoomPoint.AddRange(item.Value);
                }
            }

            //楼梯的线
            var stairLine_ = new List<Curve>();

            //楼梯线所在的标高
            //把楼梯线赋值到该标高下
            var stairDistance_ = GetStair(stairRoom, stairRoom.Level, ref stairLine_);

            // GetStair has just filled stairLine_ with the stair outline and returned its
            // flattened length; the fire point and those lines are now set to the stair level's
            // elevation so the path search works in that plane.
            firePoint = firePoint.UniteZ(stairLevel.Elevation);

            WaterLine.SetCurvesZ(stairLine_, stairLevel.Elevation);

            StringBuilder roomCatchMessage;
            StringBuilder roomUserMessage;

            //消火栓点位所在的房间
            var doorRoom = WaterGetRoomCurves.GetRoomLineList(stairRooms, Doc, stairLevel.Elevation, out roomCatchMessage, out roomUserMessage);

            if (roomCatchMessage.Length > 0)
            {
                catchMessage.AddLine(roomCatchMessage.ToString());
            }

            if (roomUserMessage.Length > 0)
            {
                userMessage.AddLine(roomUserMessage);
            }

            //判断点位在哪个房间，然后方便计算
            if (firePoint.IsInPolygon(doorRoom, true))
            {
                //计算门与楼梯的最短距离
                var allWalkRoom =
                    SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan, doorRoom, 200);

                // The walk map is built from Doc.ActiveView cast with as to ViewPlan, so the
                // result depends on the view that is active when the command runs, together with
                // the outline of the stair-level rooms.
                var safePath = SafePath.GetPath(Doc, firePoint, stairLine_,
                    allWalkRoom,
                    out var stairPoints, 600, 200, SearchType.ASTAR);

                //计算门与楼梯的距离
                var distanceFeet_ = 0d;

                // The lengths of the path segments are summed; a null or empty path leaves 0 for
                // this leg.
                if (safePath != null && safePath.Count > 0)
                {
                    foreach (var path in safePath)
                    {
                        var start_ = path.Start;
                        var end_ = path.End;

                        distanceFeet_ = distanceFeet_ + path.Length;
                    }
                }

                //对面房间的边边角角
                var farP = farPointElse;

                StringBuilder farCatchMessage;
                StringBuilder farUserMessage;

                var farRoom = WaterGetRoomCurves.GetRoomLineList(farRoomPoint, Doc, stairLevel.Elevation, out farCatchMessage, out farUserMessage);

                if (farCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(farCatchMessage.ToString());
                }

                if (farUserMessage.Length > 0)
                {
                    userMessage.AddLine(farUserMessage);
                }

                //找出处于那个片区区域，则另外处理
                if (farP.IsInPolygon(farRoom, true))
                {
                    // The far point must also lie inside the pooled outline of the other levels'
                    // rooms; only then is the total formed. Otherwise the message is recorded and
                    // the method returns 0.
                    var farAllWalkRoom =
                        SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan, farRoom, 200);

                    farP = farP.UniteZ(stairLevel.Elevation);

                    var safePath_ = SafePath.GetPath(Doc, farP, stairLine_, farAllWalkRoom, out var stairPoints2,
                        600, 200, SearchType.ASTAR);

                    var distanceFeet2_ = 0d;

                    if (safePath_ != null && safePath_.Count > 0)
                    {
                        foreach (var path in safePath_)
                        {
                            var start_ = path.Start;
                            var end_ = path.End;

                            distanceFeet2_ = distanceFeet2_ + path.Length;
                        }
                    }

                    // The stair outline length is weighted by 1.5 and added between the two
                    // walking legs.
                    distanceMeters_ = distanceFeet_ + stairDistance_ * 1.5 + distanceFeet2_;
                }
                else
                {
                    catchMessage.AddLine("线与要连接的点没在区域内");
                }
            }
            else
            {
                catchMessage.AddLine("线与要连接的点没在区域内");
            }


            // 0 is returned whenever either point lies outside its polygon, or the stair room
            // holds no stair to route to. The caller then takes it as no route.
            return distanceMeters_;
        }

        /// <summary>
        /// 单层双栓，一次创建两个消火栓
        /// </summary>
        /// <param name="trueRooms">房间</param>
        /// <param name="gateValveSymbol">消火栓栓头</param>
        /// <param name="coverData">覆盖数据库</param>
        /// <param name="trueLevel">真实标高</param>
        /// <param name="catchMessage">异常信息</param>
        /// <param name="userMessage">布置信息</param>
        /// <returns></returns>
        public Dictionary<FamilyInstance, Pipe> DoubleBoltCreation(List<Room> trueRooms,
                FamilySymbol gateValveSymbol, CoverData coverData, Level trueLevel, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Lays out cabinets on one level from the axis-aligned rectangle around the rooms'
            // outer shell. The shortest side and the gap to its opposite side pick the layout: two
            // cabinets at the short-side midpoints, points walked in from the short side by
            // RectangularDistribution, or the rectangle split in half lengthwise with that walk in
            // each half. Each point is snapped to a wall of an eligible room by GetRealPoint and
            // built by CreatingHydrantsAndRisers2.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            //存放被创建好的消火栓和立管
            var returnFireService = new Dictionary<FamilyInstance, Pipe>();

            //门廊
            var partitionFireEntityList = new BasemenFireHydrantCmd().GetFilledRegion(trueLevel.Id, trueRooms, trueLevel.Elevation);
            //分区的线
            var partitionFireEntityLine = new List<List<Curve>>();
            foreach (var item in partitionFireEntityList)
            {
                partitionFireEntityLine.Add(item.FilledCurves);
            }

            if (trueRooms != null && trueRooms.Count > 0)
            {
                StringBuilder wallCatchMessage;
                StringBuilder wallUserMessage;

                //找到公区房间的外壳
                var rectangular = TestFunction.TestClass1.RoomLineBuckleWall(Doc, trueRooms, trueLevel.Elevation, out wallCatchMessage, out wallUserMessage);

                if (wallCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(wallCatchMessage);
                }

                if (wallUserMessage.Length > 0)
                {
                    userMessage.AddLine(wallUserMessage);
                }

                StringBuilder rectangleUserMessage;
                StringBuilder rectangleCatchMessage;
                //按照要求创建矩形线，且标高赋值正确
                var processingRectangle = ProcessingEectangularCurves(rectangular, trueLevel, out rectangleUserMessage, out rectangleCatchMessage);
                //按照标准化的点位的标高进行赋值并且去掉z轴的偏移量
                processingRectangle.SetCurvesZ(trueLevel.Elevation);

                if (rectangleUserMessage.Length > 0)
                {
                    userMessage.AddLine(rectangleUserMessage);
                }

                if (rectangleCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(rectangleCatchMessage);
                }

                if (processingRectangle != null && processingRectangle.Count > 0)
                {
                    // The shortest side is searched on a copy of the rectangle, and its opposite
                    // side is then looked up in the original list by a 0.01 equality and parallel
                    // test.
                    var processingRectangle_ = processingRectangle.CopyCurves();
                    //找出长度最短的条线
                    Line sortLine = null;
                    var distance_ = double.MaxValue;
                    foreach (var processingLine in processingRectangle_)
                    {
                        var line = processingLine.GetLine();
                        if (line.Length < distance_)
                        {
                            distance_ = line.Length;
                            sortLine = line;
                        }
                    }

                    if (sortLine != null)
                    {
                        //设定消火栓覆盖区域距离为27m
                        var coverArea = 27d;
                        // Both limits are converted to feet, the unit of the line lengths they are
                        // compared with.
                        coverArea = JtUnitConversion.MToFoot(coverArea);
                        //设定消火栓距离最远边为20m
                        var farLength = 20d;
                        farLength = JtUnitConversion.MToFoot(farLength);

                        //找出对面的线，为了比较距离
                        Line distanceLine = null;
                        foreach (var processingOneLine in processingRectangle)
                        {
                            var line = processingOneLine.GetLine();
                            if (!line.IsEqual(sortLine, 0.01) && line.IsParallel(sortLine))
                            {
                                distanceLine = line;
                                break;
                            }
                        }

                        //该线与该线之间的距离
                        var distanceBetweenLines = 0d;

                        if (distanceLine != null)
                        {
                            // distanceBetweenLines is the rectangle's other dimension, the gap
                            // between the two short sides.
                            distanceBetweenLines = sortLine.GetDistance(distanceLine);

                            List<XYZ> xyzList = new List<XYZ>();

                            //对边的中点
                            var farPoint = distanceLine.GetEvaluate();

                            // Worked cases: a 12 m by 18 m rectangle gives 24 m < 27 m and 18 m <
                            // 20 m, so the two short-side midpoints; 12 m by 30 m gives 24 m < 27
                            // m but 30 m is not under 20 m, so RectangularDistribution; 15 m by 30
                            // m gives 30 m, not under 27 m, so the two halves are laid out apart.
                            var distanceIsMeet21 = sortLine.Length * 2;

                            //短边两倍小于27m，且两短边间距小于20m时，在两短边中点各布置一个
                            if (distanceIsMeet21 < coverArea && distanceBetweenLines < farLength)
                            {
                                xyzList.Add(sortLine.GetEvaluate());
                                xyzList.Add(distanceLine.GetEvaluate());
                            }
                            //短边两倍小于27m，两短边间距不小于20m时，沿矩形分布
                            else if (distanceIsMeet21 < coverArea)
                            {
                                StringBuilder distributionUserMessage;
                                StringBuilder distributionCatchMessage;

                                // farPoint, the midpoint of the opposite side, is the spot whose
                                // coverage ends the walk in RectangularDistribution; the halves
                                // below use the same farPoint and sortLine.
                                xyzList = RectangularDistribution(sortLine, farPoint, coverData, trueRooms, processingRectangle, trueLevel, out distributionUserMessage, out distributionCatchMessage);

                                if (distributionCatchMessage.Length > 0)
                                {
                                    catchMessage.AddLine(distributionCatchMessage);
                                }

                                if (distributionUserMessage.Length > 0)
                                {
                                    userMessage.AddLine(distributionUserMessage);
                                }
                            }
                            //短边两倍不小于27m时，将矩形分成两半分别布置
                            else
                            {
                                StringBuilder divideMessage;

                                // When the split fails its message is recorded and no points are
                                // added from this branch.
                                var lineList = DivideTheRectangleInHalf(sortLine, processingRectangle, out divideMessage);

                                if (divideMessage.Length > 0)
                                {
                                    catchMessage.AddLine(divideMessage);
                                }
                                else
                                {
                                    foreach (var lineItem in lineList)
                                    {
                                        StringBuilder distributionUserMessage;
                                        StringBuilder distributionCatchMessage;

                                        var xyz = RectangularDistribution(sortLine, farPoint, coverData, trueRooms, lineItem, trueLevel, out distributionUserMessage, out distributionCatchMessage);

                                        if (distributionCatchMessage.Length > 0)
                                        {
                                            catchMessage.AddLine(distributionCatchMessage);
                                        }

                                        if (distributionUserMessage.Length > 0)
                                        {
                                            userMessage.AddLine(distributionUserMessage);
                                        }

                                        xyzList.AddRange(xyz);
                                    }
                                }
                            }

                            if (xyzList != null && xyzList.Count > 0)
                            {
                                //栓点放到这些房间里面
                                var retifyRooms = new List<Room>();
                                // Points may only land in lobbies, aisles, and rooms whose names
                                // mark them as lift halls, community rooms or business rooms.
                                foreach (var item in trueRooms)
                                {
                                    if (item.IsLobby() || item.IsAisle() || IsWaitingHall(item) || IsCommunityRoom(item)
                                        || IsBusinessRoom(item))
                                    {
                                        retifyRooms.Add(item);
                                    }
                                }

                                //遍历所有消火栓点位
                                foreach (var point in xyzList)
                                {
                                    Line line1 = null;
                                    Room pointInRoom = null;

                                    // GetRealPoint snaps the point onto the nearest trimmed wall
                                    // of those rooms and hands back that wall line and its room
                                    // through the refs; a null point is skipped without a message.
                                    StringBuilder realCatchMessage;

                                    //得到真正的Room和真正的线
                                    //返回符合消火栓最佳得那个点
                                    var realXyz = GetRealPoint(point, retifyRooms, out realCatchMessage, ref line1, ref pointInRoom);

                                    if (realCatchMessage.Length > 0)
                                    {
                                        catchMessage.AddLine(realCatchMessage);
                                    }
                                    //如果不是空点再去布置消火栓
                                    if (realXyz != null)
                                    {
                                        //存放创建好的消火栓，和立管
                                        FamilyInstance familyInstance = null;
                                        Pipe truePipe = null;

                                        StringBuilder createCatchMessage;
                                        StringBuilder createUserMessage;

                                        //得到返回的消火栓点位
                                        var returnPoint = CreatingHydrantsAndRisers2(trueLevel, pointInRoom, realXyz, line1,
                                            gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance, ref truePipe);

                                        if (createUserMessage.Length > 0)
                                        {
                                            userMessage.AddLine(createUserMessage);
                                        }

                                        if (createCatchMessage.Length > 0)
                                        {
                                            catchMessage.AddLine(createCatchMessage);
                                        }

                                        //如果创建消火栓成功则添加
                                        if (familyInstance != null && familyInstance.Id != null)
                                        {
                                            if (truePipe != null && truePipe.Id != null)
                                            {
                                                returnFireService.Add(familyInstance, truePipe);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        catchMessage.AddLine("没有找到矩形线中长度最短的一根，请检查");
                    }
                }
                else
                {
                    catchMessage.AddLine("获取线组的矩形时失败");
                }
            }
            else
            {
                catchMessage.AddLine("未获取到该标高的公区房间，请检查");
                userMessage.AddLine("未获取到该标高的公区房间，请检查");
            }

            return returnFireService;
        }

        /// <summary>
        /// 得到真实的房间，点位，和准确点位
        /// </summary>
        /// <param name="referPoint"></param>
        /// <param name="roomList"></param>
        /// <param name="catchMessage"></param>
        /// <param name="trueLine"></param>
        /// <param name="trueRoom"></param>
        /// <returns></returns>
        public XYZ GetRealPoint(XYZ referPoint, List<Room> roomList, out StringBuilder catchMessage, ref Line trueLine, ref Room trueRoom)
        {
            // Scans the trimmed wall segments of the given rooms, set to referPoint's height, for
            // the one nearest referPoint. If referPoint lies on that segment it is returned as is;
            // otherwise the segment's start point is returned. trueLine and trueRoom are set to
            // the winner, and with no segments the method returns null and leaves the refs as
            // passed.
            catchMessage = new StringBuilder();
            XYZ returnPoint = null;

            var listDictionary = new Dictionary<Room, List<Curve>>();

            // The view comes from the first room and serves for clipping the walls of all rooms in
            // the list.
            var view = roomList.First().GetViewPlan(Doc);

            foreach (var room in roomList)
            {
                StringBuilder dealCatchMessage;
                StringBuilder dealUserMessage;

                List<Curve> trueLines = DealWithTheRoom(new List<Room>() { room }, view, out dealCatchMessage, out dealUserMessage);

                if (dealCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(dealCatchMessage);
                }

                if (dealUserMessage.Length > 0)
                {
                    catchMessage.AddLine(dealUserMessage);
                }

                listDictionary.Add(room, trueLines);
            }

            var distance = double.MaxValue;

            foreach (var item in listDictionary)
            {
                var lineItems = item.Value;

                lineItems.SetCurvesZ(referPoint.Z);
                foreach (var lineItem in lineItems)
                {
                    // A strictly smaller distance replaces the current best, so on a tie the
                    // segment met first keeps its place.
                    if (lineItem.Distance(referPoint) < distance)
                    {
                        distance = lineItem.Distance(referPoint);
                        trueLine = lineItem.GetLine();
                        trueRoom = item.Key;

                        if (referPoint.IsInLine(trueLine))
                        {
                            returnPoint = referPoint;
                        }
                        else
                        {
                            returnPoint = trueLine.GetEndPoint(0);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            return returnPoint;
        }

        /// <summary>
        /// 将矩形分成两半，变成两块区域
        /// </summary>
        /// <param name="sortLine">已知线条长度</param>
        /// <param name="curves">线组</param>
        /// <param name="catchMessage">异常信息</param>
        /// <returns></returns>
        public List<List<Curve>> DivideTheRectangleInHalf(Line sortLine, List<Curve> curves, out StringBuilder catchMessage)
        {
            // Splits a four-sided rectangle into two curve lists along the line joining its short
            // sides' midpoints. For a 30 m by 40 m rectangle with 30 m short sides, each half gets
            // one 40 m long side, the two 15 m half-segments of the short sides that touch it, and
            // the 40 m dividing line. When no side parallel to sortLine is found, the message is
            // set and an empty list comes back.
            catchMessage = new StringBuilder();

            var curvesList = new List<List<Curve>>();

            //找到与长度最短的平行的线
            Line lineParallel = null;
            foreach (var curve in curves)
            {
                var line = curve.GetLine();
                if (!line.IsEqual(sortLine, 0.01) && line.IsParallel(sortLine))
                {
                    lineParallel = line;
                    break;
                }
            }

            //为了找到中线
            var linesTwo_ = new List<Line>();

            if (lineParallel != null)
            {
                // linesTwo_ collects the sides equal to neither the short side nor its opposite
                // within 0.01, the two long sides for a rectangle.
                foreach (var curve in curves)
                {
                    var line = curve.GetLine();
                    if (line.IsEqual(lineParallel, 0.01) || line.IsEqual(sortLine, 0.01))
                    {
                        continue;
                    }
                    // The two long sides: each bounds one half.
                    linesTwo_.Add(line);
                }

                var linesTwo = new List<Line>();
                linesTwo.Add(lineParallel);
                linesTwo.Add(sortLine);

                var xyzList = new List<XYZ>();
                var lineDivde = new List<Line>();

                foreach (var line in linesTwo)
                {
                    var start = line.GetEvaluate();
                    var end = line.GetEndPoint(0);
                    var end1 = line.GetEndPoint(1);
                    xyzList.Add(start);
                    // Each short side is split at its midpoint into two half-segments; a half
                    // takes the two that meet its long side.
                    lineDivde.Add(Line.CreateBound(start, end));
                    lineDivde.Add(Line.CreateBound(start, end1));
                }

                if (xyzList != null && xyzList.Count == 2)
                {
                    //两短边中点的连线作为分割线
                    var dividingLine = Line.CreateBound(xyzList.First(), xyzList.Last());

                    foreach (var line in linesTwo_)
                    {
                        var middle = new List<Curve>();

                        middle.Add(line);

                        // A half-segment joins this half when JtLine.GetInterPoint finds it
                        // meeting the long side, that is, at the corner they share.
                        foreach (var lineItem in lineDivde)
                        {
                            var inPoint = JtLine.GetInterPoint(line, lineItem);
                            if (inPoint != null)
                            {
                                middle.Add(lineItem);
                            }
                        }
                        middle.Add(dividingLine);
                        curvesList.Add(middle);
                    }
                }
            }
            else
            {
                catchMessage.Append("没有找到宽边对面的线，请检查");
            }

            return curvesList;
        }

        /// <summary>
        /// 沿矩形分布消火栓点位
        /// </summary>
        /// <param name="sortLine"></param>
        /// <param name="farPoint"></param>
        /// <param name="coverData"></param>
        /// <param name="rooms"></param>
        /// <param name="curves"></param>
        /// <param name="level"></param>
        /// <param name="userMessage"></param>
        /// <param name="catchMessage"></param>
        /// <returns></returns>
        public List<XYZ> RectangularDistribution(Line sortLine,
        XYZ farPoint, CoverData coverData, List<Room> rooms, List<Curve> curves, Level level, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            // Walks candidate points from the midpoint of sortLine toward the center of curves,
            // first outMost in and then in 10 m steps. Each point inside the level's filled
            // regions is added and its coverage computed; the walk returns once a second point's
            // coverage contains farPoint, and stops when a point leaves the regions. Starting at
            // 17 m, points lie 17, 27 and 37 m in; if the 27 m and 37 m points both cover farPoint
            // the list holds three points.
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();

            var xyzList = new List<XYZ>();

            var venueView = level.GetViewPlan(Doc);

            //另一侧宽度覆盖要求
            var farWidth = 25d;
            farWidth = JtUnitConversion.MToFoot(farWidth);

            //距离消火栓最外层的火栓距离
            var outMost = 17d;
            outMost = JtUnitConversion.MToFoot(outMost);

            //找到标准化点位
            var sortLinePoint_ = sortLine.GetEvaluate();

            // The direction points from the short side's midpoint toward the center of the curves
            // passed in, so within a half it heads toward that half's center.
            var centerXyz = curves.GetRectangleCenter();
            var vectorDirection = Line.CreateBound(sortLinePoint_, centerXyz).Direction;

            // The rooms in the level's plan view feed the filled regions, which are rebuilt from
            // these same inputs on each pass of the loop.
            var rooms_ = new FilteredElementCollector(Doc, venueView.Id).OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();
            var jud = 0;

            var centerWidth = sortLine.Length / 2;
            while (true)
            {
                // When half the short side is 25 m or more, outMost is replaced by outMost squared
                // minus the half width squared before the point is placed; below 25 m it is left
                // alone.
                if (centerWidth < farWidth)
                {

                }
                else
                {
                    outMost = outMost * outMost - centerWidth * centerWidth;
                }

                //求得点位
                var fireHydrantPoint = sortLinePoint_ + outMost * vectorDirection;
                var partitionFireEntityList = new BasemenFireHydrantCmd().GetFilledRegion(level.Id, rooms_, level.Elevation);
                //分区的线
                var partitionFireEntityLine = new List<List<Curve>>();

                foreach (var item in partitionFireEntityList)
                {
                    partitionFireEntityLine.Add(item.FilledCurves);
                }

                // The point takes the height of the first region curve's midpoint so the
                // containment test compares it in that plane.
                fireHydrantPoint = fireHydrantPoint.UniteZ(partitionFireEntityLine.MergeCollection().First().GetEvaluate().Z);

                // A point outside the regions ends the walk, and the points gathered before it are
                // returned.
                if (!fireHydrantPoint.IsInPolygon(partitionFireEntityLine.MergeCollection()))
                {
                    break;
                }

                var coverData_ = new FireHydrantInfo(commandData, fireHydrantPoint, venueView as ViewPlan,
             partitionFireEntityLine.MergeCollection(), coverData);

                StringBuilder coverMessage;

                var pfireCover =
                    FireHydrantLayout.GetFireCoverage(coverData_, out coverMessage);

                if (coverMessage.Length > 0)
                {
                    catchMessage.AddLine(coverMessage);
                }

                // The point is kept before its coverage is checked, so points that do not reach
                // farPoint stay in the result.
                xyzList.Add(fireHydrantPoint);
                foreach (var coverLines_ in pfireCover)
                {
                    //如果满足另一侧的覆盖
                    if (farPoint.IsInPolygon(coverLines_))
                    {
                        jud = jud + 1;
                        break;
                    }
                }

                // jud counts passes across the whole walk, so the two covering points need not be
                // next to each other.
                if (jud == 2)
                {
                    return xyzList;
                }

                //每次向前推进10m
                var fitWidth_ = 10d;
                outMost = outMost + JtUnitConversion.MToFoot(fitWidth_);
            }

            return xyzList;
        }

        /// <summary>
        /// 处理矩形线
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="level"></param>
        /// <param name="userMessage"></param>
        /// <param name="catchMessage"></param>
        /// <returns></returns>
        public List<Curve> ProcessingEectangularCurves(List<Curve> curves, Level level, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            // Turns a shell outline into the four sides of its axis-aligned bounding rectangle. It
            // draws room boundary lines from a shifted copy of the outline, creates a temporary
            // room inside them, reads the room's bounding box in the level's plan view, then rolls
            // the whole transaction group back, so the model keeps nothing and only the computed
            // lines are returned.
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();


            //修正线的标高
            var venueView = level.GetViewPlan(Doc);

            //AABB长度
            var aABBListLength = new List<Curve>();

            //移动的方向
            var bBACloneList = new XYZ(1, 0, 0);

            //移动线条的线条
            var lineCloneAfter = curves.MoveCurves(bBACloneList, 10000);

            //线条移动后克隆
            var aABBList = lineCloneAfter.CopyCurves();

            //计算的时候赋给他
            Room room = null;

            using (var transactionGroup = new TransactionGroup(Doc, "消防水箱的创建与连接"))
            {
                transactionGroup.Start();

                //线条
                var modelCurveArray = new ModelCurveArray();

                //变为房间线
                var curveArrArray = new CurveArray();

                // The boundary lines are drawn from the copy that MoveCurves shifted by 10000
                // along +X; the rectangle corners are shifted by 10000 along −X further down.
                lineCloneAfter.ForEach(x => curveArrArray.Append(x));

                // CombinationGrouping splits the copy into connected groups; sorting by count puts
                // the group with the most curves first, and its first line seeds the room point.
                var upDateList = aABBList.CombinationGrouping();

                upDateList = upDateList.OrderByDescending(x => x.Count).ToList();

                using (var transaction = new Transaction(Doc, "创建房间"))
                {
                    transaction.Start();
                    modelCurveArray = Doc.Create.NewRoomBoundaryLines(venueView.SketchPlane, curveArrArray, venueView);

                    var sortPlane = upDateList.First();
                    var sortLine = sortPlane.First().GetLine();
                    var offsetYZDirection = sortLine.Direction.GetVertical();

                    //获取标准化的点位
                    var standardCenter = sortLine.GetEvaluate();

                    XYZ LastVectorMove = null;
                    // The seed point lies 100 mm from that line's midpoint, on whichever
                    // perpendicular side falls inside the group; NewRoom placed there fills the
                    // loop drawn by the boundary lines.
                    foreach (var vector in offsetYZDirection)
                    {
                        var angleOffset = standardCenter + JtUnitConversion.MmToFoot(100) * vector;

                        if (angleOffset.IsInPolygon(upDateList.First()))
                        {
                            LastVectorMove = angleOffset;
                            break;
                        }
                    }

                    var createPoint = default(XYZ);
                    if (LastVectorMove != null)
                    {
                        createPoint = LastVectorMove;
                    }

                    //创建房间
                    room = Doc.Create.NewRoom(level, createPoint.GetUV());
                    transaction.Commit();
                }

                var isLoopCreate = true;

                //围合矩形
                var r = room.get_BoundingBox(venueView);
                // Corners from the box: p1 is its max, p3 its min, p2 and p4 the other two, with Z
                // first set to 0. Being built from a bounding box, the sides follow the X and Y
                // axes whatever the outline's turn; a box from (0,0) to (40,25) gives sides 40 and
                // 25 long.
                var rectangularMax = r.Max;
                var rectangularMin = r.Min;

                rectangularMax = rectangularMax.UniteZ(0);
                rectangularMin = rectangularMin.UniteZ(0);

                var p1 = rectangularMax;
                var p2 = new XYZ(rectangularMin.X, rectangularMax.Y, rectangularMin.Z);
                var p3 = rectangularMin;
                var p4 = new XYZ(rectangularMax.X, rectangularMin.Y, rectangularMin.Z);

                // The shift direction is reversed so the corners are moved by 10000 along −X, then
                // set to the level's elevation.
                bBACloneList = bBACloneList.Negate();

                var p1_ = p1 + 10000 * bBACloneList;
                var p2_ = p2 + 10000 * bBACloneList;
                var p3_ = p3 + 10000 * bBACloneList;
                var p4_ = p4 + 10000 * bBACloneList;

                p1_ = p1_.UniteZ(level.Elevation);
                p2_ = p2_.UniteZ(level.Elevation);
                p3_ = p3_.UniteZ(level.Elevation);
                p3_ = p3_.UniteZ(level.Elevation);

                aABBListLength.Add(Line.CreateBound(p1_, p2_));
                aABBListLength.Add(Line.CreateBound(p2_, p3_));
                aABBListLength.Add(Line.CreateBound(p3_, p4_));
                aABBListLength.Add(Line.CreateBound(p4_, p1_));

                // Rolling back removes the boundary lines and the temporary room; the Line objects
                // built from the box are plain geometry and are returned.
                transactionGroup.RollBack();
            }

            return aABBListLength;
        }

        /// <summary>
        /// 得到真正的消火栓楼梯之间的长度
        /// </summary>
        /// <param name="room">房间</param>
        /// <param name="level">对应标高</param>
        /// <param name="stairCurves">楼梯的边界线</param>
        /// <returns></returns>
        public double GetStair(Room room, Level level, ref List<Curve> stairCurves)
        {
            // Returns the summed plan length of the outline of the first Stairs element found in
            // the room, and hands that outline back through stairCurves. Elements are gathered
            // over one storey height, measured from level up to the level GetTopLevel returns, in
            // the active view. With no Stairs it returns 0 and leaves stairCurves as passed.
            var distance = 0d;
            var nextLevel = level;
            var belowLevel = nextLevel.GetTopLevel(Doc);

            //一层的高度
            var floorHeight = belowLevel.Elevation - nextLevel.Elevation;

            //获取该房间的图元
            var ownStairRoomList = TestClass1.GetRoomElems(room, Doc, Doc.ActiveView, floorHeight, 0);

            Stairs stairRoom = null;

            // Only the first Stairs element found counts; other elements of the room are skipped.
            foreach (var item in ownStairRoomList)
            {
                if (item is Stairs)
                {
                    stairRoom = item as Stairs;
                    break;
                }
            }

            if (stairRoom != null && stairRoom.Id != null)
            {
                //获取楼梯的外边界的线
                var curves =
                    TestClass1.GetStairsCurve(stairRoom);

                stairCurves = curves;
                foreach (var curve in curves)
                {
                    var line = curve.GetLine();

                    line = line.UniteZ(0);

                    distance = distance + line.Length;
                }
            }

            return distance;
        }

        /// <summary>
        /// 映射点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public XYZ ReturnFitPoint(XYZ point, Line line, List<Room> roomList,
            View view, ref Line line1, ref Room pointInRoom, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            //判断最终的线与房间
            catchMessage = new StringBuilder();
            // Finds a wall point across the eligible rooms from a door projection. Among aisles,
            // lobbies, business and community rooms it takes the edge parallel to line that lies
            // farthest from point, holding the distance to 13.5 m. From that spot it looks along
            // the perpendicular for the farthest edge, which sets line1, the room pointInRoom, and
            // the start of the line of that room's 20 mm offset outline nearest its trimmed wall.
            // It returns null when no parallel edge exists.
            userMessage = new StringBuilder();

            XYZ returnPoint = null;

            //与门边平行且最远的房间边线
            Line farLine = null;

            var distance = double.MinValue;

            XYZ distanceXyz = null;

            //找出房间中与门边平行的边，取离门最远的那条边
            foreach (var room in roomList)
            {
                // Rooms that are not aisles, lobbies, business or community rooms are skipped in
                // both searches.
                if (room.IsAisle() || room.IsLobby() || IsBusinessRoom(room) || IsCommunityRoom(room))
                {

                }
                else
                {
                    continue;
                }

                var curveLines = room.GetCurve().MergeCollection();
                curveLines.SetCurvesZ(0);

                foreach (var curveLine in curveLines)
                {
                    if (curveLine.GetLine().IsParallel(line))
                    {
                        var projectPoint_ = point.GetProject(curveLine.GetLine());

                        if (projectPoint_.DistanceTo(point) > distance)
                        {
                            distance = projectPoint_.DistanceTo(point);
                            farLine = curveLine.GetLine();
                            distanceXyz = projectPoint_;
                        }
                    }
                }
            }

            if (point != null && distanceXyz != null)
            {
                //判断最远的点是否超过13.5
                var in_ = Line.CreateBound(point, distanceXyz).Direction;
                // For example a farthest edge 20 m away is cut back to the point 13.5 m from point
                // in the same direction, while an edge 10 m away is used where it was found.
                if (distance.FootToM() > 13.5)
                {
                    distanceXyz = point + JtUnitConversion.MToFoot(13.5) * in_;
                }
                //沿垂直方向找到最远的房间边线，使消火栓能极大的覆盖
                var vectorList = in_.GetVertical();

                // The search starts over for the farthest edge along the perpendicular of the
                // first search's direction.
                distance = double.MinValue;
                XYZ maximum = null;

                foreach (var room in roomList)
                {

                    if (!room.IsAisle() && !room.IsLobby() && !IsBusinessRoom(room) && !IsCommunityRoom(room))
                    {
                        continue;
                    }

                    var curveLinesCopys = room.GetCurve().MergeCollection();
                    curveLinesCopys.SetCurvesZ(0);

                    foreach (var curveLine in curveLinesCopys)
                    {
                        var projectPoint_ = distanceXyz.GetProject(curveLine.GetLine());

                        if (distanceXyz.DistanceTo(projectPoint_) <= 0.01)
                            continue;

                        var linksLine = Line.CreateBound(distanceXyz, projectPoint_);

                        // An edge counts only when the link from distanceXyz to its projection
                        // runs along the first perpendicular in either sense, within 0.001.
                        if (linksLine.Direction.GetNormal().IsEqual(vectorList.First(), 0.001) ||
                            linksLine.Direction.Negate().GetNormal().IsEqual(vectorList.First(), 0.001))
                        {
                            if (projectPoint_.DistanceTo(distanceXyz) > distance)
                            {
                                distance = projectPoint_.DistanceTo(distanceXyz);
                                line1 = curveLine.GetLine();
                                maximum = projectPoint_;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                //找到该点所在的房间
                foreach (var room in roomList)
                {
                    // The room containing the farthest perpendicular point becomes pointInRoom,
                    // the first match ending the search.
                    var lineCurves_ = room.GetCurve().MergeCollection();
                    lineCurves_.SetCurvesZ(maximum.Z);
                    if (maximum.IsInPolygon(lineCurves_, true))
                    {
                        pointInRoom = room;
                        break;
                    }
                }

                StringBuilder dealCatchMessage;
                StringBuilder dealUserMessage;

                //找到最近邻的那条线
                var blongtoRooms_ = DealWithTheRoom(new List<Room> { pointInRoom }, view, out dealCatchMessage, out dealUserMessage);

                if (dealCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(dealCatchMessage);
                }

                if (dealUserMessage.Length > 0)
                {
                    catchMessage.AddLine(dealCatchMessage);
                }


                //在房间的线里面找到于line最近的那根
                var nearLine = WaterLine.GetNearLine(maximum, blongtoRooms_.GetLinesByCurves());
                var nearLineStart = nearLine.GetEndPoint(0);

                var curves = pointInRoom.GetCurve().MergeCollection();

                // The room outline offset by 20 mm gives candidate lines; GetNearLineByLine picks
                // the one nearest nearLine and its start point is returned.
                CurveLoop curveLoop = new CurveLoop();
                curves.ForEach(x => curveLoop.Append(x));
                var farCurve_ = CurveLoop.CreateViaOffset(curveLoop, JtUnitConversion.MmToFoot(20), XYZ.BasisZ.Negate());

                var farCurveLines = farCurve_.ToList();

                var nearDistance = 0d;
                var terminal = WaterLine.GetNearLineByLine(nearLine, farCurveLines.GetLinesByCurves(), ref nearDistance);

                returnPoint = terminal.GetEndPoint(0);
            }
            return returnPoint;
        }

        /// <summary>
        /// 获取文档下的模型得外壳得墙
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        /// <returns></returns>
        public List<Wall> GetTheExteriorWallList(Document Doc, ViewPlan viewPlan)
        {
            // Wraps JtWall.GetOutWallIds for the given plan, fetching each id with as Wall, so an
            // id of some other element gives a null entry in the list.
            var exteriorWalls = new List<Wall>();

            var elementIds = JtWall.GetOutWallIds(Doc, viewPlan);

            foreach (var item in elementIds)
            {
                exteriorWalls.Add(Doc.GetElement(item) as Wall);
            }

            return exteriorWalls;
        }

        /// <summary>
        /// 放置消火栓与立管
        /// </summary>
        /// <param name="referLevel"></param>
        /// <param name="room"></param>
        /// <param name="point"></param>
        /// <param name="referLine"></param>
        /// <param name="gateValveSymbol"></param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        /// <param name="familyInstance"></param>
        /// <param name="truePipe"></param>
        /// <returns></returns>
        public XYZ CreatingHydrantsAndRisers2(Level referLevel, Room room, XYZ point, Line referLine, FamilySymbol gateValveSymbol,
                out StringBuilder catchMessage, out StringBuilder userMessage, ref FamilyInstance familyInstance, ref Pipe truePipe)
        {
            // Builds one cabinet and its riser against referLine. In order: it picks line_, the
            // room boundary segment parallel to and nearest referLine once segments on the room's
            // model lines are dropped; creates the cabinet at point, raises it 1100 mm and squares
            // it to referLine; flips, shifts and clamps it along referLine; corrects it if it ends
            // outside the room; runs JudgeTheFight; then draws the riser. familyInstance and
            // truePipe receive the results, and the cabinet's point is returned, or null when no
            // cabinet was made.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

            FamilyInstance returnFamilyInstance = null;

            try
            {
                // The point is set to the level's elevation so the new instance sits on
                // referLevel.
                point = point.UniteZ(referLevel.Elevation);

                Line line_ = null;

                var blongtoRooms_ = room.GetCurve().MergeCollection();

                blongtoRooms_.SetCurvesZ(referLine.GetEvaluate().Z);
                blongtoRooms_.SetCurvesZ(referLine.GetEvaluate().Z);

                // Boundary segments that lie on one of the room's model lines, parallel at zero
                // distance, are removed; i is reset to -1 after each removal so the scan restarts
                // from the first segment.
                var wall = room.GetModelCurve(Doc).MergeCollection();

                //把墙线删除

                for (int i = 0; i < blongtoRooms_.Count; i++)
                {
                    var judge = false;

                    foreach (var modelCurve in wall)
                    {
                        var modelLine = modelCurve.GetCurve().GetLine();
                        if (blongtoRooms_[i].GetLine().IsParallel(modelLine) && blongtoRooms_[i].GetLine().GetDistance(modelLine) == 0)
                        {
                            judge = true;
                            break;
                        }
                    }

                    if (judge)
                    {
                        blongtoRooms_.Remove(blongtoRooms_[i]);
                        i = -1;
                    }
                }

                // Of the remaining segments, only those parallel to referLine compete, and the
                // nearest becomes line_.
                double distance = double.MaxValue;

                //在房间的线里面找到于line最近的那根
                foreach (var curve in blongtoRooms_)
                {
                    var line = curve.GetLine();
                    //在线里面找到距离当前线距离最近的线

                    if (line.IsParallel(referLine))
                    {
                        if (line.GetDistance(referLine) < distance)
                        {
                            distance = line.GetDistance(referLine);
                            line_ = line;
                        }
                    }
                }

                // With no parallel segment nothing is created; the room id is reported in both
                // builders and the method returns null.
                if (line_ != null)
                {
                    //curve的方向
                    var referDirection = referLine.Direction;

                    using (var transaction = new Transaction(Doc, "创建消火栓箱和立管"))
                    {
                        transaction.Start();

                        returnFamilyInstance = WaterFamilyInstance.CreateInstance(Doc, point, gateValveSymbol, referLevel);

                        // The offset parameter is set to 1100 mm, the same height above the level
                        // the riser starts from further down.
                        returnFamilyInstance.GetParameter("偏移").Set(JtUnitConversion.MmToFoot(1100));

                        var point_ = returnFamilyInstance.GetPoint();

                        //转换当前这个族的平面法向量
                        var normal = returnFamilyInstance.FacingOrientation.GetNormal();

                        // When the facing is not perpendicular to referLine, the cabinet is turned
                        // about a vertical axis through point by the angle between a perpendicular
                        // of referLine's direction and its facing.
                        if (normal.IsVertical(referDirection))
                        {
                            //方向已满足，不旋转
                        }
                        else
                        {
                            var normal_ = referDirection.GetVertical().First();
                            var returnAngle = normal_.GetAngle(returnFamilyInstance.FacingOrientation, true);
                            ElementTransformUtils.RotateElement(Doc, returnFamilyInstance.Id, Line.CreateBound(point, new XYZ(point.X, point.Y, point.Z + 1)), returnAngle.AngleToRadian());
                            Doc.Regenerate();
                        }

                        transaction.Commit();
                    }

                    var ourListlines = new List<string>();
                    ourListlines.Add("大风_单双栓专用线");

                    // These are the family's auxiliary lines drawn in the named line style;
                    // JudgeTheFight reads the same lines to test for clashes with doors and
                    // windows.
                    var subordinateLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, returnFamilyInstance, ourListlines, "辅助线");

                    using (var transaction = new Transaction(Doc, "旋转与移动"))
                    {
                        transaction.Start();

                        var xyz_ = returnFamilyInstance.GetPoint();
                        var nearestDistance = 0d;
                        var collinearLine =
                            WaterLine.GetNearLineByLine(referLine, subordinateLine, ref nearestDistance);

                        var judgment = true;

                        XYZ midXyz = null;
                        XYZ linksTwo_ = null;
                        var normal_ = returnFamilyInstance.FacingOrientation.GetNormal();

                        // The connector whose axis runs along the facing, in either sense, is
                        // midXyz and another is linksTwo_. Both are set to line_'s height, and if
                        // midXyz is farther from line_ than linksTwo_, the cabinet is turned 180°
                        // about its own point.
                        foreach (Connector connector in returnFamilyInstance.MEPModel.ConnectorManager.Connectors)
                        {
                            //判断面对面法向量
                            var normal = connector.CoordinateSystem.BasisZ.GetNormal();
                            if (normal.IsEqual(normal_, 0.001) || normal.IsEqual(normal_.Negate(), 0.001))
                            {
                                midXyz = connector.Origin;
                            }
                            else
                            {
                                linksTwo_ = connector.Origin;
                            }

                            if (midXyz != null && linksTwo_ != null)
                            {
                                break;
                            }
                        }

                        //无法用原点计算，因为消火栓设定了偏移量
                        if (midXyz != null && linksTwo_ != null)
                        {
                            midXyz = midXyz.UniteZ(line_.GetEvaluate().Z);
                            linksTwo_ = linksTwo_.UniteZ(line_.GetEvaluate().Z);

                            if (line_.Distance(midXyz) > line_.Distance(linksTwo_))
                            {
                                var rotateAngle = 180.0;
                                ElementTransformUtils.RotateElement(Doc, returnFamilyInstance.Id, Line.CreateBound(xyz_, new XYZ(xyz_.X, xyz_.Y, xyz_.Z + 1)), rotateAngle.AngleToRadian());
                                Doc.Regenerate();
                            }
                        }

                        var wallLines = blongtoRooms_.GetLinesByCurves();

                        JtLine.Merge(ref wallLines);

                        var venueView =
                            referLevel.GetViewPlan(Doc, null, null, null);

                        // Two moves set the depth. The cabinet is first moved by the vector from
                        // referLine to the center of the room's bounding box, then moved back
                        // toward referLine until 130 mm remain. With point on referLine and the
                        // center 3 m away, it moves 3 m in, then 3 m less 130 mm back, ending 130
                        // mm from the line.
                        var rectangle = room.get_BoundingBox(venueView);

                        var min = rectangle.Min;
                        var max = rectangle.Max;

                        //房间包围框的对角线
                        var line1 = Line.CreateBound(min, max);
                        line1 = line1.UniteZ(referLine.GetEvaluate().Z);

                        //移动距离
                        var resultSecond = line1.GetEvaluate();
                        var midpointProjection = resultSecond.GetProject(referLine);

                        var line_1_ = Line.CreateBound(midpointProjection, resultSecond);

                        var forward_1_ = line_1_.Direction;
                        var legDistance = line_1_.Length;

                        ElementTransformUtils.MoveElement(Doc, returnFamilyInstance.Id, legDistance * forward_1_);
                        Doc.Regenerate();

                        //返回点被移动过，所以需要重新获取
                        var point_1 = returnFamilyInstance.GetPoint();
                        Doc.Regenerate();
                        point_1 = point_1.UniteZ(referLine.GetEvaluate().Z);

                        var project_ = point_1.GetProject(referLine);
                        var line_1 = Line.CreateBound(point_1, project_);
                        var forward_1 = line_1.Direction;

                        //靠近参照线，留出130mm
                        var lengthConut_1 = line_1.Length - JtUnitConversion.MmToFoot(130);
                        ElementTransformUtils.MoveElement(Doc, returnFamilyInstance.Id, lengthConut_1 * forward_1);
                        Doc.Regenerate();

                        // A connector whose projection falls outside referLine's ends pulls the
                        // cabinet along by the gap to the nearer end, so that connector's
                        // projection lands on that end.
                        var originPoint_1 = referLine.GetEndPoint(0);
                        var originPoint_2 = referLine.GetEndPoint(1);

                        //对超出参照线的接口进行移动
                        foreach (Connector connector in returnFamilyInstance.MEPModel.ConnectorManager.Connectors)
                        {
                            var connectorPoint = connector.Origin;
                            connectorPoint = connectorPoint.UniteZ(referLine.GetEvaluate().Z);
                            var projectPoint = connectorPoint.GetProject(referLine);
                            if (projectPoint.IsInLine(referLine))
                            {
                                continue;
                            }
                            else
                            {
                                var disstance = 0d;
                                var forward = default(XYZ);
                                if (projectPoint.DistanceTo(originPoint_1) < projectPoint.DistanceTo(originPoint_2))
                                {
                                    disstance = projectPoint.DistanceTo(originPoint_1);
                                    forward = Line.CreateBound(projectPoint, originPoint_1).Direction;
                                }
                                else
                                {
                                    disstance = projectPoint.DistanceTo(originPoint_2);
                                    forward = Line.CreateBound(projectPoint, originPoint_2).Direction;
                                }

                                if (disstance != 0 && forward != null)
                                {
                                    ElementTransformUtils.MoveElement(Doc, returnFamilyInstance.Id, disstance * forward);
                                    Doc.Regenerate();
                                }
                            }
                        }

                        var trueJudge = true;

                        // If the cabinet point still lies outside the room outline, it is moved
                        // along referLine toward the end farther from it, stopping 350 mm short of
                        // that end.
                        point_1 = returnFamilyInstance.GetPoint();
                        point_1 = point_1.UniteZ(referLine.GetEvaluate().Z);
                        if (point_1.IsInPolygon(blongtoRooms_))
                        {

                        }
                        else
                        {
                            var plus_1 = default(XYZ);
                            //向离点较远的端点移动
                            if (point_1.DistanceTo(originPoint_1) < point_1.DistanceTo(originPoint_2))
                            {
                                plus_1 = originPoint_2;
                            }
                            else
                            {
                                plus_1 = originPoint_1;
                            }

                            if (plus_1 != null)
                            {
                                var project_1 = point_1.GetProject(referLine);

                                //移动距离
                                var distance_1 = project_1.DistanceTo(plus_1) - JtUnitConversion.MmToFoot(350);
                                var line_2 = Line.CreateBound(project_1, plus_1);

                                ElementTransformUtils.MoveElement(Doc, returnFamilyInstance.Id, distance_1 * line_2.Direction);
                            }
                        }
                        transaction.Commit();
                    }
                }
                else
                {
                    catchMessage.AddLine($"所传入和房间线和点位参照线之间存在问题，请检查{room.Id?.ToString()}");

                    userMessage.AddLine($"所传入和房间线和点位参照线之间存在问题，请检查{room.Id?.ToString()}");
                }
            }
            catch (Exception e)
            {
                // A cabinet created before an exception stays in the model; returnFamilyInstance
                // is still set, so it is handled by the code below.
                JtException.ShowExceptionMessage(e);
                catchMessage.AppendLine(e.StackTrace);
            }

            if (returnFamilyInstance != null && returnFamilyInstance.Id != null)
            {

                //获取该消火栓的点位
                var xyzPlace = returnFamilyInstance.GetPoint();

                var roomsLine = room.GetCurve().MergeCollection();

                roomsLine.SetCurvesZ(xyzPlace.Z);

                // Outside the room outline after placement, the cabinet is pushed 245 mm toward
                // its projection on referLine and turned 180° about its own point, each step in
                // its own transaction.
                if (xyzPlace.IsInPolygon(roomsLine))
                {

                }
                else
                {
                    //实现外移
                    var project_ = xyzPlace.GetProject(referLine);
                    var line_ = Line.CreateBound(xyzPlace, project_);
                    var in_ = line_.Direction;
                    using (var transaction = new Transaction(Doc, "移动"))
                    {
                        transaction.Start();
                        ElementTransformUtils.MoveElement(Doc, returnFamilyInstance.Id, JtUnitConversion.MmToFoot(245) * in_);
                        transaction.Commit();
                    }

                    using (var transaction = new Transaction(Doc, "旋转"))
                    {
                        transaction.Start();
                        xyzPlace = returnFamilyInstance.GetPoint();

                        var rotateAngle = 180.0;
                        ElementTransformUtils.RotateElement(Doc, returnFamilyInstance.Id,
                            Line.CreateBound(xyzPlace, new XYZ(xyzPlace.X, xyzPlace.Y, xyzPlace.Z + 1)), rotateAngle.AngleToRadian());
                        transaction.Commit();
                    }
                }

                // JudgeTheFight runs when the cabinet's "标高" parameter names the room's level. It
                // may delete this cabinet and make another through a nested call of this method,
                // handing back the one that remains.
                var referLevel_ = Doc.GetElement(returnFamilyInstance.GetParameter("标高").AsElementId()) as Level;

                if (referLevel_.Id == room.Level.Id)
                {
                    StringBuilder fightCatchMessage;
                    StringBuilder fightUserMessage;

                    returnFamilyInstance = JudgeTheFight(Doc, returnFamilyInstance, room, referLine, gateValveSymbol, out fightCatchMessage, out fightUserMessage);

                    if (fightCatchMessage.Length > 0)
                    {
                        catchMessage.AddLine(fightCatchMessage);
                    }

                    if (fightUserMessage.Length > 0)
                    {
                        userMessage.AddLine(fightUserMessage);
                    }
                }

                //然后生成立管

                //用于判定真实的点位是否超过参照线

                var isTrue = true;

                XYZ truePoint = null;

                //获取消火栓连接点的最近的点位
                Connector nearConnector = null;

                // The connector whose projection onto referLine coincides with one of its ends,
                // within 0.001, becomes nearConnector, the first such ending the search.
                foreach (Connector connector in returnFamilyInstance.MEPModel.ConnectorManager.Connectors)
                {
                    var connectorPoint = connector.Origin;
                    connectorPoint = connectorPoint.UniteZ(referLine.GetEvaluate().Z);

                    var projectPoint = connectorPoint.GetProject(referLine);

                    if (projectPoint.IsEqual(referLine.GetEndPoint(0), 0.001) || projectPoint.IsEqual(referLine.GetEndPoint(1), 0.001))
                    {
                        if (projectPoint.IsEqual(referLine.GetEndPoint(0), 0.001))
                        {
                            nearConnector = connector;
                            truePoint = referLine.GetEndPoint(1);
                        }
                        else if (projectPoint.IsEqual(referLine.GetEndPoint(1), 0.001))
                        {
                            nearConnector = connector;
                            truePoint = referLine.GetEndPoint(0);
                        }
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                // The riser stands 200 mm out from the connector facing opposite nearConnector,
                // along that connector's axis. It runs from 1100 mm above the level to 500 mm
                // below the level above; with levels at 0 and 3000 mm it spans 1100 to 2500 mm.
                if (nearConnector != null && nearConnector.Origin != null)
                {
                    //获取消火栓最近点
                    var normal = nearConnector.CoordinateSystem.BasisZ;
                    Connector nearConnector_1 = null;
                    foreach (Connector connector in returnFamilyInstance.MEPModel.ConnectorManager.Connectors)
                    {
                        //找与该接口方向相反的接口
                        var originPoint = connector.CoordinateSystem.BasisZ;
                        if (normal.Negate().IsEqual(originPoint, 0.001))
                        {
                            nearConnector_1 = connector;
                            break;
                        }
                    }

                    //消火栓水平位置
                    var fireProofHorizPoint = nearConnector_1.Origin + JtUnitConversion.MmToFoot(200) * nearConnector_1.CoordinateSystem.BasisZ;
                    var topLevel = referLevel.GetTopLevel(Doc).Elevation - JtUnitConversion.MmToFoot(500);
                    var buttomLevel = referLevel.Elevation + JtUnitConversion.MmToFoot(1100);

                    //立管上
                    var point_1 = fireProofHorizPoint;
                    point_1 = point_1.UniteZ(buttomLevel);

                    var point_2 = fireProofHorizPoint;
                    point_2 = point_2.UniteZ(topLevel);

                    using (var transaction = new Transaction(Doc, "创建管道"))
                    {
                        transaction.Start();
                        // Pipe.Create uses the wasteWaterSystemType and pipeType fields, and the
                        // diameter is then set to UnitConversion.ToFoot(100).
                        var pipe = Pipe.Create(Doc, wasteWaterSystemType.Id, pipeType.Id, referLevel.Id, point_1, point_2);
                        var riserDiameter = UnitConversion.ToFoot(100d);
                        pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(riserDiameter);

                        familyInstance = returnFamilyInstance;
                        truePipe = pipe;

                        allPipes.Add(returnFamilyInstance, truePipe);
                        transaction.Commit();
                    }
                }
                else
                {
                    // Without a connector on an end of referLine no riser is made, and the problem
                    // is reported with the room id; the cabinet's point is still returned.
                    userMessage.AddLine($"创建消火栓立管是存在问题，请检查房间{room.Id?.ToString()}");
                    catchMessage.AddLine($"找消火栓立管点位时存在问题，请检查{room.Id?.ToString()}");
                }

                return returnFamilyInstance.GetPoint();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 判断消火栓位置是否打架
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="familyInstance"></param>
        /// <param name="room"></param>
        /// <param name="line"></param>
        /// <param name="gateValveSymbol"></param>
        public FamilyInstance JudgeTheFight(Document Doc, FamilyInstance familyInstance, Room room, Line line, FamilySymbol gateValveSymbol, out StringBuilder catchMessage, out StringBuilder userMessage, double length = 999)
        {
            // Checks whether the cabinet's auxiliary lines cross the box lines of the room's doors
            // and windows. With no doors or windows, or no crossing, the cabinet comes back as is.
            // On a crossing it is slid to the nearer end of line and the lines are tested again;
            // the code then deletes it and rebuilds it with CreatingHydrantsAndRisers2 at the
            // start of the room's trimmed wall segment nearest it, leaving out line.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var roomLines = new List<Curve>();

            var venueView = room.GetViewPlan(Doc);

            FamilyInstance returnFamilyInstance = null;

            var isFirst = false;

            // The doors and windows of the room are gathered once and reused for both clash tests.
            var objFamilyInstances = room.GetDoorWindows(Doc);

            if (objFamilyInstances == null || objFamilyInstances.Count == 0)
            {
                isFirst = false;
            }
            else
            {
                var ourListlines = new List<string>();
                ourListlines.Add("大风_单双栓专用线");

                var subordinateLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, ourListlines, "辅助线");

                //获取高度
                subordinateLine.SetCurvesZ(room.GetPoint().Z);

                // The first door or window whose box lines meet the auxiliary lines, all set to
                // the room point's height, marks a clash and ends the test.
                foreach (var objFamilyInstance in objFamilyInstances)
                {
                    var winDoorLine = objFamilyInstance.GetBoxLines(Doc);
                    winDoorLine.SetCurvesZ(room.GetPoint().Z);

                    //看是否与门窗相交
                    var intersection = subordinateLine.GetIntersection(winDoorLine);
                    if (intersection == null || intersection.Count == 0)
                    {
                        continue;
                    }
                    else
                    {
                        isFirst = true;
                        break;
                    }
                }

                var isRun = true;

                //没有发生打架，不移动
                if (isFirst == false)
                {
                    // No crossing: the cabinet is returned unmoved.
                    return familyInstance;
                }

                //用于判断消火栓的位置
                var pointData = familyInstance.GetPoint();

                // The slide goes to the end of line nearer the cabinet's projection: with the
                // projection 1 m from the start and 4 m from the end, it moves 1 m onto the start
                // point.
                line = line.UniteZ(pointData.Z);

                var projectPointData = pointData.GetProject(line);

                var farPoint = default(XYZ);

                //取参照线上离消火栓较近的端点

                if (projectPointData.DistanceTo(line.GetEndPoint(0)) < projectPointData.DistanceTo(line.GetEndPoint(1)))
                {
                    farPoint = line.GetEndPoint(0);
                }
                else
                {
                    farPoint = line.GetEndPoint(1);
                }

                var moveDistance = farPoint.DistanceTo(projectPointData);
                var normal = Line.CreateBound(projectPointData, farPoint).Direction;

                using (var transaction = new Transaction(Doc, "移动"))
                {
                    transaction.Start();
                    ElementTransformUtils.MoveElement(Doc, familyInstance.Id, moveDistance * normal);
                    transaction.Commit();
                }

                // The auxiliary lines are rebuilt for the moved cabinet and tested against the
                // same doors and windows.
                subordinateLine = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, ourListlines, "辅助线");
                subordinateLine.SetCurvesZ(room.GetPoint().Z);

                foreach (var objFamilyInstance in objFamilyInstances)
                {

                    var windowLines = objFamilyInstance.GetBoxLines(Doc);
                    windowLines.SetCurvesZ(room.GetPoint().Z);
                    //看是否与门窗相交
                    var intersection = windowLines.GetIntersection(subordinateLine);
                    if (intersection == null || intersection.Count == 0)
                    {
                        continue;
                    }
                    else
                    {
                        isFirst = true;
                        break;
                    }
                }

                if (isFirst == false)
                {
                    return familyInstance;
                }
            }

            var returnData = true;

            if (isFirst == true)
            {
                //校验线条不要放在房间外
                if (roomLines != null && roomLines.Count > 0)
                {

                }
                else
                {
                    StringBuilder dealCatchMessage;
                    StringBuilder dealUserMessage;

                    // length is passed on, so only wall segments longer than that many
                    // millimetres, 999 by default, are candidates for the new position.
                    roomLines = DealWithTheRoom(new List<Room> { room }, venueView, out dealCatchMessage, out dealUserMessage, length: length);

                    if (dealCatchMessage.Length > 0)
                    {
                        catchMessage.AddLine(dealCatchMessage);
                    }

                    if (dealUserMessage.Length > 0)
                    {
                        userMessage.AddLine(dealUserMessage);
                    }
                }

                //移除当前的参照线

                for (var i = 0; i < roomLines.Count; i++)
                {
                    // The segment matching the current reference line within 0.01, at that line's
                    // height, is removed so the rebuilt cabinet goes to a different wall.
                    var roomLine = roomLines[i].GetLine();
                    if (roomLine.UniteZ(line.GetEndPoint(0).Z).IsEqual(line, 0.01))
                    {
                        roomLines.Remove(roomLines[i]);
                        break;
                    }
                }

                //查找与当前消火栓最近的线

                var sortPoint_ = familyInstance.GetPoint();

                line = WaterLine.GetNearLine(sortPoint_, roomLines.GetLinesByCurves());

                using (var transaction = new Transaction(Doc, "删除"))
                {
                    transaction.Start();
                    // The clashing cabinet is deleted in its own transaction before the
                    // replacement is made.
                    Doc.Delete(familyInstance.Id);
                    transaction.Commit();
                }

                Pipe truePipe = null;

                // The nested call sets familyInstance to the new cabinet through its ref and also
                // creates its riser and adds the pair to allPipes.
                StringBuilder createCatchMessage;
                StringBuilder createUserMessage;

                //得到消火栓起点
                CreatingHydrantsAndRisers2(room.Level, room, line.GetEndPoint(0), line, gateValveSymbol, out createCatchMessage, out createUserMessage, ref familyInstance, ref truePipe);

                if (createCatchMessage.Length > 0)
                {
                    catchMessage.AddLine(createCatchMessage);
                }

                if (createUserMessage.Length > 0)
                {
                    userMessage.AddLine(createUserMessage);
                }
            }

            // The cabinet that stands after the check: the one handed in when the room has no
            // doors or windows, or the one re-created on another wall line.
            return familyInstance;
        }

        /// <summary>
        /// 扩张门与门口
        /// </summary>
        /// <returns></returns>
        public static List<Curve> ExpendDoorsInCurve(List<FamilyInstance> itemInstances, Line wallLine)
        {
            // Cuts wallLine into pieces around the given doors and windows with
            // ElectricLine.GetNoOverlap. The first element whose two projected ends fall on
            // wallLine splits it; a later element splits the piece that holds both its
            // projections, and the returned pieces take that piece's place. An exception is shown
            // and the pieces found so far are returned.
            var nums = new List<Curve>();
            try
            {
                foreach (var itemInstance in itemInstances)
                {
                    var number = nums.Count;

                    //只判断大于900门，窗间距
                    var familyLine = itemInstance.GetWinDoorLine().UniteZ(0);

                    // Both the door or window line and its point are flattened to Z = 0 so the
                    // projections compare in plan.
                    var familyPoint = itemInstance.GetPoint().UniteZ(0);

                    if (nums.Count > 0)
                    {
                        for (int i = 0; i < nums.Count; i++)
                        {
                            var item = nums[i] as Line;

                            //查看投影点是否靠近wall边

                            var projectPointOne =
                                wallLine.Project(familyLine.GetEndPoint(0)).XYZPoint.UniteZ(0);
                            var projectPointSecond =
                                wallLine.Project(familyLine.GetEndPoint(1)).XYZPoint.UniteZ(0);

                            //防止死房间
                            if (projectPointOne.IsInLine(item.GetLine().UniteZ(0)) &&
                                projectPointSecond.IsInLine(item.GetLine().UniteZ(0)))
                            {
                                // The piece is split when some piece in nums overlaps wallLine;
                                // the pieces returned are appended and the old piece removed.
                                for (int m = 0; m < nums.Count; m++)
                                {
                                    var judge = nums[m].GetLine().UniteZ(0).GetOverlappingLine(wallLine.UniteZ(0));

                                    if (judge == null)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        //直接插入两边
                                        var xyzList = ElectricLine.GetNoOverlap(item, familyLine, ref sb);

                                        //插入两边
                                        nums.AddRange(xyzList);
                                        // After a split i steps back by one, or stays at 0, before
                                        // the loop moves on.
                                        nums.Remove(item);
                                        if (i == 0)
                                        {
                                            i = 0;
                                        }
                                        else
                                        {
                                            i = i - 1;
                                        }

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Nothing split yet: the element's ends are projected onto wallLine, and
                        // when both land on it the whole wall line is split.
                        var projectPointOne = wallLine.Project(familyLine.GetEndPoint(0)).XYZPoint.UniteZ(0);
                        var projectPointSecond = wallLine.Project(familyLine.GetEndPoint(1)).XYZPoint.UniteZ(0);

                        //防止死房间
                        if (projectPointOne.IsInLine(wallLine.GetLine().UniteZ(0)) &&
                            projectPointSecond.IsInLine(wallLine.GetLine().UniteZ(0)))
                        {
                            var judgeWall = wallLine.GetEndPoint(0).UniteZ(0);
                            var judgeWall1 = wallLine.GetEndPoint(1).UniteZ(0);

                            var justPointOne = new XYZ(Math.Round(projectPointOne.X, 2), Math.Round(projectPointOne.Y, 2), 0);
                            var justPointSecond = new XYZ(Math.Round(projectPointSecond.X, 2), Math.Round(projectPointSecond.Y, 2), 0);

                            var justPointOne_ = new XYZ(Math.Round(judgeWall.X, 2), Math.Round(judgeWall.Y, 2), 0);
                            var justPointSecond_ = new XYZ(Math.Round(judgeWall1.X, 2), Math.Round(judgeWall1.Y, 2), 0);

                            StringBuilder sb = new StringBuilder();

                            //直接插入两边
                            var xyzList = ElectricLine.GetNoOverlap(wallLine, familyLine, ref sb);

                            // The pieces replace the wall line; if the element's projections miss
                            // it, nums stays empty and the next element is tried against the whole
                            // wall line again.
                            nums.AddRange(xyzList);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e);
            }

            return nums;
        }

        /// <summary>
        /// 处理房间
        /// </summary>
        /// <param name="allRooms"></param>
        /// <param name="view"></param>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static List<Curve> DealWithTheRoom(List<Room> allRooms, View view, out StringBuilder catchMessage,
            out StringBuilder userMessage, double length = 999)
        {
            // Collects the room boundary segments backed by a wall whose curve is longer than
            // length millimetres, 999 by default. A wall hosting doors seen in view has its
            // segment cut by ExpendDoorsInCurve and the pieces over length are kept; when cutting
            // yields nothing the whole segment is kept. A last pass drops lines not longer than
            // length, so with the default a 900 mm piece goes and a 1200 mm one stays.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            //用于返回需要置入消火栓的线
            var totalLines = new List<Curve>();
            try
            {
                foreach (var room in allRooms)
                {
                    //获取房间该线的引用
                    var linesWitThPangohouse =
                        room.GetCurveAndWall(Doc);

                    //遍历该房间有关线的信息
                    foreach (var item in linesWitThPangohouse)
                    {
                        //找出与该线绑定的墙
                        foreach (var wallItem in item)
                        {
                            // Boundary segments with no wall element behind them, or a wall curve
                            // not over length, add nothing.
                            if (wallItem.Value != null &&
                            wallItem.Value.GetCurve().Length > JtUnitConversion.MmToFoot(length))
                            {
                                var wall = wallItem.Value as Wall;

                                var judgeIsDoor = new List<FamilyInstance>();

                                // Doors are looked up on the wall within the given view, so the
                                // view decides which openings split the segment.
                                judgeIsDoor = wall.GetDoors(Doc, view);

                                //根据当前门的情况，拆分当前墙
                                if (judgeIsDoor != null && judgeIsDoor.Count > 0)
                                {
                                    var expedList =
                                        ExpendDoorsInCurve(judgeIsDoor, wallItem.Key.GetLine());

                                    if (expedList != null && expedList.Count > 0)
                                    {
                                        foreach (var wallExp in expedList)
                                        {
                                            //解决线为0的情况
                                            if (wallExp.Length > JtUnitConversion.MmToFoot(length))
                                            {
                                                totalLines.Add(wallExp);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Splitting produced no pieces, so the whole boundary
                                        // segment is kept.
                                        totalLines.Add(wallItem.Key);
                                    }
                                }
                                else
                                {
                                    totalLines.Add(wallItem.Key);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                JtException.ShowExceptionMessage(e);
                catchMessage.AddLine(e.StackTrace);
            }

            // i is decreased after a removal so the index stays on the element that moved into the
            // freed slot.
            for (var i = 0; i < totalLines.Count; i++)
            {
                if (totalLines[i].Length > JtUnitConversion.MmToFoot(length))
                {

                }
                else
                {
                    totalLines.Remove(totalLines[i]);
                    i--;
                }
            }
            return totalLines;
        }

        /// <summary>
        /// 获取离点最远的那条线条
        /// </summary>
        /// <param name="curveList"></param>
        /// <param name="point"></param>
        /// <param name="catchMessage"></param>
        /// <returns></returns>
        public Line GetFarLine(List<Curve> curveList, XYZ point, out StringBuilder catchMessage)
        {
            // Returns the curve, as a Line, whose distance to point is largest; null for an empty
            // list. An exception's stack trace goes to catchMessage and the best line found before
            // it is returned.
            catchMessage = new StringBuilder();
            Line line = null;
            try
            {
                var distance = double.MinValue;

                foreach (var curve in curveList)
                {
                    var line_ = curve.GetLine();

                    if (line_.Distance(point) > distance)
                    {
                        distance = line_.Distance(point);
                        line = line_;
                    }
                }
            }
            catch (Exception e)
            {
                catchMessage.AddLine(e.StackTrace);
            }

            return line;
        }

        /// <summary>
        /// 判断当前房间是否是候梯厅
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsWaitingHall(Room room)
        {
            // Name test: true when the room's name contains "候梯厅".
            var roomName = room.GetName();
            if (roomName.Contains("候梯厅"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 重载函数，判断当前房间是否是候梯厅
        /// </summary>
        /// <param name="roomName"></param>
        /// <returns></returns>
        public static bool IsWaitingHall(string roomName)
        {
            // Same test on a plain name string.
            if (roomName.Contains("候梯厅"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断当前房间是否是社区用房
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsCommunityRoom(Room room)
        {
            // Name test: true when the room's name contains "社区".
            var roomName = room.GetName();
            if (roomName.Contains("社区"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 重载函数，判断当前房间是否是社区用房
        /// </summary>
        /// <param name="roomName"></param>
        /// <returns></returns>
        public static bool IsCommunityRoom(string roomName)
        {
            // Same test on a plain name string.
            if (roomName.Contains("社区"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断当前房间是否是商业房间
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsBusinessRoom(Room room)
        {
            // Name test: true when the room's name contains "商业".
            var roomName = room.GetName();
            if (roomName.Contains("商业"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 重载函数，判断当前房间是否是商业房间
        /// </summary>
        /// <param name="roomName"></param>
        /// <returns></returns>
        public static bool IsBusinessRoom(string roomName)
        {
            // Same test on a plain name string.
            if (roomName.Contains("商业"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判断当前房间是否是套内楼梯间
        /// </summary>
        /// <param name="room"></param>
        /// <returns></returns>
        public static bool IsStaircaseBetweenFloors(Room room)
        {
            // Name test: true when the room's name contains "套内楼梯".
            var roomName = room.GetName();
            if (roomName.Contains("套内楼梯"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 重载函数，判断当前房间是否是套内楼梯间
        /// </summary>
        /// <param name="roomName"></param>
        /// <returns></returns>
        public static bool IsStaircaseBetweenFloors(string roomName)
        {
            // Same test on a plain name string.
            if (roomName.Contains("套内楼梯"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 将消火栓与立管信息存入项目信息
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="dFLoadDoors"></param>
        public static void RevitDateSet(Autodesk.Revit.DB.Document Doc, List<FireControlPipingInformation> dFLoadDoors)
        {
            // Project info is the document's project information element.
            var proInfo = Doc.ProjectInformation;
            // With Revit extensible storage access levels, Public read lets any add-in read the
            // entity, while Vendor write limits writing to add-ins of the schema's vendor.
            StoreDataSetting storeDataSetting = new StoreDataSetting()
            {
                SetDocumentation = "EntranceDoors",
                EntityName = "FireControlPipingInformation",
                SetReadAccessLevel = AccessLevel.Public,
                SetWriteAccessLevel = AccessLevel.Vendor,
            };
            // t numbers the records, so the fields are named DoorInfo1, DoorInfo2 and so on, each
            // a model holding levelId, pipeId and familyInstanceId as strings.
            Int32 t = 0;
            List<ModelData> modelDatas = new List<ModelData>();
            foreach (var item in dFLoadDoors)
            {
                t++;
                List<ModelData> modelDatasSub = new List<ModelData>() {
                   new ModelData{  ParameterName = "levelId",  DateToStore =item.levelId.ToString(), SimpleType = SimpleType.字符串  },

                new ModelData{ ParameterName = "pipeId", DateToStore = item.pipeId.ToString(), SimpleType = SimpleType.字符串 },

                new ModelData{  ParameterName = "familyInstanceId",DateToStore =item.familyInstanceId.ToString(), SimpleType = SimpleType.字符串 },
                };
                var modeldata = new ModelData { ParameterName = "DoorInfo" + t.ToString(), SubModelDatas = modelDatasSub, SimpleType = SimpleType.Model };
                modelDatas.Add(modeldata);
            }
            // All records are written in one call onto the project information element; with an
            // empty list the call still goes ahead with no records.
            JtExtensibleStorage.SetStoreDataEnitys(Doc, proInfo, modelDatas, storeDataSetting);
        }
    }
}
