/*
 * Places a high-level fire water tank in the tank room on the highest level and pipes it to the
 * risers that already end at air valves. A manual transaction group wraps everything: family
 * loading, symbol activation, tank placement, trial rotations, moving the tank into the room, stub
 * pipes, routed supply and fire-control pipes, and foundation strips. The master method fills
 * three symbol lists and `areaCurveList`. `CreateWaterSupplyPipe` and `FireFightingAndSprinkler`
 * read that shared state, so they must only run after it is set. Every step reports problems into
 * two StringBuilders instead of throwing, and the collected text is logged and shown at the end.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitApplication.View;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCivil.CommonTool;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Drainage;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.Banner;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using System.Security.Policy;
using System.IO;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Manual mode is required because the command opens its own TransactionGroup and many
    /// Transactions; Revit rejects manual transactions under the other modes.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    public class HighLevelFireWaterTankCmd : YjBaseCommand
    {
        /// <summary>
        /// 消防水箱的创建算法的主方法（将消防水箱连接到排气管上）
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The try covers the whole run. Any exception, including ones from LINQ First() on an
            // empty sequence or from a null symbol or connector, ends up in the catch below.
            try
            {
                // Passing true selects the main branch of the master method. With its default of
                // false it only reaches the final message checks, and those find both builders
                // empty.
                bool isCreated = true;
                // The group collects the separate transactions for activation, placement,
                // rotation, moving and piping. Assimilate merges them into one undo step. If an
                // exception skips Assimilate, disposing the unfinished group rolls all of them
                // back.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "消防水箱的创建与连接"))
                {
                    transactionGroup.Start();
                    WaterTankCreationMasterMethod(isCreated);
                    transactionGroup.Assimilate();
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported to the user, not rethrown, so Revit sees a normal end of
                // the command.
                JtException.ShowExceptionMessage(e);
            }
            // Succeeded is returned on both paths, including after an exception was caught and
            // shown.
            return Result.Succeeded;
        }

        //创建的水箱阀件封装的Method
        public List<FamilySymbol> waterSupplySymbolList = new List<FamilySymbol>();
        public List<FamilySymbol> sprayInstanceList = new List<FamilySymbol>();
        /// <summary>
        /// Valve symbols for the fire-control line, filled in the master method and read by
        /// `FireFightingAndSprinkler`. Their order in the list is the order in which the valves are
        /// strung along the first routed pipe.
        /// </summary>
        public List<FamilySymbol> fireControlInstanceList = new List<FamilySymbol>();

        //用来存储生成水箱的区域轮廓线
        public List<Curve> areaCurveList = new List<Curve>();

        //消防水箱创建的主方法
        public void WaterTankCreationMasterMethod(bool isCreated = false)
        {
            // The log is written only at the end of the main branch, and only when one of the two
            // builders holds text.
            DebugLog _debugLog = new  DebugLog("高位消防水箱的布置");
            //错误信息记录
            StringBuilder catchMessage = new StringBuilder();
            // `catchMessage` collects diagnostic text such as family-load problems and helper
            // errors, while `userMessage` collects failures meant for the modeller. Many failure
            // paths append the same text to both.
            StringBuilder userMessage = new StringBuilder();

            // Everything below, up to the end of this block, runs only for `isCreated == true`.
            if (isCreated)
            {
                //阀族的加载
                //=============================================================================
                StringBuilder yTipStrisistSb;
                // Each family is loaded from a .rfa file under the program path. A load problem
                // comes back in the out builder and is appended to `catchMessage`. Loading carries
                // on with the next family regardless, so a missing file shows up only later, when
                // its symbol is looked up or used.
                JtFamily.Load(Doc, "Y型过滤器",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\Y型过滤器.rfa",
                    out yTipStrisistSb);
                if (yTipStrisistSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, yTipStrisistSb);
                }

                StringBuilder refluxSb;
                JtFamily.Load(Doc, "倒流防止器",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\倒流防止器.rfa",
                    out refluxSb);
                if (refluxSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, refluxSb);
                }

                StringBuilder ballSb;
                JtFamily.Load(Doc, "球阀",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\球阀.rfa",
                    out ballSb);
                if (ballSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, ballSb);
                }

                // The gate valve, water meter and check valve are loaded from other family
                // subfolders than the tank-specific ones; only the path differs, the handling is
                // the same.
                StringBuilder valveSb;
                JtFamily.Load(Doc, "闸阀",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\PumpCombinerCreationFamily\\闸阀.rfa",
                    out valveSb);
                if (valveSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, valveSb);
                }

                StringBuilder waterSb;
                JtFamily.Load(Doc, "水表",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\TubeWellBranchFamily\\18\\水表.rfa",
                    out waterSb);
                if (waterSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, waterSb);
                }

                StringBuilder checkSb;
                JtFamily.Load(Doc, "止回阀",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\CreatePumpFamily\\止回阀.rfa",
                    out checkSb);
                if (checkSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, checkSb);
                }

                StringBuilder pumpSb;
                //水箱族加载
                //======================================================================
                JtFamily.Load(Doc, "消防水箱",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\消防水箱.rfa",
                    out pumpSb);

                if (pumpSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, pumpSb);
                }

                StringBuilder soft_joinSb;
                JtFamily.Load(Doc, "可曲挠橡胶接头",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\可曲挠橡胶接头.rfa",
                    out soft_joinSb);

                if (soft_joinSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, soft_joinSb);
                }

                StringBuilder liquid_indicatorSb;
                JtFamily.Load(Doc, "自闭式液位指示器",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\自闭式液位指示器.rfa",
                    out liquid_indicatorSb);

                if (liquid_indicatorSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, liquid_indicatorSb);
                }

                StringBuilder flowSb;
                JtFamily.Load(Doc, "自动记录流量计",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\自动记录流量计.rfa",
                    out flowSb);

                if (flowSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, flowSb);
                }


                //水箱基础的加载
                StringBuilder foundationSb;
                JtFamily.Load(Doc, "水箱基础",
                    BPath.ProgramPath + "\\FamilyLib\\2018\\HighLevelFireWaterTankFamily\\水箱基础.rfa",
                    out foundationSb);

                if (foundationSb.Length > 0)
                {
                    JtString.AddLine(catchMessage, foundationSb);
                }

                //供水是需要放置的阀件
                FamilySymbol bigTipStrisistSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_GenericModel, "水箱基础"); //水箱基础
                // Each symbol is looked up by category plus family name, so the category must be
                // the one the family is authored in. The tank is looked up under fire alarm
                // devices, and the foundation and level indicator under generic models; a wrong
                // category would miss the symbol.
                FamilySymbol yTipStrisistSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "Y型过滤器"); //y型过滤器
                FamilySymbol ballSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "球阀"); //球阀
                FamilySymbol valveSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "闸阀"); //闸阀
                FamilySymbol waterSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "水表"); //水表
                FamilySymbol checkSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "止回阀"); //止回阀

                //消防的阀件
                //消防水箱
                FamilySymbol highLevelFireWaterTankFamilySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc,
                    BuiltInCategory.OST_FireAlarmDevices, "消防水箱");
                //连接口
                FamilySymbol soft_joinYTipStrisistSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "可曲挠橡胶接头"); //可曲挠橡胶接头
                // The flexible rubber joint and the backflow preventer are pipe accessories and
                // end up in the water-supply valve list below.
                FamilySymbol refluxSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "倒流防止器"); //倒流防止器
                FamilySymbol liquid_indicatorYTipStrisistSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_GenericModel, "自闭式液位指示器"); //液位指示器
                FamilySymbol flowYTipStrisistSymbol =
                    WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "自动记录流量计"); //流量计

                // A FamilySymbol has to be active before instances of it can be placed. All tank
                // and valve symbols are activated in one transaction ahead of any placement; the
                // foundation symbol is not part of this block.
                using (Transaction transaction = new Transaction(Doc, "激活族"))
                {
                    transaction.Start();
                    // The IsActive guard avoids re-activating symbols that were already active in
                    // the document.
                    if (!yTipStrisistSymbol.IsActive) yTipStrisistSymbol.Activate();
                    if (!ballSymbol.IsActive) ballSymbol.Activate();
                    if (!valveSymbol.IsActive) valveSymbol.Activate();
                    if (!waterSymbol.IsActive) waterSymbol.Activate();
                    if (!checkSymbol.IsActive) checkSymbol.Activate();
                    if (!highLevelFireWaterTankFamilySymbol.IsActive) highLevelFireWaterTankFamilySymbol.Activate();
                    if (!soft_joinYTipStrisistSymbol.IsActive) soft_joinYTipStrisistSymbol.Activate();
                    if (!refluxSymbol.IsActive) refluxSymbol.Activate();
                    if (!liquid_indicatorYTipStrisistSymbol.IsActive) liquid_indicatorYTipStrisistSymbol.Activate();
                    if (!flowYTipStrisistSymbol.IsActive) flowYTipStrisistSymbol.Activate();
                    transaction.Commit();
                }
                // This order is the order in which `CreateWaterSupplyPipe` inserts the valves
                // along the horizontal supply pipe: ball valve, Y filter, check valve, flexible
                // joint, backflow preventer, water meter. The count of six also sets the reserved
                // valve length there: 6*100 + 6*40 = 840 mm.
                waterSupplySymbolList.Add(ballSymbol);
                waterSupplySymbolList.Add(yTipStrisistSymbol);
                waterSupplySymbolList.Add(checkSymbol);
                waterSupplySymbolList.Add(soft_joinYTipStrisistSymbol);
                waterSupplySymbolList.Add(refluxSymbol);
                waterSupplySymbolList.Add(waterSymbol);

                // Fire-control valves in insertion order: check valve, flow meter, gate valve.
                fireControlInstanceList.Add(checkSymbol);
                fireControlInstanceList.Add(flowYTipStrisistSymbol);
                fireControlInstanceList.Add(valveSymbol);
                //提取管段类型
                List<MEPCurveType> allPipeTypeList =
                    PipeWellRiserBranchCmd.AllPipeType(PipeWellRiserBranchCmd.Profession.Water, Doc);
                // The first water pipe type whose name contains "PP-R" becomes the type for every
                // pipe this command creates.
                MEPCurveType curveType =
                    allPipeTypeList.Where(x => x.Name.Contains("PP-R")).FirstOrDefault(); //管段类型是PP-R

                //生成多系统管道的系统类型
                List<MEPSystemType> systemTypesList =
                    PipeWellRiserBranchCmd.AllSystemType(PipeWellRiserBranchCmd.WaterSystemType.Water, Doc);
                // This system type is used only for the discharge and overflow stubs. The supply
                // and fire-control pipes take their system type from the existing riser they
                // connect to.
                MEPSystemType systemType = systemTypesList.Where(x => x.Name.Contains("FS废水"))
                    .FirstOrDefault();

                //需要用的长度
                var offsetValue = JtUnitConversion.MmToFoot(500); //水箱偏移值
                // Revit stores lengths in feet, so each millimetre value is converted. For
                // example, 500 mm ≈ 1.640 ft, 4000 mm ≈ 13.123 ft and 3500 mm ≈ 11.483 ft.
                var boxWidth = JtUnitConversion.MmToFoot(4000); //水箱宽
                var boxHeight = JtUnitConversion.MmToFoot(2000); //水箱高
                var boxLength = JtUnitConversion.MmToFoot(3500); //水箱长

                //此算法只能执行最高层的水箱间，故计算最高楼层
                double maxElevation = double.MinValue;
                // Stays null if no Level is found, which sends control to the "highest level
                // problem" message further down.
                Level maxLevel = null;
                List<Element> levelList = JtLevel.GetLevels(Doc);
                // Linear scan for the highest elevation. Elements that are not Level are skipped,
                // and on equal elevations the first level seen is kept because the comparison is
                // strict.
                foreach (var elem in levelList)
                {
                    if (elem is Level)
                    {
                        var level = elem as Level;
                        if (level.Elevation > maxElevation)
                        {
                            maxElevation = level.Elevation;
                            maxLevel = level;
                        }
                    }
                }

                //判断是否找到了顶层，并且根据识别的水箱间找到其Level
                if (maxLevel != null && maxLevel.Id != ElementId.InvalidElementId)
                {
                    //获取该标高上的Viewplan视图
                    ViewPlan viewPlan =
                        maxLevel.GetViewPlan(Doc, null, "给排水建模"); //建模人员要求，只能是给排水建模视图
                    //获取该视图上的房间
                    List<Room> roomlist = JtRoom.GetRooms(Doc, viewPlan);
                    // No break in the loop below, so if several rooms contain the tank-room name,
                    // the last one in the list is used.
                    Room roomUp = null;
                    foreach (Room rm in roomlist)
                    {
                        string curRoomName = rm.Name;
                        if (curRoomName.Contains("水箱间"))
                        {
                            roomUp = rm; //确定顶层上的水箱间
                        }
                    }

                    //通过水箱间和标高获得连接口管道类型为给水管的点
                    if (roomUp != null && roomUp.Id != ElementId.InvalidElementId)
                    {
                        // Gathers elements related to the tank room in that plan view, passing
                        // 3000 mm and 0 to the helper. The floor and manhole searches below only
                        // look inside this set.
                        List<Element> allElemList = TestClass1.GetRoomElems(roomUp, Doc, viewPlan,
                            JtUnitConversion.MmToFoot(3000), 0);
                        //板
                        FamilyInstance renKong = null;
                        Floor curLevelFloor = null;
                        // Looks for a floor on the top level and a family instance whose family
                        // name contains "人孔". As soon as both have been seen, the headroom check
                        // runs once and the loop stops.
                        foreach (var item in allElemList)
                        {
                            if (item is Floor)
                            {
                                if (item.LevelId == maxLevel.Id)
                                {
                                    curLevelFloor = item as Floor; //当前标高上的板
                                }
                            }
                            else if (item is FamilyInstance)
                            {
                                // The family name is read as the display string of the "族"
                                // parameter. If an instance lacks that parameter, the chained call
                                // fails and the outer catch handles it.
                                string famName =
                                    JtElement.GetParameter(item, "族")
                                        .AsValueString();
                                if (famName.Contains("人孔"))
                                {
                                    renKong = item as FamilyInstance;
                                }
                            }

                            // Both must be non-null at this point, so the check waits until the
                            // loop has met a floor and a manhole in either order.
                            if (renKong != null && renKong.Id != ElementId.InvalidElementId &&
                                curLevelFloor != null && curLevelFloor.Id != ElementId.InvalidElementId)
                            {
                                //获取到完整房间房间的地板
                                Face curRoomFloorFace =
                                    ElectricCommonTools.GetRoomFloorFace(Doc, maxLevel, roomUp);
                                //轮廓线
                                Curve curRoomFloorCurve = JtFace.GetCurve(curRoomFloorFace);
                                //提取中心点
                                double curPointZ = JtCurve.GetEvaluate(curRoomFloorCurve).Z;
                                // Headroom = floor-face curve midpoint Z − level elevation − 500
                                // mm offset − `boxLength`, compared with 800 mm. For example, with
                                // the curve 5000 mm above the level: 5000 − 500 − 3500 = 1000 ≥
                                // 800, so no message. At 4500 mm the result is 500 < 800, so a
                                // warning is added. It is only a warning: placement continues.
                                if (curPointZ - maxLevel.Elevation - JtUnitConversion.MmToFoot(500) -
                                    boxLength < JtUnitConversion.MmToFoot(800))
                                {
                                    //预留出放置人孔的空间
                                    JtString.AddLine(catchMessage,
                                        "放置消防水箱之后有人孔的情况下距顶板小于800，请检查是否符合规范" + roomUp.Id);
                                }

                                // Leaving here keeps the headroom check and its message to one run
                                // per command.
                                break;
                            }
                            else if (curLevelFloor == null || curLevelFloor.Id == ElementId.InvalidElementId)
                            {
                                // This message can be added once for each element visited before
                                // the level's floor.
                                JtString.AddLine(catchMessage, "该房间没有楼板，请检查" + roomUp.Id);
                            }
                        }

                        // The tank is placed and given its size in its own committed transaction,
                        // so its connectors exist before the rotation step reads them.
                        FamilyInstance waterTankFamilyInstance = null;
                        using (Transaction tran = new Transaction(Doc, "创建"))
                        {
                            tran.Start();
                            // The room boundary is merged into one curve list and turned into
                            // lines; the tank's insertion point is the centre those lines give.
                            List<Line> curveLines =
                                WaterLine.GetLinesByCurves(
                                    JtElementId.MergeCollection(JtRoom.GetCurve(roomUp))); //获取当前标高上的房间上的轮廓线
                            // The centre is taken from the raw room outline, so the tank may still
                            // overlap a wall. `WaterTankToMove` deals with that later.
                            XYZ point = JtLine.GetRECCenterPoint(curveLines); //获取轮廓线的中心点
                            //放置水箱(放置到顶层上的水箱间里)
                            waterTankFamilyInstance =
                                WaterFamilyInstance.CreateInstance(Doc, point, highLevelFireWaterTankFamilySymbol,
                                    maxLevel);
                            // The offset lifts the tank 500 mm above the level. Width, depth and
                            // height are then set from the constants above, with depth taking
                            // `boxLength`.
                            JtElement.GetParameter(waterTankFamilyInstance, "偏移").Set(offsetValue);
                            JtElement.GetParameter(waterTankFamilyInstance, "水箱宽度").Set(boxWidth); //水箱宽
                            JtElement.GetParameter(waterTankFamilyInstance, "水箱深度").Set(boxLength); //水箱长
                            JtElement.GetParameter(waterTankFamilyInstance, "水箱高度").Set(boxHeight); //水箱高
                            tran.Commit();
                        }

                        //获得消防管段
                        Connector fireConnector = null;
                        // The first wet fire-protection connector is the reference point for
                        // picking the nearest air valve. If there is none, `fireConnector` stays
                        // null and the distance sort below cannot run.
                        foreach (Connector connector in waterTankFamilyInstance.MEPModel.ConnectorManager.Connectors)
                        {
                            if (connector.PipeSystemType == PipeSystemType.FireProtectionWet)
                            {
                                //获取到消防水箱连接的消防水管
                                fireConnector = connector;
                                break;
                            }
                        }

                        //获取排气系统的管件
                        List<FamilyInstance> exhaustList =
                            new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance))
                                .OfCategory(BuiltInCategory.OST_PipeAccessory).Cast<FamilyInstance>()
                                .Where(x => x.Name.Contains("排气阀") &&
                                            x.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First()
                                                .PipeSystemType == PipeSystemType.FireProtectionWet).ToList();
                        //排序
                        exhaustList = exhaustList
                            .OrderBy(x => JtElement.GetPoint(x).DistanceTo(fireConnector.Origin)).ToList();
                        //旋转角度
                        FamilyInstance exhaust = exhaustList.First();
                        // The air valves kept are those whose first connector is on a wet
                        // fire-protection system, sorted by distance to that connector; `exhaust`
                        // above is the nearest one, and First() throws if none exist. The
                        // dictionary maps cumulative rotation (0, 90, 180, 270 degrees) to the
                        // distance between the tank's connector line and that valve.
                        Dictionary<double, double> angleDictionary = new Dictionary<double, double>();
                        //记录角度差
                        double angleIndex = 0;
                        // All rotations turn about a vertical axis through this point: a 1 ft
                        // segment straight up from the tank's location.
                        XYZ boxPoint = JtElement.GetPoint(waterTankFamilyInstance); //水箱中心点Point
                        //旋转水箱使之跟现有排气管最优接近
                        using (Transaction tran = new Transaction(Doc, "旋转"))
                        {
                            tran.Start();
                            // Four trials in one transaction. Step 0 turns by 0 and each later
                            // step by another 90, so at step i the tank is turned i*90 degrees in
                            // total, which is what `angleIndex` records.
                            for (int i = 0; i < 4; i++)
                            {
                                // Each rotation is relative to the tank's current pose, not to its
                                // starting pose; that is why the rotation angle is 90 and not
                                // `angleIndex`.
                                ElementTransformUtils.RotateElement(Doc, waterTankFamilyInstance.Id,
                                    Line.CreateBound(boxPoint,
                                        new XYZ(boxPoint.X, boxPoint.Y, boxPoint.Z + 1)),
                                    JtUnitConversion.AngleToRadian(i == 0 ? 0 : 90));
                                // Regenerate updates the connector origins after the rotation.
                                // Without it the loop would read the pre-rotation positions.
                                Doc.Regenerate();
                                List<Connector> connectorList = new List<Connector>();
                                foreach (Connector connector in waterTankFamilyInstance.MEPModel.ConnectorManager
                                             .Connectors)
                                {
                                    if (connector.PipeSystemType == PipeSystemType.FireProtectionWet)
                                    {
                                        connectorList.Add(connector);
                                    }
                                }

                                // An orientation is recorded only when exactly two wet
                                // fire-protection connectors exist. With any other count that
                                // angle is simply left out of the dictionary.
                                if (connectorList != null && connectorList.Count == 2)
                                {
                                    //获取到水箱上的2个连接
                                    XYZ pointFirst = connectorList.First().Origin;
                                    XYZ pointLast = connectorList.Last().Origin;
                                    // Both connector points are flattened to the tank's Z, making
                                    // the line horizontal. Its distance to the valve point is then
                                    // measured from a segment at tank height.
                                    pointFirst = pointFirst.UniteZ(boxPoint.Z);
                                    pointLast = pointLast.UniteZ(boxPoint.Z);
                                    Line line = Line.CreateBound(pointFirst, pointLast); //创建这个识别出的线
                                    //提取计算的距离
                                    double dis = line.Distance(exhaust.GetPoint()); //排气管的交点

                                    // The keys 0, 90, 180 and 270 are distinct, so Add never meets
                                    // a duplicate key within one run.
                                    angleDictionary.Add(angleIndex, dis); //记录一下当前的角度信息
                                }


                                // `angleIndex` advances whether or not a distance was recorded, so
                                // keys stay aligned with the real cumulative rotation.
                                angleIndex += 90;
                            }

                            // Rolling back undoes all four trial rotations, so the tank is back in
                            // its placed orientation before the chosen rotation is applied once.
                            tran.RollBack(); //把转的恢复
                        }

                        // Entries are re-inserted in ascending distance order, and First() below
                        // takes the entry inserted first. For example, {0: 5.2, 90: 3.1, 180: 6.0,
                        // 270: 4.4} gives a 90 degree turn. Equal distances keep the smaller angle
                        // because OrderBy is stable, and an empty dictionary makes First() throw.
                        angleDictionary = angleDictionary.OrderBy(o => o.Value).ToDictionary(p => p.Key, p => p.Value);
                        // The winning angle is applied in a fresh committed transaction, measured
                        // from the original orientation that the rollback restored.
                        using (Transaction transaction = new Transaction(Doc, "旋转"))
                        {
                            transaction.Start();
                            //旋转
                            ElementTransformUtils.RotateElement(Doc, waterTankFamilyInstance.Id,
                                Line.CreateBound(boxPoint,
                                    new XYZ(boxPoint.X, boxPoint.Y, boxPoint.Z + 1)),
                                JtUnitConversion.AngleToRadian(angleDictionary.First().Key));
                            transaction.Commit();
                        }

                        //提取水箱的尺寸（判断水箱能否在水箱间内放开）
                        double curBoxSize = boxWidth * boxLength; //小的尺寸
                        // Room.Area is in square feet, the same unit as `boxWidth * boxLength`.
                        // For example, 4000 × 3500 mm = 14 m² ≈ 150.7 sq ft. This is only a gross
                        // area test; whether the tank really fits is decided geometrically in
                        // `WaterTankToMove`.
                        double curRoomSize = roomUp.Area;
                        // A strict comparison: a room exactly as large as the tank footprint
                        // counts as too small.
                        if (curRoomSize > curBoxSize)
                        {
                            StringBuilder catchMsg, usMsg;
                            // `WaterTankToMove` may rotate and shift the tank. Any message it
                            // returns means the tank's position is doubtful, so all connector
                            // classification and piping below are skipped.
                            WaterTankToMove(roomUp, waterTankFamilyInstance, out catchMsg,
                                out usMsg); //判断水箱是否在水箱间里面，如果不是移动过去进去
                            // Skipping the piping here still lets the foundation step after this
                            // block run.
                            if (catchMsg.Length > 0 || usMsg.Length > 0)
                            {
                                if (catchMsg.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, catchMsg);
                                }

                                if (usMsg.Length > 0)
                                {
                                    JtString.AddLine(userMessage, usMsg);
                                }
                            }
                            else
                            {
                                //判断消防水箱的连接口
                                ConnectorClass tankConnectorClass = new ConnectorClass();
                                // Connectors are sorted into roles by the Z component of their
                                // direction, compared exactly, so the family's connector normals
                                // must point exactly horizontal, up or down. Roles are assigned
                                // from a shrinking copy of the list, in ConnectorManager order.
                                List<Connector> connectors = waterTankFamilyInstance.MEPModel.ConnectorManager.Connectors
                                    .Cast<Connector>().ToList();
                                for (int i = 0; i < connectors.Count; i++)
                                {
                                    // The first connector with a horizontal normal becomes the
                                    // overflow connector.
                                    if (connectors[i].CoordinateSystem.BasisZ.Z == 0)
                                    {
                                        //获取到溢水管的连接口
                                        tankConnectorClass.OverflowConnector = connectors[i];
                                        // The loop breaks right after removing, so the index shift
                                        // from Remove never skips an element.
                                        connectors.Remove(connectors[i]);
                                        break;
                                    }
                                }

                                // Downward connector nearest to the overflow connector; it starts
                                // null and at MaxValue so the first downward connector always wins
                                // the first comparison.
                                Connector dischargeConnector = null;
                                double dischargeConnectorDistance = double.MaxValue;
                                foreach (Connector connector in connectors)
                                {
                                    // Among the connectors pointing straight down, the one closest
                                    // to the overflow connector becomes the discharge connector.
                                    // The distance uses the overflow connector found above.
                                    if (connector.CoordinateSystem.BasisZ.Z == -1)
                                    {
                                        //获取到泄水管的连接口
                                        if (connector.Origin.DistanceTo(tankConnectorClass.OverflowConnector.Origin) <
                                            dischargeConnectorDistance)
                                        {
                                            dischargeConnectorDistance =
                                                connector.Origin.DistanceTo(tankConnectorClass.OverflowConnector.Origin);
                                            dischargeConnector = connector;
                                        }
                                    }
                                }

                                // Supply, spray and fire control are only assigned when a
                                // discharge connector was found, because they are taken from what
                                // remains after removing it.
                                if (dischargeConnector != null && dischargeConnector.Origin != null)
                                {
                                    //获取到泄水管连接口
                                    tankConnectorClass.dischargeConnector = dischargeConnector;
                                    // With discharge removed, the first upward connector left is
                                    // the supply connector. The next downward one becomes spray,
                                    // and the one after that fire control.
                                    connectors.Remove(dischargeConnector);
                                    for (int i = 0; i < connectors.Count; i++)
                                    {
                                        // Only a connector pointing straight up (Z == 1) qualifies
                                        // as the supply inlet.
                                        if (connectors[i].CoordinateSystem.BasisZ.Z == 1)
                                        {
                                            tankConnectorClass.waterSupplyConnector = connectors[i];
                                            connectors.Remove(connectors[i]);
                                            break;
                                        }
                                    }

                                    // Spray is the first downward connector remaining in
                                    // enumeration order.
                                    for (int i = 0; i < connectors.Count; i++)
                                    {
                                        if (connectors[i].CoordinateSystem.BasisZ.Z == -1)
                                        {
                                            tankConnectorClass.sprayConnector = connectors[i];
                                            connectors.Remove(connectors[i]);
                                            break;
                                        }
                                    }

                                    // Fire control is the next downward connector after spray has
                                    // been removed. If the family has fewer downward connectors,
                                    // this role stays null and the check below fails.
                                    for (int i = 0; i < connectors.Count; i++)
                                    {
                                        if (connectors[i].CoordinateSystem.BasisZ.Z == -1)
                                        {
                                            tankConnectorClass.fireControlConnector = connectors[i];
                                            connectors.Remove(connectors[i]);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    JtString.AddLine(catchMessage, "未找到泄水管连接口" + waterTankFamilyInstance.Id);
                                    JtString.AddLine(userMessage, "未找到泄水管连接口" + waterTankFamilyInstance.Id);
                                }


                                // All five roles must be filled before any pipe is made. Any gap
                                // gives the "no matching connectors" message and skips piping.
                                if (tankConnectorClass != null && tankConnectorClass.dischargeConnector != null &&
                                    tankConnectorClass.fireControlConnector != null &&
                                    tankConnectorClass.OverflowConnector != null &&
                                    tankConnectorClass.sprayConnector != null &&
                                    tankConnectorClass.waterSupplyConnector != null)
                                {
                                    // These three variables will point at existing riser pipes
                                    // reached through air valves, not at pipes created here.
                                    Pipe waterSupplyPipe = null; //给水管
                                    Pipe fireHydrantPipe = null; //消火栓管
                                    Pipe sprayPipe = null; //喷淋管
                                    using (Transaction transaction = new Transaction(Doc, "创建管道"))
                                    {
                                        // The discharge and overflow stubs, the riser lookup, the
                                        // riser resizing and the building of avoidance curves all
                                        // share this one transaction.
                                        transaction.Start();
                                        //泄水管
                                        Connector tankDischargeConnector = tankConnectorClass.dischargeConnector;
                                        // The discharge stub runs 400 mm along the connector
                                        // normal, which points down for this role.
                                        XYZ dischargeDirection = tankDischargeConnector.CoordinateSystem.BasisZ;
                                        XYZ dischargeEndPoint = tankDischargeConnector.Origin +
                                                                JtUnitConversion.MmToFoot(400) * dischargeDirection;
                                        // Discharge and overflow stubs use the PP-R pipe type and
                                        // the wastewater system type picked earlier.
                                        Pipe dischargePipe = Pipe.Create(Doc, systemType.Id, curveType.Id, maxLevel.Id,
                                            tankDischargeConnector.Origin, dischargeEndPoint);
                                        // DN80 stub. Below, the tank connector's radius is set to
                                        // 40 mm, half of 80, so both sides of the joint have the
                                        // same size before ConnectTo.
                                        JtElement.GetParameter(dischargePipe, "直径").Set(JtUnitConversion.MmToFoot(80));
                                        foreach (Connector connector in dischargePipe.ConnectorManager.Connectors)
                                        {
                                            // Of the new pipe's two end connectors, the one at the
                                            // tank origin (within 0.001 ft) is the one joined to
                                            // the tank.
                                            if (connector.Origin.IsEqual(tankDischargeConnector.Origin, 0.001))
                                            {
                                                // The radius is set on the tank connector itself
                                                // before the connection is made.
                                                tankDischargeConnector.Radius = JtUnitConversion.MmToFoot(40);
                                                tankDischargeConnector.ConnectTo(connector);
                                                break;
                                            }
                                        }

                                        //溢水管
                                        Connector overflowConnector = tankConnectorClass.OverflowConnector;
                                        // The overflow leaves horizontally for 300 mm at DN100,
                                        // then turns straight down for 400 mm. An elbow joins the
                                        // two runs.
                                        XYZ overflowDirection = overflowConnector.CoordinateSystem.BasisZ;
                                        XYZ overflowEndPoint = overflowConnector.Origin +
                                                               JtUnitConversion.MmToFoot(300) * overflowDirection;
                                        // The horizontal overflow run uses the same system type,
                                        // pipe type and level as the discharge stub.
                                        Pipe overflowPipe = Pipe.Create(Doc, systemType.Id, curveType.Id, maxLevel.Id,
                                            overflowConnector.Origin, overflowEndPoint);
                                        JtElement.GetParameter(overflowPipe, "直径").Set(JtUnitConversion.MmToFoot(100));
                                        //溢水管向下的一段
                                        XYZ downDirection = new XYZ(0, 0, -1);
                                        // The down leg starts at the horizontal run's end, so the
                                        // two pipes share the point where the elbow goes.
                                        XYZ overflowDownPoint = overflowEndPoint + JtUnitConversion.MmToFoot(400) * downDirection;
                                        Pipe overflowDownPipe = Pipe.Create(Doc, systemType.Id, curveType.Id, maxLevel.Id,
                                            overflowEndPoint, overflowDownPoint);
                                        overflowDownPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)
                                            .Set(JtUnitConversion.MmToFoot(100));
                                        StringBuilder overflowCatchSb, overflowUserSb;
                                        // Elbow creation problems come back in two builders and
                                        // are routed to the matching message lists rather than
                                        // aborting the transaction.
                                        WaterPipe.CreateElbowInstance(Doc, overflowPipe, overflowDownPipe,
                                            out overflowCatchSb, out overflowUserSb);
                                        if (overflowCatchSb.Length > 0)
                                        {
                                            JtString.AddLine(catchMessage, overflowCatchSb);
                                        }

                                        if (overflowUserSb.Length > 0)
                                        {
                                            JtString.AddLine(userMessage, overflowUserSb);
                                        }

                                        // The overflow connector is set to a 50 mm radius,
                                        // matching DN100, before it is joined to the horizontal
                                        // run.
                                        foreach (Connector connector in overflowPipe.ConnectorManager.Connectors)
                                        {
                                            if (connector.Origin.IsEqual(overflowConnector.Origin, 0.001))
                                            {
                                                // Only the pipe end at the tank origin (within 0.001
                                                // ft) is connected.
                                                overflowConnector.Radius = JtUnitConversion.MmToFoot(50);
                                                overflowConnector.ConnectTo(connector);
                                                break;
                                            }
                                        }

                                        //获取排气阀并按距水箱的距离排序
                                        List<FamilyInstance> exhaustValveList = new FilteredElementCollector(Doc)
                                            .OfClass(typeof(FamilyInstance))
                                            .OfCategory(BuiltInCategory.OST_PipeAccessory)
                                            .Where(x => x.Name.Contains("排气阀")).Cast<FamilyInstance>().ToList();
                                        // All air valves, of any system, sorted by distance to the
                                        // tank centre. Since each system keeps only its first
                                        // match below, the nearest valve on each system decides
                                        // which riser is used.
                                        exhaustValveList = exhaustValveList
                                            .OrderBy(x => JtElement.GetPoint(x)
                                                .DistanceTo(JtElement.GetPoint(waterTankFamilyInstance))).ToList();
                                        // Each valve is visited once. A valve with no pipe
                                        // attached is skipped quietly.
                                        for (int i = 0; i < exhaustValveList.Count; i++)
                                        {
                                            //排气阀所连接的管道
                                            Pipe connectedPipe = null;
                                            // Finds a pipe attached to the valve through AllRefs,
                                            // ignoring references that point back to the valve. If
                                            // several of the valve's connectors lead to pipes, a
                                            // later connector's pipe replaces an earlier one.
                                            foreach (Connector connector in exhaustValveList[i].MEPModel.ConnectorManager
                                                         .Connectors)
                                            {
                                                foreach (Connector refConnector in connector.AllRefs)
                                                {
                                                    // Connector references can include the valve's own
                                                    // connector, hence this owner check.
                                                    if (refConnector.Owner.Id != exhaustValveList[i].Id)
                                                    {
                                                        Element owner = refConnector.Owner;
                                                        if (owner is Pipe)
                                                        {
                                                            connectedPipe = owner as Pipe;
                                                            break;
                                                        }
                                                    }

                                                    // Once a pipe has been seen, the remaining
                                                    // references of this connector are skipped.
                                                    if (connectedPipe != null && connectedPipe.Id != null)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }

                                            // The riser's role comes from a substring of its
                                            // system type name: "给水" for supply, "消火栓" for
                                            // hydrant, "喷淋" for sprinkler. A name matching none of
                                            // them is ignored.
                                            if (connectedPipe != null)
                                            {
                                                // A pipe whose system type parameter is missing
                                                // would fail here, and the outer catch would show
                                                // it.
                                                string systemTypeName = JtElement.GetParameter(connectedPipe, "系统类型")
                                                    .AsValueString();
                                                if (systemTypeName.Contains("给水"))
                                                {
                                                    // Only the first, and therefore nearest, supply
                                                    // riser is kept; later valves on the same system do
                                                    // not replace it.
                                                    if (waterSupplyPipe == null || waterSupplyPipe.Id == null)
                                                    {
                                                        waterSupplyPipe = connectedPipe;
                                                    }
                                                }
                                                else if (systemTypeName.Contains("消火栓"))
                                                {
                                                    if (fireHydrantPipe == null || fireHydrantPipe.Id == null)
                                                    {
                                                        fireHydrantPipe = connectedPipe;
                                                    }
                                                }
                                                else if (systemTypeName.Contains("喷淋"))
                                                {
                                                    if (sprayPipe == null || sprayPipe.Id == null)
                                                    {
                                                        sprayPipe = connectedPipe;
                                                    }
                                                }
                                            }
                                        }

                                        //计算避让区域的大小
                                        double areaDistance = 0;
                                        // The avoidance radius starts at 0 and grows from the
                                        // supply riser first, then from the hydrant and sprinkler
                                        // risers. Each found riser can raise it.
                                        if (waterSupplyPipe != null && waterSupplyPipe.Id != null)
                                        {
                                            // The supply riser's reference point is the midpoint
                                            // of its curve.
                                            XYZ waterSupplyPoint = JtCurve.GetEvaluate(JtElement.GetCurve(waterSupplyPipe));
                                            // Collects every supply pipe whose curve midpoint
                                            // matches the riser's midpoint in X and Y to two
                                            // decimals of a foot. These are the pipes stacked
                                            // vertically in the same riser, and the loop below
                                            // sets all of them to DN50.
                                            List<Pipe> waterSupplyPipeList = new FilteredElementCollector(Doc)
                                                .OfClass(typeof(Pipe)).Cast<Pipe>()
                                                .Where(x => JtElement.GetParameter(x, "系统类型").AsValueString()
                                                                .Contains("给水") &&
                                                            Math.Round(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(x))).X, 2) ==
                                                            Math.Round(waterSupplyPoint.X, 2) &&
                                                            Math.Round(JtCurve.GetEvaluate(JtCurve.GetLine(JtElement.GetCurve(x))).Y, 2) ==
                                                            Math.Round(waterSupplyPoint.Y, 2)).ToList();
                                            //给水立管统一为DN50
                                            foreach (Pipe pipe in waterSupplyPipeList)
                                            {
                                                // The whole stack is resized, not just the pipe
                                                // found through the air valve, so the vertical run
                                                // stays one size.
                                                JtElement.GetParameter(pipe, "直径").Set(JtUnitConversion.MmToFoot(50));
                                            }

                                            // Both points are flattened to the tank's Z, so the
                                            // distance below is horizontal. For example, a riser 2
                                            // ft east and 3 ft north of the inlet gives √13 ≈
                                            // 3.606 ft.
                                            XYZ waterSupplyConnectorPoint = tankConnectorClass.waterSupplyConnector.Origin;
                                            waterSupplyConnectorPoint =
                                                waterSupplyConnectorPoint.UniteZ(JtElement.GetPoint(waterTankFamilyInstance).Z);
                                            waterSupplyPoint = waterSupplyPoint.UniteZ(JtElement.GetPoint(waterTankFamilyInstance).Z);
                                            // This is the plan distance from the supply riser to
                                            // the tank's supply inlet.
                                            areaDistance = waterSupplyPoint.DistanceTo(waterSupplyConnectorPoint);
                                        }

                                        // The hydrant riser is measured the same way against the
                                        // fire-control connector.
                                        if (fireHydrantPipe != null && fireHydrantPipe.Id != null)
                                        {
                                            XYZ fireHydrantPoint = JtCurve.GetEvaluate(JtElement.GetCurve(fireHydrantPipe));
                                            XYZ fireControlPoint = tankConnectorClass.fireControlConnector.Origin;
                                            fireControlPoint = fireControlPoint.UniteZ(JtElement.GetPoint(waterTankFamilyInstance).Z);
                                            fireHydrantPoint = fireHydrantPoint.UniteZ(JtElement.GetPoint(waterTankFamilyInstance).Z);
                                            // The test compares the hydrant riser's distance from
                                            // the tank centre with the current radius, but the
                                            // value stored is the distance from the riser to the
                                            // fire-control connector. For example, a current 3.6
                                            // ft with the riser 5 ft from the centre and 4.2 ft
                                            // from the connector gives 4.2 ft.
                                            if (fireHydrantPoint.DistanceTo(JtElement.GetPoint(waterTankFamilyInstance)) >
                                                areaDistance)
                                            {
                                                // The stored value can therefore come out smaller
                                                // than the centre distance that passed the test.
                                                areaDistance = fireHydrantPoint.DistanceTo(fireControlPoint);
                                            }
                                        }

                                        // The sprinkler riser uses the same test-then-store
                                        // pattern against the spray connector. It only affects the
                                        // radius; no sprinkler pipe is routed in this file.
                                        if (sprayPipe != null && sprayPipe.Id != null)
                                        {
                                            XYZ sprayPoint = JtCurve.GetEvaluate(JtElement.GetCurve(sprayPipe));
                                            XYZ sprayConnectorPoint = tankConnectorClass.sprayConnector.Origin;
                                            sprayConnectorPoint = sprayConnectorPoint.UniteZ(JtElement.GetPoint(waterTankFamilyInstance).Z);
                                            sprayPoint = sprayPoint.UniteZ(JtElement.GetPoint(waterTankFamilyInstance).Z);
                                            // As with the hydrant: the test uses the distance to
                                            // the tank centre, while the stored value is the
                                            // distance to the spray connector.
                                            if (sprayPoint.DistanceTo(JtElement.GetPoint(waterTankFamilyInstance)) >
                                                areaDistance)
                                            {
                                                areaDistance = sprayPoint.DistanceTo(sprayConnectorPoint);
                                            }
                                        }

                                        //布管的区域
                                        areaCurveList = GetAreaCurveList(areaDistance * 2,
                                            JtElement.GetPoint(waterTankFamilyInstance));
                                        //其余房间的轮廓线用作避让
                                        foreach (Room room in roomlist)
                                        {
                                            // The square from `GetAreaCurveList` (built above from
                                            // the doubled radius around the tank) seeds the
                                            // avoidance curves. Every other room except the tank
                                            // room and stairwells adds curves: the lines where its
                                            // outline crosses that square if it crosses, otherwise
                                            // its whole outline.
                                            string roomName = room.Name;
                                            // Rooms whose names contain "水箱间" or "楼梯间" add no
                                            // avoidance curves.
                                            if (!roomName.Contains("水箱间") && !roomName.Contains("楼梯间"))
                                            {
                                                // The outline is merged and then flattened to tank
                                                // height, so the crossing test compares it with the
                                                // square in one plane.
                                                List<Curve> roomCurveList =
                                                    JtElementId.MergeCollection(JtRoom.GetCurve(room));
                                                WaterLine.SetCurvesZ(roomCurveList,
                                                    JtElement.GetPoint(waterTankFamilyInstance).Z);
                                                List<Line> intersectionLines = JtLine.GetIntersection(
                                                    WaterLine.GetLinesByCurves(roomCurveList),
                                                    WaterLine.GetLinesByCurves(areaCurveList));
                                                // A null or empty intersection means the room
                                                // outline does not cross the square, so the whole
                                                // outline is added.
                                                if (intersectionLines == null || intersectionLines.Count == 0)
                                                {
                                                    areaCurveList.AddRange(roomCurveList);
                                                }
                                                else
                                                {
                                                    areaCurveList.AddRange(WaterLine.GetCurvesByLines(intersectionLines));
                                                }
                                            }
                                        }

                                        // Committing here makes the stubs and the resized risers
                                        // part of the model before the two routing methods open
                                        // their own transactions and read `areaCurveList`.
                                        transaction.Commit();
                                    }

                                    //生成供水管
                                    if (waterSupplyPipe != null && waterSupplyPipe.Id != null)
                                    {
                                        StringBuilder supplyCatchSb, supplyUserSb;
                                        // Supply routing runs only when a supply riser was found.
                                        // Otherwise the tank inlet is left unconnected without a
                                        // message.
                                        CreateWaterSupplyPipe(roomUp, tankConnectorClass, waterSupplyPipe,
                                            waterTankFamilyInstance, curveType, maxLevel, out supplyCatchSb,
                                            out supplyUserSb);
                                        if (supplyCatchSb.Length > 0)
                                        {
                                            JtString.AddLine(catchMessage, supplyCatchSb);
                                        }

                                        if (supplyUserSb.Length > 0)
                                        {
                                            JtString.AddLine(userMessage, supplyUserSb);
                                        }
                                    }

                                    //生成消火栓和喷淋供水管
                                    if (fireHydrantPipe != null && fireHydrantPipe.Id != null)
                                    {
                                        StringBuilder fireCatchSb, fireUserSb;
                                        // The fire-control line is routed only to the hydrant
                                        // riser. A found sprinkler riser only affected the
                                        // avoidance radius.
                                        FireFightingAndSprinkler(tankConnectorClass, fireHydrantPipe,
                                            waterTankFamilyInstance, curveType, maxLevel, out fireCatchSb,
                                            out fireUserSb);
                                        if (fireCatchSb.Length > 0)
                                        {
                                            JtString.AddLine(catchMessage, fireCatchSb);
                                        }

                                        if (fireUserSb.Length > 0)
                                        {
                                            JtString.AddLine(userMessage, fireUserSb);
                                        }
                                    }
                                }
                                else
                                {
                                    // The text is added to both lists, carrying the tank id so the
                                    // modeller can locate it.
                                    JtString.AddLine(catchMessage, "未找到消防水箱想对应得连接口" + waterTankFamilyInstance.Id);
                                    JtString.AddLine(userMessage, "未找到消防水箱想对应得连接口" + waterTankFamilyInstance.Id);
                                }
                            }
                        }
                        else
                        {
                            // Reached when the room area is not larger than the tank footprint.
                            // Classification and piping are skipped, but the foundation below is
                            // still created.
                            JtString.AddLine(catchMessage, "水箱间过小，水箱放不开" + roomUp.Id);
                            JtString.AddLine(userMessage, "水箱间过小，水箱放不开" + roomUp.Id);
                        }

                        //生成水箱基础
                        StringBuilder taskFoundationSb;
                        // The foundation is created whenever a tank room exists, whether or not
                        // the tank fit and was piped.
                        CreateTankBase(waterTankFamilyInstance, bigTipStrisistSymbol, out taskFoundationSb);
                        if (taskFoundationSb.Length > 0)
                        {
                            JtString.AddLine(catchMessage, taskFoundationSb);
                        }
                    }
                    else
                    {
                        JtString.AddLine(catchMessage, "没有找到该标高上的水箱间，请检查" + maxLevel.Id);
                        JtString.AddLine(userMessage, "没有找到该标高上的水箱间，请检查" + maxLevel.Id);
                    }
                }
                else
                {
                    JtString.AddLine(catchMessage, "判断最高标高的时候有问题，请检查");
                    JtString.AddLine(userMessage, "判断最高标高的时候有问题，请检查");
                }

                // Messages from the main branch are logged and shown here, then shown a second
                // time by the checks that follow this block.
                if (catchMessage.Length > 0)
                {
                    _debugLog.Error(catchMessage.ToString());
                    TaskDialog.Show("错误：", catchMessage.ToString());
                }

                if (userMessage.Length > 0)
                {
                    _debugLog.Error(userMessage.ToString());
                    TaskDialog.Show("错误：", userMessage.ToString());
                }
            }

            // These checks run for both values of `isCreated`. Without the main branch the
            // builders are empty, so nothing is shown.
            if (catchMessage.Length > 0)
            {
                TaskDialog.Show("a", catchMessage.ToString());
            }

            if (userMessage.Length > 0)
            {
                TaskDialog.Show("a", userMessage.ToString());
            }
        }

        /// <summary>
        /// 判断水箱是否在房间里面，如果不在，就移动水箱，使之进去
        /// </summary>
        public void WaterTankToMove(Room room, FamilyInstance waterTankInstance, out StringBuilder catchMessage,
            out StringBuilder userMessage)
        {
            // The builders start empty; the caller treats any text in either one as "do not pipe
            // this tank". The method needs a four-sided outline. If the tank's box crosses it, the
            // tank is turned 90 degrees once, and a second crossing is reported as a too-small
            // room. Otherwise the tank is pushed away from walls to keep clearances of 700 mm from
            // walls without connectors and 1000 mm from walls facing connectors.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            //需要保证移动的房间是矩形房间，所以需要做处理
            List<Curve> curvesList = JtElementId.MergeCollection(JtRoom.GetCurve(room)); //房间的边界
            // The outline is processed by `SplitRectangle` before the count check, and only a
            // result of exactly four curves continues.
            SplitRectangle.HandleCurves(curvesList); //水箱间的用矩形表示
            XYZ xyz = waterTankInstance.GetPoint(); //水箱的Point
            // Z comes from the element's location point so that all lines compared below lie in
            // one horizontal plane.
            double zIndex = JtElement.GetPoint(waterTankInstance).Z; //基于顶层房间的Z值如果用的偏移值的话，会出现问题
            // The lines are built before the four-curve check, so an irregular room still gets
            // them converted, even though they are unused on that path.
            List<Line> curveLinesList = WaterLine.GetLinesByCurves(curvesList);
            // Flattening the room lines to tank height turns the intersection tests into 2D tests
            // against the tank's bounding-box edges.
            WaterLine.SetCurvesZ(curveLinesList, zIndex); //设置房间轮廓线的Z值
            //计算出水箱的包围盒
            if (curvesList != null && curvesList.Count == 4)
            {
                //判断是否与轮廓线是否相交
                List<Line> boxLine = waterTankInstance.GetBoxLines(Doc); //水箱的包围盒边界
                WaterLine.SetCurvesZ(boxLine, zIndex);
                // True means at least one box edge crosses a room line, i.e. the tank pokes
                // through a wall.
                bool flag = WaterLine.IsIntersetLines(curveLinesList, boxLine); //判断是否相交
                // The transaction commits whether or not a rotation happened, and a rotated tank
                // stays rotated even if it still crosses.
                using (Transaction transaction = new Transaction(Doc, "旋转"))
                {
                    transaction.Start();
                    // Only one 90 degree retry is made; a tank that still crosses after it is
                    // reported as too large for the room.
                    if (flag)
                    {
                        //两者有相交旋转
                        double angle = 90;
                        // Rotation is about a vertical axis through the tank's point, the same
                        // axis the master method used.
                        ElementTransformUtils.RotateElement(Doc, waterTankInstance.Id,
                            Line.CreateBound(xyz,
                                new XYZ(xyz.X, xyz.Y, xyz.Z + 1)),
                            JtUnitConversion.AngleToRadian(angle));
                        // The box edges are read again after rotating so the second intersection
                        // test uses the new pose.
                        boxLine = waterTankInstance.GetBoxLines(Doc); //水箱的包围盒边界
                        WaterLine.SetCurvesZ(boxLine, zIndex);
                        flag = WaterLine.IsIntersetLines(curveLinesList, boxLine); //判断是否相交
                    }

                    // After this commit, `flag` decides between moving the tank and reporting the
                    // room as too small.
                    transaction.Commit();
                }

                //旋转后不相交，就移动
                if (!flag)
                {
                    //判断有无剩余的线（移动距离方式：先知道水箱的包围盒和房间的最近线，和剩余的线判断距离）
                    List<Line> firstIntersetList = new List<Line>();
                    // For every tank connector, projects its point onto each wall line and keeps
                    // the nearest wall. Distinct walls, equal within 0.01, form the list of walls
                    // faced by connectors. For example, connectors on two adjacent faces of the
                    // tank give two walls.
                    foreach (Connector waterTankIndexConnector in waterTankInstance.MEPModel.ConnectorManager.Connectors)
                    {
                        Line line = null;
                        // The connector point is flattened to tank height so it is compared in the
                        // same plane as the walls.
                        XYZ pointIntersetStart = waterTankIndexConnector.Origin;
                        pointIntersetStart =
                            pointIntersetStart.UniteZ(zIndex);
                        // `distance` starts at MaxValue so the first wall tested always becomes
                        // the initial nearest.
                        double distance = double.MaxValue;
                        foreach (Line indexLine in curveLinesList)
                        {
                            // The distance to a wall is the distance from the connector to its
                            // projection on that wall line.
                            XYZ xyzIntersect = JtXYZ.GetProject(pointIntersetStart, indexLine); //投影点
                            if (xyzIntersect.DistanceTo(pointIntersetStart) < distance)
                            {
                                distance = xyzIntersect.DistanceTo(pointIntersetStart);
                                line = indexLine;
                            }
                        }

                        if (line != null)
                        {
                            //判断跳转后的线是否相同
                            bool flagLine = false;
                            // Duplicate check, so several connectors facing the same wall add it
                            // only once.
                            foreach (Line lineInterestd in firstIntersetList)
                            {
                                if (lineInterestd.IsEqual(line, 0.01))
                                {
                                    flagLine = true;
                                }
                            }

                            if (!flagLine)
                            {
                                firstIntersetList.Add(line);
                            }
                        }
                    }

                    // The remaining walls, those no connector is nearest to, form the second list.
                    // On a rectangle the two lists together hold four lines.
                    List<Line> lastIntersetList = new List<Line>();
                    //获取差集
                    foreach (Line indexCurveLine in curveLinesList)
                    {
                        bool flagLastLine = false;
                        foreach (Line indexLineInterseted in firstIntersetList)
                        {
                            if (indexCurveLine.IsEqual(indexLineInterseted, 0.01))
                            {
                                flagLastLine = true;
                            }
                        }

                        if (!flagLastLine)
                        {
                            lastIntersetList.Add(indexCurveLine);
                        }
                    }

                    // Requires a 2/2 split of the four walls. For example, if every connector is
                    // nearest one wall, the split is 1/3 and a message is returned instead of
                    // moving the tank.
                    if (firstIntersetList != null && firstIntersetList.Count == 2 && lastIntersetList != null &&
                        lastIntersetList.Count == 2)
                    {
                        // For each wall without connectors, the nearest box edge is found. If the
                        // gap is under 700 mm, the tank moves by the shortfall, opposite to the
                        // direction returned for the two parallel lines. For example, a 500 mm gap
                        // moves it 200 mm.
                        foreach (Line indexCureveLine in lastIntersetList)
                        {
                            Line indexFamilyInstanceLine = null;

                            double distance = double.MaxValue;
                            // `JtLine.GetDistance` is called twice per edge, once to compare and
                            // once to store; both calls give the same value.
                            foreach (Line indexLine in boxLine)
                            {
                                if (JtLine.GetDistance(indexCureveLine, indexLine) < distance)
                                {
                                    distance = JtLine.GetDistance(indexCureveLine, indexLine);
                                    indexFamilyInstanceLine = indexLine;
                                }
                            }

                            if (indexFamilyInstanceLine != null)
                            {
                                using (Transaction transaction = new Transaction(Doc, "移动"))
                                {
                                    transaction.Start();
                                    // Gaps of 700 mm or more leave the tank where it is, but the
                                    // transaction still commits and the box edges are refreshed.
                                    if (JtLine.GetDistance(indexFamilyInstanceLine, indexCureveLine) <
                                        JtUnitConversion.MmToFoot(700))
                                    {
                                        double distanceIndex = 0;
                                        XYZ xyzMoveDirection =
                                            CurveRelationUtil.GetDirectionByParallelDoubleLine(indexFamilyInstanceLine,
                                                indexCureveLine, ref distanceIndex); //平行线之间的距离
                                        // Move distance = 700 mm − measured gap, so after the move
                                        // the gap is exactly 700 mm along that direction.
                                        ElementTransformUtils.MoveElement(Doc, waterTankInstance.Id,
                                            (JtUnitConversion.MmToFoot(700) - distanceIndex) *
                                            xyzMoveDirection.Negate());
                                    }

                                    transaction.Commit();
                                    // The box edges are re-read after every move so the next wall
                                    // is measured against the tank's new position.
                                    boxLine = waterTankInstance.GetBoxLines(Doc); //水箱的包围盒边界
                                    WaterLine.SetCurvesZ(boxLine, zIndex);
                                }
                            }
                        }

                        // Walls faced by connectors get a larger 1000 mm clearance, applied after
                        // the other walls. For example, a 600 mm gap moves the tank 400 mm. A
                        // later move can shift the tank back toward a wall handled earlier.
                        foreach (Line indexCureveLine in firstIntersetList)
                        {
                            Line indexFamilyInstanceLine = null;

                            double distance = double.MaxValue;
                            foreach (Line indexLine in boxLine)
                            {
                                if (JtLine.GetDistance(indexCureveLine, indexLine) < distance)
                                {
                                    distance = JtLine.GetDistance(indexCureveLine, indexLine);
                                    indexFamilyInstanceLine = indexLine;
                                }
                            }

                            if (indexFamilyInstanceLine != null)
                            {
                                using (Transaction transaction = new Transaction(Doc, "移动"))
                                {
                                    transaction.Start();
                                    // As with the first pass, a gap already at 1000 mm or more
                                    // causes no move.
                                    if (JtLine.GetDistance(indexFamilyInstanceLine, indexCureveLine) <
                                        JtUnitConversion.MmToFoot(1000))
                                    {
                                        double distanceIndex = 0;
                                        XYZ xyzMoveDirection =
                                            CurveRelationUtil.GetDirectionByParallelDoubleLine(indexFamilyInstanceLine,
                                                indexCureveLine, ref distanceIndex); //平行线之间的距离
                                        // The shortfall to 1000 mm is applied along the negated
                                        // direction returned for the edge and the wall.
                                        ElementTransformUtils.MoveElement(Doc, waterTankInstance.Id,
                                            (JtUnitConversion.MmToFoot(1000) - distanceIndex) *
                                            xyzMoveDirection.Negate());
                                    }

                                    transaction.Commit();
                                    boxLine = waterTankInstance.GetBoxLines(Doc); //水箱的包围盒边界
                                    WaterLine.SetCurvesZ(boxLine, zIndex);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any split of the four walls other than two and two ends up here, and the
                        // tank is not moved.
                        JtString.AddLine(catchMessage, "获取水箱与房间轮廓线时有问题" + room.Id + ";" + waterTankInstance.Id);
                        JtString.AddLine(userMessage, "获取水箱与房间轮廓线时有问题" + room.Id + ";" + waterTankInstance.Id);
                    }
                }
                else
                {
                    // The tank still crossed the outline after the single 90 degree turn.
                    JtString.AddLine(catchMessage, "水箱间过小，水箱放不开" + room.Id);
                    JtString.AddLine(userMessage, "水箱间过小，水箱放不开" + room.Id);
                }
            }
            else
            {
                // Any outline that does not come out as exactly four curves is rejected as
                // irregular.
                JtString.AddLine(catchMessage, "该水箱间为不规则房间，请检查" + room.Id);
                JtString.AddLine(userMessage, "该水箱间为不规则房间，请检查" + room.Id);
            }
        }

        /// <summary>
        /// 水箱基础的生成
        /// </summary>
        public void CreateTankBase(FamilyInstance waterTankFamilyInstance, FamilySymbol tankFoundationSymbol,
            out StringBuilder catchMessage)
        {
            // Foundation strips go along the line between the midpoints of the two box edges that
            // run parallel to the tank's hand orientation, spaced roughly 1 m apart. Any
            // exception, for example from fewer than two such edges or from a division by zero, is
            // caught and reported through the stack trace.
            catchMessage = new StringBuilder();
            try
            {
                //获取水箱的包围盒
                List<Line> boxLines = waterTankFamilyInstance.GetBoxLines(Doc);
                // HandOrientation already includes the rotations applied earlier, so the edges
                // picked follow the tank's final pose.
                XYZ handOrientation = waterTankFamilyInstance.HandOrientation; //旋转之后确定的基准点
                // Holds the box edges parallel to the hand direction in either sense; only the
                // first two are used.
                List<Line> specialLines = new List<Line>();
                foreach (Line indexLine in boxLines)
                {
                    // An edge qualifies if its direction equals the hand direction or its reverse,
                    // within 0.001.
                    if (indexLine.Direction.GetNormal().IsEqual(handOrientation, 0.001) ||
                        indexLine.Direction.GetNormal().Negate().IsEqual(handOrientation, 0.001))
                    {
                        specialLines.Add(indexLine);
                    }
                }

                // Both midpoints are flattened to Z = 0. The strips are then placed from these
                // points on the tank's level.
                var startPoint = specialLines[0].GetEvaluate().UniteZ(0);
                var endPoint = specialLines[1].GetEvaluate().UniteZ(0);
                // This line runs across the two parallel edges, and the strips are spaced along
                // it.
                Line line = Line.CreateBound(startPoint, endPoint);

                //放置的个数
                //生成水箱基础的长度值）
                int width = (int)Math.Round(line.Length.FootToMm());
                // Integer maths. A length under 1000 mm gives `num` = 0, and the next line then
                // throws DivideByZeroException, which the catch turns into a message.
                int num = width / 1000;
                // `width / num` is integer division before the result is stored as a double. For
                // example, 3500 mm gives `num` = 3 and `widthNew` = 1166, not 1166.67.
                double widthNew = width / num;
                //创建水箱基础将线进行等分
                List<XYZ> pointList = new List<XYZ>();
                //生成水箱基础
                Level level =
                    Doc.GetElement(waterTankFamilyInstance.GetParameter("标高").AsElementId()) as Level; //放置水箱基础的标高
                // Walks from `startPoint` in steps of `widthNew` and keeps `num` − 1 interior
                // points. For example, 3500 mm gives points at 1166 mm and 2332 mm, so two strips.
                XYZ tempXYZ = null;
                // With `num` = 1 (1000–1999 mm) the loop does not run and no strip is placed.
                for (int i = 0; i < num - 1; i++)
                {
                    // `startPoint` is advanced each time, so each point is one step beyond the
                    // previous one.
                    tempXYZ = startPoint + JtUnitConversion.MmToFoot(widthNew) * line.Direction.GetNormal();
                    startPoint = tempXYZ;
                    pointList.Add(tempXYZ);
                }

                //开始生成
                foreach (XYZ xyzIndex in pointList)
                {
                    // Each strip gets its own transaction, so strips placed before a failure stay
                    // in the model.
                    using (Transaction transaction = new Transaction(Doc, "创建水箱基础"))
                    {
                        transaction.Start();
                        FamilyInstance foundationFamilyInstance = null;
                        // Placed on the level read from the tank's "标高" parameter.
                        foundationFamilyInstance = WaterFamilyInstance.CreateInstance(Doc, xyzIndex,
                            tankFoundationSymbol, level);
                        // Each strip's "长度" is set to its current value minus 500 mm.
                        foundationFamilyInstance.GetParameter("长度")
                            .Set(foundationFamilyInstance.GetParameter("长度").AsDouble() -
                                 JtUnitConversion.MmToFoot(500));
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is recorded, not the exception message.
                JtString.AddLine(catchMessage, e.StackTrace);
            }
        }

        /// <summary>
        /// 获取一个所需范围的区域
        /// </summary>
        public List<Curve> GetAreaCurveList(double distance, XYZ point)
        {
            // Builds a square rotated 45 degrees, a diamond, centred on `point`, with its corners
            // `distance` + 1 ft away along +Y, +X, −Y and −X, all at the point's Z. For example,
            // the master method passes twice a 3 ft radius, i.e. 6, so each corner sits 7 ft from
            // the tank centre.
            List<Curve> curveList = new List<Curve>();
            // The extra foot makes the area a little larger than the measured distance. A distance
            // of 0 still gives a 1 ft diamond, so no line is ever degenerate.
            distance = distance + 1; //获取比实际稍大的区间
            //点
            XYZ xyzFirst = new XYZ(point.X, point.Y + distance, point.Z);
            // Corners run clockwise in plan: north, east, south, west.
            XYZ xyzFirstNew = new XYZ(point.X + distance, point.Y, point.Z);
            XYZ xyzLast = new XYZ(point.X, point.Y - distance, point.Z);
            XYZ xyzLastNew = new XYZ(point.X - distance, point.Y, point.Z);

            // Four lines close the loop, each starting where the previous one ended.
            curveList.Add(Line.CreateBound(xyzFirst, xyzFirstNew));
            curveList.Add(Line.CreateBound(xyzFirstNew, xyzLast));
            curveList.Add(Line.CreateBound(xyzLast, xyzLastNew));
            curveList.Add(Line.CreateBound(xyzLastNew, xyzFirst));

            // A new list every call; the caller replaces its field with it.
            return curveList;
        }

        /// <summary>
        /// 生成水箱的供水管
        /// </summary>
        public void CreateWaterSupplyPipe(Room room, ConnectorClass connectorClass, Pipe exhaustToPipe,
            FamilyInstance waterTankFamilyInstance, MEPCurveType pipeType, Level topLevel, out StringBuilder catchMessage,
            out StringBuilder userMessage)
        {
            // A 400 mm DN50 stub rises from the tank inlet. A horizontal run then leads to the
            // nearest offset wall that leaves room for the valves, and a 200 mm drop goes down at
            // its end. The valves are strung along the horizontal run. Finally a path search
            // routes from the supply riser's top, lowered to the drop's end height, to the drop's
            // end, and the path pipes are joined with elbows.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            //方向
            Connector water = connectorClass.waterSupplyConnector; //供水连接口
            // The riser's system type is reused for every new pipe, so the supply line joins the
            // riser's system.
            ElementId systemId = exhaustToPipe.GetMepSystemType(Doc).Id; //管道类型id
            // The supply inlet was picked for an upward normal, so this direction is +Z.
            XYZ direction = water.CoordinateSystem.BasisZ;
            // The stub's top sits 400 mm along the inlet normal, i.e. straight up. It is the start
            // of the horizontal run and the reference point for choosing a wall.
            XYZ basicPoint = water.Origin + JtUnitConversion.MmToFoot(400) * direction; //最高点
            Pipe indexTopPipe = null; //连接水箱的管段
            //放置水箱和水箱供水口之间的管段
            using (Transaction transaction = new Transaction(Doc, "创建"))
            {
                transaction.Start();
                // The stub runs from the inlet to its top point at DN50.
                indexTopPipe = Pipe.Create(Doc, systemId, pipeType.Id, topLevel.Id, water.Origin, basicPoint);
                //设置管道直径
                indexTopPipe.GetParameter("直径").Set(JtUnitConversion.MmToFoot(50));
                Connector connectorPipe = null; //新建管段的连接口
                // The stub end at the inlet origin (within 0.001 ft) is found, and then the tank
                // connector at the same origin, and the two are connected.
                foreach (Connector connector in indexTopPipe.ConnectorManager.Connectors)
                {
                    if (connector.Origin.IsEqual(water.Origin, 0.001))
                    {
                        connectorPipe = connector;
                        break;
                    }
                }

                Connector waterConnector = null; //水箱上原有的供水连接口
                // The tank connector is re-read at the same origin (within 0.001 ft) before being
                // joined to the stub.
                foreach (Connector connector in waterTankFamilyInstance.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.Origin.IsEqual(water.Origin, 0.001))
                    {
                        waterConnector = connector;
                        break;
                    }
                }

                //判断两个是否为空
                if (connectorPipe != null && waterConnector != null && connectorPipe.Origin != null &&
                    waterConnector.Origin != null)
                {
                    // The connection is made only if both connectors were found; otherwise the
                    // stub stays unconnected, without a message.
                    connectorPipe.ConnectTo(waterConnector);
                }

                transaction.Commit();
            }

            //判断排气管的2个端点，取较高的一端
            Connector waterExhaust = null; //管段连接的Connector
            // The riser's end connectors are compared and the higher one is taken as the point the
            // routed pipe will reach.
            List<Connector> connectorList = new List<Connector>();
            foreach (Connector connector in exhaustToPipe.ConnectorManager.Connectors)
            {
                connectorList.Add(connector);
            }

            // Only the first and last connectors are compared; with equal Z the last one is taken.
            if (connectorList.First().Origin.Z > connectorList.Last().Origin.Z)
            {
                waterExhaust = connectorList.First();
            }
            else
            {
                waterExhaust = connectorList.Last();
            }

            //计算并生成供水管段
            List<Curve> indexCurveList = JtElementId.MergeCollection(JtRoom.GetCurve(room)); //获取当前标高上的房间上的轮廓线
            // The room outline is processed as in `WaterTankToMove`, then offset by 200 mm to give
            // candidate lines for the end of the horizontal run.
            SplitRectangle.HandleCurves(indexCurveList); //水箱间的用矩形表示
            List<Curve> curveList = new List<Curve>();
            // The result goes into `curveList` through the ref argument.
            ElectricLine.CreateViaOffset(indexCurveList, JtUnitConversion.MmToFoot(200), false, ref curveList);
            // Candidates are sorted by distance from the stub top, nearest first.
            curveList = curveList.OrderBy(x => x.Distance(basicPoint)).ToList();
            //阀门的长度
            double length = JtUnitConversion.MmToFoot((waterSupplySymbolList.Count * 100) +
                                                    (waterSupplySymbolList.Count * 40));
            //获得水箱间房间上的一个固定区间
            Line designLine = null; //能放置阀件的线
            // `xyzMaxPoint` ends up as the projection of the stub top onto the chosen line, and
            // that is where the horizontal run ends.
            XYZ xyzMaxPoint = null; //最后返回的点
            //基于该点向底部偏移200（设计院要求）
            foreach (Curve curve in curveList)
            {
                // Each candidate is lifted to the stub-top height so the run stays horizontal.
                Line curveLine = curve.GetLine().UniteZ(basicPoint.Z);
                // The run ends at the projection of the stub top onto the candidate line.
                xyzMaxPoint = JtXYZ.GetProject(basicPoint, curveLine);
                if (basicPoint.DistanceTo(xyzMaxPoint) > length)
                {
                    designLine = curveLine;
                    break;
                }
            }

            // `xyzMaxPoint` is set on every iteration, so the `designLine` null check is the one
            // that signals failure.
            if (designLine != null && xyzMaxPoint != null)
            {
                //初始创建一段管子，计算需要生成的族的数量
                XYZ xyzEnd = null; //泄水管的终点
                // The drop pipe is kept because the last routed segment is joined to it with an
                // elbow.
                Pipe dischargePipeIndex = null; //初始泄水管
                using (Transaction transaction = new Transaction(Doc, "创建室内管道和阀件"))
                {
                    transaction.Start();
                    // The horizontal run goes from the stub top to the projected wall point at
                    // DN50, joined to the stub by an elbow.
                    Pipe indexBasicPipe =
                        Pipe.Create(Doc, systemId, pipeType.Id, topLevel.Id, basicPoint, xyzMaxPoint);
                    //设置管道直径
                    indexBasicPipe.GetParameter("直径").Set(JtUnitConversion.MmToFoot(50));

                    StringBuilder connectorElbowTipStipStrisistSb, soft_joinSb;
                    // Elbow problems go to the two message lists; the transaction carries on.
                    WaterPipe.CreateElbowInstance(Doc, indexTopPipe, indexBasicPipe, out connectorElbowTipStipStrisistSb,
                        out soft_joinSb);
                    if (connectorElbowTipStipStrisistSb.Length > 0)
                    {
                        JtString.AddLine(catchMessage, connectorElbowTipStipStrisistSb);
                    }

                    if (soft_joinSb.Length > 0)
                    {
                        JtString.AddLine(userMessage, soft_joinSb);
                    }

                    //连接完之后放置泄水管
                    XYZ xyzDischargeIndex = new XYZ(0, 0, -1);
                    //初始泄水管
                    xyzEnd = xyzMaxPoint + JtUnitConversion.MmToFoot(200) * xyzDischargeIndex;
                    // The drop is DN50, like the rest of the supply line.
                    dischargePipeIndex =
                        Pipe.Create(Doc, systemId, pipeType.Id, topLevel.Id, xyzMaxPoint, xyzEnd);
                    dischargePipeIndex.GetParameter("直径").Set(JtUnitConversion.MmToFoot(50));

                    StringBuilder anotherConnectorElbowTypeStrisistSb, anotherWaterSb;
                    WaterPipe.CreateElbowInstance(Doc, indexBasicPipe, dischargePipeIndex,
                        out anotherConnectorElbowTypeStrisistSb,
                        out anotherWaterSb);
                    if (anotherConnectorElbowTypeStrisistSb.Length > 0)
                    {
                        JtString.AddLine(catchMessage, anotherConnectorElbowTypeStrisistSb);
                    }

                    if (anotherWaterSb.Length > 0)
                    {
                        JtString.AddLine(userMessage, anotherWaterSb);
                    }


                    // `newFromPipe` is the piece of the horizontal run that still has no valve. It
                    // changes as the valves split the pipe.
                    Pipe newFromPipe = indexBasicPipe; //参考管
                    XYZ indexAlonePoint = basicPoint;
                    XYZ directionIndex = newFromPipe.GetCurve().GetLine().Direction;

                    // Spacing before the first valve is 80 mm and 30 mm after that.
                    double spaceValue = JtUnitConversion.MmToFoot(80);
                    // Valves are placed in list order, starting from the stub top and moving along
                    // the run's direction.
                    foreach (FamilySymbol symbol in waterSupplySymbolList)
                    {
                        // Each valve is created at a fixed placeholder point and then moved to its
                        // target by the vector from that point to the target.
                        XYZ xyzPoint = new XYZ(-1, -1, 0);
                        FamilyInstance instance =
                            WaterFamilyInstance.CreateInstance(Doc, xyzPoint, symbol, topLevel);
                        foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                        {
                            // Every valve connector is set to a 25 mm radius, matching the DN50
                            // run.
                            connector.Radius = JtUnitConversion.MmToFoot(25);
                        }

                        //放置后，Doc会转换到该族的属性面板，防止之后派出问题，需要Doc.Regenerate()一下
                        Doc.Regenerate();
                        //获取其连接口
                        List<Connector> connectorIndexList = instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                        // Only two-connector fittings are placed. Any other count is reported and
                        // that symbol is skipped, with the position unchanged.
                        if (connectorIndexList != null && connectorIndexList.Count == 2)
                        {
                            // Half the distance between the two connector origins is taken as half
                            // the valve's length.
                            var widthIndex = connectorIndexList.First().Origin.DistanceTo(connectorIndexList.Last().Origin) /
                                             2;
                            // The target is the current position plus spacing plus half the
                            // length. For example, the first valve's centre lands 80 mm + w₁ past
                            // the stub top, w₁ being its half length.
                            indexAlonePoint = indexAlonePoint + (spaceValue + widthIndex) * directionIndex; //放置的偏移值
                            // CreateBound(a, b).Length * Direction equals b − a, so this moves the
                            // valve from the placeholder onto the target.
                            ElementTransformUtils.MoveElement(Doc, instance.Id,
                                Line.CreateBound(xyzPoint, indexAlonePoint).Length *
                                Line.CreateBound(xyzPoint, indexAlonePoint).Direction);

                            //设置标高偏移
                            instance.GetParameter("偏移")
                                .Set(indexBasicPipe.GetParameter("偏移").AsDouble());
                            //计算族的旋转的角度
                            XYZ instancePoint = instance.GetPoint();
                            //提取最佳角度
                            double angle = JtXYZ.GetAngle(directionIndex, instance.HandOrientation);
                            //族旋转
                            ElementTransformUtils.RotateElement(Doc, instance.Id,
                                Line.CreateBound(instancePoint,
                                    new XYZ(instancePoint.X, instancePoint.Y, instancePoint.Z + 1)),
                                JtUnitConversion.AngleToRadian(angle));

                            indexAlonePoint = instance.GetPoint() + spaceValue * directionIndex;
                            //将阀件插入管段
                            MEPCurve indexPipe =
                                PipeUtils.InsertHPipeValve(newFromPipe, Doc, instance, true); //管段被阀件截断了（需要判断管段的长度）
                            // Inserting the valve splits the pipe in two, and the longer piece is
                            // kept as the host for the next valve. This assumes the stretch still
                            // ahead is the longer one.
                            if (indexPipe.GetCurve().Length > newFromPipe.GetCurve().Length)
                            {
                                newFromPipe = indexPipe as Pipe;
                            }
                            // Finishes moving the position past the valve's far half.
                            indexAlonePoint = indexAlonePoint + widthIndex * directionIndex;
                            // From the second valve on, 30 mm replaces the 80 mm spacing.
                            spaceValue = JtUnitConversion.MmToFoot(30);
                        }
                        else
                        {
                            //跳过
                            JtString.AddLine(catchMessage, "请判断族的连接口是否正确" + symbol.Name);
                            JtString.AddLine(userMessage, "请判断族的连接口是否正确" + symbol.Name);
                        }
                    }

                    transaction.Commit();
                }

                //开始布置水走线
                //创建轮廓线的等偏轮廓线供布线使用
                List<Curve> curveListIndex = new List<Curve>();
                // Obstacles for the search: the shared `areaCurveList` plus the room outline
                // offset by 150 mm.
                List<Curve> curveListLast = new List<Curve>();
                // The 150 mm offset goes into `curveListLast` through the ref argument.
                ElectricLine.CreateViaOffset(indexCurveList, JtUnitConversion.MmToFoot(150), false,
                    ref curveListLast);
                //避免区域
                curveListIndex.AddRange(areaCurveList);
                curveListIndex.AddRange(curveListLast);

                // The riser's top is lowered to `xyzEnd.Z` (the drop's end), so the routed pipe
                // can run horizontally at that height.
                XYZ takeOutPoint = waterExhaust.Origin; //提取的排气管连接口
                // Only Z changes; the riser keeps its plan position.
                takeOutPoint = takeOutPoint.UniteZ(xyzEnd.Z);
                using (Transaction tran = new Transaction(Doc, "移动"))
                {
                    tran.Start();
                    // Moving the riser's connector here is what stretches or shortens the riser to
                    // the routing height.
                    WaterPipe.MovePipeCon(exhaustToPipe, waterExhaust.Origin, takeOutPoint); //重新调整连接口
                    tran.Commit();
                }

                // The drop-end height is saved for building the pipes. The search itself runs with
                // every point and obstacle flattened to the level's elevation.
                double elevation = takeOutPoint.Z;
                // The obstacle curves are flattened to the level's elevation.
                WaterLine.SetCurvesZ(curveListIndex, topLevel.Elevation);
                takeOutPoint = takeOutPoint.UniteZ(topLevel.Elevation);
                xyzEnd = xyzEnd.UniteZ(topLevel.Elevation);
                //地图数据
                var mapData = SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan, curveListIndex, 200, null);
                // Searches from the riser top to the drop end over a map built from the active
                // plan view, passing 200 for both the map and the search.
                List<AstirsLine> path =
                    SafePath.GetPath(Doc, takeOutPoint, xyzEnd, mapData, 200, SearchType.NotAllowClose);

                // With no path, only a dialog is shown. The stub, run, drop and valves committed
                // above stay in the model.
                if (path == null || path.Count == 0)
                {
                    TaskDialog.Show("a", "该模型存在问题走不出去，请检查");
                }
                else
                {
                    using (Transaction trans = new Transaction(Doc, "创建管道"))
                    {
                        trans.Start();
                        // Path segments are turned into bound lines at the level's elevation.
                        List<Curve> pathCurveList = new List<Curve>(); //路径集合
                        foreach (AstirsLine indexLines in path)
                        {
                            XYZ startXyz = indexLines.Start;
                            XYZ endXyz = indexLines.End;
                            pathCurveList.Add(Line.CreateBound(startXyz, endXyz));
                        }

                        //判断线的起始和终点
                        //管道族的创建
                        List<Line> lines = new List<Line>();
                        // The helpers below set the path's first line at the riser point and its
                        // last line at the drop end, giving a chain that runs between the two.
                        lines.AddRange(WaterLine.GetLinesByCurves(pathCurveList));
                        //设置第一段管段与终点
                        Line lineIndexFirst = lines.First().GetLine();
                        // The first line is handled using the riser's top point.
                        WaterLine.SetLinesByFirst(lineIndexFirst, lines, takeOutPoint);
                        Line lineIndexLast = lines.Last().GetLine();
                        //设置最后一段管段的连接口
                        WaterLine.SetLinesByLast(lineIndexLast, lines, xyzEnd);
                        // One pipe per path line; all are raised from the level's elevation to the
                        // saved routing height.
                        List<Pipe> pipeList = new List<Pipe>();
                        foreach (Line lineIndex in lines)
                        {
                            var startPoint = lineIndex.GetEndPoint(0);
                            var endPoint = lineIndex.GetEndPoint(1);
                            // The search ran at the level's elevation; the pipes are built at the
                            // drop-end height that was saved earlier.
                            startPoint = startPoint.UniteZ(elevation);
                            endPoint = endPoint.UniteZ(elevation);
                            Pipe pipeIndex =
                                Pipe.Create(Doc, systemId, pipeType.Id, topLevel.Id, startPoint, endPoint);
                            pipeIndex.GetParameter("直径").Set(JtUnitConversion.MmToFoot(50));
                            pipeList.Add(pipeIndex);
                        }

                        // Regenerate makes the new pipes' connectors available before the elbows
                        // are made.
                        Doc.Regenerate();
                        //添加弯头（关键部分）
                        for (int i = 0; i < pipeList.Count; i++)
                        {
                            // The first pipe gets an elbow to the riser, and the last one to the
                            // drop. Because this is an if/else-if, a single-segment path gets only
                            // the riser elbow.
                            if (pipeList.First().Id == pipeList[i].Id)
                            {
                                StringBuilder connectorElbowTypeSb, anotherUserSb;
                                WaterPipe.CreateElbowInstance(Doc, pipeList[i], exhaustToPipe, out connectorElbowTypeSb,
                                    out anotherUserSb);
                                if (connectorElbowTypeSb.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, connectorElbowTypeSb);
                                }

                                if (anotherUserSb.Length > 0)
                                {
                                    JtString.AddLine(userMessage, anotherUserSb);
                                }
                            }
                            else if (pipeList.Last().Id == pipeList[i].Id)
                            {
                                // The last path pipe is joined to the drop.
                                StringBuilder sb1, sb2;
                                //最后一段管段与泄水管连接
                                WaterPipe.CreateElbowInstance(Doc, pipeList[i], dischargePipeIndex, out sb1, out sb2);
                                if (sb1.Length > 0)
                                {
                                    JtString.AddLine(catchMessage, sb1);
                                }

                                if (sb2.Length > 0)
                                {
                                    JtString.AddLine(userMessage, sb2);
                                }
                            }
                        }

                        // Consecutive path pipes are joined with elbows, each pipe i to pipe i −
                        // 1; index 0 is skipped.
                        for (int i = 0; i < pipeList.Count; i++)
                        {
                            if (pipeList.First().Id == pipeList[i].Id)
                                continue;
                            StringBuilder catchMsg, userMsg;
                            // Pairs are joined in path order, one elbow per consecutive pair.
                            WaterPipe.CreateElbowInstance(Doc, pipeList[i], pipeList[i - 1], out catchMsg, out userMsg);
                            if (catchMsg.Length > 0)
                            {
                                JtString.AddLine(catchMessage, catchMsg);
                            }

                            if (userMsg.Length > 0)
                            {
                                JtString.AddLine(userMessage, userMsg);
                            }
                        }

                        // One commit covers the path pipes and all their elbows.
                        trans.Commit();
                    }
                }
            }
            else
            {
                // No offset wall was farther away than the reserved valve length.
                JtString.AddLine(catchMessage, "管件太多导致阀件在房间内放置不开，请检查" + room.Id);
                JtString.AddLine(userMessage, "管件太多导致阀件在房间内放置不开，请检查" + room.Id);
            }
        }

        /// <summary>
        /// 创建消火栓和喷淋供水管
        /// </summary>
        public void FireFightingAndSprinkler(ConnectorClass connectorClass, Pipe fireControlPipe,
            FamilyInstance waterTankFamilyInstance, MEPCurveType pipeType, Level topLevel, out StringBuilder catchMessage,
            out StringBuilder userMessage)
        {
            // A 300 mm stub runs from the fire-control connector (downward). A path search at the
            // level's elevation then goes from the stub's end to the hydrant riser's top, which is
            // first moved to the stub-end height. The path pipes are joined with elbows, and the
            // check valve, flow meter and gate valve are strung along the first path pipe.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // The fire-control connector was picked for a downward normal, so the stub end is 300
            // mm below it.
            Connector fireControl = connectorClass.fireControlConnector;
            // The stub end is the connector origin plus 300 mm along this normal.
            XYZ direction = fireControl.CoordinateSystem.BasisZ;
            //基础点
            XYZ fireControlBasePoint = fireControl.Origin;
            //偏移点
            XYZ fireControlMovePoint = fireControlBasePoint + JtUnitConversion.MmToFoot(300) * direction;
            //提取系统类型
            ElementId systemType = fireControlPipe.GetMepSystemType(Doc).Id;
            //获取水箱的标高
            double waterTanklevelIndex = topLevel.Elevation;

            //生成水箱上的一段管子
            XYZ toTakeOutPoint = null;
            // The stub-end height is captured before the move point is flattened to the level
            // elevation. All path pipes and the riser top use this height.
            double zIndex = fireControlMovePoint.Z;
            // The stub pipe is kept because the first path segment is joined to it.
            Pipe indexFireControlPipe = null;
            using (Transaction transaction = new Transaction(Doc, "创建消火栓和喷淋"))
            {
                // The stub is created from the connector, which starts the pipe at that connector.
                // Its diameter and system type are then copied from the hydrant riser.
                transaction.Start();
                //创建消火栓和喷淋
                indexFireControlPipe =
                    Pipe.Create(Doc, pipeType.Id, topLevel.Id, fireControl,
                        fireControlMovePoint);
                // The stub takes the riser's diameter, and the path pipes below do the same.
                indexFireControlPipe.GetParameter("直径")
                    .Set(fireControlPipe.GetParameter("直径").AsDouble()); //设置管道直径
                // The system type is set through the built-in parameter because this Pipe.Create
                // overload takes no system type.
                indexFireControlPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)
                    .Set(systemType); //设置系统类型
                //设置第二个端点Z
                fireControlMovePoint = fireControlMovePoint.UniteZ(waterTanklevelIndex); //设置标高
                // The higher end of the hydrant riser is chosen the same way as for the supply
                // riser; on equal Z the last connector wins.
                Connector indexConnector = null;
                List<Connector> connectorList = new List<Connector>();
                foreach (Connector connector in fireControlPipe.ConnectorManager.Connectors)
                {
                    connectorList.Add(connector);
                }

                // First and last connectors are compared by Z, exactly as in the supply routine.
                if (connectorList.First().Origin.Z > connectorList.Last().Origin.Z)
                {
                    indexConnector = connectorList.First();
                }
                else
                {
                    indexConnector = connectorList.Last();
                }

                //取到正确的Z
                XYZ pointInterset = indexConnector.Origin;
                // The riser top is moved to the stub-end height, keeping its X and Y, so the route
                // runs level between them.
                XYZ xyzInterset = new XYZ(pointInterset.X, pointInterset.Y, zIndex);
                //调整连接口位置
                WaterPipe.MovePipeCon(fireControlPipe, pointInterset, xyzInterset);
                // The search target is the moved riser top, flattened to the level's elevation to
                // match the search plane.
                xyzInterset = xyzInterset.UniteZ(waterTanklevelIndex);
                // `toTakeOutPoint` keeps the value computed inside the transaction for use after
                // it.
                toTakeOutPoint = xyzInterset;
                transaction.Commit();
            }

            //基于该水箱间的偏移值,创建一条路径,好进行布置管线
            List<Curve> indexCurveList = new List<Curve>();
            // Only the shared avoidance curves are obstacles here. The supply routine additionally
            // uses an offset room outline.
            indexCurveList.AddRange(areaCurveList); //获取当前标高上的房间上的轮廓线用作避让轮廓线
            // The obstacles are flattened to the level's elevation so they lie in the search
            // plane.
            WaterLine.SetCurvesZ(indexCurveList, waterTanklevelIndex); //设置房间轮廓线的Z值

            //开始布置管线
            //获取地图信息
            var mapData = SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan, indexCurveList, 200, null);
            //获取路径信息
            List<AstirsLine> path =
                SafePath.GetPath(Doc, fireControlMovePoint, toTakeOutPoint, mapData, 200, SearchType.NotAllowClose);
            // With no path, only a dialog is shown. The stub and the moved riser are already
            // committed.
            if (path == null || path.Count == 0)
            {
                TaskDialog.Show("a", "该模型存在问题走不出去，请检查");
            }
            else
            {
                // The path pipes, elbows and valves are created in one transaction, committed at
                // the end.
                using (Transaction trans = new Transaction(Doc, "创建管道"))
                {
                    trans.Start();
                    List<Curve> pathCurveList = new List<Curve>(); //路径集合
                    foreach (AstirsLine indexLines in path)
                    {
                        XYZ startXyz = indexLines.Start;
                        XYZ endXyz = indexLines.End;
                        pathCurveList.Add(Line.CreateBound(startXyz, endXyz));
                    }

                    //判断线的起始和终点
                    //管道族的创建
                    List<Line> lines = new List<Line>();
                    lines.AddRange(WaterLine.GetLinesByCurves(pathCurveList));
                    //设置第一段管段与终点
                    Line lineIndexFirst = lines.First().GetLine();
                    // The path's first line is set at the stub end and its last at the riser top,
                    // as in the supply routine.
                    WaterLine.SetLinesByFirst(lineIndexFirst, lines, fireControlMovePoint);
                    Line lineIndexLast = lines.Last().GetLine();
                    //设置最后一段管段的连接口
                    WaterLine.SetLinesByLast(lineIndexLast, lines, toTakeOutPoint);
                    List<Pipe> pipeList = new List<Pipe>();
                    foreach (Line lineIndex in lines)
                    {
                        var startPoint = lineIndex.GetEndPoint(0);
                        var endPoint = lineIndex.GetEndPoint(1);
                        // The pipes are built at the stub-end height, not at the level's elevation
                        // used by the search.
                        startPoint = startPoint.UniteZ(zIndex);
                        endPoint = endPoint.UniteZ(zIndex);

                        // Every path pipe takes the riser's system type and diameter.
                        Pipe pipeIndex =
                            Pipe.Create(Doc, systemType, pipeType.Id, topLevel.Id, startPoint, endPoint);
                        pipeIndex.GetParameter("直径")
                            .Set(fireControlPipe.GetParameter("直径").AsDouble());
                        pipeList.Add(pipeIndex);
                    }

                    // Regenerate gives the new pipes usable connectors before the elbows are made.
                    Doc.Regenerate();

                    // First pipe to stub, last pipe to riser. As before, a one-segment path only
                    // gets the stub elbow.
                    for (int i = 0; i < pipeList.Count; i++)
                    {
                        if (pipeList.First().Id == pipeList[i].Id)
                        {
                            StringBuilder catchMsg, userMsg;
                            WaterPipe.CreateElbowInstance(Doc, pipeList[i], indexFireControlPipe, out catchMsg,
                                out userMsg);
                            if (catchMsg.Length > 0)
                            {
                                JtString.AddLine(catchMessage, catchMsg);
                            }

                            if (userMsg.Length > 0)
                            {
                                JtString.AddLine(userMessage, userMsg);
                            }
                        }
                        else if (pipeList.Last().Id == pipeList[i].Id)
                        {
                            StringBuilder catchMsg, userMsg;
                            // The last path pipe is joined to the hydrant riser.
                            WaterPipe.CreateElbowInstance(Doc, pipeList[i], fireControlPipe, out catchMsg, out userMsg);
                            if (catchMsg.Length > 0)
                            {
                                JtString.AddLine(catchMessage, catchMsg);
                            }

                            if (userMsg.Length > 0)
                            {
                                JtString.AddLine(userMessage, userMsg);
                            }
                        }
                    }

                    // Each path pipe is joined to the one before it, starting at index 1.
                    for (int i = 0; i < pipeList.Count; i++)
                    {
                        if (pipeList.First().Id == pipeList[i].Id)
                            continue;
                        StringBuilder catchMsg, userMsg;
                        WaterPipe.CreateElbowInstance(Doc, pipeList[i], pipeList[i - 1], out catchMsg, out userMsg);
                        if (catchMsg.Length > 0)
                        {
                            JtString.AddLine(catchMessage, catchMsg);
                        }

                        if (userMsg.Length > 0)
                        {
                            JtString.AddLine(userMessage, userMsg);
                        }
                    }

                    //连接完成后的管子
                    //设置标高
                    //提取管子的族
                    Pipe firestIndexPipe = pipeList.First();
                    // Valve placement starts from the stub-end point (already at the level's
                    // elevation); each valve's offset parameter then sets its height. The
                    // direction comes from the first path pipe.
                    XYZ xyzPointIndex = fireControlMovePoint; //互换
                    // The valves follow this first segment's direction. They are all inserted into
                    // that first pipe, or into its longer piece after each split.
                    XYZ directionIndex = firestIndexPipe.GetCurve().GetLine().Direction;

                    // Spacing is 200 mm before the first valve and 50 mm after. This gives 250 mm
                    // between the first two valves and 100 mm between later ones, using the same
                    // stepping as the supply routine.
                    double spaceValue = JtUnitConversion.MmToFoot(200);

                    //创建阀族
                    foreach (FamilySymbol symbol in fireControlInstanceList)
                    {
                        XYZ xyzPoint = new XYZ(-1, -1, 0);
                        FamilyInstance instance =
                            WaterFamilyInstance.CreateInstance(Doc, xyzPoint, symbol, topLevel);
                        // The valve ends take the riser's first connector radius so they match the
                        // riser's size.
                        foreach (Connector connector in instance.MEPModel.ConnectorManager.Connectors)
                        {
                            // Only the riser's first connector is read; it is assumed to have the
                            // same radius as the other end.
                            connector.Radius = fireControlPipe.ConnectorManager.Connectors.Cast<Connector>().First()
                                .Radius;
                        }

                        //放置后，Doc会转换到该族的属性面板，防止之后派出问题，需要Doc.Regenerate()一下
                        Doc.Regenerate();
                        //获取其连接口
                        List<Connector> connectorIndexList =
                            instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                        // Only two-connector fittings are placed; any other count is reported and
                        // the symbol is skipped.
                        if (connectorIndexList != null && connectorIndexList.Count == 2)
                        {
                            // Half the distance between the two connector origins is used as half
                            // the valve's length.
                            var width = connectorIndexList.First().Origin.DistanceTo(connectorIndexList.Last().Origin) / 2;
                            // The target is the current position plus spacing plus half the
                            // length, along the first path pipe.
                            xyzPointIndex = xyzPointIndex + (spaceValue + width) * directionIndex; //放置的偏移值
                            // The valve is moved by the vector from the placeholder to the target.
                            ElementTransformUtils.MoveElement(Doc, instance.Id,
                                Line.CreateBound(xyzPoint, xyzPointIndex).Length *
                                Line.CreateBound(xyzPoint, xyzPointIndex).Direction);

                            //设置标高偏移
                            instance.GetParameter("偏移")
                                .Set(pipeList.First().GetParameter("偏移").AsDouble());

                            // The valve is rotated about a vertical axis through its own point, by
                            // the angle between its hand direction and the pipe direction.
                            XYZ instancePoint = instance.GetPoint();
                            //提取最佳角度
                            //族的旋转
                            double angle = JtXYZ.GetAngle(directionIndex, instance.HandOrientation);

                            // The same rotation helper as in the supply routine lines the valve up
                            // with the pipe.
                            ElementTransformUtils.RotateElement(Doc, instance.Id,
                                Line.CreateBound(instancePoint,
                                    new XYZ(instancePoint.X, instancePoint.Y, instancePoint.Z + 1)),
                                JtUnitConversion.AngleToRadian(angle));

                            xyzPointIndex = instance.GetPoint() + spaceValue * directionIndex;
                            // Inserting the valve splits the host pipe, and the longer piece
                            // becomes the host for the next valve.
                            MEPCurve indexPipe = PipeUtils.InsertHPipeValve(firestIndexPipe, Doc, instance, true);
                            // This assumes the piece still ahead of the valves is the longer one.
                            if (indexPipe.GetCurve().Length > firestIndexPipe.GetCurve().Length)
                            {
                                firestIndexPipe = indexPipe as Pipe;
                            }
                            // Finishes moving past the valve's far half.
                            xyzPointIndex = xyzPointIndex + width * directionIndex;
                            // From the second valve on, 50 mm replaces the 200 mm spacing.
                            spaceValue = JtUnitConversion.MmToFoot(50);
                        }
                        else
                        {
                            //跳过
                            JtString.AddLine(catchMessage, "请判断族的连接口是否正确" + symbol.Name);
                            JtString.AddLine(userMessage, "请判断族的连接口是否正确" + symbol.Name);
                        }
                    }

                    // One commit covers the path pipes, the elbows and the valves on the
                    // fire-control line.
                    trans.Commit();
                }
            }
        }
    }
}
