/*
 * Runs a Revit external command that treats each room of the zero-elevation modelling plan whose
 * name contains 水, S or s as a water shaft, and routes supply branch pipes from the shaft's riser
 * to the household pipes outside its door. Stored partition records decide which riser feeds each
 * floor. Stored household records, matched to door-side rooms, decide how many branches a floor
 * gets. Offset lines along the shaft walls are built once per shaft and reused on every floor.
 * Each floor's pipes are made in small transactions, fitted with valves and meters, and tied to
 * the riser by tees, and temporary pieces are then deleted. Messages gather in two builders and
 * are shown at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.CommonDataClass;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Architecture;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.TestFunction;



namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    ///     Revit外部命令：管井
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public partial class TubeWellBranchCmd : YjBaseCommand
    {
        /// <summary>
        ///     主要执行方法
        /// </summary>
        /// <param name="commandData">Revit外部命令数据</param>
        /// <param name="message">返回提示消息内容</param>
        /// <param name="elements">返回Element集合内容</param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            #region 参数

            // The log is written only once, at the very end. It receives only the contents of
            // sbError, and only when that builder holds more than one character.
            DebugLog log = new DebugLog(@"创建管井内的支管", SoftWareType.Revit);
            // Two message channels run through the whole command. sbError takes hard failures and
            // exception traces and is both logged and shown. sbNotFindPipe takes items the user
            // should check and is only shown. Every helper that reports through out builders has
            // its output copied into one of these two.
            StringBuilder sbError = new StringBuilder();
            //  失败的房间  下一次要显示的
            StringBuilder sbNotFindPipe = new StringBuilder();
            // temp1 and temp2 are shared out buffers for every elbow call and for both branch
            // helpers. Each caller copies temp1 into sbError and temp2 into sbNotFindPipe right
            // after the call, so the next call that overwrites them loses nothing.
            StringBuilder temp1;
            StringBuilder temp2;
            #endregion
            // Any exception ends the whole run. The catch adds the stack trace to sbError and
            // shows the exception. Because Assimilate is never reached, the using block disposes
            // the started group, which Revit rolls back, undoing every transaction committed
            // inside it.
            try
            {
                // All the small transactions below commit inside this group, and Assimilate at the
                // end merges them into one undo step named 管井支管.
                using (TransactionGroup transGroup = new TransactionGroup(Doc, "管井支管"))
                {
                    transGroup.Start();

                    #region  打开1F平面视图

                    // The level whose elevation is exactly zero supplies the 给排水建模平面 plan that is
                    // made active. The test is exact floating-point equality, so a level at a tiny
                    // nonzero elevation is not picked.
                    Level level = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().Where(x => x.Elevation == 0).FirstOrDefault();
                    View view = level.GetViewPlan(Doc, null, "给排水建模平面", null);
                    // Switching the active view matters because the room collector and several
                    // door collectors below are scoped to Doc.ActiveView.Id. They therefore see
                    // only elements of this plan.
                    commandData.Application.ActiveUIDocument.ActiveView = view;

                    #endregion

                    #region 过滤出管井房间

                    // Shaft candidates are chosen by name alone. Any room in the active view whose
                    // name contains 水, an upper-case S or a lower-case s is processed as a shaft
                    // in the loop below.
                    List<Room> allRoomslist = new FilteredElementCollector(Doc, Doc.ActiveView.Id).WherePasses(new RoomFilter()).ToElements().Where(x => x.Name.Contains("水") || x.Name.Contains("S") || x.Name.Contains("s")).Cast<Room>().ToList();

                    #endregion

                    //  获取分区的信息
                    StoreDateInfoRepair.RevitDateGet(Doc, selectWaterRoomPartitionInfos);

                    // This list receives every stored partition record in the loop below. It is
                    // later matched against each shaft's stacked rooms to key the partitions that
                    // serve that shaft.
                    List<DFWaterRoomPartitionInfo> allRoonPartitionlist = new List<DFWaterRoomPartitionInfo>();

                    #region  过滤出所有的户型门

                    // These door filters keep only doors whose 所属户型 parameter exists and holds a
                    // non-null string. The first list is limited to the active plan; the second
                    // covers the whole document.
                    List<FamilyInstance> huXingDanYuanInstancesNoBelongTo = new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Where(x => x.GetParameter("所属户型") != null && x.GetParameter("所属户型").AsString() != null).Cast<FamilyInstance>().ToList();
                    // The document-wide list is searched later for doors standing at the same
                    // point as a household's matched door, and their ids are collected.
                    List<FamilyInstance> huXingDanYuanInstances = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Where(x => x.GetParameter("所属户型") != null && x.GetParameter("所属户型").AsString() != null).Cast<FamilyInstance>().ToList();
                    #endregion

                    #region  载入阀件族
                    StringBuilder floorDrawing;
                    // Each family load reports problems in its own builder, and those reports are
                    // moved into sbError below. The loads must come before the symbol lookups,
                    // which find these families by name.
                    JtFamily.Load(Doc, "减压阀", BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWellBranchFamily\\18\\减压阀.rfa", out floorDrawing);

                    StringBuilder wellWater;
                    JtFamily.Load(Doc, "截止阀", BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWellBranchFamily\\18\\截止阀.rfa", out wellWater);

                    StringBuilder waterTable;
                    JtFamily.Load(Doc, "水表", BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWellBranchFamily\\18\\水表.rfa", out waterTable);
                    // Only non-empty load reports are copied, so a clean load adds nothing to the
                    // final error dialog.
                    if (floorDrawing.Length > 0)
                    {
                        JtString.AddLine(sbError, floorDrawing);
                    }
                    if (wellWater.Length > 0)
                    {
                        JtString.AddLine(sbError, wellWater);
                    }
                    if (waterTable.Length > 0)
                    {
                        JtString.AddLine(sbError, waterTable);
                    }


                    #endregion


                    // Symbols are looked up by pipe-accessory category and family name. 截止阀
                    // becomes the stop valve on every outgoing branch, 减压阀 the pressure-reducing
                    // valve on some floors, and 水表 the meter.
                    FamilySymbol famililySymboljiezhifa = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "截止阀");
                    FamilySymbol famililySymboljianyafa = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "减压阀");
                    FamilySymbol famililySymbolbiaotong = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "水表");
                    // Revit refuses to place instances of an inactive FamilySymbol. The three
                    // symbols are therefore activated in their own committed transaction before
                    // any valve is created.
                    using (Transaction transAc = new Transaction(Doc, "激活"))
                    {
                        transAc.Start();
                        if (!famililySymboljiezhifa.IsActive) famililySymboljiezhifa.Activate();
                        if (!famililySymboljianyafa.IsActive) famililySymboljianyafa.Activate();
                        if (!famililySymbolbiaotong.IsActive) famililySymbolbiaotong.Activate();
                        transAc.Commit();
                    }


                    //  不设减压阀的楼层：市政给水的楼层和最高分区的最上两层
                    twoLevel = new List<Level>();

                    // twoLevel collects the levels that get no pressure-reducing valve. For each
                    // partition whose supply mode contains 市政, every listed level at or below that
                    // partition's endElevation is added. For example, levels at 0, 10 and 20 feet
                    // with endElevation 12 add the first two.
                    foreach (var v in selectWaterRoomPartitionInfos)
                    {
                        allRoonPartitionlist.Add(v);
                        if (v.supplyMode.Contains("市政"))
                        {
                            var vLevelHeight = v.endElevation;

                            foreach (var vLevelId in v.systemLevels)
                            {
                                // Level ids are stored as integers. An id that does not resolve to
                                // a Level gives null and is skipped rather than added.
                                Level vLevel = Doc.GetElement(new ElementId(vLevelId)) as Level;
                                if (vLevel != null && vLevel.Id != null)
                                {
                                    if (vLevel.Elevation <= vLevelHeight)
                                    {
                                        twoLevel.Add(vLevel);
                                    }
                                }
                            }

                        }

                    }
                    //  找出最高的分区
                    DFWaterRoomPartitionInfo gaoDFWaterRoomPartitionInfo = selectWaterRoomPartitionInfos.First();
                    // The search starts from the first record, whatever its supply mode, and
                    // replaces it only with a 分区 record of greater endElevation. If the first
                    // record is higher than every 分区 record, it stays the choice.
                    foreach (var w in selectWaterRoomPartitionInfos)
                    {
                        if (w.supplyMode.Contains("分区"))
                        {
                            if (w.endElevation > gaoDFWaterRoomPartitionInfo.endElevation)
                            {
                                gaoDFWaterRoomPartitionInfo = w;
                            }
                        }
                    }
                    //  楼层
                    List<Level> gaoallLevel = new List<Level>();

                    // Each stored level id of the chosen partition is resolved, and the list is
                    // sorted highest first so the counter loop below takes the top two.
                    foreach (var v in gaoDFWaterRoomPartitionInfo.systemLevels)
                    {

                        gaoallLevel.Add(Doc.GetElement(new ElementId(v)) as Level);
                    }
                    gaoallLevel = gaoallLevel.OrderByDescending(x => x.Elevation).ToList();
                    //  截取最上两层
                    int a = 0;
                    // The counter lets only the first two sorted levels through. With levels at
                    // 90, 87 and 84 feet, the 90 and 87 levels are added; a partition with a
                    // single level adds just that one.
                    foreach (var v in gaoallLevel)
                    {
                        if (a != 2)
                        {
                            twoLevel.Add(v);
                            a++;
                        }
                    }


                    #region  过滤分户信息

                    // Household records are loaded once here. Each shaft keeps only the records
                    // whose waterRoomId is one of its stacked rooms.
                    StoreDateInfoRepair.RevitDateGet(Doc, selectWaterHouseTypeInfos);
                    #endregion
                    #region
                    // Everything from here to the end of the loop body runs once per shaft room.
                    // oneCanCreatelevel holds the levels already routed for this shaft, so a level
                    // reached twice through different stacked rooms is routed only once.
                    foreach (Room r in allRoomslist)
                    {
                        List<Level> oneCanCreatelevel = new List<Level>();
                        // The room's point drives JtRoom.GetVerticalRooms. Partition and household
                        // records are matched against the rooms it returns through their
                        // waterRoomId.
                        XYZ point = r.GetPoint();

                        List<Room> roomToBelow = JtRoom.GetVerticalRooms(Doc, point);
                        //  楼层数转换管道的名称

                        Dictionary<string, DFWaterRoomPartitionInfo> systemLevelNamesByBuilding = new Dictionary<string, DFWaterRoomPartitionInfo>();
                        // Keys name the partitions serving this shaft. A matching record whose
                        // supply mode is exactly 市政给水 gets that key; any other gets 第2分区, 第3分区 and
                        // so on, in record order. With matching records [市政给水, pressurised A,
                        // pressurised B] the keys are 市政给水, 第2分区, 第3分区. A second exact 市政给水 match
                        // would make Add throw and end the run through the outer catch.
                        int number = 2;
                        foreach (var v in allRoonPartitionlist)
                        {
                            // isExist becomes true when any stacked room's integer id equals the
                            // record's waterRoomId; the scan over stacked rooms does not stop
                            // early.
                            bool isExist = false;
                            foreach (var m in roomToBelow)
                            {
                                if (v.waterRoomId == m.Id.IntegerValue)
                                {
                                    isExist = true;

                                }
                                else
                                {
                                    continue;
                                }
                            }
                            //  是当前分区的楼层

                            if (isExist)
                            {

                                //  是市政给水
                                if (v.supplyMode.Equals("市政给水"))
                                {
                                    // This test uses exact equality, while the twoLevel loop uses
                                    // Contains 市政. A record whose mode merely contains 市政 is
                                    // therefore keyed here as a numbered partition.
                                    systemLevelNamesByBuilding.Add("市政给水", v);

                                }
                                else  //  是加压给水
                                {
                                    systemLevelNamesByBuilding.Add("第" + number.ToString() + "分区", v);
                                    number++;

                                }


                            }
                            else
                            {
                                continue;
                            }

                        }



                        #region  获取管井内管道
                        // exceptionPipe and lastPipePoint hold the hydrant riser of the shaft, if
                        // there is one. When several match, the last one found wins.
                        XYZ lastPipePoint = null;
                        Pipe exceptionPipe = null;
                        List<Pipe> allPipeInsideRoom = new List<Pipe>();
                        // Only Pipe elements among those found inside the shaft boundary are
                        // examined; other element types are passed over.
                        List<Element> pipesInside = PipeInsideTheRoomBoundary(r, Doc);
                        foreach (var o in pipesInside)
                        {
                            if (o is Pipe)
                            {

                                Pipe pipe = o as Pipe;
                                XYZ pipeSpt = pipe.GetCurve().GetEndPoint(0);
                                XYZ pipeEpt = pipe.GetCurve().GetEndPoint(1);
                                Line pipeLine = pipe.GetCurve().GetLine();
                                // Pipes whose direction is within 0.1 of plus or minus X or Y are
                                // skipped. Horizontal axis-aligned runs drop out, while vertical
                                // risers, or runs in any other direction, reach the system-type
                                // test.
                                if (!pipeLine.Direction.IsAlmostEqualTo(-XYZ.BasisX, 0.1) &&
                                    !pipeLine.Direction.IsAlmostEqualTo(XYZ.BasisX, 0.1) &&
                                    !pipeLine.Direction.IsAlmostEqualTo(-XYZ.BasisY, 0.1) &&
                                    !pipeLine.Direction.IsAlmostEqualTo(XYZ.BasisY, 0.1))
                                {

                                    // A system type containing 给水 marks a supply pipe.
                                    // pipeDistance becomes its outer diameter plus 48 mm converted
                                    // to feet, and it sets how far every routing line sits off a
                                    // wall. An outer diameter of 0.105 feet gives about 0.262
                                    // feet. With several supply pipes, the last one's diameter
                                    // wins.
                                    if (pipe.GetParameter("系统类型").AsValueString().Contains("给水"))
                                    {
                                        allPipeInsideRoom.Add(pipe);
                                        pipeDistance = pipe.GetParameter("外径").AsDouble() + 48 / 304.8;

                                    }
                                    else if (pipe.GetParameter("系统类型").AsValueString().Contains("消火栓"))
                                    {
                                        // A system type containing 消火栓 marks the hydrant riser.
                                        // Its curve point is kept so that a circle of its radius
                                        // can later be tested against the routing lines.
                                        exceptionPipe = pipe;
                                        lastPipePoint = pipe.GetCurve().GetEvaluate();
                                    }
                                }


                            }


                        }
                        // A shaft with no supply pipe is reported and skipped entirely, including
                        // all of its household and floor work.
                        if (allPipeInsideRoom == null || allPipeInsideRoom.Count == 0)
                        {

                            JtString.AddLine(sbNotFindPipe, "<" + r.Id + "管井内没有找到相应得管道，请检查管道是否存在");

                            continue;
                        }
                        #endregion

                        #region  获取管井内户型单元信息

                        // Ids are captured before sorting. The list is then ordered by room point
                        // height, so floors are processed bottom to top.
                        XYZ pointOfroomToBelow = r.GetPoint();
                        List<Room> roomToBelow1 = JtRoom.GetVerticalRooms(Doc, pointOfroomToBelow);
                        List<ElementId> allRoomByUpper3 = new List<ElementId>();
                        roomToBelow1.ForEach(x => allRoomByUpper3.Add(x.Id));
                        roomToBelow1 = roomToBelow1.OrderBy(x => x.GetPoint().Z).ToList();

                        //  储存的分户信息中属于当前管井的
                        List<DFWaterHouseTypeInfo> allhuxingdanyuan1 = new List<DFWaterHouseTypeInfo>();

                        // A record is kept when its waterRoomId is one of this shaft's stacked
                        // room ids.
                        foreach (var v in selectWaterHouseTypeInfos)
                        {
                            if (allRoomByUpper3.Contains(new ElementId(v.waterRoomId)))
                            {
                                allhuxingdanyuan1.Add(v);

                            }

                        }

                        #endregion



                        #region  找出管井的门
                        List<ElementId> IDSofHuxingdanyuan = new List<ElementId>();
                        FamilyInstance viewInside = null;

                        // The first door in the active view with this shaft on its ToRoom or
                        // FromRoom side is taken, with ToRoom checked first for each door. Its
                        // facing direction, negated, is later passed to DoorInShort.
                        var allPipesPointInside = new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_Doors).Cast<FamilyInstance>().ToList();
                        if (allPipesPointInside.Count > 0)
                        {
                            foreach (var o in allPipesPointInside)
                            {

                                if (o.ToRoom != null)
                                {
                                    if (o.ToRoom.Id == r.Id)
                                    {
                                        viewInside = o;
                                        break;
                                    }

                                }
                                if (o.FromRoom != null)
                                {
                                    if (o.FromRoom.Id == r.Id)
                                    {
                                        viewInside = o;
                                        break;
                                    }

                                }
                            }


                        }

                        #endregion




                        #region 绘制管井线
                        //  获取管井门的朝向
                        XYZ faceOrientationOfFloor = viewInside.FacingOrientation.Negate();

                        #region  确定管井内管线Line 存储

                        // nearRepairLine is overwritten later by the wall nearest the riser.
                        // isCreateKai starts true and turns false when the wall beside the door
                        // wall is shorter than the door wall. That choice selects the in-shaft
                        // routing below instead of the DoorInShort and DoorOutBranch helpers.
                        Line nearRepairLine = null;
                        //  是否创建开孔

                        bool isCreateKai = true;

                        //  存储管井内管线

                        Line firstLine = null;
                        // firstLine, qitaLine and secondLine are routing lines along,
                        // respectively, the side wall nearest the riser, the wall opposite the
                        // door and the other side wall. Each starts at the door point's foot on
                        // its wall, moves pipeDistance toward the door and runs 800 mm along the
                        // wall. They are built once per shaft and reused on every floor.
                        Line qitaLine = null;
                        Line secondLine = null;

                        // This loop looks for a stacked room whose 标高 value reads B1 and stops at
                        // the first one.
                        XYZ point2 = r.GetPoint();
                        List<Room> roomToBelow2 = JtRoom.GetVerticalRooms(Doc, point2);
                        Room roomtempB1 = null;
                        foreach (var o in roomToBelow2)
                        {
                            Parameter parameter = o.GetParameter("标高");
                            if (parameter != null && parameter.AsValueString().Equals("B1"))
                            {
                                roomtempB1 = o;
                                break;
                            }
                        }
                        // roomtempB1 is set to the current shaft whatever the search found, so the
                        // boundary and door lookups below use this shaft room r.
                        roomtempB1 = r;


                        //  获取Room边界

                        List<Room> rooms = new List<Room>();
                        rooms.Add(roomtempB1);
                        StringBuilder sbRoomError;
                        StringBuilder sbRoomNotFind;
                        // The boundary is read at offset 0. Read errors go to sbError; rooms
                        // without a boundary go to sbNotFindPipe.
                        List<Curve> allRoomLine = WaterGetRoomCurves.GetRoomLineList(rooms, Doc, 0, out sbRoomError,
                            out sbRoomNotFind);
                        if (sbRoomError.Length > 0)
                        {
                            JtString.AddLine(sbError, sbRoomError);
                        }
                        if (sbRoomNotFind.Length > 0)
                        {
                            JtString.AddLine(sbNotFindPipe, sbRoomNotFind);
                        }
                        //  把边界打断
                        SplitRectangle.HandleCurves<Curve>(allRoomLine);

                        // After the boundary curves are split, each is turned into a Line, because
                        // the geometry below relies on Direction, Project and endpoint matching on
                        // straight segments.
                        List<Autodesk.Revit.DB.Line> allrommline = new List<Line>();

                        foreach (var o in allRoomLine)
                        {
                            allrommline.Add(o.GetLine());

                        }
                        //  additionalline  ------>   出管井的外墙线
                        List<Line> additionalline = new List<Line>();

                        #region  过滤出门信息
                        // The door used for all geometry below is re-read as the first door
                        // JtRoom.GetDoors returns for this room. Its point, findPoint, is the
                        // reference that every routing line is offset toward.
                        viewInside = JtRoom.GetDoors(roomtempB1, Doc).First();
                        #endregion

                        #region 过滤不规则管井

                        XYZ findPoint = viewInside.GetPoint();

                        //  靠近门的线
                        Line nearestLine = GetNearLine(findPoint, allrommline);

                        // A door wall shorter than 700 mm only adds a warning; work on the shaft
                        // continues.
                        if (nearestLine.Length < UnitConversion.ToFoot(700))
                        {
                            JtString.AddLine(sbNotFindPipe, "管井之管创建完毕，因管井门所在的墙太小可能会影响维修，请检查");
                        }

                        //  获取线端点

                        XYZ lineSpt = nearestLine.GetEndPoint(0);

                        // These two endpoints tell which remaining walls touch the door wall, the
                        // adjacent ones, and which do not, the opposite one.
                        XYZ lineEpt = nearestLine.GetEndPoint(1);
                        //  去掉和靠近门的线共线的线
                        for (int k = 0; k < allrommline.Count; k++)
                        {

                            // Boundary segments collinear with the door wall, within about 0.7 mm,
                            // are removed.
                            if (JtLine.IsCollinear(allrommline[k], nearestLine, 0.0022965879265091863))
                            {
                                // Removing at index k and stepping k back keeps the next segment
                                // from being skipped. The door wall is collinear with itself, so
                                // it is removed too.
                                allrommline.Remove(allrommline[k]);
                                k--;

                            }
                            else
                            {
                                nearRepairLine = allrommline[k];
                            }
                        }
                        //  获取与靠近门的线相邻的线
                        Line nearestAdjacentLine = null;
                        // The first remaining wall that shares an endpoint with the door wall is
                        // taken as its neighbour.
                        foreach (var o in allrommline)
                        {
                            XYZ Spt = o.GetEndPoint(0);
                            XYZ Ept = o.GetEndPoint(1);
                            if (Spt.IsAlmostEqualTo(lineSpt) || Spt.IsAlmostEqualTo(lineEpt) || Ept.IsAlmostEqualTo(lineEpt) || Ept.IsAlmostEqualTo(lineSpt))
                            {
                                nearestAdjacentLine = o;
                                break;
                            }
                        }
                        // Comparing lengths classifies the shaft. A 1200 mm door wall with 800 mm
                        // side walls sets isCreateKai false; an 800 mm door wall with 1500 mm side
                        // walls keeps it true.
                        if (nearestAdjacentLine.Length < nearestLine.Length)
                        {
                            isCreateKai = false;
                        }
                        //  门对面的线
                        Line oppositeLine = null;
                        Line qitaLineBase = null;
                        // Every remaining wall sharing no endpoint with the door wall counts as
                        // opposite. The last one in the list wins, both for oppositeLine and for
                        // the qitaLine built from it.
                        foreach (var o in allrommline)
                        {
                            XYZ Spt = o.GetEndPoint(0);
                            XYZ Ept = o.GetEndPoint(1);
                            if (!Spt.IsAlmostEqualTo(lineSpt) && !Spt.IsAlmostEqualTo(lineEpt) && !Ept.IsAlmostEqualTo(lineEpt) && !Ept.IsAlmostEqualTo(lineSpt))
                            {
                                oppositeLine = o;
                                XYZ findPointFoot = o.Project(findPoint).XYZPoint;
                                if (findPointFoot != null)
                                {
                                    XYZ towardFindPoint = Autodesk.Revit.DB.Line.CreateBound(findPointFoot, findPoint).Direction;
                                    // The foot is moved pipeDistance toward the door, and the line
                                    // then runs 800 mm along the wall direction. qitaLine is thus
                                    // parallel to the opposite wall and lies inside the shaft.
                                    XYZ dspPoint = findPointFoot + pipeDistance * towardFindPoint;
                                    XYZ ddpoint = dspPoint + UnitConversion.ToFoot(800) * o.Direction;
                                    qitaLine = Autodesk.Revit.DB.Line.CreateBound(dspPoint, ddpoint);
                                    qitaLineBase = o;
                                }
                                else
                                {
                                    JtString.AddLine(sbNotFindPipe, r.Id + "门到对面的线时存在问题，请检查");
                                }
                            }
                        }

                        // The door wall's GetEvaluate point is projected onto the opposite wall,
                        // giving the direction across the shaft used for the middle line.
                        XYZ nearestLineMid = nearestLine.GetEvaluate();
                        XYZ oppositeFoot = oppositeLine.Project(nearestLineMid).XYZPoint;

                        #endregion

                        //  中立线
                        Line middlenearestLine = null;
                        if (oppositeFoot != null)
                        {
                            // The middle line starts pipeDistance in from the door wall and
                            // reaches 50 feet each way along it, far beyond the shaft. Its
                            // intersections with the routing lines are therefore found wherever
                            // they fall.
                            XYZ towardOppositeLine = Autodesk.Revit.DB.Line.CreateBound(nearestLineMid, oppositeFoot).Direction;
                            XYZ directionSpt = nearestLineMid + pipeDistance * towardOppositeLine;

                            XYZ directionEpt = directionSpt + 50 * nearestLine.Direction;
                            XYZ directionOppositEpt = directionSpt + 50 * nearestLine.Direction.Negate();
                            middlenearestLine = Autodesk.Revit.DB.Line.CreateBound(directionEpt, directionOppositEpt);
                            //  管井进深不够时把中立线向对面移动
                            if (!isCreateKai)
                            {

                                // When the shaft is wide but shallow and the middle line ends up
                                // less than 500 mm from the opposite wall, it is moved to sit 500
                                // mm from that wall, as measured by JtLine.GetDistance. A 550 mm
                                // deep shaft with pipeDistance 80 mm leaves 470 mm, so the line is
                                // placed 50 mm from the door wall. A depth of 500 mm or less ends
                                // this shaft with an error.
                                if (JtLine.GetDistance(middlenearestLine, oppositeLine) < UnitConversion.ToFoot(500))
                                {

                                    double moveDistance = JtLine.GetDistance(oppositeLine, nearestLine) - UnitConversion.ToFoot(500);
                                    if (moveDistance > 0)
                                    {
                                        XYZ sptPo = nearestLineMid + moveDistance * towardOppositeLine;
                                        XYZ eptPpo = sptPo + 50 * nearestLine.Direction;
                                        // The moved line runs one way only, 50 feet along the door
                                        // wall direction from the moved point.
                                        middlenearestLine = Autodesk.Revit.DB.Line.CreateBound(sptPo, eptPpo);
                                    }
                                    else
                                    {
                                        JtString.AddLine(sbError, r.Id + "该管井创建不开立管已退出，请检查");
                                        // continue abandons this shaft and moves on to the next
                                        // shaft room.
                                        continue;
                                    }
                                }


                            }


                        }


                        else
                        {
                            // The failure is reported but the shaft is not skipped, so
                            // middlenearestLine stays null for the steps below.
                            JtString.AddLine(sbError, r.Id + "管井门映射到对面的墙时出现问题，请检查");
                        }


                        #region  去掉和对面线共线的线
                        // Walls collinear with the opposite wall are dropped here, and the
                        // door-wall ones were dropped earlier. Only the side walls are left in
                        // allrommline.
                        for (int k = 0; k < allrommline.Count; k++)
                        {

                            if (JtLine.IsCollinear(allrommline[k], qitaLineBase, 0.0022965879265091863))
                            {
                                allrommline.Remove(allrommline[k]);
                                k--;

                            }
                        }
                        #endregion

                        //  主立管的点
                        XYZ pointIn = null;
                        // If several J1, J2 or J3 risers are present, the last one found sets
                        // zhuPoint. That riser picks the wall that becomes firstLine. A shaft with
                        // none of them is reported and skipped.
                        foreach (var o in allPipeInsideRoom)
                        {
                            if (o.GetParameter("系统类型").AsValueString().Contains("J1"))
                            {
                                pointIn = o.GetCurve().GetEvaluate();

                            }
                            else if (o.GetParameter("系统类型").AsValueString().Contains("J2"))
                            {
                                pointIn = o.GetCurve().GetEvaluate();

                            }
                            else if (o.GetParameter("系统类型").AsValueString().Contains("J3"))
                            {
                                pointIn = o.GetCurve().GetEvaluate();

                            }
                        }
                        var zhuPoint = pointIn;
                        if (zhuPoint == null)
                        {
                            JtString.AddLine(sbNotFindPipe, r.Id + "管井内没有找到J1、J2或J3主立管，请检查");
                            continue;
                        }

                        //  主立管相关的线
                        Line firstInterSectionLine = null;

                        // With side walls left, the one closest to the riser point becomes the
                        // base of firstLine, and the first other side wall the base of secondLine.
                        // An empty list means an irregular shaft, which is only reported and
                        // leaves those lines null.
                        if (allrommline.Count > 0)
                        {
                            #region  绘制从立管到门对面线的线 并延伸
                            //  靠近立管的墙线
                            firstInterSectionLine = GetNearLine(zhuPoint, allrommline);

                            nearRepairLine = firstInterSectionLine;

                            // MakeUnbound turns the wall into an infinite line, so the door
                            // point's foot may fall beyond the wall's ends. Only the first
                            // non-collinear wall is used; the break ends the search.
                            foreach (var v in allrommline)
                            {
                                if (JtLine.IsCollinear(v, firstInterSectionLine, 0.0022965879265091863))
                                {
                                    continue;
                                }
                                else
                                {
                                    v.MakeUnbound();
                                    XYZ wallFoot = v.Project(findPoint).XYZPoint;
                                    if (wallFoot != null)
                                    {
                                        XYZ towardFindPoint = Autodesk.Revit.DB.Line.CreateBound(wallFoot, findPoint).Direction;
                                        XYZ directionVspt = wallFoot + pipeDistance * towardFindPoint;

                                        XYZ directionVspts = directionVspt + UnitConversion.ToFoot(800) * v.Direction;

                                        secondLine = Line.CreateBound(directionVspt, directionVspts);
                                    }
                                    else
                                    {
                                        JtString.AddLine(sbNotFindPipe, r.Id + "门到对面的线时存在问题，请检查");
                                    }


                                    break;
                                }

                            }
                            //  靠近立管的墙线

                            firstInterSectionLine.MakeUnbound();
                            // firstLine is built the same way from the unbounded nearest wall: the
                            // door point's foot, moved pipeDistance toward the door, then 800 mm
                            // along the wall.
                            XYZ uv = firstInterSectionLine.Project(findPoint).XYZPoint;
                            if (uv != null)
                            {
                                XYZ towardFindPoint = Autodesk.Revit.DB.Line.CreateBound(uv, findPoint).Direction;
                                XYZ directionSpt = uv + pipeDistance * towardFindPoint;

                                XYZ directionVspt = directionSpt + UnitConversion.ToFoot(800) * firstInterSectionLine.Direction;

                                firstLine = Autodesk.Revit.DB.Line.CreateBound(directionSpt, directionVspt);
                            }
                            else
                            {
                                JtString.AddLine(sbNotFindPipe, r.Id + "门到对面的线时存在问题，请检查");
                            }
                            #endregion
                        }
                        else
                        {
                            JtString.AddLine(sbNotFindPipe, r.Id + "该管井是不规则管井，请检查");
                        }



                        #endregion

                        #region 管井内消火栓立管 存储
                        // The hydrant riser becomes a circle at Z 0 with a radius of half its 直径
                        // value. The flattened routing lines are tested against this circle to
                        // decide z.
                        Arc lixianArc = null;
                        if (exceptionPipe != null)
                        {
                            //  立管半径
                            var radious = exceptionPipe.GetParameter("直径").AsDouble() / 2;
                            lastPipePoint = JtXYZ.UniteZ(lastPipePoint, 0);
                            lixianArc = JtArc.CreateRound(lastPipePoint, radious);

                        }

                        #endregion

                        #endregion

                        // For each household record of this shaft, this loop finds the door on the
                        // record's room plan whose 所属户型 value is contained in the record's
                        // houseType. It then collects the id of every document-wide household door
                        // at that same point.
                        foreach (var huxingdaiyuan in allhuxingdanyuan1)
                        {
                            //  获取Id对应的户型 和名字
                            Room roomInsert = Doc.GetElement(new ElementId(huxingdaiyuan.waterRoomId)) as Room;
                            View view1 = roomInsert.GetViewPlan(Doc, null, "给排水建模", null);
                            #region  户型门id

                            #region  过滤出门信息
                            var viewInside1 = new FilteredElementCollector(Doc, view1.Id).OfCategory(BuiltInCategory.OST_Doors).OfClass(typeof(FamilyInstance)).Where(x => x.GetParameter("所属户型") != null && x.GetParameter("所属户型").AsString() != null).Cast<FamilyInstance>().ToList();
                            #endregion
                            string dannyuan = huxingdaiyuan.entrance;
                            string huxing = huxingdaiyuan.houseType;
                            ElementId id = null;
                            //  门的点
                            foreach (FamilyInstance f1 in viewInside1)
                            {

                                // Matching is by substring: a houseType of A1A2 matches a door
                                // whose 所属户型 is A1. The first match ends the search.
                                if (huxing.Contains(f1.GetParameter("所属户型").AsString()))
                                {
                                    id = f1.Id;
                                    break;
                                }

                            }
                            FamilyInstance familyInstance1 = Doc.GetElement(id) as FamilyInstance;
                            XYZ faceOrientationOfdanyuan = familyInstance1.GetPoint();

                            foreach (FamilyInstance huxingdanyuanInside in huXingDanYuanInstances)
                            {
                                XYZ getPointOfdanyuan = huxingdanyuanInside.GetPoint();
                                if (getPointOfdanyuan.IsAlmostEqualTo(faceOrientationOfdanyuan))
                                {
                                    IDSofHuxingdanyuan.Add(huxingdanyuanInside.Id);

                                }

                            }

                            #endregion


                        }



                        #region  找户型单元管井的数量


                        // Household records are read again into a fresh list. An empty result is
                        // reported once for the shaft, and no floor is routed.
                        List<DFWaterHouseTypeInfo> allhuxingdanyuan2 = new List<DFWaterHouseTypeInfo>();
                        StoreDateInfoRepair.RevitDateGet(Doc, allhuxingdanyuan2);
                        if (allhuxingdanyuan2 != null && allhuxingdanyuan2.Count > 0)
                        {
                            #region  当前管井的户型和单元

                            // jsonhuxingdanyuan holds one houseType and entrance pair per stored
                            // record whose room is one of this shaft's stacked rooms. Duplicate
                            // records give duplicate pairs, and each is counted later.
                            List<Huxingadanyuan> jsonhuxingdanyuan = new List<Huxingadanyuan>();

                            foreach (var hhahamin in allhuxingdanyuan2)
                            {
                                bool isLegal = false;
                                foreach (var roominside in roomToBelow1)
                                {
                                    if (hhahamin.waterRoomId == roominside.Id.IntegerValue)
                                    {
                                        isLegal = true;
                                        break;
                                    }
                                }
                                if (isLegal)
                                {


                                    Huxingadanyuan hhaha = new Huxingadanyuan();
                                    hhaha.huxing = hhahamin.houseType;
                                    hhaha.danyuan = hhahamin.entrance;
                                    jsonhuxingdanyuan.Add(hhaha);

                                }
                            }

                            #endregion



                            // Each stacked room is one floor of the shaft, visited from lowest to
                            // highest.
                            foreach (Room shaftRoom in roomToBelow1)
                            {
                                double lowerlevel = shaftRoom.GetParameter("标高").AsDouble();
                                View view1 = shaftRoom.GetViewPlan(Doc, null, "给排水建模", null);
                                Level level1 = Doc.GetElement(shaftRoom.GetParameter("标高").AsElementId()) as Level;
                                // All household doors of the document are collected here and then
                                // cut down to those on this floor.
                                List<FamilyInstance> daiyuan = new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_Doors).Cast<FamilyInstance>().Where(x => x.GetParameter("所属户型") != null && x.GetParameter("所属户型").AsString() != null).ToList();
                                StringBuilder sb = new StringBuilder();
                                foreach (FamilyInstance f in daiyuan)
                                {
                                    Level level2 = Doc.GetElement(f.GetParameter("标高").AsElementId()) as Level;
                                    sb.Append(level2.Name + ";");
                                }
                                //  只保留当前楼层的门
                                for (int g = 0; g < daiyuan.Count; g++)
                                {
                                    // A door stays only when its point Z, rounded to two decimals,
                                    // equals the floor's level elevation rounded the same way. For
                                    // an elevation of 9.8425 feet, a door at Z 9.8425 stays and
                                    // one at 19.685 goes. After a removal g is set to -1, so the
                                    // scan restarts from index 0.
                                    Level levelLevel12 = Doc.GetElement(shaftRoom.GetParameter("标高").AsElementId()) as Level;
                                    if (Math.Round(levelLevel12.Elevation, 2) != Math.Round(daiyuan[g].GetPoint().Z, 2))
                                    {
                                        daiyuan.Remove(daiyuan[g]);

                                        g = -1;
                                    }

                                }
                                // This loop gathers the rooms on either side of each remaining
                                // door that carry both 单元信息 and 户型信息 strings. A room reached
                                // through two doors appears twice.
                                List<Room> allDanyuanAndHuxing = new List<Room>();
                                foreach (var daiinside in daiyuan)
                                {

                                    if (daiinside.ToRoom != null)
                                    {
                                        var roominside = daiinside.ToRoom;
                                        if (roominside.GetParameter("单元信息").AsString() != null && roominside.GetParameter("户型信息").AsString() != null)
                                        {
                                            allDanyuanAndHuxing.Add(roominside);
                                        }
                                    }

                                    if (daiinside.FromRoom != null)
                                    {
                                        var roominside = daiinside.FromRoom;
                                        if (roominside.GetParameter("单元信息").AsString() != null && roominside.GetParameter("户型信息").AsString() != null)
                                        {
                                            allDanyuanAndHuxing.Add(roominside);
                                        }
                                    }

                                }


                                #region  是否满足管井户型和单元(标高不考虑,需要创建立管；只考虑户型和单元)

                                // huxingNumber counts the shaft's household pairs that find a
                                // door-side room on this floor whose 户型信息 is contained in the
                                // pair's houseType and whose 单元信息 is contained in its entrance.
                                // With three pairs of which two match, two branches are routed on
                                // this floor.
                                int huxingNumber = 0;
                                foreach (Huxingadanyuan hhi in jsonhuxingdanyuan)
                                {
                                    bool isLegal = false;
                                    foreach (Room doorRoom in allDanyuanAndHuxing)
                                    {
                                        string danyuan1 = doorRoom.GetParameter("单元信息").AsString();
                                        string huxing1 = doorRoom.GetParameter("户型信息").AsString();

                                        if (hhi.huxing.Contains(huxing1) && hhi.danyuan.Contains(danyuan1))
                                        {
                                            isLegal = true;
                                            break;
                                        }

                                    }
                                    if (isLegal)
                                    {
                                        huxingNumber++;
                                    }

                                }

                                #endregion

                                // z records which routing line the hydrant circle touches: 1
                                // firstLine, 2 qitaLine, 3 secondLine, 4 the middle line. It stays
                                // 0 when there is no hydrant or no hit.
                                int z = 0;
                                #region  消火栓立管位于哪条管井线上

                                if (exceptionPipe != null)
                                {
                                    // Each routing line is flattened to Z 0 and cut to a segment
                                    // of twice pipeDistance, centred on its GetEvaluate point.
                                    // With pipeDistance 0.26 feet, each test segment is 0.52 feet
                                    // long.
                                    Line firstLineFlat = JtLine.UniteZ(firstLine, 0);
                                    XYZ firstFlatSpt = firstLineFlat.GetEvaluate() + pipeDistance * firstLineFlat.Direction;
                                    XYZ firstFlatEpt = firstLineFlat.GetEvaluate() + pipeDistance * firstLineFlat.Direction.Negate();
                                    firstLineFlat = Line.CreateBound(firstFlatSpt, firstFlatEpt);
                                    Line qitaLineFlat = JtLine.UniteZ(qitaLine, 0);
                                    XYZ qitaFlatSpt = qitaLineFlat.GetEvaluate() + pipeDistance * qitaLineFlat.Direction;
                                    XYZ qitaFlatEpt = qitaLineFlat.GetEvaluate() + pipeDistance * qitaLineFlat.Direction.Negate();
                                    qitaLineFlat = Line.CreateBound(qitaFlatSpt, qitaFlatEpt);
                                    Line secondLineFlat = JtLine.UniteZ(secondLine, 0);
                                    XYZ secondFlatSpt = secondLineFlat.GetEvaluate() + pipeDistance * secondLineFlat.Direction;
                                    XYZ secondFlatEpt = secondLineFlat.GetEvaluate() + pipeDistance * secondLineFlat.Direction.Negate();
                                    secondLineFlat = Line.CreateBound(secondFlatSpt, secondFlatEpt);
                                    bool isOnFirstLine = IsInster(lixianArc, firstLineFlat);
                                    bool isOnQitaLine = IsInster(lixianArc, qitaLineFlat);
                                    bool isOnSecondLine = IsInster(lixianArc, secondLineFlat);
                                    bool isOnMiddleLine = IsInster(lixianArc, middlenearestLine);
                                    // Each combined condition reduces to its first term. The order
                                    // of preference is therefore the middle line (only when
                                    // isCreateKai is true), then firstLine, then qitaLine, then
                                    // secondLine.
                                    if (isCreateKai)
                                    {
                                        if (isOnMiddleLine)
                                        {
                                            z = 4;
                                        }
                                        else if (isOnFirstLine || isOnFirstLine && isOnQitaLine)
                                        {
                                            z = 1;
                                        }
                                        else if (isOnQitaLine || isOnQitaLine && isOnSecondLine)
                                        {
                                            z = 2;
                                        }
                                        else if (isOnSecondLine)
                                        {
                                            z = 3;
                                        }
                                    }
                                    else if (isOnFirstLine || isOnFirstLine && isOnQitaLine)
                                    {
                                        z = 1;
                                    }
                                    else if (isOnQitaLine || isOnQitaLine && isOnSecondLine)
                                    {
                                        z = 2;
                                    }
                                    else if (isOnSecondLine)
                                    {
                                        z = 3;
                                    }
                                }
                                #endregion

                                // middleZ, the height of the middle line, is the height at which
                                // all corner intersections are computed.
                                double middleZ = middlenearestLine.GetEvaluate().Z;
                                Line middleLineCopy = Line.CreateBound(middlenearestLine.GetEndPoint(0), middlenearestLine.GetEndPoint(1));
                                Level roomLevel = shaftRoom.Level;
                                Pipe mainPipe = null;
                                // zhuInLevelId is set to this floor's level; every pipe created
                                // for this floor is attached to it.
                                zhuInLevelId = roomLevel.Id;
                                int levelIdValue = zhuInLevelId.IntegerValue;
                                // Pipes are taken from inside this floor's shaft room, and the
                                // floor's riser is picked from among them.
                                List<Element> pipesInLevelRoom = PipeInsideTheRoomBoundary3(shaftRoom, Doc);

                                #region  找出当前楼层所在分区的主立管
                                // The floor's riser is found through the partition whose
                                // systemLevels lists the floor's level id. A 市政 key takes a J1
                                // pipe; keys containing 2, 3 or 4 take J2, J3 or J4. For key 第3分区,
                                // a non-horizontal pipe whose system type contains J3 becomes
                                // mainPipe. The last such pipe in the list wins, and the first
                                // partition that yields a riser ends the search.
                                foreach (KeyValuePair<string, DFWaterRoomPartitionInfo> partition in systemLevelNamesByBuilding)
                                {
                                    List<int> partitionLevels = partition.Value.systemLevels;
                                    bool isInPartition = false;
                                    foreach (int partitionLevelId in partitionLevels)
                                    {
                                        if (partitionLevelId == levelIdValue)
                                        {
                                            isInPartition = true;
                                            break;
                                        }
                                    }
                                    if (isInPartition)
                                    {
                                        string partitionName = partition.Key;
                                        foreach (Element element in pipesInLevelRoom)
                                        {
                                            if (element is Pipe)
                                            {
                                                Pipe levelPipe = element as Pipe;
                                                XYZ levelPipeSpt = levelPipe.GetCurve().GetEndPoint(0);
                                                XYZ levelPipeEpt = levelPipe.GetCurve().GetEndPoint(1);
                                                // A pipe whose two endpoint heights match after
                                                // rounding to two decimals is horizontal and cannot
                                                // be the riser.
                                                if (Math.Round(levelPipeSpt.Z, 2) == Math.Round(levelPipeEpt.Z, 2))
                                                {
                                                    continue;
                                                }
                                                if (partitionName.Contains("市政") && levelPipe.GetParameter("系统类型").AsValueString().Contains("J1"))
                                                {
                                                    mainPipe = levelPipe;
                                                }
                                                else if (partitionName.Contains("2") && levelPipe.GetParameter("系统类型").AsValueString().Contains("J2"))
                                                {
                                                    mainPipe = levelPipe;
                                                }
                                                else if (partitionName.Contains("3") && levelPipe.GetParameter("系统类型").AsValueString().Contains("J3"))
                                                {
                                                    mainPipe = levelPipe;
                                                }
                                                else if (partitionName.Contains("4") && levelPipe.GetParameter("系统类型").AsValueString().Contains("J4"))
                                                {
                                                    mainPipe = levelPipe;
                                                }
                                            }
                                        }
                                        if (mainPipe != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                                #endregion

                                if (mainPipe != null)
                                {
                                    // New branch pipes copy the riser's pipe type and system type.
                                    // riserPoint starts at the riser's GetEvaluate point, and its
                                    // height is changed further on.
                                    ElementId pipeTypeId = WaterPipe.GetMEPCurveType(mainPipe, Doc).Id;
                                    ElementId systemTypeId = WaterPipe.GetMepSystemType(mainPipe, Doc).Id;
                                    XYZ riserPoint = mainPipe.GetCurve().GetEvaluate();
                                    List<Pipe> allPipes = new List<Pipe>();
                                    allPipes.Add(mainPipe);
                                    // deletePipes holds the pieces created to reach the connection
                                    // points in a shaft without a hydrant. They are kept out of
                                    // the tee step and deleted at the end of the floor.
                                    // replacedPipes maps a connected pipe to the valve-split piece
                                    // lying on the same line, so the tee step works on the
                                    // surviving piece.
                                    List<Pipe> deletePipes = new List<Pipe>();
                                    Dictionary<Pipe, Pipe> replacedPipes = new Dictionary<Pipe, Pipe>();
                                    View levelView = roomLevel.GetViewPlan(Doc, null, "给排水建模平面", null);
                                    double levelElevation = roomLevel.GetParameter("立面").AsDouble();
                                    ViewPlan levelViewPlan = roomLevel.GetViewPlan(Doc, null, null, null);
                                    // Floors below zero, floors whose level name contains one of
                                    // the listed roof, parapet, outdoor-grade or machine-room
                                    // fragments, and levels without a plan view are skipped
                                    // without a message.
                                    if (levelElevation < 0 || roomLevel.Name.Contains("屋顶") || roomLevel.Name.Contains("屋面") || roomLevel.Name.Contains("女儿") || roomLevel.Name.Contains("室外地坪") || roomLevel.Name.Contains("机房") || levelViewPlan == null)
                                    {
                                        continue;
                                    }

                                    #region  管井门外的户内管道
                                    List<Pipe> doorPipes = new List<Pipe>();
                                    Level viewLevel = null;
                                    List<Element> elementsInView = null;
                                    // Household pipes outside the door are the non-vertical pipes
                                    // found inside this shaft's boundary in the floor's modelling
                                    // plan whose 参照标高 matches that plan's level name. Their count
                                    // must equal huxingNumber.
                                    if (levelView != null)
                                    {
                                        elementsInView = PipeInsideTheRoomBoundary(r, Doc, levelView);
                                        viewLevel = levelView.GenLevel;
                                    }
                                    if (elementsInView != null && elementsInView.Count > 0)
                                    {
                                        foreach (Element element in elementsInView)
                                        {
                                            if (element is Pipe && !MepCurveCheck.IsZMepCurve(element as Pipe))
                                            {
                                                Pipe doorPipe = element as Pipe;
                                                if (doorPipe.GetParameter("参照标高").AsValueString().Equals(viewLevel.Name))
                                                {
                                                    doorPipes.Add(doorPipe);
                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                    bool isCreated = false;
                                    // A level already routed for this shaft is skipped, so two
                                    // stacked rooms on one level do not receive two sets of
                                    // branches.
                                    foreach (Level createdLevel in oneCanCreatelevel)
                                    {
                                        if (roomLevel.Id == createdLevel.Id)
                                        {
                                            isCreated = true;
                                        }
                                    }
                                    if (isCreated)
                                    {
                                        continue;
                                    }
                                    // A mismatch between the number of household pipes and the
                                    // number of households reports the floor, and nothing is
                                    // routed on it.
                                    if (doorPipes.Count != huxingNumber)
                                    {
                                        JtString.AddLine(sbNotFindPipe, roomLevel.Name + "该楼层，管井门管道数量与户型个数不匹配，请检查\n户型个数" + doorPipes.Count.ToString() + huxingNumber.ToString());
                                    }
                                    else
                                    {
                                        // Branches start 700 mm above the level's 立面 value and
                                        // climb 200 mm per household. A level at 3000 mm gets
                                        // branches at 3700, 3900 and 4100 mm for three households.
                                        oneCanCreatelevel.Add(roomLevel);
                                        double branchHeight = roomLevel.GetParameter("立面").AsDouble() + UnitConversion.ToFoot(700);
                                        Dictionary<XYZ, Pipe> allConnectedPipes = new Dictionary<XYZ, Pipe>();
                                        // The three corners mark the path around the shaft at
                                        // middleZ: where secondLine meets qitaLine, where qitaLine
                                        // meets firstLine, and where firstLine meets the middle
                                        // line. If any is missing, the floor is reported and gets
                                        // no branches, although its level is already marked as
                                        // done.
                                        XYZ secondCorner = JtLine.GetIntersectionPoint(secondLine, qitaLine, middleZ, true);
                                        XYZ qitaCorner = JtLine.GetIntersectionPoint(qitaLine, firstLine, middleZ, true);
                                        XYZ middleCorner = JtLine.GetIntersectionPoint(firstLine, middleLineCopy, middleZ, true);
                                        if (secondCorner == null || qitaCorner == null || middleCorner == null)
                                        {
                                            JtString.AddLine(sbNotFindPipe, "没有找到夹角处交点，请检查");
                                        }
                                        else
                                        {
                                            // Heights are unified to middleZ so that the
                                            // projections and distances below are measured in one
                                            // horizontal plane.
                                            middleLineCopy = JtLine.UniteZ(middleLineCopy, middleZ);
                                            riserPoint = new XYZ(riserPoint.X, riserPoint.Y, middleZ);
                                            // middleProject is the riser's foot on the middle
                                            // line. It ends a direct run when the riser lies on
                                            // firstLine.
                                            XYZ middleProject = JtXYZ.GetProject(riserPoint, middlenearestLine);

                                            #region  找出立管和线的相对位置
                                            // pointPosition says which routing line the riser
                                            // stands on. A line counts as hit when JtXYZ.IsInLine
                                            // accepts the point or the plan distance is under 30
                                            // mm. The values are 1 for firstLine, 2 for qitaLine,
                                            // 3 for secondLine or both side lines, and 0 for none.
                                            // A riser 20 mm from firstLine and 400 mm from
                                            // secondLine gives 1.
                                            int pointPosition = 0;
                                            XYZ firstProject = JtXYZ.GetProject(riserPoint, firstLine);
                                            firstProject = JtXYZ.UniteZ(firstProject, middleZ);
                                            riserPoint = JtXYZ.UniteZ(riserPoint, middleZ);
                                            double distToFirst = firstProject.DistanceTo(riserPoint);
                                            XYZ qitaProject = JtXYZ.GetProject(riserPoint, qitaLine);
                                            qitaProject = JtXYZ.UniteZ(qitaProject, middleZ);
                                            double distToQita = qitaProject.DistanceTo(riserPoint);
                                            XYZ secondProject = JtXYZ.GetProject(riserPoint, secondLine);
                                            secondProject = JtXYZ.UniteZ(secondProject, middleZ);
                                            double distToSecond = secondProject.DistanceTo(riserPoint);

                                            //  管井线各延伸1000
                                            firstLine = JtLine.Extend(firstLine, JtUnitConversion.MmToFoot(1000), 2);
                                            // The routing lines are lengthened by 1000 mm before
                                            // the line tests; the distances above were measured
                                            // before this. Because the lines are reused, every
                                            // floor lengthens them again.
                                            qitaLine = JtLine.Extend(qitaLine, JtUnitConversion.MmToFoot(1000), 2);
                                            secondLine = JtLine.Extend(secondLine, JtUnitConversion.MmToFoot(1000), 2);

                                            if (JtXYZ.IsInLine(riserPoint, firstLine, false) || distToFirst < UnitConversion.ToFoot(30))
                                            {
                                                if (JtXYZ.IsInLine(riserPoint, secondLine, false) || distToSecond < UnitConversion.ToFoot(30))
                                                {
                                                    pointPosition = 3;
                                                }
                                                else
                                                {
                                                    pointPosition = 1;
                                                }
                                            }
                                            else if (JtXYZ.IsInLine(riserPoint, qitaLine, false) || distToQita < UnitConversion.ToFoot(30))
                                            {
                                                pointPosition = 2;
                                            }
                                            else if (JtXYZ.IsInLine(riserPoint, secondLine, false) || distToSecond < UnitConversion.ToFoot(30))
                                            {
                                                pointPosition = 3;
                                            }
                                            #endregion

                                            //  门到各管井线的方向
                                            XYZ firstFoot = JtXYZ.GetProject(findPoint, firstLine);
                                            // For each routing line, JtXYZ.GetNormal of the
                                            // direction from the door point's foot to the door
                                            // point gives the offset direction used when runs are
                                            // moved clear of that line.
                                            XYZ firstNormal = JtXYZ.GetNormal(Line.CreateBound(firstFoot, findPoint).Direction);
                                            XYZ qitaFoot = JtXYZ.GetProject(findPoint, qitaLine);
                                            XYZ qitaNormal = JtXYZ.GetNormal(Line.CreateBound(qitaFoot, findPoint).Direction);
                                            XYZ secondFoot = JtXYZ.GetProject(findPoint, secondLine);
                                            XYZ secondNormal = JtXYZ.GetNormal(Line.CreateBound(secondFoot, findPoint).Direction);

                                            // One pass per household creates the run from the
                                            // riser to a connection point at the current
                                            // branchHeight. It records that point, with its last
                                            // pipe, in allConnectedPipes.
                                            for (int number1 = 0; number1 < huxingNumber; number1++)
                                            {

                                                #region  给出管井线
                                                if (!isCreateKai)
                                                {
                                                    // offsetCorner lies 100 mm from middleCorner along
                                                    // firstNormal. It, middleCorner, the riser point and
                                                    // the middle-line foot are all lifted to this
                                                    // household's branchHeight.
                                                    middleProject = new XYZ(middleProject.X, middleProject.Y, branchHeight);
                                                    riserPoint = new XYZ(riserPoint.X, riserPoint.Y, branchHeight);
                                                    XYZ offsetCorner = middleCorner + UnitConversion.ToFoot(100) * firstNormal;
                                                    middleCorner = new XYZ(middleCorner.X, middleCorner.Y, branchHeight);
                                                    offsetCorner = new XYZ(offsetCorner.X, offsetCorner.Y, branchHeight);

                                                    // Without a hydrant, the route follows the riser's
                                                    // position at 25 mm. On firstLine it is a single
                                                    // pipe; on qitaLine it goes riser to qitaCorner to
                                                    // middleCorner; on secondLine it goes riser to
                                                    // secondCorner to qitaCorner to middleCorner. Each
                                                    // bend is joined by an elbow, and pointPosition 0
                                                    // creates nothing.
                                                    if (exceptionPipe == null)
                                                    {
                                                        using (Transaction aa = new Transaction(Doc, "afs"))
                                                        {
                                                            aa.Start();
                                                            if (pointPosition == 1)
                                                            {

                                                                // A riser more than 100 mm from the middle line gets
                                                                // a pipe straight to its foot there. A closer one
                                                                // gets a short pipe from offsetCorner to
                                                                // middleCorner instead.
                                                                if (middleProject.DistanceTo(riserPoint) > UnitConversion.ToFoot(100))
                                                                {
                                                                    Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, middleProject);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(25));
                                                                    allPipes.Add(pipe);
                                                                    // The piece is kept in allPipes and also marked for
                                                                    // deletion. It is therefore taken back out of
                                                                    // allPipes before tees are made and deleted at the
                                                                    // end of the floor.
                                                                    deletePipes.Add(pipe);

                                                                    if (!allConnectedPipes.Equals(pipe.Id))
                                                                    {
                                                                        allConnectedPipes.Add(middleProject, pipe);

                                                                    }
                                                                }
                                                                else
                                                                {

                                                                    Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, offsetCorner, middleCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(25));
                                                                    allPipes.Add(pipe);
                                                                    deletePipes.Add(pipe);
                                                                    if (!allConnectedPipes.Equals(pipe.Id))
                                                                    {
                                                                        allConnectedPipes.Add(middleCorner, pipe);
                                                                    }
                                                                }


                                                            }
                                                            else if (pointPosition == 2)
                                                            {
                                                                // The riser point and qitaCorner are raised to
                                                                // branchHeight here. These values persist into the
                                                                // following households.
                                                                riserPoint = JtXYZ.UniteZ(riserPoint, branchHeight);
                                                                qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, qitaCorner);
                                                                WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                                                                allPipes.Add(pipe1);
                                                                deletePipes.Add(pipe1);
                                                                Pipe pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                                                                // Elbow failures from the helper go to sbError and
                                                                // its notices to sbNotFindPipe. The same pattern
                                                                // follows every elbow below.
                                                                WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out temp1, out temp2);
                                                                if (temp1.Length > 0)
                                                                {
                                                                    JtString.AddLine(sbError, temp1);
                                                                }
                                                                if (temp2.Length > 0)
                                                                {
                                                                    JtString.AddLine(sbNotFindPipe, temp2);

                                                                }
                                                                if (!allConnectedPipes.Equals(pipe2.Id))
                                                                {
                                                                    allConnectedPipes.Add(middleCorner, pipe2);
                                                                }


                                                            }
                                                            else if (pointPosition == 3)
                                                            {
                                                                riserPoint = JtXYZ.UniteZ(riserPoint, branchHeight);
                                                                qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                secondCorner = JtXYZ.UniteZ(secondCorner, branchHeight);
                                                                Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, secondCorner);
                                                                WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                                                                allPipes.Add(pipe1);
                                                                deletePipes.Add(pipe1);
                                                                Pipe pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, secondCorner, qitaCorner);
                                                                WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                                                                WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out temp1, out temp2);
                                                                if (temp1.Length > 0)
                                                                {
                                                                    JtString.AddLine(sbError, temp1);
                                                                }
                                                                if (temp2.Length > 0)
                                                                {
                                                                    JtString.AddLine(sbNotFindPipe, temp2);

                                                                }
                                                                Pipe pipe3 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                                                                WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out temp1, out temp2);
                                                                if (temp1.Length > 0)
                                                                {
                                                                    JtString.AddLine(sbError, temp1);
                                                                }
                                                                if (temp2.Length > 0)
                                                                {
                                                                    JtString.AddLine(sbNotFindPipe, temp2);
                                                                }
                                                                if (!allConnectedPipes.Equals(pipe3.Id))
                                                                {
                                                                    allConnectedPipes.Add(middleCorner, pipe3);
                                                                }

                                                            }
                                                            aa.Commit();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With a hydrant, the route depends on z, the line
                                                        // the hydrant touches. z 1 routes and the first two
                                                        // z 3 routes use 12.5 mm pipes; z 2 routes and the z
                                                        // 3 route from secondLine use 25 mm. A z of 0
                                                        // commits an empty transaction.
                                                        using (Transaction aa = new Transaction(Doc, "aaa"))
                                                        {
                                                            aa.Start();
                                                            if (z == 1)
                                                            {
                                                                if (pointPosition == 1)
                                                                {
                                                                    // With the hydrant on firstLine and the riser on it
                                                                    // too, a single pipe runs from the riser to
                                                                    // offsetCorner.
                                                                    Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, offsetCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(12.5));
                                                                    allConnectedPipes.Add(offsetCorner, pipe);
                                                                    allPipes.Add(pipe);
                                                                }
                                                                else if (pointPosition == 2)
                                                                {
                                                                    // For a riser on qitaLine, firstLine is replaced by
                                                                    // a line through offsetCorner that reaches 200 feet
                                                                    // each way along
                                                                    // JtXYZ.GetNormal(firstLine.Direction), and the
                                                                    // corners are recomputed on it. The replacement
                                                                    // stays in force for later households and floors of
                                                                    // this shaft.
                                                                    XYZ movePoint = offsetCorner + 200 * JtXYZ.GetNormal(firstLine.Direction);
                                                                    XYZ movePoint1 = offsetCorner + 200 * JtXYZ.GetNormal(firstLine.Direction.Negate());
                                                                    firstLine = Autodesk.Revit.DB.Line.CreateBound(movePoint, movePoint1);
                                                                    qitaCorner = JtLine.GetIntersectionPoint(firstLine, qitaLine, middleZ, true);
                                                                    middleCorner = JtLine.GetIntersectionPoint(firstLine, middleLineCopy, middleZ, true);
                                                                    offsetCorner = JtXYZ.UniteZ(offsetCorner, branchHeight);
                                                                    qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                    riserPoint = JtXYZ.UniteZ(riserPoint, branchHeight);
                                                                    middleCorner = JtXYZ.UniteZ(middleCorner, branchHeight);

                                                                    XYZ e1 = JtXYZ.GetProject(riserPoint, firstLine);
                                                                    // If the riser is within 100 mm of the new
                                                                    // firstLine, one pipe goes to its foot on the middle
                                                                    // line. Otherwise the run goes riser to qitaCorner
                                                                    // to middleCorner, with an elbow.
                                                                    if (e1.DistanceTo(riserPoint) < UnitConversion.ToFoot(100))
                                                                    {
                                                                        XYZ s1 = JtXYZ.GetProject(riserPoint, middleLineCopy);
                                                                        s1 = JtXYZ.UniteZ(s1, branchHeight);
                                                                        Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, s1);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(12.5));
                                                                        allConnectedPipes.Add(s1, pipe);
                                                                        allPipes.Add(pipe);
                                                                    }
                                                                    else
                                                                    {
                                                                        Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, qitaCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(12.5));
                                                                        allPipes.Add(pipe);

                                                                        Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(12.5));
                                                                        WaterPipe.CreateElbowInstance(Doc, pipe, pipe1, out temp1, out temp2);

                                                                        if (temp1.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbError, temp1);
                                                                        }
                                                                        if (temp2.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbNotFindPipe, temp2);
                                                                        }
                                                                        allConnectedPipes.Add(middleCorner, pipe1);
                                                                    }
                                                                }
                                                                else if (pointPosition == 3)
                                                                {
                                                                    // A riser on secondLine takes the same three-leg
                                                                    // route as without a hydrant, riser to secondCorner
                                                                    // to qitaCorner to middleCorner, but at 12.5 mm and
                                                                    // without marking any piece for deletion.
                                                                    riserPoint = JtXYZ.UniteZ(riserPoint, branchHeight);
                                                                    qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                    secondCorner = JtXYZ.UniteZ(secondCorner, branchHeight);
                                                                    Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, secondCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(12.5));
                                                                    allPipes.Add(pipe1);
                                                                    Pipe pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, secondCorner, qitaCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(12.5));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe2, pipe1, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    Pipe pipe3 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(12.5));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    allConnectedPipes.Add(middleCorner, pipe3);
                                                                }
                                                            }
                                                            else if (z == 2)
                                                            {
                                                                //  垂直于对面的线并延伸
                                                                Line clone = qitaLine.Clone() as Line;
                                                                // With the hydrant on qitaLine, a substitute line is
                                                                // built. It runs 5 feet each way through a point 100
                                                                // mm off qitaLine's GetEvaluate point, offset by
                                                                // JtXYZ.GetNormal(qitaNormal). secondCorner and
                                                                // qitaCorner are taken where it meets secondLine and
                                                                // firstLine.
                                                                XYZ pointaa = clone.GetEvaluate();
                                                                pointaa = JtXYZ.UniteZ(pointaa, branchHeight);
                                                                XYZ pointaa1b = pointaa + UnitConversion.ToFoot(100) * JtXYZ.GetNormal(qitaNormal);
                                                                XYZ pointaa1 = pointaa1b + 5 * JtXYZ.GetNormal(middleLineCopy.Direction);
                                                                XYZ pointaa2 = pointaa1b + 5 * JtXYZ.GetNormal(middleLineCopy.Direction.Negate());
                                                                clone = Autodesk.Revit.DB.Line.CreateBound(pointaa1, pointaa2);
                                                                secondCorner = JtLine.GetIntersectionPoint(secondLine, clone, middleZ, true);
                                                                qitaCorner = JtLine.GetIntersectionPoint(firstLine, clone, middleZ, true);
                                                                qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                middleCorner = JtXYZ.UniteZ(middleCorner, branchHeight);
                                                                secondCorner = JtXYZ.UniteZ(secondCorner, branchHeight);
                                                                if (pointPosition == 1)
                                                                {
                                                                    XYZ middleFoot = JtXYZ.GetProject(riserPoint, middleLineCopy);
                                                                    middleFoot = JtXYZ.UniteZ(middleFoot, branchHeight);
                                                                    // A riser on firstLine connects to the middle line.
                                                                    // If its foot there coincides with the riser, the
                                                                    // riser itself is registered; within 90 mm, a pipe
                                                                    // goes to offsetCorner; otherwise a pipe runs from
                                                                    // the foot to the riser.
                                                                    if (middleFoot.IsAlmostEqualTo(riserPoint))
                                                                    {
                                                                        allConnectedPipes.Add(middleFoot, mainPipe);
                                                                    }
                                                                    else if (middleFoot.DistanceTo(riserPoint) < UnitConversion.ToFoot(90))
                                                                    {
                                                                        Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, offsetCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(25));
                                                                        allPipes.Add(pipe);
                                                                        allConnectedPipes.Add(offsetCorner, pipe);
                                                                    }
                                                                    else
                                                                    {
                                                                        Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, middleFoot, riserPoint);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(25));
                                                                        allPipes.Add(pipe);
                                                                        allConnectedPipes.Add(middleFoot, pipe);
                                                                    }
                                                                }
                                                                else if (pointPosition == 2)
                                                                {
                                                                    // A riser on qitaLine first drops onto the
                                                                    // substitute line, then runs to qitaCorner and on to
                                                                    // middleCorner, with an elbow at each bend.
                                                                    XYZ NormalPoint = JtXYZ.GetProject(riserPoint, clone);
                                                                    NormalPoint = JtXYZ.UniteZ(NormalPoint, branchHeight);
                                                                    Pipe pipeNopremal = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, NormalPoint);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipeNopremal, UnitConversion.ToFoot(25));
                                                                    allPipes.Add(pipeNopremal);
                                                                    Pipe pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, NormalPoint, qitaCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipeNopremal, pipe2, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    Pipe pipe3 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe3, pipe2, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    allConnectedPipes.Add(middleCorner, pipe3);
                                                                }
                                                                else if (pointPosition == 3)
                                                                {
                                                                    Pipe pipe2 = null;
                                                                    // A riser on secondLine more than 10 mm from
                                                                    // secondCorner goes through secondCorner to
                                                                    // qitaCorner. A closer one goes straight to its foot
                                                                    // on firstLine. Both then share the last leg, from
                                                                    // qitaCorner to middleCorner.
                                                                    if (riserPoint.DistanceTo(secondCorner) > UnitConversion.ToFoot(10))
                                                                    {
                                                                        Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, secondCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                                                                        allPipes.Add(pipe1);
                                                                        pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, secondCorner, qitaCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                                                                        WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out temp1, out temp2);
                                                                        if (temp1.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbError, temp1);
                                                                        }
                                                                        if (temp2.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbNotFindPipe, temp2);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        XYZ firstLineFoot = JtXYZ.GetProject(riserPoint, firstLine);
                                                                        if (firstLineFoot != null)
                                                                        {
                                                                            firstLineFoot = JtXYZ.UniteZ(firstLineFoot, branchHeight);
                                                                            pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, firstLineFoot);
                                                                            WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                                                                            allPipes.Add(pipe2);
                                                                        }
                                                                        else
                                                                        {
                                                                            JtString.AddLine(sbNotFindPipe, mainPipe.Id + "管道找映射点时出现问题，请检查");
                                                                            // continue leaves the using block without Commit, so
                                                                            // Revit rolls this household's transaction back. The
                                                                            // 200 mm height step at the end of the pass is
                                                                            // skipped as well.
                                                                            continue;
                                                                        }
                                                                    }
                                                                    Pipe pipe3 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe2, pipe3, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    allConnectedPipes.Add(middleCorner, pipe3);
                                                                }
                                                                // secondCorner and qitaCorner are reset from the
                                                                // unmodified lines so the next household starts from
                                                                // the usual corners; middleCorner keeps its raised
                                                                // height.
                                                                secondCorner = JtLine.GetIntersectionPoint(secondLine, qitaLine, middleZ, true);
                                                                qitaCorner = JtLine.GetIntersectionPoint(firstLine, qitaLine, middleZ, true);
                                                            }
                                                            else if (z == 3)
                                                            {
                                                                if (pointPosition == 1)
                                                                {
                                                                    // With the hydrant on secondLine and the riser on
                                                                    // firstLine, a single 12.5 mm pipe runs to the
                                                                    // riser's foot on the middle line.
                                                                    Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, middleProject);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(12.5));
                                                                    allConnectedPipes.Add(middleProject, pipe);
                                                                    allPipes.Add(pipe);
                                                                }
                                                                else if (pointPosition == 2)
                                                                {
                                                                    // For a riser on qitaLine, the corners are
                                                                    // recomputed from the current firstLine. The run is
                                                                    // then routed as in the z 1 case, but without
                                                                    // replacing firstLine.
                                                                    qitaCorner = JtLine.GetIntersectionPoint(firstLine, qitaLine, middleZ, true);
                                                                    middleCorner = JtLine.GetIntersectionPoint(firstLine, middleLineCopy, middleZ, true);
                                                                    offsetCorner = JtXYZ.UniteZ(offsetCorner, branchHeight);
                                                                    qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                    riserPoint = JtXYZ.UniteZ(riserPoint, branchHeight);
                                                                    middleCorner = JtXYZ.UniteZ(middleCorner, branchHeight);
                                                                    XYZ e1 = JtXYZ.GetProject(riserPoint, firstLine);
                                                                    if (e1.DistanceTo(riserPoint) < UnitConversion.ToFoot(100))
                                                                    {
                                                                        XYZ s1 = JtXYZ.GetProject(riserPoint, middleLineCopy);
                                                                        s1 = JtXYZ.UniteZ(s1, branchHeight);
                                                                        Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, s1);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(12.5));
                                                                        allConnectedPipes.Add(s1, pipe);
                                                                        allPipes.Add(pipe);
                                                                    }
                                                                    else
                                                                    {
                                                                        Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, qitaCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(12.5));
                                                                        allPipes.Add(pipe);
                                                                        Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                        WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(12.5));
                                                                        WaterPipe.CreateElbowInstance(Doc, pipe, pipe1, out temp1, out temp2);
                                                                        if (temp1.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbError, temp1);
                                                                        }
                                                                        if (temp2.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbNotFindPipe, temp2);
                                                                        }
                                                                        allConnectedPipes.Add(middleCorner, pipe1);
                                                                    }
                                                                }
                                                                else if (pointPosition == 3)
                                                                {
                                                                    // For a riser on secondLine, a helper line is placed
                                                                    // 100 mm from the riser along
                                                                    // JtXYZ.GetNormal(secondNormal), reaching 5 feet
                                                                    // each way along secondLine. The riser drops onto
                                                                    // it, runs to where it meets qitaLine, then on to
                                                                    // qitaCorner and middleCorner, with three elbows in
                                                                    // all.
                                                                    XYZ xx = riserPoint + UnitConversion.ToFoot(100) * JtXYZ.GetNormal(secondNormal);
                                                                    XYZ xx1 = xx + 5 * JtXYZ.GetNormal(secondLine.Direction);
                                                                    XYZ xx2 = xx + 5 * JtXYZ.GetNormal(secondLine.Direction.Negate());
                                                                    Line line1 = Autodesk.Revit.DB.Line.CreateBound(xx1, xx2);
                                                                    secondCorner = JtLine.GetIntersectionPoint(line1, qitaLine, middleZ, true);
                                                                    qitaCorner = JtXYZ.UniteZ(qitaCorner, branchHeight);
                                                                    middleCorner = JtXYZ.UniteZ(middleCorner, branchHeight);
                                                                    secondCorner = JtXYZ.UniteZ(secondCorner, branchHeight);

                                                                    XYZ xx5 = JtXYZ.GetProject(riserPoint, line1);
                                                                    Pipe pipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, riserPoint, xx5);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(25));
                                                                    allPipes.Add(pipe);

                                                                    Pipe pipe1 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, xx5, secondCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe1, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe, pipe1, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        sbError.Append(temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        sbNotFindPipe.Append(temp2);
                                                                    }


                                                                    Pipe pipe2 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, secondCorner, qitaCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe2, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe1, pipe2, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        sbError.Append(temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        sbNotFindPipe.Append(temp2);
                                                                    }

                                                                    Pipe pipe3 = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, qitaCorner, middleCorner);
                                                                    WaterPipe.UpdateMepCurveDiameter(pipe3, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, pipe3, pipe2, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    allConnectedPipes.Add(middleCorner, pipe3);

                                                                }
                                                            }
                                                            aa.Commit();
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // When isCreateKai is true, DoorInShort builds this
                                                    // household's in-shaft run and returns its
                                                    // connection points, which are added to
                                                    // allConnectedPipes. Its pipes reach allPipes
                                                    // through the ref argument.
                                                    Dictionary<XYZ, Pipe> shortPipes = DoorInShort(exceptionPipe, middleLineCopy, firstLine, firstNormal, qitaLine, qitaNormal, secondLine, secondNormal, riserPoint, branchHeight, pointPosition, qitaCorner, secondCorner, systemTypeId, pipeTypeId, levelIdValue, z, faceOrientationOfFloor, middleCorner, out temp1, out temp2, ref allPipes);
                                                    if (temp1.Length > 0)
                                                    {
                                                        JtString.AddLine(sbError, temp1);
                                                    }
                                                    if (temp2.Length > 0)
                                                    {
                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                    }
                                                    foreach (KeyValuePair<XYZ, Pipe> shortPipe in shortPipes)
                                                    {
                                                        allConnectedPipes.Add(shortPipe.Key, shortPipe.Value);
                                                    }
                                                }
                                                #endregion
                                                // Each household's run is 200 mm above the previous
                                                // one, whichever branch built it, except when a pass
                                                // ends early through continue.
                                                branchHeight += UnitConversion.ToFoot(200);
                                            }

                                            #region  创建出管井的支管
                                            if (huxingNumber > 0)
                                            {
                                                if (!isCreateKai)
                                                {
                                                    // connectedPipeList keeps the in-shaft end pipes.
                                                    // After valves split the outgoing pipes, an in-shaft
                                                    // pipe collinear with a split piece can then be
                                                    // mapped to that piece.
                                                    List<Pipe> connectedPipeList = new List<Pipe>();
                                                    foreach (Pipe connectedPipe in allConnectedPipes.Values)
                                                    {
                                                        connectedPipe.GetViewPlan(Doc, null, "给排水建模平面", null);
                                                        connectedPipeList.Add(connectedPipe);
                                                    }
                                                    // Outgoing pipes are built only when every
                                                    // connection point has a household pipe to go to;
                                                    // otherwise both counts are reported.
                                                    if (allConnectedPipes.Count == doorPipes.Count)
                                                    {
                                                        // firstConnectedPoint is the first entry enumerated
                                                        // before sorting. The connection points are then
                                                        // ordered by height, lowest first.
                                                        XYZ firstConnectedPoint = allConnectedPipes.First().Key;
                                                        allConnectedPipes = allConnectedPipes.OrderBy(kv => kv.Key.Z).ToDictionary(kv => kv.Key, kv => kv.Value);
                                                        // Door pipes are keyed by their distance to
                                                        // firstConnectedPoint. Two door pipes at exactly the
                                                        // same distance would make Add throw and end the run
                                                        // through the outer catch. The entries are then
                                                        // reordered by JtLine.GetDistance to firstLine,
                                                        // nearest first.
                                                        Dictionary<double, Pipe> doorPipeDistances = new Dictionary<double, Pipe>();
                                                        foreach (Pipe doorPipe in doorPipes)
                                                        {
                                                            XYZ doorPipeMiddle = doorPipe.GetCurve().GetLine().GetEvaluate();
                                                            double doorPipeDistance = doorPipeMiddle.DistanceTo(firstConnectedPoint);
                                                            doorPipeDistances.Add(doorPipeDistance, doorPipe);
                                                        }
                                                        doorPipeDistances = doorPipeDistances.OrderBy(kv => JtLine.GetDistance(kv.Value.GetCurve().GetLine(), firstLine)).ToDictionary(kv => kv.Key, kv => kv.Value);

                                                        //  管井内支管与户内管道一一对应
                                                        Dictionary<XYZ, Pipe> pairedPipes = new Dictionary<XYZ, Pipe>();
                                                        // Pairing is greedy: each connection point, lowest
                                                        // first, takes the unused door pipe nearest to
                                                        // firstLine. With points at 3.7 and 3.9 m and door
                                                        // pipes A at 0.2 m and B at 1.0 m from firstLine,
                                                        // the 3.7 m point pairs with A and the 3.9 m point
                                                        // with B.
                                                        foreach (XYZ connectedPoint in allConnectedPipes.Keys)
                                                        {
                                                            bool isPaired = false;
                                                            foreach (Pipe doorPipe in doorPipeDistances.Values)
                                                            {
                                                                if (isPaired)
                                                                {
                                                                    break;
                                                                }
                                                                if (pairedPipes != null && pairedPipes.Count > 0)
                                                                {
                                                                    bool isUsed = false;
                                                                    foreach (KeyValuePair<XYZ, Pipe> paired in pairedPipes)
                                                                    {
                                                                        if (paired.Value.Id == doorPipe.Id || paired.Key.IsAlmostEqualTo(connectedPoint))
                                                                        {
                                                                            isUsed = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                    if (!isUsed)
                                                                    {
                                                                        isPaired = true;
                                                                        pairedPipes.Add(connectedPoint, doorPipe);
                                                                        break;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    pairedPipes.Add(connectedPoint, doorPipe);
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        using (Transaction trans = new Transaction(Doc, "创建第二根支管"))
                                                        {
                                                            trans.Start();
                                                            // outLength and downLength start at 600 mm and 300
                                                            // mm and grow by 100 mm and 300 mm per pair. Each
                                                            // successive branch therefore turns further out and
                                                            // drops lower, keeping the parallel runs apart.
                                                            double outLength = UnitConversion.ToFoot(600);
                                                            double downLength = UnitConversion.ToFoot(300);
                                                            foreach (KeyValuePair<XYZ, Pipe> paired in pairedPipes)
                                                            {
                                                                XYZ endPoint = null;
                                                                Pipe endPipe = null;
                                                                Line doorPipeLine = paired.Value.GetCurve().GetLine();
                                                                XYZ cornerFoot = JtXYZ.GetProject(middleCorner, doorPipeLine);
                                                                cornerFoot = JtXYZ.UniteZ(cornerFoot, middleCorner.Z);
                                                                // outDirection points from middleCorner toward its
                                                                // foot on the household pipe's line. doorPipeFoot is
                                                                // where a point 600 mm along that direction falls on
                                                                // the household line, flattened to that point's
                                                                // height.
                                                                XYZ outDirection = JtXYZ.GetNormal(Line.CreateBound(middleCorner, cornerFoot).Direction);
                                                                XYZ outPoint = middleCorner + UnitConversion.ToFoot(600) * outDirection;
                                                                XYZ startPoint = paired.Key;
                                                                doorPipeLine = JtLine.UniteZ(doorPipeLine, outPoint.Z);
                                                                XYZ doorPipeFoot = JtXYZ.GetProject(outPoint, doorPipeLine);
                                                                // outLength is raised to reach the household line if
                                                                // that line is further away. The raised value
                                                                // carries over to the following pairs.
                                                                if (middleCorner.DistanceTo(doorPipeFoot) > outLength)
                                                                {
                                                                    outLength = middleCorner.DistanceTo(doorPipeFoot);
                                                                }
                                                                XYZ turnPoint = middleCorner + outLength * outDirection;
                                                                // The turn point must stay at least 90 mm from the
                                                                // household line's foot. At 40 mm, for example, it
                                                                // is pushed a further 50 mm along outDirection.
                                                                if (turnPoint.DistanceTo(doorPipeFoot) < UnitConversion.ToFoot(90))
                                                                {
                                                                    double addLength = UnitConversion.ToFoot(90) - turnPoint.DistanceTo(doorPipeFoot);
                                                                    turnPoint += addLength * outDirection;
                                                                }
                                                                Line outLine = Line.CreateBound(startPoint, turnPoint);
                                                                // crossPoint is where the line from the connection
                                                                // point through the turn point meets the household
                                                                // pipe's line, taken at the turn point's height.
                                                                XYZ crossPoint = JtLine.GetIntersectionPoint(outLine, doorPipeLine, turnPoint.Z, true);
                                                                Pipe outPipe = null;
                                                                double doorPipeZ = paired.Value.GetCurve().GetEvaluate().Z;
                                                                // If the outgoing run meets the household line
                                                                // within 50 mm of the turn point, two pipes suffice.
                                                                // The first runs across to the crossing and is
                                                                // elbowed to the in-shaft pipe registered at
                                                                // startPoint; the second runs vertically to the
                                                                // household pipe's height.
                                                                if (crossPoint.DistanceTo(turnPoint) < UnitConversion.ToFoot(50))
                                                                {
                                                                    crossPoint = JtXYZ.UniteZ(crossPoint, startPoint.Z);
                                                                    outPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, startPoint, crossPoint);
                                                                    WaterPipe.UpdateMepCurveDiameter(outPipe, UnitConversion.ToFoot(25));
                                                                    foreach (KeyValuePair<XYZ, Pipe> connected in allConnectedPipes)
                                                                    {
                                                                        if (connected.Key.IsAlmostEqualTo(startPoint))
                                                                        {
                                                                            WaterPipe.CreateElbowInstance(Doc, outPipe, connected.Value, out temp1, out temp2);
                                                                            if (temp1.Length > 0)
                                                                            {
                                                                                JtString.AddLine(sbError, temp1);
                                                                            }
                                                                            if (temp2.Length > 0)
                                                                            {
                                                                                JtString.AddLine(sbNotFindPipe, temp2);
                                                                            }
                                                                            break;
                                                                        }
                                                                    }
                                                                    XYZ downPoint = new XYZ(crossPoint.X, crossPoint.Y, doorPipeZ);
                                                                    Pipe downPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, crossPoint, downPoint);
                                                                    WaterPipe.UpdateMepCurveDiameter(downPipe, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, outPipe, downPipe, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        sbError.Append(temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        sbNotFindPipe.Append(temp2);
                                                                    }
                                                                    endPoint = downPoint;
                                                                    endPipe = downPipe;
                                                                }
                                                                else
                                                                {
                                                                    // Otherwise four pipes form the route: out to the
                                                                    // turn point, down by downLength, across to the
                                                                    // household line's foot, and up to the household
                                                                    // pipe's height, with an elbow at each bend.
                                                                    turnPoint = JtXYZ.UniteZ(turnPoint, startPoint.Z);
                                                                    outPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, startPoint, turnPoint);
                                                                    WaterPipe.UpdateMepCurveDiameter(outPipe, UnitConversion.ToFoot(25));
                                                                    XYZ downPoint = new XYZ(turnPoint.X, turnPoint.Y, turnPoint.Z - downLength);
                                                                    Pipe downPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, turnPoint, downPoint);
                                                                    WaterPipe.UpdateMepCurveDiameter(downPipe, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, outPipe, downPipe, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    doorPipeFoot = JtXYZ.UniteZ(doorPipeFoot, downPoint.Z);
                                                                    Pipe acrossPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, downPoint, doorPipeFoot);
                                                                    WaterPipe.UpdateMepCurveDiameter(acrossPipe, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, downPipe, acrossPipe, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    XYZ upPoint = new XYZ(doorPipeFoot.X, doorPipeFoot.Y, doorPipeZ);
                                                                    Pipe upPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, doorPipeFoot, upPoint);
                                                                    WaterPipe.UpdateMepCurveDiameter(upPipe, UnitConversion.ToFoot(25));
                                                                    WaterPipe.CreateElbowInstance(Doc, acrossPipe, upPipe, out temp1, out temp2);
                                                                    if (temp1.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbError, temp1);
                                                                    }
                                                                    if (temp2.Length > 0)
                                                                    {
                                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                                    }
                                                                    endPoint = upPoint;
                                                                    endPipe = upPipe;
                                                                }
                                                                if (outPipe != null)
                                                                {
                                                                    allPipes.Add(outPipe);
                                                                    // Valves go on the first outgoing pipe at 180, 270
                                                                    // and 420 mm from its start, all at that pipe's 偏移
                                                                    // value. The stop valve comes first, the
                                                                    // pressure-reducing valve in the middle and the
                                                                    // meter last.
                                                                    XYZ pipeDir = outPipe.GetCurve().GetLine().Direction.Normalize();
                                                                    double offset = outPipe.GetParameter("偏移").AsDouble();
                                                                    XYZ startPt = startPoint + UnitConversion.ToFoot(180) * pipeDir;
                                                                    XYZ midPt = startPoint + UnitConversion.ToFoot(270) * pipeDir;
                                                                    XYZ endPt = startPoint + UnitConversion.ToFoot(420) * pipeDir;
                                                                    FamilyInstance pipeValveInstance1 = WaterFamilyInstance.CreateInstance(Doc, startPt, famililySymboljiezhifa, roomLevel, offset);
                                                                    FamilyInstance pipeValveInstance2 = WaterFamilyInstance.CreateInstance(Doc, endPt, famililySymbolbiaotong, roomLevel, offset);

                                                                    Dictionary<FamilyInstance, XYZ> inserFamilyLocation = new Dictionary<FamilyInstance, XYZ>();
                                                                    FamilyInstance pipeValveInstance3 = null;
                                                                    //  不设减压阀的楼层
                                                                    bool con = false;
                                                                    // Levels in twoLevel, the municipal levels and the
                                                                    // top two of the highest partition, get no
                                                                    // pressure-reducing valve.
                                                                    foreach (var bc in twoLevel)
                                                                    {
                                                                        if (roomLevel.Id == bc.Id)
                                                                        {
                                                                            con = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                    if (!con)
                                                                    {
                                                                        pipeValveInstance3 = WaterFamilyInstance.CreateInstance(Doc, midPt, famililySymboljianyafa, roomLevel, offset);
                                                                    }
                                                                    inserFamilyLocation.Add(pipeValveInstance1, startPt);
                                                                    if (pipeValveInstance3 != null)
                                                                    {
                                                                        inserFamilyLocation.Add(pipeValveInstance3, midPt);
                                                                    }
                                                                    inserFamilyLocation.Add(pipeValveInstance2, endPt);
                                                                    // Regeneration gives the new instances valid
                                                                    // locations before they are rotated and measured.
                                                                    Doc.Regenerate();
                                                                    List<Pipe> valveSplitPipes = new List<Pipe>();
                                                                    valveSplitPipes.Add(outPipe);
                                                                    // Valves are handled in the dictionary's insertion
                                                                    // order, nearest the start point first. Each is
                                                                    // rotated about a vertical axis through its point by
                                                                    // the angle JtXYZ.GetAngle gives between the X axis
                                                                    // and the pipe; a returned -1 is treated as zero.
                                                                    foreach (var mm in inserFamilyLocation)
                                                                    {
                                                                        // 旋转阀件
                                                                        XYZ zaxis = XYZ.BasisX;
                                                                        double angles = JtXYZ.GetAngle(zaxis, pipeDir, false);
                                                                        if (angles == -1)
                                                                        {
                                                                            angles = 0;
                                                                        }
                                                                        Line axis = JtXYZ.GetAxisRotation(mm.Value, XYZ.BasisZ);
                                                                        ElementTransformUtils.RotateElement(Doc, mm.Key.Id, axis, JtUnitConversion.AngleToRadian(angles));

                                                                        //  找到离阀件最近的管道
                                                                        Pipe newpipe = null;
                                                                        double distance = double.MaxValue;
                                                                        // The valve goes into whichever current piece of the
                                                                        // outgoing pipe lies closest to the valve's point.
                                                                        foreach (var candidate in valveSplitPipes)
                                                                        {
                                                                            Line candidateLine = candidate.GetCurve().GetLine();
                                                                            XYZ ptInstance = mm.Key.GetPoint();
                                                                            if (candidateLine.Distance(ptInstance) < distance)
                                                                            {
                                                                                distance = candidateLine.Distance(ptInstance);
                                                                                newpipe = candidate;
                                                                            }
                                                                        }
                                                                        // Inserting a valve splits a pipe, so the piece that
                                                                        // is not yet in valveSplitPipes is added. The next valve
                                                                        // then searches the pipe pieces that exist after the
                                                                        // cut.
                                                                        MEPCurve pipeValve = PipeUtils.InsertHPipeValve(newpipe, Doc, mm.Key, true);
                                                                        if (valveSplitPipes.Contains(pipeValve as Pipe))
                                                                        {
                                                                            valveSplitPipes.Add(newpipe);
                                                                        }
                                                                        else if (valveSplitPipes.Contains(newpipe))
                                                                        {
                                                                            valveSplitPipes.Add(pipeValve as Pipe);
                                                                        }
                                                                    }

                                                                    // The inner loop stops after its first element. Each
                                                                    // in-shaft pipe is therefore compared only with the
                                                                    // first entry of valveSplitPipes, the original
                                                                    // outgoing pipe.
                                                                    foreach (Pipe connectedPipe in connectedPipeList)
                                                                    {
                                                                        Line connectedLine = connectedPipe.GetCurve().GetLine();
                                                                        foreach (Pipe valvePipe in valveSplitPipes)
                                                                        {
                                                                            Line valvePipeLine = valvePipe.GetCurve().GetLine();
                                                                            if (JtLine.IsCollinear(connectedLine, valvePipeLine, 0.0022965879265091863))
                                                                            {
                                                                                if (!replacedPipes.ContainsKey(connectedPipe))
                                                                                {
                                                                                    replacedPipes.Add(connectedPipe, valvePipe);
                                                                                }
                                                                            }
                                                                            break;
                                                                        }
                                                                    }

                                                                    //  连接户内管道
                                                                    Pipe perepipe = paired.Value;
                                                                    Line perepipeLine = perepipe.GetCurve().GetLine();
                                                                    XYZ areaStart = perepipeLine.GetEndPoint(0);
                                                                    XYZ areaEnd = perepipeLine.GetEndPoint(1);
                                                                    if (endPoint.IsAlmostEqualTo(areaStart) || endPoint.IsAlmostEqualTo(areaEnd))
                                                                    {
                                                                        WaterPipe.CreateElbowInstance(Doc, endPipe, perepipe, out temp1, out temp2);
                                                                        if (temp1.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbError, temp1);
                                                                        }
                                                                        if (temp2.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbNotFindPipe, temp2);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        if (endPoint.DistanceTo(areaStart) < endPoint.DistanceTo(areaEnd))
                                                                        {
                                                                            WaterPipe.MovePipeCon(perepipe, areaStart, endPoint);

                                                                        }
                                                                        else
                                                                        {
                                                                            WaterPipe.MovePipeCon(perepipe, areaEnd, endPoint);
                                                                        }
                                                                        WaterPipe.CreateElbowInstance(Doc, endPipe, perepipe, out temp1, out temp2);
                                                                        if (temp1.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbError, temp1);
                                                                        }
                                                                        if (temp2.Length > 0)
                                                                        {
                                                                            JtString.AddLine(sbNotFindPipe, temp2);
                                                                        }


                                                                    }
                                                                }
                                                                downLength += UnitConversion.ToFoot(300);
                                                                outLength += UnitConversion.ToFoot(100);
                                                            }
                                                            trans.Commit();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        JtString.AddLine(sbError, r.Name + "楼层中管井的户型个数与出管井横管个数不匹配，请检查" + doorPipes.Count.ToString() + ";" + allConnectedPipes.Count.ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    // When isCreateKai is true, the outgoing branches
                                                    // and valves are left to DoorOutBranch. It receives
                                                    // the door wall, the current branchHeight and an
                                                    // empty additionalline list.
                                                    DoorOutBranch(allConnectedPipes, additionalline, nearestLine, branchHeight, firstLine, huxingNumber, systemTypeId, pipeTypeId, levelIdValue, r, famililySymboljiezhifa, famililySymboljianyafa, famililySymbolbiaotong, out temp1, out temp2);
                                                    if (temp1.Length > 0)
                                                    {
                                                        JtString.AddLine(sbError, temp1);
                                                    }
                                                    if (temp2.Length > 0)
                                                    {
                                                        JtString.AddLine(sbNotFindPipe, temp2);
                                                    }
                                                }
                                            }
                                            #endregion

                                            #region  支管与主立管三通连接
                                            // currentMainPipe tracks the riser piece left after
                                            // each tee. NewTeeFitting hands the surviving piece
                                            // back through newMainPipe, and later tees are made on
                                            // that piece.
                                            Pipe currentMainPipe = mainPipe;
                                            List<Pipe> replacedOldPipes = new List<Pipe>();
                                            // Pieces marked for deletion are taken out of
                                            // allPipes. After each removal, i is set to -1 so the
                                            // scan restarts from the beginning.
                                            for (int i = 0; i < allPipes.Count; i++)
                                            {
                                                bool isDelete = false;
                                                foreach (Pipe deletePipe in deletePipes)
                                                {
                                                    if (deletePipe.Id == allPipes[i].Id)
                                                    {
                                                        isDelete = true;
                                                        break;
                                                    }
                                                }
                                                if (isDelete)
                                                {
                                                    allPipes.Remove(allPipes[i]);
                                                    i = -1;
                                                }
                                            }
                                            // Sorted by start height, the branches are teed onto
                                            // the riser from the bottom up.
                                            allPipes = allPipes.OrderBy(x => x.GetCurve().GetEndPoint(0).Z).ToList();
                                            if (allPipes.Count > 1)
                                            {
                                                for (int i = 0; i < allPipes.Count; i++)
                                                {
                                                    Pipe branchPipe = allPipes[i];
                                                    if (currentMainPipe.Id == branchPipe.Id)
                                                    {
                                                        continue;
                                                    }
                                                    // A branch that was replaced by a valve-split piece
                                                    // is swapped for that piece, and the old pipe is
                                                    // queued for deletion.
                                                    if (replacedPipes != null && replacedPipes.Count > 0)
                                                    {
                                                        foreach (KeyValuePair<Pipe, Pipe> replaced in replacedPipes)
                                                        {
                                                            if (branchPipe.Id == replaced.Key.Id)
                                                            {
                                                                branchPipe = replaced.Value;
                                                                replacedOldPipes.Add(replaced.Key);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // The riser itself, and pipes that
                                                    // MepCurveCheck.IsZMepCurve flags as vertical, are
                                                    // not teed.
                                                    if (mainPipe.Id == branchPipe.Id || MepCurveCheck.IsZMepCurve(branchPipe))
                                                    {
                                                        continue;
                                                    }
                                                    if (currentMainPipe != null && branchPipe != null)
                                                    {
                                                        XYZ mainMiddle = currentMainPipe.GetCurve().GetEvaluate();
                                                        XYZ branchSpt = branchPipe.GetCurve().GetEndPoint(0);
                                                        mainMiddle = JtXYZ.UniteZ(mainMiddle, branchSpt.Z);
                                                        // The plan gap between the riser point and the
                                                        // branch start, compared at the branch start's
                                                        // height, picks the connection. Over 20 mm, the
                                                        // branch start is moved 80 mm along the branch and a
                                                        // 25 mm connector runs from the riser to it before
                                                        // the tee. Between 1 and 20 mm, the branch is moved
                                                        // onto the riser point. Otherwise the tee goes at
                                                        // the branch start's projection on the riser; a 15
                                                        // mm gap, for example, takes the move case.
                                                        if (mainMiddle.DistanceTo(branchSpt) > JtUnitConversion.MmToFoot(1) && mainMiddle.DistanceTo(branchSpt) > JtUnitConversion.MmToFoot(20))
                                                        {
                                                            Line branchLine = branchPipe.GetCurve().GetLine();
                                                            XYZ branchDir = branchPipe.GetCurve().GetLine().Direction;
                                                            XYZ branchStart = branchPipe.GetCurve().GetEndPoint(0);
                                                            branchStart = JtXYZ.UniteZ(branchStart, branchLine.GetEvaluate().Z);
                                                            XYZ branchMove = branchStart + JtUnitConversion.MmToFoot(80) * branchDir;
                                                            using (Transaction trans = new Transaction(Doc, "ds"))
                                                            {
                                                                trans.Start();
                                                                WaterPipe.MovePipeCon(branchPipe, branchStart, branchMove);
                                                                Pipe connectPipe = Pipe.Create(Doc, systemTypeId, pipeTypeId, zhuInLevelId, mainMiddle, branchMove);
                                                                WaterPipe.UpdateMepCurveDiameter(connectPipe, UnitConversion.ToFoot(25));
                                                                WaterPipe.CreateElbowInstance(Doc, branchPipe, connectPipe, out temp1, out temp2);
                                                                MEPCurve newMainPipe = null;
                                                                MEPCurve teeMainPipe = currentMainPipe;
                                                                MEPCurve teeBranchPipe = connectPipe;
                                                                if (teeMainPipe != null && teeMainPipe.Id != null && teeBranchPipe != null && teeBranchPipe.Id != null)
                                                                {
                                                                    TestClass1.NewTeeFitting(Doc, ref teeMainPipe, teeBranchPipe, ref newMainPipe, null);
                                                                    currentMainPipe = newMainPipe as Pipe;
                                                                }
                                                                trans.Commit();
                                                            }
                                                        }
                                                        else if (mainMiddle.DistanceTo(branchSpt) > JtUnitConversion.MmToFoot(1) && mainMiddle.DistanceTo(branchSpt) < JtUnitConversion.MmToFoot(20))
                                                        {
                                                            XYZ moveDir = Line.CreateBound(branchSpt, mainMiddle).Direction;
                                                            double moveLength = branchSpt.DistanceTo(mainMiddle);
                                                            using (Transaction trans = new Transaction(Doc, "移动"))
                                                            {
                                                                trans.Start();
                                                                // The move and the tee are committed in separate
                                                                // transactions, so the tee sees the branch already
                                                                // standing on the riser.
                                                                ElementTransformUtils.MoveElement(Doc, branchPipe.Id, moveLength * moveDir);
                                                                trans.Commit();
                                                            }
                                                            using (Transaction trans = new Transaction(Doc, "dsva"))
                                                            {
                                                                trans.Start();
                                                                MEPCurve newMainPipe = null;
                                                                MEPCurve teeMainPipe = currentMainPipe;
                                                                MEPCurve teeBranchPipe = branchPipe;
                                                                if (teeMainPipe != null && teeMainPipe.Id != null && teeBranchPipe != null && teeBranchPipe.Id != null)
                                                                {
                                                                    TestClass1.NewTeeFitting(Doc, ref teeMainPipe, teeBranchPipe, ref newMainPipe, branchPipe.GetCurve().GetEndPoint(0));
                                                                }
                                                                currentMainPipe = newMainPipe as Pipe;
                                                                trans.Commit();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            using (Transaction trans = new Transaction(Doc, "dsva"))
                                                            {
                                                                trans.Start();
                                                                MEPCurve newMainPipe = null;
                                                                MEPCurve teeMainPipe = currentMainPipe;
                                                                MEPCurve teeBranchPipe = branchPipe;
                                                                Line mainLine = currentMainPipe.GetCurve().GetLine();
                                                                XYZ branchStart = branchPipe.GetCurve().GetEndPoint(0);
                                                                XYZ teePoint = mainLine.Project(branchStart).XYZPoint;
                                                                double dis = teePoint.Z;
                                                                double sptdis = mainLine.GetEndPoint(1).Z;
                                                                double eptdis = mainLine.GetEndPoint(0).Z;
                                                                // A tee is made only when the projected point lies
                                                                // strictly between the heights of the riser's two
                                                                // ends.
                                                                if ((dis > eptdis && dis < sptdis) || (dis < eptdis && dis > sptdis))
                                                                {
                                                                    if (teeMainPipe != null && teeMainPipe.Id != null && teeBranchPipe != null && teeBranchPipe.Id != null)
                                                                    {
                                                                        TestClass1.NewTeeFitting(Doc, ref teeMainPipe, teeBranchPipe, ref newMainPipe, teePoint);
                                                                    }
                                                                    currentMainPipe = newMainPipe as Pipe;
                                                                }
                                                                trans.Commit();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            #endregion

                                            #region   删除被替换的管道
                                            // Pipes replaced by valve-split pieces are deleted
                                            // first, then the pieces marked for deletion, each
                                            // group in its own transaction.
                                            using (Transaction transaction = new Transaction(Doc, "删除元素"))
                                            {
                                                transaction.Start();
                                                foreach (Pipe delPipe in replacedOldPipes)
                                                {
                                                    Doc.Delete(delPipe.Id);
                                                }
                                                transaction.Commit();
                                            }
                                            using (Transaction transaction = new Transaction(Doc, "删除不相干管道"))
                                            {
                                                transaction.Start();
                                                foreach (Pipe delPipe in deletePipes)
                                                {
                                                    Doc.Delete(delPipe.Id);
                                                }
                                                transaction.Commit();
                                            }

                                            #endregion
                                        }
                                    }
                                }
                                else
                                {
                                    // A floor with no riser in its partitions is reported only
                                    // when its level is above zero.
                                    if (shaftRoom.Level.Elevation > 0)
                                    {
                                        JtString.AddLine(sbError, "没有找到距离该管井最近的管子" + shaftRoom.Id);
                                    }
                                }
                            }
                        }
                        else
                        {
                            JtString.AddLine(sbError, "没有户型信息,请检查");
                        }

                        #endregion

                        oneCanCreatelevel.Clear();
                    }

                    #endregion
                    // Assimilate is reached only when every shaft has been handled without an
                    // exception.
                    transGroup.Assimilate();
                }
            }
            catch (Exception ex)
            {
                JtString.AddLine(sbError, ex.StackTrace);
                JtException.ShowExceptionMessage(ex, null);
            }
            // Each builder is shown only when it holds more than one character. The not-found list
            // appears in a dialog before the error list, and the error list is also logged.
            if (sbNotFindPipe.Length > 1)
            {
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, sbNotFindPipe.ToString());
            }
            if (sbError.Length > 1)
            {
                log.Error(sbError.ToString());
                Autodesk.Revit.UI.TaskDialog.Show("a", sbError.ToString());
            }
            // The command reports success in every case, including after a caught exception.
            return Result.Succeeded;
        }
    }
}
