/*
 * Lays out a row of vertical risers in the pipe shaft of each water room, caps each riser and ties
 * floor drains into the waste riser, all inside Revit. DoWork times TubeWellRiserCreationTest.
 * That method reads the levels, partition records, room outlines, system types and the PP-R pipe
 * type once, then measures each room to choose CreateLongSide or CrecteShortSide. Both side
 * methods load and activate the 排气阀, 地漏 and 通气帽 families and get offset path lines from FindPath.
 * They step riser points along those lines, then call CreatePipe, CreateFloorDrain and
 * undergroundFloorDrain in that order, because each call consumes the previous result. Failures
 * are caught stage by stage and appended to the shared errorMessage and userMessage builders,
 * which ExportMessage reports once at the end.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.TestFunction
{
    /// <summary>
    /// Manual transaction mode lets the methods below open and commit their own Transactions stage
    /// by stage, so elements committed by an earlier stage stay in the model when a later stage
    /// throws.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CreateTubeWellRiserLCmd : YjBaseCommand
    {
        //错误日志
        DebugLog errorLog = new DebugLog("创建管井立管");
        //错误信息
        StringBuilder errorMessage = new StringBuilder();
        //用户信息
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Runs the whole layout once, shows the elapsed seconds from StopWatchUtil and then
        /// reports the gathered messages; it returns Result.Succeeded even when stages logged
        /// errors, so problems surface only through ExportMessage's dialogs and the log.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //开始计时
            StopWatchUtil.Start();
            TubeWellRiserCreationTest();
            //结束计时
            StopWatchUtil.Stop();
            // The timing dialog is shown before ExportMessage, so the user sees the duration first
            // and any error or user message afterwards.
            JtTaskDialog.Show(TaskDialog, StopWatchUtil.ShowTime().ToString() + "秒");
            ExportMessage();
            return Result.Succeeded;
        }
        /// <summary>
        /// Gathers the shared inputs once, then handles each room on its own. An exception in the
        /// setup block logs and ends the whole run. An exception inside one room's measuring block
        /// is logged, and that room still goes on to the side-specific method with the values set
        /// before the failure.
        /// </summary>
        public void TubeWellRiserCreationTest()
        {
            //需要连接的Rooms
            List<Room> newRooms = null;
            //初始化房间信息
            List<DFWaterRoomPartitionInfo> oneParTitionInfos = new List<DFWaterRoomPartitionInfo>();
            //最小地漏高程
            double minDrainST = double.MaxValue;
            //房间轮廓
            List<RouteGenerationInfo> GenerationInfos = new List<RouteGenerationInfo>();
            //J1区给水系统类型
            MEPSystemType WaterOutType1 = null;
            //立管管道类型
            MEPCurveType pipeType = null;
            //存储相关标高
            List<Level> levelCollection = new List<Level>();
            //存储管道类型
            List<MEPSystemType> pipeSystemTypes = null;
            //地下标高
            List<Level> upperLevel = new List<Level>();
            // Setup order matters: partition records and room outlines are read first and the
            // level lists are built next, because the per-room loop below depends on all of them
            // and on the system and pipe types picked at the end of this block.
            try
            {
                //初始化分区
                StoreDateInfoRepair.RevitDateGet(Doc, oneParTitionInfos);
                //初始和房间信息
                StoreDateInfoRepair.RevitDateGet(Doc, GenerationInfos);
                //水房间不分专业
                GenerationInfos = GetWaterRoomPolygons.GetWaterRoomPolygonsByMajor(GenerationInfos, "水");
                //标高获取
                List<Element> revelElements = JtLevel.GetLevels(Doc);
                // upperLevel starts with every level returned by JtLevel.GetLevels. The two loops
                // below narrow it to levels under 0 mm whose names lack "室外", and it is later
                // passed on as undergroundLevel.
                foreach (Element item in revelElements)
                {
                    Level level = item as Level;
                    upperLevel.Add(level);
                }
                //将大于等于0的全部移出
                for (int i = 0; i < upperLevel.Count; i++)
                {
                    // Elevation is in Revit internal feet, so it is converted to millimetres
                    // before the sign test; a level at exactly 0 mm counts as non-negative and is
                    // removed.
                    double eletemp = JtUnitConversion.FootToMm(upperLevel[i].Elevation);
                    if (eletemp >= 0)
                    {
                        upperLevel.Remove(upperLevel[i]);
                        // Setting i to -1 restarts the scan at index 0 after the loop increment,
                        // so no element is skipped when the list shifts after Remove. Example with
                        // -3000, 0 and 3000 mm: 0 is removed at index 1, the scan restarts, 3000
                        // is removed, and only -3000 is left.
                        i = -1;
                    }
                }
                //移出室外层
                for (int i = 0; i < upperLevel.Count; i++)
                {
                    if (upperLevel[i].Name.Contains("室外"))
                        upperLevel.RemoveAt(i--);
                }

                // levelCollection is rebuilt from the full level set rather than from upperLevel,
                // so it does not depend on the underground filtering above.
                foreach (Element item in revelElements)
                {
                    Level level = item as Level;
                    levelCollection.Add(level);
                }
                //移出机房层，屋顶层，屋面层及地下层
                for (int i = 0; i < levelCollection.Count; i++)
                {
                    // A level is dropped when its name contains "机房", "屋顶" or "屋面", or when it
                    // lies below 0 mm. The remaining levels are the floors the risers span, and
                    // the first of them decides which plan view the rooms are read from and which
                    // level the temporary pipe uses.
                    if (levelCollection[i].Name.Contains("机房") || levelCollection[i].Name.Contains("屋顶") || levelCollection[i].Name.Contains("屋面"))
                    {
                        levelCollection.Remove(levelCollection[i]);
                        // Same restart-from-zero technique as the underground loop, so a removal
                        // never skips the element that follows it.
                        i = -1;
                    }
                    else
                    {
                        double eletemp = JtUnitConversion.FootToMm(levelCollection[i].Elevation);
                        if (eletemp < 0)
                        {
                            levelCollection.Remove(levelCollection[i]);
                            i = -1;
                        }
                    }
                }

                //记录标高名称
                StringBuilder builder = new StringBuilder();
                foreach (var item in levelCollection)
                {
                    builder.Append(item.Name + "';");
                }
                //获取机房，屋顶所有标高
                List<Level> levelss = new List<Level>();
                // levelss collects the levels that the name filter above removed; they are read
                // only to find the lowest one.
                foreach (Element item in revelElements)
                {
                    Level level = item as Level;
                    if (level.Name.Contains("机房") || level.Name.Contains("屋顶") || level.Name.Contains("屋面"))
                    {
                        levelss.Add(level);
                    }
                }
                //取出最小地漏高程
                foreach (var item in levelss)
                {
                    // minDrainST becomes the lowest elevation, in feet, among those levels and
                    // later replaces the waste partition's endElevation; if no level carries one
                    // of those names it stays double.MaxValue.
                    if (item.Elevation < minDrainST)
                        minDrainST = item.Elevation;
                }
                //移出室外层
                for (int i = 0; i < levelCollection.Count; i++)
                {
                    // This 室外 filter runs after levelss was built, so an outdoor level is removed
                    // from levelCollection but can still feed minDrainST if its name also carries
                    // one of the roof markers.
                    if (levelCollection[i].Name.Contains("室外"))
                        levelCollection.RemoveAt(i--);
                }

                //取第一个平面图
                View viewSection = null;
                // The plan view is taken for levelCollection[0] only, in whatever order
                // JtLevel.GetLevels returned the levels. When no level survives the filters,
                // viewSection stays null, the collector on the next line throws, and the catch
                // below reports an initialisation failure.
                if (levelCollection != null && levelCollection.Count != 0) viewSection = JtElement.GetViewPlan(levelCollection[0], Doc, null, "给排水建模", null);
                //获取厨卫房间
                newRooms = new FilteredElementCollector(Doc, viewSection.Id).WherePasses(new RoomFilter()).ToElements().Where(x => x.Name.Contains("水") || x.Name.Contains("S") || x.Name.Contains("s")).Cast<Room>().ToList();
 
                //获取给水系统类型
                List<MEPSystemType> waterSys = PipeWellRiserBranchCmd.AllSystemType(PipeWellRiserBranchCmd.WaterSystemType.Water, Doc);
                // FirstOrDefault returns null for a zone whose name is absent, and that null goes
                // into pipeSystemTypes as it is.
                WaterOutType1 = waterSys.Where(x => x.Name.Contains("J1区给水")).FirstOrDefault();
                MEPSystemType WaterOutType2 = waterSys.Where(x => x.Name.Contains("J2区给水")).FirstOrDefault();
                MEPSystemType WaterOutType3 = waterSys.Where(x => x.Name.Contains("J3区给水")).FirstOrDefault();
                MEPSystemType WaterOutType4 = waterSys.Where(x => x.Name.Contains("J4区给水")).FirstOrDefault();
                MEPSystemType DrainType = waterSys.Where(x => x.Name.Contains("FS废水")).FirstOrDefault();
                // Order matters here. CreatePipe uses systemTypes[i] for the i-th supply
                // partition, so J1 to J4 pair with the partitions sorted by end elevation, while
                // the FS waste type is looked up by name instead.
                pipeSystemTypes = new List<MEPSystemType> { WaterOutType1, WaterOutType2, WaterOutType3, WaterOutType4, DrainType };
                //立管类型
                List<MEPCurveType> pipeTypes = PipeWellRiserBranchCmd.AllPipeType(PipeWellRiserBranchCmd.Profession.Water, Doc);
                // Picks the first water pipe type whose name contains "PP-R"; the risers, the
                // drain branches and the temporary measuring pipe all use it.
                pipeType = pipeTypes.Where(x => x.Name.Contains("PP-R")).FirstOrDefault();
            }

            catch (Exception e)
            {
                // A setup failure writes the full exception text to errorMessage, adds the user
                // message and ends the run, so newRooms is never iterated.
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e, null) + "\n");
                userMessage.Append("初始化获取标高出错\n");
                return;
            }
            // Each room is processed independently; the locals below are reset for every room, so
            // values from the previous room never carry over.
            foreach (Room item in newRooms)
            {
                //长边使用距离
                double LongSide = 0.0;
                //短边使用距离
                double ShortSide = 0.0;
                //存储分隔线（多条线）
                List<Curve> resultCurve=new List<Curve>();
                //最近的线
                Line RecentlyLine=null;
                //取出房间轮廓
                List<Curve> roomCurves = null;
                //管道外半径
                double outerRadius = 0.0;
                //初始化房间所有的分区信息
                List<DFWaterRoomPartitionInfo> onePartition = new List<DFWaterRoomPartitionInfo>();
                // Finds the room's partitions and outline, the wall line nearest the door with its
                // length, the length of a perpendicular edge and the pipe outer radius. A failure
                // anywhere in here is logged, and the room still reaches the side decision with
                // whatever was set.
                try
                {
                    //取出竖向房间
                    List<Room> Rooms = JtRoom.GetVerticalRooms(Doc, JtElement.GetPoint(item));
                    //取出所有resultCurve轮廓线
                    foreach (DFWaterRoomPartitionInfo onePar in oneParTitionInfos)
                    {
                        // Each partition record is matched against every room stacked vertically
                        // with this one, so a partition that belongs to any floor of the shaft is
                        // kept.
                        foreach (Room iten in Rooms)
                        {
                            // Room ids are compared as integers parsed from ElementId.ToString(),
                            // so waterRoomId must hold the same integer form.
                            int parId = int.Parse(iten.Id.ToString());
                            if (parId == onePar.waterRoomId)
                            {
                                onePartition.Add(onePar);
                            }
                                
                            // The outline search runs for every room and partition pair, and each
                            // match overwrites resultCurve, so the outline kept comes from the
                            // last match visited; an empty partition list leaves resultCurve
                            // empty.
                            foreach (var GenerationInfo in GenerationInfos)
                            {
                                int waterRoomsId = int.Parse(GenerationInfo.waterRoom.Id.ToString());
                                if (waterRoomsId == parId)
                                {
                                    //取出轮廓线
                                    resultCurve = GenerationInfo.resultCurve;

                                    // break stops the outline scan for this room only; the
                                    // partition and room loops carry on.
                                    break;
                                }
                            }
                        }
                    }
                    //取出立管信息 （废水需要区分开）
                    DFWaterRoomPartitionInfo wasteWater = new DFWaterRoomPartitionInfo(); 
                    // Only the first partition whose supplyMode contains "废水" is pulled out. If
                    // none exists, wasteWater stays a new default record, which still receives the
                    // waste settings below.
                    for (int i = 0; i < onePartition.Count; i++)
                    {
                        if (onePartition[i].supplyMode.Contains("废水"))
                        {
                            wasteWater = onePartition[i];
                            // Removing and then breaking at once keeps the index valid, because
                            // the loop never continues over the shifted list.
                            onePartition.Remove(onePartition[i]);
                            break;
                        }
                    }
                    //按高程排序
                    onePartition = onePartition.OrderBy(x => x.endElevation).ToList();
                    //废水最深，底标高使用最小地漏标高
                    wasteWater.supplyMode = "废水";
                    // The waste entry always goes last, after the supply partitions sorted by
                    // ascending endElevation, so CreatePipe builds the waste riser last at the
                    // last matching point. Example: supply ends at 30 m and 60 m give the order
                    // [30 m, 60 m, 废水].
                    wasteWater.endElevation = minDrainST;
                    //添加进入专业信息
                    onePartition.Add(wasteWater);

                    //取房间轮廓线
                    roomCurves = JtElementId.MergeCollection(JtRoom.GetCurve(item));
                    //合并简易模式的细碎边
                    JtCurve.Merge(ref roomCurves, 1.0 / 1000);
                    //首位相连排序
                    JtCurve.LineGroupSorting(roomCurves);

                    //获取门
                    List<FamilyInstance> doors = JtRoom.GetDoors(item, Doc);
                    //获取门的方向
                    Line winDoorLine = JtFamilyInstance.GetWinDoorLine(doors[0]);
                    // doors[0] is required: a room without a door throws here, and the room
                    // reaches the side decision with both lengths still 0.0. The evaluated point
                    // of the door line seeds the search for the nearest wall edge.
                    XYZ doorPoint = JtCurve.GetEvaluate(winDoorLine);
                    //利用门的位置，寻找最近的墙壁线
                    RecentlyLine = WaterLine.GetNearLine(doorPoint, WaterLine.GetLinesByCurves(roomCurves));
                    //获取边长
                    LongSide = JtCurve.GetLine(RecentlyLine).GetEndPoint(0).DistanceTo(JtCurve.GetLine(RecentlyLine).GetEndPoint(1));
                    //获取墙壁线的法线
                    XYZ NormalOne = JtXYZ.GetNormal(RecentlyLine.Direction);
                    // The normal and its negation are both kept so the edge filter below treats
                    // edges running in either direction alike.
                    XYZ NormalTow = NormalOne.Negate();

                    //获取非横（竖线轮廓线）
                    List<Curve> curveS = new List<Curve>();
                    foreach (var item2 in roomCurves)
                    {
                        XYZ dd1 = JtCurve.GetLine(item2).Direction;
                        //获取法线
                        XYZ NormalThree = JtXYZ.GetNormal(dd1);
                        // Edges whose normal matches neither NormalOne nor NormalTow within 0.001
                        // are kept, which excludes edges parallel to the door wall; the first kept
                        // edge supplies ShortSide.
                        if (!JtXYZ.IsEqual(NormalThree, NormalOne, 1.0 / 1000) && !JtXYZ.IsEqual(NormalThree, NormalTow, 1.0 / 1000))
                            curveS.Add(item2);
                    }
                    //取短轮廓线
                    ShortSide = curveS[0].GetEndPoint(0).DistanceTo(curveS[0].GetEndPoint(1));

                    //创立Pipe，获取管道外径
                    Pipe tempWater = null;
                    // A throwaway pipe is created, sized and read back because the outer diameter
                    // depends on the pipe type; outerRadius then drives every offset and spacing
                    // in FindPath and in riser placement.
                    using (Transaction trans=new Transaction(Doc,"创建"))
                    {
                        trans.Start();                      
                        //创建一条进水管道获取管道类型
                        tempWater = Pipe.Create(Doc, WaterOutType1.Id, pipeType.Id, levelCollection[0].Id, JtXYZ.UniteZ(JtElement.GetPoint(item), 0), JtXYZ.UniteZ(JtElement.GetPoint(item), 10));
                        // UnitConversion.ToFoot turns the 75 mm size into internal feet before the
                        // 直径 parameter is set; Regenerate must run before 外径 reflects the new
                        // size.
                        JtElement.GetParameter(tempWater, "直径").Set(UnitConversion.ToFoot(75));
                        //刷新文档
                        Doc.Regenerate();
                        //获取管道外径
                        outerRadius = JtElement.GetParameter(tempWater, "外径").AsDouble() / 2.0;
                        //删除管道
                        Doc.Delete(tempWater.Id);
                        // The temporary pipe is deleted inside the same transaction, so the
                        // committed model does not keep it.
                        trans.Commit();
                    }
                }
                catch (Exception e)
                {
                    JtString.AddLine(errorMessage, JtException.ExceptionMessage(e,null)+"\n");
                    userMessage.Append("初始化分区 分割线 出错\n");
                }
                // The door-wall length is compared with the first non-parallel edge. Example: a
                // 2.4 m door wall and a 1.5 m side take CreateLongSide, while equal lengths, or
                // both still 0.0 after a failure, take CrecteShortSide.
                if (LongSide > ShortSide)
                {
                    CreateLongSide(item, resultCurve, RecentlyLine, roomCurves, outerRadius, onePartition, pipeSystemTypes, pipeType, levelCollection, upperLevel);
                }
                else
                {
                    CrecteShortSide(item, resultCurve, RecentlyLine, roomCurves, outerRadius, onePartition, pipeSystemTypes, pipeType, levelCollection, upperLevel);
                }
            }
        }
        /// <summary>
        /// 长边创建
        /// </summary>
        public void CreateLongSide(Room room, List<Curve> resultCurve, Line recentlyLine, List<Curve> roomCurves, double outerRadius, List<DFWaterRoomPartitionInfo> onePar, List<MEPSystemType> systemTypes, MEPCurveType pipeType, List<Level> levels, List<Level> undergroundLevel)
        {
            //排气阀族类型
            FamilySymbol exhaustValue = null;
            //地漏族类型
            FamilySymbol floorDrain = null;
            //通气帽族类型
            FamilySymbol ventCap = null;
            // Loads the three families from the program's FamilyLib folder. Each JtFamily.Load
            // reports problems through its StringBuilder, and those are only recorded, so a failed
            // load does not stop the later steps.
            try
            {
                //载入族
                StringBuilder buildResult3;
                JtFamily.Load(Doc, "通气帽", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\通气帽.rfa", out buildResult3);
                if (buildResult3.Length > 0)
                {
                    JtString.AddLine(errorMessage, buildResult3);
                }

                StringBuilder buildResult4;
                JtFamily.Load(Doc, "排气阀", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\排气阀.rfa", out buildResult4);
                if (buildResult4.Length > 0)
                {
                    JtString.AddLine(errorMessage, buildResult4);
                }
                //使用地漏族载入
                StringBuilder buildResult5;
                JtFamily.Load(Doc, "地漏", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\地漏.rfa", out buildResult5);
                if (buildResult5.Length > 0)
                {
                    JtString.AddLine(errorMessage, buildResult5);
                }
                //获取族类型
                List<FamilySymbol> CreateFamSymbol = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeAccessory).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();
                StringBuilder strName = new StringBuilder();

                foreach (var item in CreateFamSymbol)
                {
                    strName.Append(item.FamilyName.ToString() + ";");
                }
                // Symbols are chosen from all pipe-accessory types in the document, not only the
                // ones just loaded: the first symbol whose family name contains each keyword wins,
                // so an earlier family with a matching name can be picked.
                using (Transaction tran = new Transaction(Doc, "载入族"))
                {
                    tran.Start();

                    foreach (var temp in CreateFamSymbol)
                    {
                        string name = temp.FamilyName;
                        //找取排气阀组件
                        if (exhaustValue == null)
                        {
                            if (temp.FamilyName.Contains("排气阀"))
                            {
                                exhaustValue = temp;
                            }
                        }
                        //找取地漏组件
                        if (floorDrain == null)
                        {
                            if (temp.FamilyName.Contains("地漏"))
                            {
                                floorDrain = temp;
                            }
                        }
                        //找去通气帽组件
                        if (ventCap == null)
                        {
                            if (temp.FamilyName.Contains("通气帽"))
                            {
                                ventCap = temp;
                            }
                        }
                    }
                    // Revit requires a FamilySymbol to be active before instances are placed, so
                    // each found symbol is activated inside this transaction; a symbol that was
                    // not found stays null and is passed on as it is.
                    if (exhaustValue != null) { if (!exhaustValue.IsActive) exhaustValue.Activate(); }
                    if (floorDrain != null) { if (!floorDrain.IsActive) floorDrain.Activate(); }
                    if (ventCap != null) { if (!ventCap.IsActive) ventCap.Activate(); }
                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e, null) + "\n");
                userMessage.Append("载入族 出错\n");
            }
            //计算顺序
            //+获取墙体的相似线（隔墙）
            //+推到指定位置
            //+创建管道连接
            try
            {
                //底线的中心点
                XYZ deTiPoint = new XYZ(66.9987855643045, 66.5881016895302, 66.64041994750656);
                //隔墙线
                Curve curve1 = null;
                List<XYZ> pipePointPoint = new List<XYZ>();
                XYZ projectTemp = null;
                // FindPath returns offset lines in chain order and sets curve1 to the crossing
                // partition curve that CreateFloorDrain later uses to orient the drain.
                List<Line> pathLines = FindPath(room, resultCurve, recentlyLine, roomCurves, outerRadius, out curve1);
                //移出第一条线
                pathLines.Remove(pathLines[0]);
                Curve endcurve = null;
                //立管间的检测距离
                double outerLength = (outerRadius * 2 + JtUnitConversion.MmToFoot(80)) * 2;
                //立管离开参考点的距离
                double twoRejectiveDistancer = outerRadius + JtUnitConversion.MmToFoot(80) + JtUnitConversion.MmToFoot(55);
                // Each remaining path line seeds one riser at or near its start, then up to ten
                // more spaced along it. Example with a 45 mm outer radius: spacing is 2×45+80 =
                // 170 mm, the look-ahead outerLength is 340 mm, and the exclusion distance
                // twoRejectiveDistancer is 45+80+55 = 180 mm.
                foreach (var line in pathLines)
                {
                    //标注法线的起始点
                    XYZ ceYouStart = line.GetEndPoint(0);
                    //标注Z轨迹点距
                    double twoTrackPointsDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                    // Distance to the fixed reference point deTiPoint is measured in plan, because
                    // its Z is replaced by the candidate's Z. A start farther away than
                    // twoRejectiveDistancer is used directly; a closer one is replaced by
                    // deTiPoint's projection onto the line.
                    if (twoTrackPointsDistancer > twoRejectiveDistancer)
                    {
                        endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                        pipePointPoint.Add(ceYouStart);
                    }
                    else
                    {
                        //给projectTemp赋值投影点
                        XYZ normalPoint = JtXYZ.GetProject(deTiPoint, line);
                        // projectTemp is that projection moved twoRejectiveDistancer along the
                        // line. It is not placed itself; it becomes the base of the next step in
                        // the loop below, so the following riser clears the reference point.
                        projectTemp = normalPoint + twoRejectiveDistancer * JtXYZ.GetNormal(line.Direction);
                        endcurve = JtArc.CreateRound(projectTemp, 70 / 304.8);
                        pipePointPoint.Add(normalPoint);
                    }

                    // The loop advances only while a point two spacings ahead still lies on the
                    // line, so the last riser keeps at least one spacing from the line's end. Once
                    // the look-ahead falls off, ceYouStart stops moving and the remaining
                    // iterations add nothing.
                    for (int i = 0; i < 10; i++)
                    {
                        XYZ ceYou = ceYouStart + outerLength * JtXYZ.GetNormal(line.Direction);
                        if (JtXYZ.IsInLine(ceYou, line))
                        {
                            if (projectTemp != null)
                            {
                                ceYouStart = projectTemp;
                                projectTemp = null;

                            }
                            ceYouStart = ceYouStart + (outerRadius * 2 + JtUnitConversion.MmToFoot(80)) * JtXYZ.GetNormal(line.Direction);
                            double nextDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                            // A stepped point within twoRejectiveDistancer of the reference point
                            // is not added, but ceYouStart still advances, so the next step
                            // continues past it.
                            if (nextDistancer > twoRejectiveDistancer)
                            {
                                endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                                pipePointPoint.Add(ceYouStart);
                            }
                        }
                    }
                }
                //排气角度为90
                double JiaoDu = 90;
                //水暖井的全部管道
                List<Pipe> allPipes = new List<Pipe>();
                // CreatePipe pairs points with partitions by index, so pipePointPoint needs at
                // least as many entries as onePar. The returned list holds the riser at index 0,
                // if it is a supply riser, and the waste riser; allPipes holds every riser for the
                // obstacle checks.
                List<Pipe> pipes = CreatePipe(onePar, systemTypes, pipeType, room, pipePointPoint, exhaustValue, ventCap, JiaoDu, out allPipes);
                // testPoint is the plan position CreateFloorDrain settled on, or null if no
                // candidate fitted; undergroundFloorDrain reuses its X and Y.
                XYZ testPoint = CreateFloorDrain(pipes, curve1, systemTypes, levels, floorDrain, pipeType, allPipes);
                //试创一个地下立管
                undergroundFloorDrain(undergroundLevel, testPoint, floorDrain, systemTypes, pipeType);
            }
            catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e,null)+"\n");
                userMessage.Append("长边水暖井创建 出错\n");
            }
        }
        /// <summary>
        /// 短边创建
        /// </summary>
        public void CrecteShortSide(Room room, List<Curve> resultCurve, Line recentlyLine, List<Curve> roomCurves, double outerRadius, List<DFWaterRoomPartitionInfo> onePar, List<MEPSystemType> systemTypes, MEPCurveType pipeType, List<Level> levels, List<Level> undergroundLevel)
        {
            //排气阀族类型
            FamilySymbol exhaustValue = null;
            //地漏族类型
            FamilySymbol floorDrain = null;
            //通气帽族类型
            FamilySymbol ventCap = null;
            // Family loading and symbol activation follow the same steps as in CreateLongSide,
            // with the same keyword matching and the same messages.
            try
            {
                /* 使用载入族*/
                StringBuilder buildResult;
                JtFamily.Load(Doc, "通气帽", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\通气帽.rfa", out buildResult);
                if (buildResult.Length > 0)
                {
                    JtString.AddLine(errorMessage, buildResult);
                }

                StringBuilder buildResult2;
                JtFamily.Load(Doc, "排气阀", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\排气阀.rfa", out buildResult2);
                if (buildResult2.Length > 0)
                {
                    JtString.AddLine(errorMessage, buildResult2);
                }
                //使用地漏族载入
                StringBuilder buildResult3;
                JtFamily.Load(Doc, "地漏", BPath.ProgramPath + "\\FamilyLib\\2018\\PipeWellRiserBranchFamily\\18\\地漏.rfa", out buildResult3);
                if (buildResult3.Length > 0)
                {
                    JtString.AddLine(errorMessage, buildResult3);
                }
                //获取族类型
                List<FamilySymbol> CreateFamSymbol = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeAccessory).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();
                StringBuilder strName = new StringBuilder();

                foreach (var item in CreateFamSymbol)
                {
                    strName.Append(item.FamilyName.ToString() + ";");
                }
                using (Transaction tran = new Transaction(Doc, "载入族"))
                {
                    tran.Start();

                    foreach (var temp in CreateFamSymbol)
                    {
                        string name = temp.FamilyName;
                        //找取排气阀组件
                        if (exhaustValue == null)
                        {
                            if (temp.FamilyName.Contains("排气阀"))
                            {
                                exhaustValue = temp;
                            }
                        }
                        //找取地漏组件
                        if (floorDrain == null)
                        {
                            if (temp.FamilyName.Contains("地漏"))
                            {
                                floorDrain = temp;
                            }
                        }
                        //找去通气帽组件
                        if (ventCap == null)
                        {
                            if (temp.FamilyName.Contains("通气帽"))
                            {
                                ventCap = temp;
                            }
                        }
                    }
                    if (exhaustValue != null) { if (!exhaustValue.IsActive) exhaustValue.Activate(); }
                    if (floorDrain != null) { if (!floorDrain.IsActive) floorDrain.Activate(); }
                    if (ventCap != null) { if (!ventCap.IsActive) ventCap.Activate(); }
                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e, null) + "\n");
                userMessage.Append("载入族 出错\n");
            }
            // Short-side placement differs from the long side only in how the first riser on the
            // first remaining path line is started. The choice depends on where the fixed
            // reference point deTiPoint lies relative to the partition outline and the door wall.
            try
            {
            Curve temp1 = null;
            //获取道路线
            List<Line> pathLines = FindPath(room, resultCurve, recentlyLine, roomCurves, outerRadius, out temp1);
            //底线的中心点
            XYZ deTiPoint = new XYZ(23.9501305823933, 40.5347509666857, -1.64041994750656);
            // Collected riser points, which CreatePipe pairs by index with the partitions, the
            // waste riser taking the last one.
            List<XYZ> pipePointPoint = new List<XYZ>();
            //标注法线的起始点
            XYZ ceYouStart = null;
            //立管间的检测距离
            double outerLength = (outerRadius * 2 + JtUnitConversion.MmToFoot(80)) * 2;
            //立管离开参考点的距离
            double twoRejectiveDistancer = outerRadius + JtUnitConversion.MmToFoot(80) + JtUnitConversion.MmToFoot(55);
            //删除第一条线
            pathLines.Remove(pathLines[0]);
            Curve endcurve = null;
            //连接点
            XYZ projectTemp = null;
            //代表第一次进入
            bool firstEnter = true;
            // The reference point is lifted to the Z of the first outline curve's evaluated point
            // before the polygon test, so the check is made in plan at the outline's height.
            if (JtXYZ.IsInPolygon(JtXYZ.UniteZ(deTiPoint, JtCurve.GetEvaluate(resultCurve[0]).Z), resultCurve))
            {
                //判断在隔墙的左方还是右方
                if (recentlyLine.Distance(JtXYZ.UniteZ(deTiPoint, JtCurve.GetEvaluate(recentlyLine).Z)) < JtUnitConversion.MmToFoot(310))
                {
                    // Inside the outline and within 310 mm of the door wall: the first line starts
                    // 600 mm along from deTiPoint's projection, and each later line starts at its
                    // own start point.
                    foreach (var line in pathLines)
                    {
                        if (firstEnter)
                        {
                            XYZ normelOne = JtXYZ.GetProject(deTiPoint, line);
                            ceYouStart = normelOne + JtUnitConversion.MmToFoot(600) * JtXYZ.GetNormal(line.Direction);
                            firstEnter = false;
                        }
                        else
                        {
                            ceYouStart = line.GetEndPoint(0);
                        }
                        double twoTrackPointsDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                        if (twoTrackPointsDistancer > twoRejectiveDistancer)
                        {
                            endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                            pipePointPoint.Add(ceYouStart);
                        }
                        else
                        {
                            XYZ normalPoint = JtXYZ.GetProject(deTiPoint, line);
                            projectTemp = normalPoint + twoRejectiveDistancer * JtXYZ.GetNormal(line.Direction);
                            endcurve = JtArc.CreateRound(projectTemp, 70 / 304.8);
                            pipePointPoint.Add(normalPoint);

                        }
                        // Same look-ahead stepping as the long side: one spacing per step while a
                        // point two spacings ahead is still on the line.
                        for (int i = 0; i < 10; i++)
                        {
                            XYZ ceYou = ceYouStart + outerLength * JtXYZ.GetNormal(line.Direction);
                            if (JtXYZ.IsInLine(ceYou, line))
                            {
                                if (projectTemp != null)
                                {
                                    ceYouStart = projectTemp;
                                    projectTemp = null;
                                }
                                ceYouStart = ceYouStart + (outerRadius * 2 + JtUnitConversion.MmToFoot(80)) * JtXYZ.GetNormal(line.Direction);
                                double nextDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                                if (nextDistancer > twoRejectiveDistancer)
                                {
                                    endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                                    pipePointPoint.Add(ceYouStart);
                                }
                            }
                        }
                    }
                }
                //右方向
                else
                {
                    // Inside the outline but 310 mm or more from the door wall: the first line's
                    // start is pushed 620 mm plus the outer radius along it, and later lines start
                    // at their start point.
                    for (int i = 0; i < pathLines.Count; i++)
                    {
                        //标注法线的起始点
                        ceYouStart = pathLines[i].GetEndPoint(0);
                        if (firstEnter)
                        {
                            // Example with a 45 mm outer radius: the first candidate on the first
                            // line sits 665 mm from its start.
                            ceYouStart = ceYouStart + (JtUnitConversion.MmToFoot(620) + outerRadius) * JtXYZ.GetNormal(pathLines[i].Direction);
                            firstEnter = false;
                        }
                        //标注Z轨迹点距
                        double twoTrackPointsDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                        if (twoTrackPointsDistancer > twoRejectiveDistancer)
                        {
                            endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "tg"))
                            {
                                transactionGroup.Start();
                                transactionGroup.RollBack();
                            }
                            pipePointPoint.Add(ceYouStart);
                        }
                        else
                        {
                            XYZ normalPoint = JtXYZ.GetProject(deTiPoint, pathLines[i]);
                            projectTemp = normalPoint + twoRejectiveDistancer * JtXYZ.GetNormal(pathLines[i].Direction);
                            endcurve = JtArc.CreateRound(projectTemp, 70 / 304.8);
                            using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "tg"))
                            {
                                transactionGroup.Start();
                                transactionGroup.RollBack();
                            }
                            pipePointPoint.Add(normalPoint);
                        }
                        for (int j = 0; j < 10; j++)
                        {
                            XYZ ceYou = ceYouStart + outerLength * JtXYZ.GetNormal(pathLines[i].Direction);
                            if (JtXYZ.IsInLine(ceYou, pathLines[i]))
                            {
                                if (projectTemp != null)
                                {
                                    ceYouStart = projectTemp;
                                    projectTemp = null;
                                }
                                ceYouStart = ceYouStart + (outerRadius * 2 + JtUnitConversion.MmToFoot(80)) * JtXYZ.GetNormal(pathLines[i].Direction);
                                double nextDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                                if (nextDistancer > twoRejectiveDistancer)
                                {
                                    endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                                    using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "tg"))
                                    {
                                        transactionGroup.Start();
                                        transactionGroup.RollBack();
                                    }
                                    pipePointPoint.Add(ceYouStart);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Reference point outside the outline: the first line's start is pushed a flat 700
                // mm along it, with no dependence on the outer radius.
                for (int i = 0; i < pathLines.Count; i++)
                {
                    ceYouStart = pathLines[i].GetEndPoint(0);
                    if (firstEnter)
                    {
                        ceYouStart = ceYouStart + JtUnitConversion.MmToFoot(700) * JtXYZ.GetNormal(pathLines[i].Direction);
                        firstEnter = false;
                    }
                    //标注Z轨迹点距
                    double twoTrackPointsDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                    if (twoTrackPointsDistancer > twoRejectiveDistancer)
                    {
                        endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                        pipePointPoint.Add(ceYouStart);
                    }
                    else
                    {
                        XYZ normalPoint = JtXYZ.GetProject(deTiPoint, pathLines[i]);
                        projectTemp = normalPoint + twoRejectiveDistancer * JtXYZ.GetNormal(pathLines[i].Direction);
                        endcurve = JtArc.CreateRound(projectTemp, 70 / 304.8);
                        pipePointPoint.Add(normalPoint);
                    }
                    for (int j = 0; j < 10; j++)
                    {
                        XYZ ceYou = ceYouStart + outerLength * JtXYZ.GetNormal(pathLines[i].Direction);
                        if (JtXYZ.IsInLine(ceYou, pathLines[i]))
                        {
                            if (projectTemp != null)
                            {
                                ceYouStart = projectTemp;
                                projectTemp = null;

                            }
                            ceYouStart = ceYouStart + (outerRadius * 2 + JtUnitConversion.MmToFoot(80)) * JtXYZ.GetNormal(pathLines[i].Direction);
                            double nextDistancer = ceYouStart.DistanceTo(JtXYZ.UniteZ(deTiPoint, ceYouStart.Z));
                            if (nextDistancer > twoRejectiveDistancer)
                            {
                                endcurve = JtArc.CreateRound(ceYouStart, 70 / 304.8);
                                pipePointPoint.Add(ceYouStart);
                            }
                        }
                    }
                }
            }
            //排气角度为90
            double JiaoDu = 90;
            //水暖井的全部管道
            List<Pipe> allPipes = new List<Pipe>();
            // Same hand-off to CreatePipe, CreateFloorDrain and undergroundFloorDrain as the
            // long-side path; temp1 is the crossing partition curve returned by FindPath.
            List<Pipe> pipes = CreatePipe(onePar, systemTypes, pipeType, room, pipePointPoint, exhaustValue, ventCap, JiaoDu, out allPipes);
            XYZ testPoint = CreateFloorDrain(pipes, temp1, systemTypes, levels, floorDrain, pipeType, allPipes);
            //试创一个地下立管
            undergroundFloorDrain(undergroundLevel, testPoint, floorDrain, systemTypes, pipeType);
                    }
                    catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e, null) + "\n");
                userMessage.Append("短边水暖井创建 出错\n");
            }
        }
        /// <summary>
        /// 创建立管（废水立管放置通气帽，其余立管放置排气阀）
        /// </summary>
        /// <param name="onePar">分区信息</param>
        /// <param name="systemTypes">系统类型</param>
        /// <param name="pipeType">管道类型</param>
        /// <param name="room">房间</param>
        /// <param name="placePoint">立管点位</param>
        /// <param name="exhaustValueSymbol">排气阀族类型</param>
        /// <param name="ventCapSymbol">通气帽族类型</param>
        /// <param name="Angle">排气阀旋转角度</param>
        /// <param name="allPipe">创建的全部立管</param>
        /// <returns>废水立管和第一根给水立管</returns>
        public List<Pipe> CreatePipe(List<DFWaterRoomPartitionInfo> onePar, List<MEPSystemType> systemTypes, MEPCurveType pipeType, Room room, List<XYZ> placePoint, FamilySymbol exhaustValueSymbol, FamilySymbol ventCapSymbol, double Angle, out List<Pipe> allPipe)
        {
            // allPipe is assigned before the try so the out value exists even when creation fails
            // partway; risers committed before a failure stay in the model and in both lists.
            allPipe = new List<Pipe>();
            List<Pipe> resultPipes = new List<Pipe>();
            try
            {
                // One riser per partition, matched by index with placePoint, each created and
                // committed in its own transaction.
                for (int i = 0; i < onePar.Count; i++)
                {
                    Pipe riser = null;
                    if (onePar[i].supplyMode.Contains("废水"))
                    {
                        //废水系统类型
                        MEPSystemType wasteType = null;
                        // Without a break, the last system type whose name contains "废水" is the
                        // one used.
                        for (int j = 0; j < systemTypes.Count; j++)
                        {
                            if (systemTypes[j].Name.Contains("废水"))
                            {
                                wasteType = systemTypes[j];
                            }
                        }
                        using (Transaction trans = new Transaction(Doc, "创建"))
                        {
                            trans.Start();
                            //立管顶部所在标高
                            Level topLevel = null;
                            // topLevel is the level whose Elevation equals endElevation exactly,
                            // the last match winning; with no exact match it stays null and is
                            // passed to CreateInstance as it is.
                            List<Element> levelElements = JtLevel.GetLevels(Doc);
                            double endElevation = onePar[i].endElevation;
                            foreach (Element item in levelElements)
                            {
                                Level level = item as Level;
                                if (level.Elevation == endElevation)
                                {
                                    topLevel = level;
                                }
                            }
                            // The top sits 2200 mm above the partition's end elevation and the
                            // bottom at Z −500 mm, so every riser spans from below zero to above
                            // its zone. Example: an endElevation of 30 m gives a top at 32.2 m.
                            XYZ topPoint = JtXYZ.UniteZ(placePoint[i], onePar[i].endElevation + JtUnitConversion.MmToFoot(2200));
                            //创建立管
                            riser = Pipe.Create(Doc, wasteType.Id, pipeType.Id, room.LevelId, JtXYZ.UniteZ(placePoint[i], -JtUnitConversion.MmToFoot(500)), topPoint);
                            // The diameter is set before Regenerate so the riser's final size is
                            // known when the cap radius is read from it below.
                            JtElement.GetParameter(riser, "直径").Set(JtUnitConversion.MmToFoot(75));
                            //刷新文档
                            Doc.Regenerate();
                            //放置通气帽
                            FamilyInstance ventCap = WaterFamilyInstance.CreateInstance(Doc, topPoint, ventCapSymbol, topLevel);
                            // The cap's 偏移 is set to 2200 mm and its 管道半径 to half the riser
                            // diameter, so it sits on the riser top and matches its size.
                            JtElement.GetParameter(ventCap, "偏移").Set(JtUnitConversion.MmToFoot(2200));
                            double diameter = JtElement.GetParameter(riser, "直径").AsDouble();
                            JtElement.GetParameter(ventCap, "管道半径").Set(diameter / 2);
                            // PipeConToInstance joins the riser connector nearest topPoint to the
                            // cap connector nearest it.
                            PipeConToInstance(topPoint, riser, ventCap);
                            // Only the waste riser and the index-0 supply riser go into
                            // resultPipes, and CreateFloorDrain depends on that order.
                            resultPipes.Add(riser);
                            allPipe.Add(riser);
                            trans.Commit();
                        }
                    }
                    else
                    {
                        using (Transaction trans = new Transaction(Doc, "创建"))
                        {
                            trans.Start();
                            //立管顶部所在标高
                            Level topLevel = null;
                            List<Element> levelElements = JtLevel.GetLevels(Doc);
                            double endElevation = onePar[i].endElevation;
                            foreach (Element item in levelElements)
                            {
                                Level level = item as Level;
                                if (level.Elevation == endElevation)
                                {
                                    topLevel = level;
                                }
                            }
                            XYZ topPoint = JtXYZ.UniteZ(placePoint[i], onePar[i].endElevation + JtUnitConversion.MmToFoot(2200));
                            //创建立管
                            riser = Pipe.Create(Doc, systemTypes[i].Id, pipeType.Id, room.LevelId, JtXYZ.UniteZ(placePoint[i], -JtUnitConversion.MmToFoot(500)), topPoint);
                            JtElement.GetParameter(riser, "直径").Set(JtUnitConversion.MmToFoot(75));
                            //放置排气阀并旋转
                            FamilyInstance exhaustValve = WaterFamilyInstance.CreateInstance(Doc, topPoint, exhaustValueSymbol, topLevel);
                            // The valve is rotated by Angle degrees, converted to radians, about
                            // an axis through topPoint parallel to the Y axis; both side methods
                            // pass 90.
                            ElementTransformUtils.RotateElement(Doc, exhaustValve.Id, Line.CreateBound(topPoint, new XYZ(topPoint.X, topPoint.Y - 1, topPoint.Z)), JtUnitConversion.AngleToRadian(Angle));
                            PipeConToInstance(topPoint, riser, exhaustValve);
                            // The valve's 公称直径 is set from the riser's 外径 after the connection is
                            // made.
                            JtElement.GetParameter(exhaustValve, "公称直径").Set(JtElement.GetParameter(riser, "外径").AsDouble());
                            allPipe.Add(riser);
                            // After sorting, index 0 is the lowest-ending supply partition, so
                            // that supply riser is the only one handed to CreateFloorDrain.
                            if (i == 0)
                            {
                                resultPipes.Add(riser);
                            }
                            trans.Commit();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e, null) + "\n");
                userMessage.Append("创建立管 出错\n");
            }
            // Returns whatever was collected before any failure, possibly an empty list.
            return resultPipes;
        }
        /// <summary>
        /// 推导管道的寻找路径
        /// </summary>
        public List<Line> FindPath(Room room, List<Curve> resultCurve, Line recentlyLine, List<Curve> roomCurves, double outerRadius, out Curve csCurve)
        {
            List<Line> resultLine = new List<Line>();
            Curve csCur = null;
            // csCurve receives null up front so the out parameter is assigned even if the search
            // throws; it is reassigned once the crossing partition curve is found.
            csCurve = csCur;
            try
            {
                using (TransactionGroup tg = new TransactionGroup(Doc, "tg"))
                {
                    tg.Start();
                    tg.RollBack();
                }

                //取出与墙壁线重合的线
                Curve tempCurve = JudgeOverlap(resultCurve, recentlyLine);
                using (TransactionGroup tg = new TransactionGroup(Doc, "tg"))
                {
                    tg.Start();
                    tg.RollBack();
                }
                //获取与竖线相交的线
                List<Curve> resCur2 = new List<Curve>();
                // tempCurve is the partition curve lying on the door wall. resCur2 collects the
                // other partition curves whose lines intersect it, and curves within 0.01 of
                // tempCurve count as the same curve and are skipped.
                foreach (var item in resultCurve)
                {
                    if (!JtCurve.IsEqual(item, tempCurve, 1.0 / 100))
                    {
                        XYZ point = JtLine.GetInterPoint(JtCurve.GetLine(tempCurve), JtCurve.GetLine(item), false);
                        if (point != null)
                        {
                            resCur2.Add(item);
                        }
                    }
                }
                //获取与房间轮廓线重合的线
                foreach (var item in roomCurves)
                {
                    // Of those curves, the last one that overlaps any room outline edge becomes
                    // csCur, the partition that meets the room boundary.
                    Curve temps1 = JudgeOverlap(resCur2, JtCurve.GetLine(item));
                    if (temps1 != null)
                    {
                        csCur = temps1;
                    }
                }
                csCurve = csCur;
                using (TransactionGroup tg = new TransactionGroup(Doc, "tg"))
                {
                    tg.Start();
                    tg.RollBack();
                }
                Curve TrueCrossArc = null;
                //求出相交的线
                foreach (var item in roomCurves)
                {
                    // TrueCrossArc is the last room edge that intersects csCur, does not overlap
                    // the door-wall partition and is not csCur itself.
                    XYZ point = JtLine.GetInterPoint(JtCurve.GetLine(csCur), JtCurve.GetLine(item), false);
                    if (point != null)
                    {
                        Line line9 = JtLine.GetOverlappingLine(JtCurve.GetLine(item), JtCurve.GetLine(tempCurve));
                        if (line9 == null)
                        {
                            if (!JtCurve.IsEqual(item, csCur, 1.0 / 100))
                            {
                                TrueCrossArc = item;
                            }

                        }
                    }
                }
                using (TransactionGroup tg = new TransactionGroup(Doc, "tg"))
                {
                    tg.Start();
                    tg.RollBack();
                }
                //用于终点确定的线
                Curve endCurveQie = null;
                List<Curve> backCurve = new List<Curve>();
                // backCurve holds the room edges that intersect TrueCrossArc. If it is empty,
                // backCurve[0] throws, which is caught and logged, and the method returns an empty
                // list.
                foreach (var item in roomCurves)
                {
                    if (!JtCurve.IsEqual(item, TrueCrossArc, 1.0 / 100))
                    {
                        XYZ point = JtLine.GetInterPoint(JtCurve.GetLine(TrueCrossArc), JtCurve.GetLine(item), false);
                        if (point != null)
                        {
                            backCurve.Add(item);
                        }
                    }
                }

                // Sorting by descending distance from csCur puts the farthest edge first, so
                // endCurveQie is the room edge on the opposite side from the crossing partition.
                backCurve = backCurve.OrderByDescending(x => JtLine.GetDistance(JtCurve.GetLine(x), JtCurve.GetLine(csCur))).ToList();
                endCurveQie = backCurve[0];
                using (TransactionGroup tg = new TransactionGroup(Doc, "tg"))
                {
                    tg.Start();
                    tg.RollBack();
                }
                //创建线的时候要考虑净空和外管处理
                List<Line> resPaths = new List<Line>();
                // The four lines form the path in this order: door-wall partition, crossing
                // partition, adjoining room edge, far room edge; both callers drop the first.
                resPaths.Add(JtCurve.GetLine(tempCurve));
                resPaths.Add(JtCurve.GetLine(csCur));
                resPaths.Add(JtCurve.GetLine(TrueCrossArc));
                resPaths.Add(JtCurve.GetLine(endCurveQie));
                //第一条线标记
                bool val1 = true;
                //initPoint用于辅助记忆point平移之后的起点和终点
                XYZ initPoint1 = null;
                XYZ initPoint2 = null;
                //目的：获取准确的path路径
                foreach (var item in resPaths)
                {
                    //房间中心点在线上的投影
                    XYZ projectInstance = JtXYZ.GetProject(JtElement.GetPoint(room), JtCurve.GetLine(item));
                    Line line2 = Line.CreateBound(projectInstance, JtElement.GetPoint(room));
                    //获取方向向量dd
                    XYZ dd = JtXYZ.GetNormal(line2.Direction);
                    //移动后的线
                    Line lineDropLine = null;
                    using (Transaction tran = new Transaction(Doc, "移动"))
                    {

                        tran.Start();
                        //列位：被移动线；方向向量；移动距离
                        lineDropLine = JtLine.Move(JtCurve.GetLine(item), dd, outerRadius + JtUnitConversion.MmToFoot(80));

                        tran.Commit();
                    }
                    //获取中心轨迹线
                    XYZ startPoint = lineDropLine.GetEndPoint(0);
                    XYZ endPoint = lineDropLine.GetEndPoint(1);
                    Line line3 = null;
                    // The first line starts at the end nearer the rectangle centre of the room
                    // outline. Each later line starts at the end nearer the previous line's end,
                    // so consecutive lines chain head to tail.
                    if (val1)
                    {
                        //矩形中点
                        XYZ center = ElectricXYZ.GetRectangleCenter(roomCurves);
                        //寻找最近的方向点
                        if (startPoint.DistanceTo(center) < endPoint.DistanceTo(center))
                        {
                            line3 = Line.CreateBound(startPoint, endPoint);
                        }
                        else
                        {
                            line3 = Line.CreateBound(endPoint, startPoint);

                        }
                        //主线延伸
                        Line extendLne = JtLine.Extend(JtCurve.GetLine(line3), -outerRadius - JtUnitConversion.MmToFoot(80), 1);
                        val1 = false;
                        // initPoint2 keeps the end of the unextended line, which orients the next
                        // line in the chain.
                        initPoint1 = line3.GetEndPoint(0);
                        initPoint2 = line3.GetEndPoint(1);
                        resultLine.Add(extendLne);
                    }
                    else
                    {
                        if (startPoint.DistanceTo(initPoint2) < endPoint.DistanceTo(initPoint2))
                        {
                            line3 = Line.CreateBound(startPoint, endPoint);
                        }
                        else
                        {
                            line3 = Line.CreateBound(endPoint, startPoint);

                        }
                        // Later lines pass the same negative length at end index 0, the end joined
                        // to the previous line, whereas the first line used end index 1.
                        Line extendLne = JtLine.Extend(JtCurve.GetLine(line3), -outerRadius - JtUnitConversion.MmToFoot(80), 0);
                        initPoint1 = line3.GetEndPoint(0);
                        initPoint2 = line3.GetEndPoint(1);
                        resultLine.Add(extendLne);
                    }

                }
            }
            catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e, null) + "\n");
                userMessage.Append("推算管道路径 出错\n");
            }
            return resultLine;
        }
        /// <summary>
        /// 判断重合的线轮廓
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public Curve JudgeOverlap(List<Curve> curves, Line line)
        {
            // All curves are first set to the Z of the line's evaluated point through
            // WaterLine.SetCurvesZ, so the overlap and distance tests compare lines at one height.
            Curve returnCurve = null;
            //更改转化线Z
            WaterLine.SetCurvesZ(curves, JtCurve.GetEvaluate(line).Z);
            //线的重合判断
            foreach (var item in curves)
            {
                // An exact overlap is preferred, and the first overlapping curve is returned.
                Line line9 = JtLine.GetOverlappingLine(line, JtCurve.GetLine(item));
                if (line9 != null)
                {
                    returnCurve = item;
                    break;
                }
            }
            //有些线并不是标准重合，带有一定误差，使用距离判断
            if (returnCurve == null)
            {
                // Fallback: the first curve whose line lies within 10 mm of the line. The result
                // is null when neither pass matches, and FindPath passes that null on.
                foreach (var item in curves)
                {
                    if (JtLine.GetDistance(JtCurve.GetLine(item), line) < JtUnitConversion.MmToFoot(10))
                    {
                        returnCurve = item;
                        break;
                    }
                }
            }
            return returnCurve;
        }
        /// <summary>
        /// 连接管道与族实例距离点位最近的连接件
        /// </summary>
        /// <param name="point">pipe端点</param>
        /// <param name="pipe"></param>
        /// <param name="instance"></param>
        public static void PipeConToInstance(XYZ point, Pipe pipe, FamilyInstance instance)
        {
            // Picks, on each element, the connector whose origin is nearest point; because the
            // comparison is strict, a tie keeps the earlier connector.
            Connector pipeConClosestToPoint = null;
            double pipeMininumDistance = double.MaxValue;
            Connector instanceClosestToPoint = null;
            double instanceMinimumDistance = double.MaxValue;
            foreach (Connector con in pipe.ConnectorManager.Connectors)
            {

                if (con.Origin.DistanceTo(point) < pipeMininumDistance)
                {
                    pipeConClosestToPoint = con;
                    pipeMininumDistance = con.Origin.DistanceTo(point);
                }
                else
                {
                    continue;
                }
            }
            foreach (Connector con in instance.MEPModel.ConnectorManager.Connectors)
            {

                if (con.Origin.DistanceTo(point) < instanceMinimumDistance)
                {
                    instanceClosestToPoint = con;
                    instanceMinimumDistance = con.Origin.DistanceTo(point);
                }
                else
                {
                    continue;
                }
            }
            // Nothing is connected when either element has no connectors.
            if (pipeConClosestToPoint != null && instanceClosestToPoint != null)
            {

                pipeConClosestToPoint.ConnectTo(instanceClosestToPoint);
            }
        }
        /// <summary>
        /// 创建地漏
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="csCurev"></param>
        /// <param name="systemTypes"></param>
        /// <param name="levels"></param>
        /// <param name="floorDrainSymbol"></param>
        /// <param name="pipeType"></param>
        /// <param name="allPipe"></param>
        public XYZ CreateFloorDrain(List<Pipe> pipes, Curve csCurev, List<MEPSystemType> systemTypes, List<Level> levels, FamilySymbol floorDrainSymbol, MEPCurveType pipeType, List<Pipe> allPipe)
        {
            //组合管道
            Pipe combinePipe = null;
            Pipe abovePipe = null;
            XYZ testPoint = null;
            try
            {
                // pipes[0] becomes combinePipe and the last later entry becomes abovePipe; with
                // CreatePipe's list these are the index-0 supply riser and the waste riser. A
                // one-entry list leaves abovePipe null, the Id access below throws, and the
                // failure is logged as a drain error.
                for (int i = 0; i < pipes.Count; i++)
                {
                    if (i == 0)
                    {
                        combinePipe = pipes[i];
                    }
                    else
                    {
                        abovePipe = pipes[i];
                    }
                }
                //获取其他立管的弧线
                List<Curve> tempCurves = new List<Curve>();
                // Every riser except the waste riser becomes a 40 mm circle at Z 0, used as an
                // obstacle the drain outline must not touch.
                foreach (var item in allPipe)
                {
                    if (item.Id != abovePipe.Id)
                    {
                        Curve arc = JtArc.CreateRound(JtXYZ.UniteZ(JtCurve.GetEvaluate(JtElement.GetCurve(item)), 0), 40 / 304.8);
                        tempCurves.Add(arc);
                    }
                }
                //废水立管中心点
                XYZ deTiPoint = JtXYZ.UniteZ(JtCurve.GetEvaluate(JtElement.GetCurve(abovePipe)), 0);
                //地漏管方向
                XYZ normalPoint = JtXYZ.GetNormal(JtCurve.GetLine(JtElement.GetCurve(combinePipe)).Direction).Negate();
                //给水立管的中心
                XYZ part4Point = JtXYZ.UniteZ(JtCurve.GetEvaluate(JtElement.GetCurve(combinePipe)), 0);
                Curve part4Arc = JtArc.CreateRound(part4Point, 70 / 304.8);
                //用于取到地漏框角落点的临时坐标
                XYZ part5Point = JtXYZ.GetProject(part4Point, JtCurve.GetLine(csCurev));
                //地漏框角落点的临时坐标线
                Line part5line = Line.CreateBound(part4Point, part5Point);
                //地漏偏移方向
                XYZ siPoint = JtXYZ.GetNormal(part5line.Direction).Negate();
                // Candidate positions lie 150, 200, 250, 300 and 350 mm from the supply riser
                // centre along siPoint; the first clear one is used and the rest are skipped.
                int distance1 = 150;
                Pipe temPipe = null;
                temPipe = abovePipe;
                //逐步偏移寻找不与其他立管接触的地漏点位
                for (int i = 0; i < 5; i++)
                {
                    XYZ ceyo = part4Point + JtUnitConversion.MmToFoot(distance1) * siPoint;
                    // TestClass1.PipelineRange returns the outline curves for a candidate at ceyo
                    // toward the waste riser centre, using 37 mm; each obstacle circle is tested
                    // against that outline.
                    List<Curve> curves = TestClass1.PipelineRange(JtUnitConversion.MmToFoot(37), ceyo, deTiPoint);
                    //判断生成的方框是否与其他内容接触
                    bool leng = true;
                    // leng stays true only when no obstacle circle touches the outline; the
                    // candidate is accepted when, in addition, it lies more than 160 mm from the
                    // waste riser centre in plan.
                    foreach (var item in tempCurves)
                    {
                        Arc temp = item as Arc;
                        if (IsArcIntersectsLine(curves, temp))
                        {
                            leng = false;
                            break;
                        }
                    }
                    Curve curves1 = JtArc.CreateRound(ceyo, 70 / 304.8);
                    //不与其他内容接触，创建地漏
                    if (ceyo.DistanceTo(deTiPoint) > JtUnitConversion.MmToFoot(160) && leng)
                    {
                        FamilyInstance floorDrain = null;
                        Pipe floorDrainPipe = null;
                        Pipe combBuildingPipe = null;
                        MEPSystemType wasteType = null;
                        for (int j = 0; j < systemTypes.Count; j++)
                        {
                            if (systemTypes[j].Name.Contains("废水"))
                            {
                                wasteType = systemTypes[j];
                            }
                        }
                        int buildNum = 0;
                        using (Transaction trans = new Transaction(Doc, "创建地漏"))
                        {
                            trans.Start();
                            XYZ piplinePoint = null;
                            int angle = 0;
                            //上一个三通出管的起点和终点
                            XYZ rightCornerPoint = null;
                            XYZ slantPointST = null;
                            //地漏横管终点
                            XYZ combEndPoint = null;
                            //上一个三通出管
                            Pipe slantPipe = null;
                            // Levels are walked from lowest to highest, placing one drain, branch
                            // and tee per level inside a single transaction; OrderBy returns a new
                            // list, so the caller's order is left as it was.
                            levels = levels.OrderBy(x => x.Elevation).ToList();
                            //是否创建完成
                            bool isCreated = false;
                            foreach (var level in levels)
                            {
                                //退出循环
                                if (isCreated)
                                {
                                    break;
                                }
                                //创建地漏
                                floorDrain = WaterFamilyInstance.CreateInstance(Doc, ceyo, floorDrainSymbol, level);
                                testPoint = ceyo;
                                //地漏出水口调整
                                JtElement.GetParameter(floorDrain, "出口直径").Set(JtUnitConversion.MmToFoot(75));
                                //获取地漏出水口
                                Connector floorDrainCon = WaterFamilyInstance.GetInstanceConnector(floorDrain, 3);
                                // The outlet origin is dropped to the level's elevation, and the
                                // drain branch runs 400 mm from it along normalPoint.
                                XYZ floorDrainConOrigin = JtXYZ.UniteZ(floorDrainCon.Origin, level.Elevation);
                                piplinePoint = floorDrainConOrigin + JtUnitConversion.MmToFoot(400) * normalPoint;
                                //创建地漏管
                                floorDrainPipe = Pipe.Create(Doc, pipeType.Id, level.Id, floorDrainCon, piplinePoint);
                                JtElement.GetParameter(floorDrainPipe, "直径").Set(JtUnitConversion.MmToFoot(75));
                                //刷新文档
                                Doc.Regenerate();
                                // This Pipe.Create overload takes no system type, so the waste
                                // type is set through the parameter after Regenerate.
                                floorDrainPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(wasteType.Id);
                                //创建连到废水立管的横管
                                combBuildingPipe = Pipe.Create(Doc, wasteType.Id, pipeType.Id, level.Id, piplinePoint, JtXYZ.UniteZ(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(abovePipe))), piplinePoint.Z));
                                JtElement.GetParameter(combBuildingPipe, "直径").Set(JtUnitConversion.MmToFoot(75));
                                //刷新文档
                                Doc.Regenerate();
                                //创建弯头
                                StringBuilder elbowError;
                                StringBuilder elbowUser;
                                // Elbow messages are copied into the shared builders so
                                // ExportMessage reports them with everything else.
                                using (SubTransaction st = new SubTransaction(Doc))
                                {
                                    WaterPipe.CreateElbowInstance(Doc, floorDrainPipe, combBuildingPipe, out elbowError, out elbowUser);
                                    if (elbowError.Length > 0)
                                    {
                                        JtString.AddLine(errorMessage, elbowError);
                                    }
                                    if (elbowUser.Length > 0)
                                    {
                                        JtString.AddLine(userMessage, elbowUser);
                                    }
                                }
                                combEndPoint = JtElement.GetCurve(combBuildingPipe).GetEndPoint(1);
                                MEPCurve outerPipe = null;
                                MEPCurve combinePipe2 = combBuildingPipe;
                                MEPCurve weEnd = null;
                                if (buildNum == 0)
                                {
                                    weEnd = temPipe;
                                }
                                // From the second level on, when the horizontal run's end Z falls
                                // strictly between the endpoints of the previous tee's branch
                                // pipe, the tee goes onto that branch; otherwise it goes onto the
                                // current waste riser segment. Example: a branch from Z 3.0 to 3.3
                                // m and a run at 3.1 m picks the branch.
                                if (buildNum != 0)
                                {
                                    //判断是否处于上一个三通出管的高度范围内
                                    if (combEndPoint.Z > rightCornerPoint.Z && combEndPoint.Z < slantPointST.Z || combEndPoint.Z < rightCornerPoint.Z && combEndPoint.Z > slantPointST.Z)
                                    {
                                        weEnd = slantPipe;
                                    }
                                    else
                                    {
                                        weEnd = temPipe;
                                    }
                                }
                                try
                                {
                                    //创建三通连接
                                    MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref combinePipe2, ref weEnd, ref outerPipe, ref angle);
                                    if (outerPipe != null)
                                    {
                                        rightCornerPoint = JtElement.GetCurve(outerPipe).GetEndPoint(0);
                                        slantPointST = JtElement.GetCurve(outerPipe).GetEndPoint(1);
                                        slantPipe = outerPipe as Pipe;
                                        temPipe = weEnd as Pipe;
                                    }
                                    else
                                    {
                                        // A null outerPipe marks completion, and the next level
                                        // iteration exits the loop before placing anything.
                                        isCreated = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A tee failure is shown to the user at once and does not stop
                                    // the level loop; buildNum still increments.
                                    JtException.ShowExceptionMessage(e, null);
                                }
                                buildNum++;
                            }
                            trans.Commit();
                        }
                        // break leaves the candidate loop after the first accepted position,
                        // whether or not every level succeeded.
                        break;
                    }
                    // Each rejected candidate moves 50 mm farther out along siPoint.
                    distance1 += 50;
                }
            }
            catch (Exception e)
            {
                JtString.AddLine(errorMessage, JtException.ExceptionMessage(e,null)+"\n");
                userMessage.Append("创建地漏 出错\n");
            }
            // testPoint holds the accepted plan position, or null if no candidate passed both
            // tests.
            return testPoint;
        }
        /// <summary>
        /// 创建地下逻辑
        /// </summary>
        /// <param name="undergroundLevel">地下层级的标高List<Level></param>
        /// <param name="placePoint">参考的立管的点位XYZ</param>
        /// <param name="floorDrainSymbol">地漏族类型FamilySymbol</param>
        /// <param name="systemTypes">System类型（立管）List<MEPSystemType></param>
        /// <param name="pipeType">类型（立管）MEPCurveType</param>
        public void undergroundFloorDrain(List<Level> undergroundLevel, XYZ placePoint, FamilySymbol floorDrainSymbol, List<MEPSystemType> systemTypes, MEPCurveType pipeType)
        {
            //判断是否可以创建地下
            if (undergroundLevel.Count > 1 && undergroundLevel.Count < 3)
            {
                // This body runs only when exactly two underground levels exist, since the count
                // test above admits 2 alone.
                try
                {
                    //废水立管类型
                    MEPSystemType wasteWaterType = null;
                    //确定类型
                    for (int i = 0; i < systemTypes.Count; i++)
                    {
                        // The last system type whose name contains "废水" is the one used.
                        if (systemTypes[i].Name.Contains("废水"))
                        {
                            wasteWaterType = systemTypes[i];
                        }
                    }
                    FamilyInstance undergrouFloorDrain = null;
                    //层级标高
                    double maxLevel = double.MinValue;
                    // minLevel becomes the lowest underground elevation and sets the bottom of the
                    // new pipe.
                    double minLevel = double.MaxValue;
                    foreach (Level level in undergroundLevel)
                    {
                        double value = level.Elevation;
                        if (value > maxLevel)
                        {
                            maxLevel = value;
                        }
                        if (value < minLevel)
                        {
                            minLevel = value;
                        }
                    }
                    //创建一个地漏和一根立管
                    //存储暂时的管道
                    Pipe tempPipe = null;
                    Connector floconConstructor = null;
                    // The drain is placed at placePoint's X and Y on undergroundLevel[0], which is
                    // whichever level JtLevel.GetLevels returned first, with offset 0 and a 75 mm
                    // outlet.
                    using (var tran = new Transaction(Doc, "创建地漏"))
                    {
                        tran.Start();
                        //创建
                        undergrouFloorDrain = WaterFamilyInstance.CreateInstance(Doc, JtXYZ.UniteZ(placePoint, undergroundLevel[0].Elevation), floorDrainSymbol, undergroundLevel[0]);
                        //地漏出水口调整
                        JtElement.GetParameter(undergrouFloorDrain, "出口直径").Set(JtUnitConversion.MmToFoot(75));
                        JtElement.GetParameter(undergrouFloorDrain, "偏移").Set(0);
                        //获取地漏出水
                        floconConstructor = WaterFamilyInstance.GetInstanceConnector(undergrouFloorDrain, 3);
                        // The drain's transaction commits before the pipe is made, so the drain
                        // stays in the model even if the pipe step fails.
                        tran.Commit();
                    }
                    using (var tran = new Transaction(Doc, "创建地下立管"))
                    {
                        tran.Start();
                        //创建地下管道
                        tempPipe = Pipe.Create(Doc, pipeType.Id, undergroundLevel[0].Id, floconConstructor, JtXYZ.UniteZ(floconConstructor.Origin, minLevel));
                        tempPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(wasteWaterType.Id);
                        tran.Commit();
                    }
                }
                catch (Exception e)
                {
                    JtString.AddLine(errorMessage, JtException.ExceptionMessage(e,null)+"\n");
                    userMessage.Append("创建地下地漏 出错\n");
                }
            }
        }
        /// <summary>
        /// 判断弧线和线是否相交
        /// </summary>
        /// <param name="bounds">线轮廓</param>
        /// <param name="arc">弧线</param>
        /// <returns></returns>
        public bool IsArcIntersectsLine(List<Curve> bounds, Arc arc)
        {
            double radius = arc.Radius;
            XYZ center = arc.Center;
            //arc相交判断
            bool begin = false;
            //判断arc是否在外部框线内部
            if (JtXYZ.IsInPolygon(center, bounds))
            {
                // A centre inside the outline counts as contact without any distance test.
                begin = true;
            }
            else
            {
                // Otherwise each edge is tested. If the centre projects onto the segment, the
                // perpendicular distance is compared with the radius; if not, the nearer
                // endpoint's distance is. Example: a 40 mm radius and an edge 30 mm away give
                // true, while exactly 40 mm gives false because the test is strict.
                foreach (var item in bounds)
                {
                    //将item转换为Line类以进行操作
                    Line line = JtCurve.GetLine(item);
                    //获取线的投影
                    XYZ project = JtXYZ.GetProject(center, line);
                    //取投影进行后续判断
                    if (JtXYZ.IsInLine(project, line))
                    {
                        if (project.DistanceTo(center) < radius)
                        {
                            begin = true;
                            break;
                        }
                    }
                    else
                    {
                        XYZ endpoionst = line.GetEndPoint(0);
                        XYZ endpoionst2 = line.GetEndPoint(1);
                        if (endpoionst.DistanceTo(center) < endpoionst2.DistanceTo(center))
                        {
                            if (endpoionst.DistanceTo(center) < radius)
                            {
                                begin = true;
                                break;
                            }
                        }
                        else
                        {
                            if (endpoionst2.DistanceTo(center) < radius)
                            {
                                begin = true;
                                break;
                            }
                        }

                    }

                }
            }
            return begin;
        }
        /// <summary>
        /// 导出error日志
        /// </summary>
        public void ExportMessage()
        {
            //存储没有创建成功错误
            if (errorMessage.Length > 0)
            {
                // The full technical text goes to the log; if no user message was written, a
                // generic dialog is shown so the user still learns that something failed.
                errorLog.Error(errorMessage.ToString());
                if (userMessage.Length == 0)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("标题", "存在错误信息。");
                }
            }
            // User messages are shown whenever present, whether or not the error branch above ran.
            if (userMessage.Length > 0)
            {
                Autodesk.Revit.UI.TaskDialog.Show("标题", userMessage.ToString());
            }
        }
    }
}
