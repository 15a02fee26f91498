/*
 * Places fire hydrant cabinets on each level and then builds and joins the vertical fire-water
 * risers around them, all inside one Revit transaction group. DoWork loads and activates the
 * accessory families and hands hydrant placement to FireHydrantUtil.CreateInstance. It then
 * creates one riser per plan position and pipe-type key and, for each unit boundary, runs three
 * phases: joining the top risers into a loop, rerouting riser transfers between levels, and tying
 * risers whose stored hydrant id is 0 into nearby horizontal pipes. GetPipes, GetRouts,
 * GetMaxBounds and the PipeBounds/PipeBoxLines helpers compute obstacle-avoiding horizontal
 * routes. GetInstance places and orients valves using the shared keys map of hydrants per level.
 * Failures are collected in two StringBuilders and reported at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.DesignTaskBook;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using Application = Autodesk.Revit.ApplicationServices.Application;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using System.Text;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using Autodesk.Revit.Attributes;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.Pipe.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 消火栓自动放置
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class WaterFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// Logger under a fixed category; at the end of DoWork it receives everything collected in
        /// cathMessage.
        /// </summary>
        DebugLog debugLog = new DebugLog("消火栓自动放置水", SoftWareType.Water);
        /// <summary>
        /// Collects exception texts. An empty builder is the gate for the riser and loop phases.
        /// Each Doc.Load call below replaces this field through its out parameter, so the gate sees
        /// the last load's message plus anything added later.
        /// </summary>
        StringBuilder cathMessage = new StringBuilder();
        /// <summary>
        /// Collects short failure notices, each naming the unit or phase that failed; shown to the
        /// user in one dialog when DoWork finishes.
        /// </summary>
        StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// Map from level to the hydrant instances placed on it, returned by
        /// FireHydrantUtil.CreateInstance. GetInstance reads it to find the hydrant nearest a new
        /// accessory, so it must be filled before any accessory is placed.
        /// </summary>
        public Dictionary<Level, List<FamilyInstance>> keys = new Dictionary<Level, List<FamilyInstance>>();
        /// <summary>
        /// Static application handle, assigned just before the shared parameters are created and
        /// used only for that call.
        /// </summary>
        public static Application app;
        public int qw = 0;
        private int num = 0;
        /// <summary>
        /// Entry point of the command. Every path shown returns Result.Succeeded, including early
        /// exits and caught failures; problems reach the user only through userMessage and the log.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Tee state passed by ref into every NewTeeFittingAuto call of the transfer phase, so
            // the fitting and count carry over from one call to the next across all units.
            MEPCurve autoTeeFitting = null;
            int autoTeeCount = 0;
            try
            {
                // Every transaction below runs inside this group and is merged into one undo step
                // by Assimilate. If control leaves the using block before Assimilate, through the
                // early return or an escaping exception, the group is disposed unfinished and
                // Revit rolls it back.
                using (TransactionGroup tg = new TransactionGroup(Doc, "创建消火栓"))
                {
                    tg.Start();
                    // Walks the per-level element lists and, for the first list holding more than
                    // one element, requests the named plumbing plan view for that element; the
                    // loop stops there and the returned view is discarded.
                    var levelInfo = Doc.GetEntityLevels();
                    foreach (var key in levelInfo)
                    {
                        if (key.Value.Count > 1)
                        {
                            Doc.GetElement(key.Value.First().Id).GetViewPlan(Doc, null, "给排水建模平面");
                            break;
                        }
                    }
                    // Loads the accessory families used later (drain valve, pressure gauge,
                    // butterfly valve, air valve, test hydrant) from the program folder. Each call
                    // overwrites cathMessage through its out argument.
                    Doc.Load("泄水阀", string.Format(@"{0}\FamilyLib\2018\WaterFireHydrantCmd\泄水阀 - 螺纹.rfa", BPath.ProgramPath), out cathMessage);
                    Doc.Load("压力表", string.Format(@"{0}\FamilyLib\2018\WaterFireHydrantCmd\压力表.rfa", BPath.ProgramPath), out cathMessage);
                    Doc.Load("蝶阀", string.Format(@"{0}\FamilyLib\2018\WaterFireHydrantCmd\蝶阀.rfa", BPath.ProgramPath), out cathMessage);
                    Doc.Load("排气阀 - 自动 - 螺纹", string.Format(@"{0}\FamilyLib\2018\WaterFireHydrantCmd\排气阀 - 自动 - 螺纹.rfa", BPath.ProgramPath), out cathMessage);
                    Doc.Load("试验消火栓", string.Format(@"{0}\FamilyLib\2018\AutoPlaceFireHydrantFamily\试验消火栓.rfa", BPath.ProgramPath), out cathMessage);
                    MEPCurveType mEPCurveType = null;
                    // The galvanised-steel pipe type is required for every pipe this command
                    // creates. If it is missing, the user is told and the command returns at once,
                    // leaving the transaction group unassimilated.
                    mEPCurveType = WaterPipe.GetMEPCurveTypeByName(Doc, "管道类型", "热浸镀锌钢管");
                    if (mEPCurveType == null)
                    {
                        JtTaskDialog.Show(TaskDialog, "没有热浸镀锌钢管管材,请添加"); return Result.Succeeded;
                    }
                    var autoPlaceFireHydrantEntitys = new List<AutoPlaceFireHydrantEntity>();
                    // Fills the list with stored placement records; each carries a LevelId and an
                    // XyzAndSystem list of points tagged with a type string.
                    StoreDateInfoRepair.RevitDateGet(Doc, autoPlaceFireHydrantEntitys);
                    var levels1 = new List<Level>();
                    // Levels of the stored records, sorted by elevation. The lowest one is the
                    // fallback level passed to GetInstance for the test hydrant accessories.
                    autoPlaceFireHydrantEntitys.ForEach(x => levels1.Add(Doc.GetElement(x.LevelId) as Level));
                    levels1 = levels1.OrderBy(x => x.Elevation).ToList();
                    // The business-room description; its Name and level lists decide which level
                    // supplies the unit boundaries.
                    UndergroundBusinessRoom businessRoom = FireHydrantUtil.BusinessRoom(Doc, false);
                    // Symbols are found by category plus a name fragment; the five found here must
                    // all exist, since the activation step below dereferences each one.
                    var familySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "消火栓箱");
                    var drenchingDevice = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "700", "消防柜");
                    var utensilAndTestSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "兼做");
                    var testFamily = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "试验消火栓");
                    var butterflyValveSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "蝶阀");
                    // Symbols must be active before NewFamilyInstance can place them, and
                    // activation changes the document, so it runs in its own transaction before
                    // any placement.
                    using (var activateTrans = new Transaction(Doc, "激活族"))
                    {
                        activateTrans.Start();
                        activateTrans.HandleError();
                        {
                            if (!drenchingDevice.IsActive)
                                drenchingDevice.Activate();
                        }
                        {
                            if (!familySymbol.IsActive)
                                familySymbol.Activate();
                        }
                        {
                            if (!utensilAndTestSymbol.IsActive)
                                utensilAndTestSymbol.Activate();
                        }
                        {
                            if (!testFamily.IsActive)
                                testFamily.Activate();
                        }
                        {
                            if (!butterflyValveSymbol.IsActive)
                                butterflyValveSymbol.Activate();
                        }
                        activateTrans.Commit();
                    }
                    Dictionary<Level, double> getKeyValuePairs = new Dictionary<Level, double>();
                    // Places the hydrant cabinets and returns them grouped by level into keys. It
                    // also fills getKeyValuePairs with a height per level, which later phases use
                    // to match riser heights to levels.
                    keys = FireHydrantUtil.CreateInstance(Doc, commandData, ref getKeyValuePairs, businessRoom, autoPlaceFireHydrantEntitys, drenchingDevice, familySymbol, utensilAndTestSymbol, testFamily, out StringBuilder userMessage1, out StringBuilder cathMessage1);
                    userMessage.AddLine(userMessage1);
                    cathMessage.AddLine(cathMessage1);
                    // Sorted by height ascending and rebuilt as a dictionary. The code then relies
                    // on its enumeration being ascending: Last() is taken as the highest level,
                    // and the level scans walk upward through consecutive pairs.
                    getKeyValuePairs = getKeyValuePairs.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
                    // Later phases run only if nothing has been logged so far, which includes the
                    // message left by the last family load.
                    if (cathMessage.Length == 0)
                    {
                        Dictionary<string, List<Curve>> hydrantCurves1 = new Dictionary<string, List<Curve>>();
                        Level unitLevel = null;
                        // For a "居住" business room the unit boundaries come from the level whose
                        // elevation is exactly 0. Otherwise they come from the level GetTopLevel
                        // returns for the highest business or complete level.
                        if (businessRoom.Name.Equals("居住"))
                        {
                            unitLevel = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).Cast<Level>().Where(x => x.Elevation == 0).First();

                        }
                        else
                        {
                            var getLevels = new List<Level>();
                            getLevels.AddRange(businessRoom.BusinessLevels);
                            getLevels.AddRange(businessRoom.CompleteLevels);
                            getLevels = getLevels.OrderByDescending(x => x.Elevation).ToList();
                            unitLevel = getLevels.First().GetTopLevel(Doc);
                        }
                        // Requests the plumbing plan view on the chosen level; the returned view
                        // is not used afterwards.
                        var viewPlans = unitLevel.GetViewPlan(Doc, null, "给排水建模平面");
                        var getCurves = FireHydrantUtil.GetUnitCurves(Doc, commandData, unitLevel, unitLevel.Elevation);
                        // hydrantCurves1 maps each unit name to its expanded boundary curves. Each
                        // key is later passed as the unit name to room and route lookups, and each
                        // value selects the risers belonging to that unit.
                        hydrantCurves1 = FireHydrantUtil.GetUnitExpandCurves(getCurves);
                        var xyzAndSystems = new Dictionary<string, List<PipeCorrXyz>>();
                        // Groups every stored point by the part of its type string before '-',
                        // skipping records on levels below elevation 0. For example, "高区管-2" goes
                        // under key "高区管" with xyzType 2, while "环管" with no suffix gets xyzType
                        // 0.
                        foreach (var item in autoPlaceFireHydrantEntitys)
                        {
                            var level = Doc.GetElement(item.LevelId) as Level;
                            var levelz = level.Elevation;
                            if (levelz < 0)
                            {
                                continue;
                            }
                            foreach (var item1 in item.XyzAndSystem)
                            {
                                try
                                {
                                    var typeParts = item1.Type.Split('-');
                                    var typeName = typeParts[0];
                                    int xyzType = 0;
                                    if (typeParts.Count() > 1)
                                    {
                                        // A suffix that is not an integer makes Convert.ToInt32
                                        // throw. Only that point is skipped, but its message is
                                        // logged, and that makes cathMessage non-empty so the loop
                                        // phase is skipped.
                                        xyzType = Convert.ToInt32(typeParts[1]);
                                    }
                                    if (xyzAndSystems.Keys.Contains(typeName))
                                    {
                                        xyzAndSystems[typeName].Add(new PipeCorrXyz(item1.XYZ, xyzType, item.LevelId));
                                    }
                                    else
                                    {
                                        var frontierPoints = new List<PipeCorrXyz>();
                                        frontierPoints.Add(new PipeCorrXyz(item1.XYZ, xyzType, item.LevelId));
                                        xyzAndSystems.Add(typeName, frontierPoints);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    cathMessage.AddLine(ex.ExceptionMessage());
                                }
                            }
                        }
                        MEPSystemType mEPSystemType = null, XXMEPSystemType = null, mEPSystemTy1 = null;
                        bool setTestSystem = false, isRingPipe = false;
                        // The presence of a "高区管" key switches to two-zone mode: GXHS is used for
                        // high-zone and test risers, DXHS for low-zone risers. Otherwise every
                        // riser gets XHS, and a "环管" key turns on ring handling in the loop phase.
                        if (xyzAndSystems.Keys.Contains("高区管"))
                        {
                            mEPSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "GXHS");
                            XXMEPSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "DXHS");
                            setTestSystem = true;
                        }
                        else
                        {
                            if (xyzAndSystems.Keys.Contains("环管"))
                            { isRingPipe = true; }
                            mEPSystemTy1 = WaterPipe.GetMepSystemTypeByName(Doc, "XHS");
                        }
                        var builtInCategory1 = new BuiltInCategory[] { BuiltInCategory.OST_PipeCurves };
                        app = commandData.Application.Application;
                        // Adds two shared parameters to pipes: integer "消火栓id", which holds the
                        // source point's Id, and yes/no "环管". They must exist before riser
                        // creation sets them, and every later grouping, pairing and filtering step
                        // reads them.
                        app.CreateSharInfo(Doc, "消火栓id", builtInCategory1, ParameterType.Integer, BuiltInParameterGroup.INVALID, SoftWareType.Water, out StringBuilder userMessage4, true);
                        app.CreateSharInfo(Doc, "环管", builtInCategory1, ParameterType.YesNo, BuiltInParameterGroup.INVALID, SoftWareType.Water, out StringBuilder userMessage5, true);
                        var pipes = new List<Pipe>();
                        try
                        {
                            // Builds the risers. Within one type key, points at the same plan
                            // position (within 0.001 ft after flattening Z) are merged into one
                            // entry that gathers the level ids, so a column of hydrants stacked
                            // over several levels becomes a single riser.
                            foreach (var keyValuePair in xyzAndSystems)
                            {
                                var pipeCorrXyzs = new List<PipeCorrXyz>();
                                var sameXyzs = keyValuePair.Value;
                                foreach (var item in sameXyzs)
                                {
                                    // Z is zeroed so that only the X and Y of points on different
                                    // levels are compared.
                                    var newXyz = item.XYZ.UniteZ(0);
                                    var isHave = false;
                                    foreach (var item1 in pipeCorrXyzs)
                                    {
                                        if (item1.XYZ.IsEqual(newXyz, 0.001))
                                        {
                                            item1.LevelIds.Add(item.LevelId);
                                            isHave = true;
                                            break;
                                        }
                                    }
                                    if (!isHave)
                                    {
                                        var levelIds = new List<ElementId>();
                                        levelIds.Add(item.LevelId);
                                        // A new entry keeps the Id of the first point seen at that
                                        // position; later points at the same position only add
                                        // their level, so the riser's stored hydrant id comes from
                                        // that first point.
                                        pipeCorrXyzs.Add(new PipeCorrXyz(newXyz, item.Id, levelIds));
                                    }
                                }
                                foreach (var item in pipeCorrXyzs)
                                {
                                    var levelIds = item.LevelIds;
                                    // The riser spans from the lowest gathered level to the level
                                    // above the highest one, or to the highest level itself when
                                    // none is above. With hydrants on levels at 0, 3 and 6 m and a
                                    // level above at 9 m, the riser runs from 0 to 9 m.
                                    levelIds = levelIds.OrderBy(x => (Doc.GetElement(x) as Level).Elevation).ToList();
                                    var level1 = Doc.GetElement(levelIds.First()) as Level;
                                    var z1 = level1.Elevation;
                                    var level2 = Doc.GetElement(levelIds.Last()) as Level;
                                    var topLevel = level2.GetTopLevel(Doc);
                                    var z2 = level2.Elevation;
                                    if (topLevel != null)
                                    {
                                        z2 = topLevel.Elevation;
                                    }
                                    // Each riser gets its own transaction, so a riser that is not
                                    // created can be rolled back without undoing the ones already
                                    // committed.
                                    using (var transaction = new Transaction(Doc, "create pipe"))
                                    {
                                        transaction.Start();
                                        transaction.HandleError();
                                        Pipe pipe = null;
                                        using (var transaction1 = new SubTransaction(Doc))
                                        {
                                            transaction1.Start();
                                            // In two-zone mode only keys containing "低区管", "高区管"
                                            // or "试验消火栓管道" produce a pipe, all at 100 mm diameter.
                                            // Any other key leaves pipe null, which rolls the
                                            // riser's transaction back.
                                            if (setTestSystem)
                                            {
                                                if (keyValuePair.Key.Contains("低区管"))
                                                {

                                                    pipe = WaterPipe.CreatePipe(Doc, XXMEPSystemType, mEPCurveType, level1, item.XYZ.UniteZ(z1), item.XYZ.UniteZ(z2), 100.MmToFoot());
                                                }
                                                else if (keyValuePair.Key.Contains("高区管") || keyValuePair.Key.Contains("试验消火栓管道"))
                                                {
                                                    pipe = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, level1, item.XYZ.UniteZ(z1), item.XYZ.UniteZ(z2), 100.MmToFoot());
                                                }
                                            }
                                            else
                                            {
                                                pipe = WaterPipe.CreatePipe(Doc, mEPSystemTy1, mEPCurveType, level1, item.XYZ.UniteZ(z1), item.XYZ.UniteZ(z2), 100.MmToFoot());
                                                // Ring risers are flagged with "环管" = 1; other
                                                // risers keep the parameter's default, which the
                                                // later ring and transfer logic compares against.
                                                if (keyValuePair.Key.Contains("环管"))
                                                {
                                                    pipe.GetParameter("环管").Set(1);
                                                }
                                            }
                                            transaction1.Commit();
                                        }
                                        // No pipe means nothing to tag, so the transaction is
                                        // rolled back and the next position is processed.
                                        if (pipe == null)
                                        {
                                            transaction.RollBack();
                                            continue;
                                        }
                                        using (var transaction1 = new SubTransaction(Doc))
                                        {
                                            transaction1.Start();
                                            // The hydrant id is written once the pipe exists; it
                                            // groups risers in the transfer phase and picks out
                                            // risers with id 0 for the test-hydrant phase.
                                            pipe.GetParameter("消火栓id").Set(item.Id);
                                            transaction1.Commit();
                                        }
                                        pipes.Add(pipe);
                                        transaction.Commit();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // One failure ends the whole riser loop; risers already committed stay
                            // in the list.
                            userMessage.AddLine("立管创建失败");
                            cathMessage.AddLine(ex.ExceptionMessage());
                        }
                        // All placed test hydrants, found by family name. Only the first is used:
                        // its upward connector sets the height of the loop's top riser, and its
                        // side connector anchors the pressure gauge branch.
                        var tripFamilyInstances = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_FireAlarmDevices).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Equals("试验消火栓")).ToList();
                        if (cathMessage.Length == 0)
                        {
                            // Loop phase: in each unit, the two highest risers of a system are
                            // joined by a horizontal run near the top level, with an air valve and
                            // butterfly valves added.
                            foreach (var keyValuePair1 in hydrantCurves1)
                            {
                                try
                                {
                                    // Keeps the risers whose start lies inside this unit's
                                    // boundary and groups them by system abbreviation; upitPipes
                                    // returns all of the unit's risers for obstacle building.
                                    var smePipeGroup1 = GroupSystemPipes(pipes, keyValuePair1.Value, out List<Pipe> upitPipes);
                                    foreach (var item in smePipeGroup1)
                                    {
                                        var groupPipes = item.Value;
                                        var isHaveTopPipe = false;
                                        Pipe upperPipe = null;
                                        // upperPipe is the riser that starts on the highest level
                                        // in getKeyValuePairs, if any.
                                        foreach (var groupPipe in groupPipes)
                                        {
                                            var getLevel1 = Doc.GetElement(groupPipe.GetParameter(BuiltInParameter.RBS_START_LEVEL_PARAM).AsElementId()) as Level;
                                            if (getKeyValuePairs.Last().Key.Id == getLevel1.Id)
                                            {
                                                upperPipe = groupPipe;
                                                break;
                                            }
                                        }
                                        // If another riser sits within 100 mm in plan of the top
                                        // riser, the top riser is deleted. The other riser's
                                        // highest connector is raised to 200 mm above the test
                                        // hydrant's upward connector, projected onto the top
                                        // riser's line, so the stack ends at a height tied to the
                                        // test hydrant. When no riser starts on the highest level,
                                        // isHaveTopPipe is also set.
                                        if (upperPipe != null)
                                        {
                                            var upperePipeEndPoint1 = upperPipe.GetCurve().GetEvaluate();
                                            var upperePipeZ1 = upperePipeEndPoint1.Z;
                                            Pipe upperPipe1 = null;
                                            foreach (var groupPipe in groupPipes)
                                            {
                                                if (groupPipe.Id == upperPipe.Id)
                                                {
                                                    continue;
                                                }
                                                // The other riser's point is lifted to the top
                                                // riser's Z, so the 100 mm distance test measures
                                                // horizontal offset only.
                                                var upperEndPoint2 = groupPipe.GetCurve().GetEvaluate().UniteZ(upperePipeZ1);
                                                if (upperePipeEndPoint1.DistanceTo(upperEndPoint2) < 100.MmToFoot())
                                                {
                                                    upperPipe1 = groupPipe;
                                                    break;
                                                }
                                            }
                                            if (upperPipe1 != null)
                                            {
                                                isHaveTopPipe = true;
                                                XYZ xyZpoint1 = null;
                                                foreach (Connector item1 in tripFamilyInstances.First().MEPModel.ConnectorManager.Connectors)
                                                {
                                                    if (item1.CoordinateSystem.BasisZ.IsEqual(XYZ.BasisZ, 0.001))
                                                    {
                                                        xyZpoint1 = item1.Origin;
                                                        break;
                                                    }
                                                }
                                                var projectLine = upperPipe.GetCurve().GetLine().Project(xyZpoint1).XYZPoint.GetExtendPoint(XYZ.BasisZ, 200.MmToFoot());
                                                var getLineZmaxCon = FireHydrantUtil.GetZMaxCon(upperPipe1);
                                                using (var moveTrans = new Transaction(Doc, "Transaction"))
                                                {
                                                    moveTrans.Start();
                                                    moveTrans.HandleError();
                                                    getLineZmaxCon.Origin = new XYZ(getLineZmaxCon.Origin.X, getLineZmaxCon.Origin.Y, projectLine.Z);
                                                    Doc.Delete(upperPipe.Id);
                                                    moveTrans.Commit();
                                                }
                                                // The deleted riser is taken out of the group list,
                                                // and the validity check that follows clears
                                                // upperPipe, so neither is reused below.
                                                groupPipes.Remove(upperPipe);
                                            }
                                        }
                                        else
                                            isHaveTopPipe = true;
                                        //判断uppipe是否有效
                                        if (!WaterPipe.IsValid(upperPipe, Doc))
                                            upperPipe = null;
                                        // belowFirstPipe1 is the valid riser, other than
                                        // upperPipe, whose end point (index 1) is highest.
                                        Pipe belowFirstPipe1 = null;
                                        double upperLevel1 = double.MinValue;
                                        foreach (var groupPipe in groupPipes)
                                        {
                                            if (!WaterPipe.IsValid(groupPipe, Doc))
                                                continue;

                                            if (upperPipe != null && groupPipe.Id == upperPipe.Id)
                                                continue;
                                            var upperLevel = groupPipe.GetCurve().GetEndPoint(1).Z;
                                            if (upperLevel > upperLevel1)
                                            {
                                                belowFirstPipe1 = groupPipe;
                                                upperLevel1 = upperLevel;
                                            }
                                        }
                                        Pipe belowFirstPipe2 = null;
                                        double upperLevel2 = double.MinValue;
                                        // belowFirstPipe2 is the highest riser that belongs to a
                                        // different loop side. In ring mode that means a different
                                        // "环管" flag; otherwise a different hydrant id. Because of
                                        // >=, an equal-height tie goes to the later riser in the
                                        // list.
                                        if (isRingPipe)
                                        {
                                            var ringType = belowFirstPipe1.GetParameter("环管").AsInteger();
                                            foreach (var groupPipe in groupPipes)
                                            {
                                                if (upperPipe != null && groupPipe.Id == upperPipe.Id)
                                                    continue;
                                                if (groupPipe.Id == belowFirstPipe1.Id)
                                                    continue;
                                                var upperLevel = groupPipe.GetCurve().GetEndPoint(1).Z;
                                                if (upperLevel >= upperLevel2)
                                                {
                                                    if (groupPipe.GetParameter("环管").AsInteger() == ringType)
                                                        continue;
                                                    belowFirstPipe2 = groupPipe;
                                                    upperLevel2 = upperLevel;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var xhsId = Convert.ToInt32(belowFirstPipe1.GetParameter("消火栓id").AsValueString());
                                            foreach (var groupPipe in groupPipes)
                                            {
                                                var upperLevel = groupPipe.GetCurve().GetEndPoint(1).Z;
                                                if (upperLevel >= upperLevel2)
                                                {
                                                    if (Convert.ToInt32(groupPipe.GetParameter("消火栓id").AsValueString()) == xhsId)
                                                        continue;
                                                    belowFirstPipe2 = groupPipe;
                                                    upperLevel2 = upperLevel;
                                                }
                                            }
                                        }
                                        var pipeStec = new List<Pipe>();
                                        pipeStec.Add(belowFirstPipe1);
                                        if (belowFirstPipe2 != null)
                                            pipeStec.Add(belowFirstPipe2);
                                        // allZ1 ends up as the lower of the two riser tops, and
                                        // getPipe names the taller riser. Tops at 30 ft and 27 ft
                                        // give getPipe1 and allZ1 = 27 ft; equal tops keep
                                        // getPipe2 and allZ1 = upperLevel1.
                                        var getPipe = "getPipe2";
                                        var allZ1 = upperLevel1;
                                        if (upperLevel1 > upperLevel2)
                                        {
                                            getPipe = "getPipe1";
                                            allZ1 = upperLevel2;
                                        }
                                        // A loop needs two risers; a group with only one moves on
                                        // to the next system.
                                        if (pipeStec.Count <= 1)
                                            continue;
                                        //获取楼层
                                        Level compareLevels = null;
                                        // Picks the level for the horizontal run: the first level
                                        // whose height and the next level's height bracket allZ1,
                                        // or the last level when none does. With heights 0, 3 and
                                        // 6 m and allZ1 = 4 m, the level at 3 m is chosen.
                                        var levelList = new List<Level>(getKeyValuePairs.Keys);
                                        for (int i = 0; i < levelList.Count; i++)
                                        {
                                            var wf1 = levelList[i];
                                            if (i + 1 == levelList.Count)
                                            {
                                                compareLevels = wf1;
                                                break;
                                            }
                                            var wf2 = levelList[i + 1];
                                            if (getKeyValuePairs[wf1] <= allZ1 && getKeyValuePairs[wf2] >= allZ1)
                                            {
                                                compareLevels = wf1;
                                                break;
                                            }
                                        }
                                        // Routes and creates the horizontal pipes between the tops
                                        // of the two risers on that level; the out value is the
                                        // level elevation, which is not used here.
                                        var pippellines = GetPipes(compareLevels, keyValuePair1.Key, mEPCurveType, upitPipes, pipeStec, out double allZ2);
                                        var getPipe1 = pipeStec.First();
                                        var getPipe2 = pipeStec.Last();
                                        MEPCurve figur = null;
                                        using (var trans = new Transaction(Doc, "Transaction"))
                                        {
                                            trans.Start();
                                            trans.HandleError();
                                            var firstNewPipe = pippellines.First();
                                            var lastNewPipe = pippellines.Last();
                                            // If the end pipes of the new run have become invalid,
                                            // IsInvalidPipe looks through the run for a
                                            // replacement near the corresponding riser's start
                                            // point.
                                            if (!WaterPipe.IsValid(firstNewPipe, Doc))
                                            {
                                                FireHydrantUtil.IsInvalidPipe(Doc, pippellines, pipeStec.First().GetCurve().GetEndPoint(0), ref firstNewPipe);
                                            }
                                            if (!WaterPipe.IsValid(lastNewPipe, Doc))
                                            {
                                                FireHydrantUtil.IsInvalidPipe(Doc, pippellines, pipeStec.Last().GetCurve().GetEndPoint(0), ref lastNewPipe);
                                            }
                                            // The taller riser takes a tee so the run joins it
                                            // part-way up, and figur receives the piece left with
                                            // a free connector. The shorter riser takes an elbow.
                                            // Without a top riser both ends are joined with
                                            // elbows.
                                            if (isHaveTopPipe)
                                            {
                                                MEPCurve element2 = null;
                                                if (getPipe == "getPipe1")
                                                {
                                                    element2 = getPipe1;
                                                    MEPCurveLinkUtils.NewElbowFitting(getPipe2, lastNewPipe, false);
                                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref element2, firstNewPipe, ref figur);
                                                    getPipe1 = element2 as Pipe;
                                                }
                                                else
                                                {
                                                    element2 = getPipe2;
                                                    MEPCurveLinkUtils.NewElbowFitting(getPipe1, firstNewPipe, false);
                                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref element2, lastNewPipe, ref figur);
                                                    getPipe2 = element2 as Pipe;
                                                }
                                            }
                                            else
                                            {
                                                MEPCurveLinkUtils.NewElbowFitting(getPipe2, lastNewPipe, false);
                                                MEPCurveLinkUtils.NewElbowFitting(getPipe1, firstNewPipe, false);
                                            }
                                            trans.Commit();
                                        }
                                        // The tee's free connector is lowered by 300 mm and an air
                                        // valve is placed and connected at that point.
                                        if (isHaveTopPipe)
                                        {
                                            var figurConnector = PipeUtils.GetNoConnectedCon(figur);
                                            var figurZp = figurConnector.Origin;
                                            using (var trans = new Transaction(Doc, "Transaction"))
                                            {
                                                trans.Start();
                                                trans.HandleError();
                                                figurConnector.Origin = new XYZ(figurZp.X, figurZp.Y, figurZp.Z - 300.MmToFoot());
                                                trans.Commit();
                                            }
                                            CreateevacutionInstance(figurConnector, figur as Pipe);
                                        }
                                        // A butterfly valve goes 150 mm below each loop riser's
                                        // highest connector. Each placement is committed by
                                        // GetInstance before InsertHPipeValve splits the riser for
                                        // it.
                                        var aimCon = GetAccesoriesPoint(getPipe1);
                                        var pressGageInstance = GetInstance(aimCon, butterflyValveSymbol);
                                        using (var trans = new Transaction(Doc, "Transaction"))
                                        {
                                            trans.Start();
                                            trans.HandleError();
                                            PipeUtils.InsertHPipeValve(getPipe1, Doc, pressGageInstance, true);
                                            trans.Commit();
                                        }
                                        var aimCon1 = GetAccesoriesPoint(getPipe2);
                                        var pressGageInstance1 = GetInstance(aimCon1, butterflyValveSymbol);
                                        using (var trans = new Transaction(Doc, "Transaction"))
                                        {
                                            trans.Start();
                                            trans.HandleError();
                                            PipeUtils.InsertHPipeValve(getPipe2, Doc, pressGageInstance1, true);
                                            trans.Commit();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A loop failure in one unit is reported with the unit name,
                                    // and the next unit continues.
                                    userMessage.AddLine(keyValuePair1.Key + "竖向成环失败");
                                    cathMessage.AddLine(ex.ExceptionMessage());
                                }
                            }
                        }
                        // The transfer and test-riser phases run for every unit, whether or not
                        // the loop phase logged errors.
                        foreach (var keyValuePair1 in hydrantCurves1)
                        {
                            // Grouping is repeated because the loop phase may have deleted or
                            // split risers.
                            var smePipeGroup1 = GroupSystemPipes(pipes, keyValuePair1.Value, out List<Pipe> upitPipes);
                            try
                            {
                                //立管转层
                                foreach (var item in smePipeGroup1)
                                {
                                    // Pairs risers that continue each other across a level: same
                                    // "环管" flag and hydrant id, with one riser's end Z matching
                                    // the other's start Z. A riser that already sits in any pair
                                    // is not paired again.
                                    var zlgPipes = item.Value;
                                    var transPipes = new List<TransferEntity>();
                                    foreach (var zlg in zlgPipes)
                                    {
                                        var zlgPEndEndPoint = zlg.GetCurve().GetEndPoint(1);
                                        var sortType = zlg.GetParameter("环管").AsInteger();
                                        var xhsId = Convert.ToInt32(zlg.GetParameter("消火栓id").AsValueString());
                                        var isHaveInTransPipes = false;
                                        foreach (var traZlg in transPipes)
                                        {
                                            foreach (var flagPipes in traZlg.keyValuePairs)
                                            {
                                                if (WaterPipe.IsExit(zlg, flagPipes.Value.ToList()))
                                                {
                                                    isHaveInTransPipes = true;
                                                    break;
                                                }
                                            }
                                            if (isHaveInTransPipes)
                                            {
                                                break;
                                            }
                                        }
                                        if (isHaveInTransPipes)
                                            continue;
                                        foreach (var corZlg in zlgPipes)
                                        {
                                            var corType = corZlg.GetParameter("环管").AsInteger();
                                            var corxhsId = Convert.ToInt32(corZlg.GetParameter("消火栓id").AsValueString());
                                            if (zlg.Id == corZlg.Id || sortType != corType || xhsId != corxhsId)
                                                continue;
                                            // The match uses IsEquals with 5 as its second
                                            // argument, not exact equality.
                                            if (zlgPEndEndPoint.Z.IsEquals(corZlg.GetCurve().GetEndPoint(0).Z, 5))
                                            {
                                                var isinTransPipes = false;
                                                // A pair joins an existing TransferEntity with the
                                                // same hydrant id only if that entity already holds
                                                // a key other than this flag; otherwise the pair is
                                                // dropped. A new hydrant id starts a new entity
                                                // keyed by the flag.
                                                foreach (var transPip in transPipes)
                                                {
                                                    if (xhsId == transPip.Id)
                                                    {
                                                        var hasOtherFlag = false;
                                                        foreach (var flagPipes in transPip.keyValuePairs)
                                                        {
                                                            if (flagPipes.Key != sortType)
                                                            {
                                                                hasOtherFlag = true;
                                                                break;
                                                            }
                                                        }
                                                        if (hasOtherFlag)
                                                        {
                                                            var pairPipes = new List<Pipe>();
                                                            pairPipes.Add(zlg);
                                                            pairPipes.Add(corZlg);
                                                            transPip.keyValuePairs.Add(sortType, pairPipes);
                                                        }
                                                        isinTransPipes = true;
                                                        break;
                                                    }
                                                }
                                                if (!isinTransPipes)
                                                {
                                                    var transPipes1 = new Dictionary<int, List<Pipe>>();
                                                    var pipeses = new List<Pipe>();
                                                    pipeses.Add(zlg);
                                                    pipeses.Add(corZlg);
                                                    transPipes1.Add(sortType, pipeses);
                                                    var transPip = new TransferEntity(xhsId, transPipes1);
                                                    transPipes.Add(transPip);
                                                }
                                            }
                                        }
                                    }
                                    foreach (var item1 in transPipes)
                                    {
                                        foreach (var item2 in item1.keyValuePairs)
                                        {
                                            // The pair is ordered by start Z, so getPipe1 is the
                                            // lower riser and getPipe2 the upper one.
                                            var sortedPipes = item2.Value.ToList().OrderBy(x => x.GetCurve().GetEndPoint(0).Z).ToList();
                                            var getPipe1 = sortedPipes.First();
                                            var getPipe2 = sortedPipes.Last();
                                            var getLevelZ = getPipe1.GetCurve().GetEndPoint(1).Z;
                                            Level getLevel = null;
                                            // The routing level is the one whose recorded height
                                            // equals the lower riser's top Z exactly; if none
                                            // matches, getLevel stays null when passed to
                                            // GetPipes.
                                            foreach (var levelAndZ in getKeyValuePairs)
                                            {
                                                if (levelAndZ.Value == getLevelZ)
                                                {
                                                    getLevel = levelAndZ.Key;
                                                    break;
                                                }
                                            }
                                            // Builds the horizontal offset run on that level;
                                            // allZ2 comes back as the level elevation.
                                            var pippellines = GetPipes(getLevel, keyValuePair1.Key, mEPCurveType, upitPipes, sortedPipes, out double allZ2);
                                            using (var trans = new Transaction(Doc, "Transaction"))
                                            {
                                                trans.Start();
                                                trans.HandleError();
                                                var z1 = pippellines.First().GetCurve().GetEvaluate().Z;
                                                // The two nearest connectors of the pair are treated
                                                // as belonging to getPipe1 and getPipe2. The lower
                                                // one is moved to the new run's height and the upper
                                                // one to 1100 mm above the level. With a level at
                                                // 3000 mm, the upper riser starts at 4100 mm.
                                                var aimCons = ConnectorUtil.GetMinCon(getPipe1, getPipe2);
                                                var currentLoca1 = aimCons[0].Origin;
                                                var moveToLoca1 = new XYZ(currentLoca1.X, currentLoca1.Y, z1);
                                                WaterPipe.MovePipeCon(getPipe1, currentLoca1, moveToLoca1);
                                                var currentLoca2 = aimCons[1].Origin;
                                                var moveToLoca2 = new XYZ(currentLoca2.X, currentLoca2.Y, allZ2 + 1100.MmToFoot());
                                                WaterPipe.MovePipeCon(getPipe2, currentLoca2, moveToLoca2);
                                                // The lower riser always takes an elbow. The upper
                                                // riser takes an elbow when it is a ring riser ("环管"
                                                // = 1), otherwise an automatic tee that shares the
                                                // tee state kept across the command.
                                                MEPCurveLinkUtils.NewElbowFitting(pippellines.First(), getPipe1, false);
                                                var absPipe8 = getPipe2 as MEPCurve;
                                                var absPipe9 = pippellines.Last() as MEPCurve;

                                                if (absPipe8.GetParameter("环管").AsInteger() == 1)
                                                {
                                                    MEPCurveLinkUtils.NewElbowFitting(absPipe8, absPipe9, false);
                                                }
                                                else
                                                {
                                                    MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref absPipe8, ref absPipe9, ref autoTeeFitting, ref autoTeeCount);
                                                }

                                                trans.Commit();
                                            }
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Transfer failures are reported per unit; the test-riser step
                                // below still runs for the same unit.
                                userMessage.AddLine(keyValuePair1.Key + "立管转层失败");
                                cathMessage.AddLine(ex.ExceptionMessage());
                            }

                            try
                            {
                                foreach (var item in smePipeGroup1)
                                {
                                    var pipes1 = item.Value;
                                    foreach (var pipe in pipes1)
                                    {
                                        // Risers whose stored hydrant id is 0 are joined
                                        // horizontally to the nearest horizontal pipe inside the
                                        // public rooms.
                                        if (Convert.ToInt32(pipe.GetParameter("消火栓id").AsValueString()) == 0)
                                        {
                                            var pipeEndPoint = pipe.GetCurve().GetEndPoint(0);
                                            var pipeLocZ = pipeEndPoint.Z;
                                            Level getLevel = null;
                                            var levelList = new List<Level>(getKeyValuePairs.Keys);
                                            // Level lookup for this riser: the first level whose
                                            // next level's height is at or above the riser start.
                                            // With heights 0, 3 and 6 m and a start at 3 m, the
                                            // level at 0 is chosen; past the last pair, the last
                                            // level is used.
                                            for (int i = 0; i < levelList.Count; i++)
                                            {
                                                var wf1 = levelList[i];
                                                if (i + 1 == levelList.Count)
                                                {
                                                    getLevel = wf1;
                                                    break;
                                                }
                                                var wf2 = levelList[i + 1];
                                                if (getKeyValuePairs[wf2] >= pipeLocZ)
                                                {
                                                    getLevel = wf1;
                                                    break;
                                                }
                                            }
                                            var levelZ = getLevel.Elevation;
                                            var viewPlan = getLevel.GetViewPlan(Doc, null, "给排水建模平面");
                                            // Pipes whose reference level is this level; they
                                            // supply the candidate targets for the connection.
                                            var firstLevelPipes = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeCurves).OfClass(typeof(Pipe)).Cast<Pipe>().Where(x => x.ReferenceLevel.Id == getLevel.Id).ToList();
                                            // Public rooms of the unit on this level give a closed
                                            // outer boundary, set to the level elevation, for
                                            // filtering targets.
                                            var getRooms = FireHydrantUtil.GetPublicRooms(Doc, viewPlan, keyValuePair1.Key);
                                            var roomCurves = JtRoom.GetMaxBounds(getRooms, Doc, viewPlan);
                                            roomCurves.SetCurvesZ(levelZ);
                                            roomCurves.HandleCurves();
                                            roomCurves.GetCloseCurves();
                                            var sameZCurves = new List<Curve>();
                                            var sameZPipe = new List<Pipe>();
                                            var sameZ = -1d;
                                            // Horizontal pipes whose point lies inside the room
                                            // boundary become targets. sameZ keeps the offset of
                                            // the last one found, and the new run is created at
                                            // that offset; it stays -1 if none is found.
                                            foreach (var pipe1 in firstLevelPipes)
                                            {
                                                if (pipe1.IsZMepCurve())
                                                    continue;
                                                var curvResource = pipe1.GetCurve().GetEvaluate().UniteZ(levelZ);
                                                if (curvResource.IsInPolygon(roomCurves, false))
                                                {
                                                    sameZCurves.Add(pipe1.GetCurve());
                                                    sameZ = pipe1.GetElementOffset();
                                                    sameZPipe.Add(pipe1);
                                                }
                                            }
                                            // Target curves are moved to the riser's start height
                                            // so the path search runs in one plane.
                                            sameZCurves.SetCurvesZ(pipeLocZ);
                                            var wallAndBoxLines = FireHydrantUtil.WallAndBoxLines(Doc, commandData, getRooms, levelZ);
                                            roomCurves.LineGroupSorting();
                                            var newRoomCurves = new List<Curve>();
                                            // The room boundary is offset by 200 mm, and the
                                            // offset curves are used to find the wall rectangles
                                            // around the rooms.
                                            roomCurves.CreateViaOffset(200.MmToFoot(), false, ref newRoomCurves);

                                            var wallRectangle = FireHydrantUtil.GetWallRectangle(Doc, wallAndBoxLines, newRoomCurves);
                                            // Passing null room pipes means only the unit's risers
                                            // become obstacles.
                                            var pipeBounds1 = PipeBounds(null, upitPipes, levelZ, out List<Pipe> needBoxPipes);

                                            var pipeBoxLines = PipeBoxLines(needBoxPipes, upitPipes, levelZ);
                                            var boundCurvesBak = FireHydrantUtil.GetBoundCurves(Doc, pipeBounds1, roomCurves, wallRectangle, viewPlan);
                                            boundCurvesBak.HandleCurves();
                                            // The narrowest clear width between the bounding lines
                                            // decides how far obstacles are padded: half of it
                                            // around the risers being joined.
                                            var minClearWidth = FireHydrantUtil.GetMinWidth(boundCurvesBak.GetLinesByCurves());
                                            var pipeIn = new List<Pipe>();
                                            pipeIn.Add(pipe);
                                            var pipeBounds2 = PipeBounds2(needBoxPipes, pipeIn, levelZ, minClearWidth / 2);
                                            var boundCurves = FireHydrantUtil.GetBoundCurves(Doc, pipeBounds2, roomCurves, wallRectangle, viewPlan);
                                            boundCurves.HandleCurves();
                                            boundCurves.SetCurvesZ(pipeLocZ);
                                            // The grid is built around the riser start, and
                                            // GetPath finds a route to the nearest target;
                                            // locClosrPoint receives the point reached on the
                                            // target.
                                            var pointGroup = SafePath.GetMapData(Doc, viewPlan, boundCurves, minClearWidth, pipeEndPoint);
                                            var route = SafePath.GetPath(Doc, pipeEndPoint, sameZCurves, pointGroup, out XYZ locClosrPoint, minClearWidth, 200, SearchType.SearchLine);
                                            // A small range around locClosrPoint is added to the
                                            // obstacles and a second grid is built from that
                                            // point, so GetRouts can search from both ends.
                                            var locSearchCurve = FireHydrantUtil.PipelineRange(minClearWidth / 2, locClosrPoint);
                                            pipeBounds2.Add(locSearchCurve);
                                            var boundCurves1 = FireHydrantUtil.GetBoundCurves(Doc, pipeBounds2, roomCurves, wallRectangle, viewPlan);
                                            boundCurves1.HandleCurves();
                                            boundCurves1.SetCurvesZ(pipeLocZ);
                                            var pointGroupBak = SafePath.GetMapData(Doc, viewPlan, boundCurves1, minClearWidth, locClosrPoint);
                                            var pipeBoxLines1 = PipeBoxLines(needBoxPipes, pipeIn, levelZ, 2);
                                            var getRoutesCurves = new List<Curve>();
                                            getRoutesCurves.AddRange(pipeBoxLines1);
                                            getRoutesCurves.AddRange(wallRectangle.MergeCollection());
                                            // GetRouts compares the routes searched from each end
                                            // and returns the chosen chain of lines.
                                            var getLines = GetRouts(pointGroup, pointGroupBak, pipeEndPoint, locClosrPoint, wallAndBoxLines, pipeBoxLines, pipeBoxLines1, minClearWidth, boundCurves, getRoutesCurves);

                                            // Squares off shallow angles at both ends of the route
                                            // before pipes are created.
                                            SetTestLines(ref getLines);

                                            var systemType = WaterPipe.GetMepSystemType(pipes1.First(), Doc);

                                            // Pipes are created along the route on this level at
                                            // the offset taken from the target pipes.
                                            var pipesL = FireHydrantUtil.CreatePipes(Doc, getLines, systemType, mEPCurveType, getLevel, sameZ);
                                            using (var ctrans__ = new Transaction(Doc, "Transaction"))
                                            {
                                                ctrans__.Start();
                                                ctrans__.HandleError();
                                                var figurs1 = pipesL.First();
                                                // The first route pipe is elbowed to the riser; the
                                                // target is the horizontal pipe nearest
                                                // locClosrPoint.
                                                MEPCurveLinkUtils.NewElbowFitting(figurs1, pipe, false);
                                                Pipe sameZPipeResult1 = null;
                                                var sameZDis = double.MaxValue;
                                                foreach (var sameZPip in sameZPipe)
                                                {
                                                    var distance = sameZPip.GetCurve().GetLine().Distance(locClosrPoint);
                                                    if (distance < sameZDis)
                                                    {
                                                        sameZDis = distance;
                                                        sameZPipeResult1 = sameZPip;
                                                    }
                                                }
                                                var connector1 = WaterPipe.GetNearPointCon(sameZPipeResult1, locClosrPoint);
                                                var lastEndLine1 = pipesL.Last();
                                                // If the last route pipe is parallel to the target,
                                                // the fitting at the target's near end is deleted
                                                // and a tee joins the route to the pipe that was
                                                // behind it. Otherwise the last route pipe is
                                                // shifted 400 mm along the target's direction,
                                                // measured from its near connector to its other one,
                                                // before the tee is made.
                                                if (sameZPipeResult1.IsParallel(lastEndLine1, true))
                                                {
                                                    var ids1 = PipeUtils.GetConIdsByOnePipe(sameZPipeResult1, connector1);
                                                    var famiy1 = Doc.GetElement(ids1.First()) as FamilyInstance;
                                                    using (var sta = new SubTransaction(Doc))
                                                    {
                                                        sta.Start();
                                                        Doc.Delete(famiy1.Id);
                                                        sta.Commit();
                                                    }
                                                    MEPCurve element1 = lastEndLine1;
                                                    MEPCurve element2 = sameZPipeResult1;
                                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref element1, (Doc.GetElement(ids1.Last()) as Pipe), ref element2);
                                                }
                                                else
                                                {
                                                    var connector21 = PipeUtils.GetOtherCon(sameZPipeResult1, connector1);
                                                    var connector3 = WaterPipe.GetNearPointCon(lastEndLine1, locClosrPoint);
                                                    var connector41 = PipeUtils.GetOtherCon(lastEndLine1, connector3);
                                                    var moveLine = Line.CreateBound(connector1.Origin, connector21.Origin);
                                                    var normaMove = moveLine.Direction.GetNormal();
                                                    using (var sta = new SubTransaction(Doc))
                                                    {
                                                        sta.Start();
                                                        ElementTransformUtils.MoveElement(Doc, lastEndLine1.Id, normaMove * 400.MmToFoot());
                                                        sta.Commit();
                                                    }
                                                    MEPCurve figurs = sameZPipeResult1;
                                                    MEPCurve lastEndLine = null;
                                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref figurs, lastEndLine1, ref lastEndLine);
                                                }
                                                ctrans__.Commit();
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure for these risers is reported with the unit name.
                                userMessage.AddLine(keyValuePair1.Key + "试验消火栓立管转层失败");
                                cathMessage.AddLine(ex.ExceptionMessage());
                            }
                        }
                        try
                        {
                            // Everything below runs only when at least one test hydrant exists,
                            // and it uses only the first one.
                            if (tripFamilyInstances.Count > 0)
                            {
                                var testTrips = tripFamilyInstances.First();
                                var level = Doc.GetElement(testTrips.LevelId) as Level;
                                var xyzPoint = (testTrips.Location as LocationPoint).Point;
                                // The base pipe is the pipe, of any kind, whose line is closest to
                                // the test hydrant's location point.
                                var basePipes = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeCurves).OfClass(typeof(Pipe)).Cast<Pipe>().Where(x => x != null).ToList();
                                Pipe basePipe = null;
                                Line lineBase = null;
                                double disBase = double.MaxValue;
                                foreach (var item in basePipes)
                                {
                                    var line = item.GetCurve().GetLine();
                                    var dis = line.Distance(xyzPoint);
                                    if (dis < disBase)
                                    {
                                        disBase = dis;
                                        basePipe = item;
                                        lineBase = line;
                                    }
                                }
                                XYZ newpoint = null;
                                // newpoint is the first hydrant connector whose Z axis is not
                                // vertical, i.e. the side outlet; it is projected onto the base
                                // pipe's line to give basePE.
                                foreach (Connector item1 in testTrips.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (!item1.CoordinateSystem.BasisZ.IsEqual(XYZ.BasisZ, 0.001))
                                    {
                                        newpoint = item1.Origin;
                                        break;
                                    }
                                }
                                var basePE = lineBase.Project(newpoint).XYZPoint;
                                var basePipeConBuse = FireHydrantUtil.GetZMaxCon(basePipe);
                                using (var trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    // The base pipe's highest connector is moved to 1000 mm above
                                    // basePE; if that connector is left unconnected, it receives
                                    // an air valve on the lowest stored level.
                                    WaterPipe.MovePipeCon(basePipe, basePipeConBuse.Origin, new XYZ(basePE.X, basePE.Y, basePE.Z + 1000.MmToFoot()));
                                    trans.Commit();
                                }
                                if (!basePipeConBuse.IsConnected)
                                {
                                    CreateevacutionInstance(basePipeConBuse, basePipe, levels1.First());
                                }
                                var meterF = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "压力表");
                                var drainVavlecF = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "泄水阀");
                                // The gauge and drain valve symbols are activated in their own
                                // transaction, since activation must be done before GetInstance
                                // places them.
                                using (var trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    if (!meterF.IsActive)
                                        meterF.Activate();
                                    if (!drainVavlecF.IsActive)
                                        drainVavlecF.Activate();
                                    trans.Commit();
                                }
                                // Vertical layout below basePE: gauge at 220 mm below, branch
                                // start at 440 mm, branch turns 300 mm horizontally along the
                                // direction from the side outlet toward basePE, drain pipe runs
                                // down 250 mm to 690 mm, and the drain valve sits 150 mm down that
                                // pipe, at 590 mm.
                                var meterP = new XYZ(basePE.X, basePE.Y, (basePE.Z - 220.MmToFoot()));
                                var meter = GetInstance(meterP, meterF, levels1.First());
                                using (var trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    PipeUtils.InsertHPipeValve(basePipe, Doc, meter, true);
                                    trans.Commit();
                                }
                                var shuiZLPoint = new XYZ(meterP.X, meterP.Y, meterP.Z - 220.MmToFoot());
                                var llwqLoc = shuiZLPoint.GetExtendPoint(Line.CreateBound(newpoint, basePE).Direction, 300.MmToFoot());
                                var drainGateLOc = llwqLoc.GetExtendPoint(XYZ.BasisZ.Negate(), 250.MmToFoot());
                                var lztLoc = llwqLoc.GetExtendPoint(XYZ.BasisZ.Negate(), 150.MmToFoot());
                                Pipe drawPipe2 = null;
                                using (var trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    using (var str = new SubTransaction(Doc))
                                    {
                                        str.Start();
                                        // Both 25 mm branch pipes take the base pipe's system.
                                        // They are elbowed together and teed into the base pipe
                                        // within one sub-transaction.
                                        var pipe1 = WaterPipe.CreatePipe(Doc, WaterPipe.GetMepSystemType(basePipe, Doc), mEPCurveType, level, shuiZLPoint, llwqLoc, 25.MmToFoot());
                                        drawPipe2 = WaterPipe.CreatePipe(Doc, WaterPipe.GetMepSystemType(basePipe, Doc), mEPCurveType, level, llwqLoc, drainGateLOc, 25.MmToFoot());
                                        MEPCurveLinkUtils.NewElbowFitting(pipe1, drawPipe2, false);
                                        MEPCurve getElement1 = basePipe;
                                        MEPCurve getElement2 = null;
                                        MEPCurveLinkUtils.NewTeeFitting(Doc, ref getElement1, pipe1, ref getElement2);
                                        str.Commit();
                                    }
                                    trans.Commit();
                                }
                                // The drain valve is placed on the vertical branch pipe, and then
                                // a butterfly valve goes 150 mm below the base pipe's highest
                                // connector.
                                var drainGateInstance = GetInstance(lztLoc, drainVavlecF, levels1.First());
                                using (var trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    PipeUtils.InsertHPipeValve(drawPipe2, Doc, drainGateInstance, true);
                                    trans.Commit();
                                }
                                var accCon = GetAccesoriesPoint(basePipe);
                                var pressGageInstance1 = GetInstance(accCon, butterflyValveSymbol, levels1.First());
                                using (var trans = new Transaction(Doc, "Transaction"))
                                {
                                    trans.Start();
                                    trans.HandleError();
                                    PipeUtils.InsertHPipeValve(basePipe, Doc, pressGageInstance1, true);
                                    trans.Commit();
                                }
                            }
                        }
                        catch (Exception ex1)
                        {
                            // A failure anywhere in the accessory steps stops the remaining ones
                            // and is reported as one notice.
                            userMessage.AddLine("压力表,泄水阀创建失败");
                            cathMessage.AddLine(ex1.ExceptionMessage());
                        }
                    }
                    // Merges every committed transaction into a single undo step.
                    tg.Assimilate();
                }
            }
            catch (Exception ex)
            {
                cathMessage.AddLine(ex.ExceptionMessage());
            }
            // Logging and the user dialog happen after the group is closed, so they run whether
            // the work succeeded, returned early from the group or failed.
            if (cathMessage.Length > 0)
            {
                debugLog.Error(cathMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage?.ToString() ?? "");

            }
            return Result.Succeeded;

        }
        /// <summary>
        /// 部分线段之间存在角度过小的情况 在此做处理
        /// </summary>
        /// <param name="getLines"></param>
        public void SetTestLines(ref List<Line> getLines)
        {
            // A route with fewer than two lines is left unchanged. Both ends are checked even when
            // the list has exactly two lines, so one pair can be adjusted twice.
            if (getLines.Count > 1)
            {
                var no_1 = false;
                // GetAngle is compared for exact equality with 0, 90, 180 and 270; any other value
                // between the first two lines triggers the adjustment.
                if (getLines[0].GetAngle(getLines[1]) != 90 && getLines[0].GetAngle(getLines[1]) != 270 && getLines[0].GetAngle(getLines[1]) != 180 && getLines[0].GetAngle(getLines[1]) != 0)
                {
                    no_1 = true;
                }
                if (no_1)
                {
                    // The start of the first line is projected onto the second line's line. The
                    // first line becomes start→foot and the second foot→its own end, so the first
                    // turn becomes square.
                    var line1 = getLines[0];
                    var line2 = getLines[1];
                    var point = line1.GetEndPoint(0);
                    var pointLine = point.GetProject(line2);
                    getLines[0] = Line.CreateBound(point, pointLine);
                    getLines[1] = Line.CreateBound(pointLine, line2.GetEndPoint(1));
                }
                var no_2 = false;
                var count = getLines.Count() - 1;
                var cou = count - 1;
                if (getLines[count].GetAngle(getLines[cou]) != 90 && getLines[count].GetAngle(getLines[cou]) != 270 && getLines[count].GetAngle(getLines[cou]) != 180 && getLines[count].GetAngle(getLines[cou]) != 0)
                {
                    no_2 = true;
                }
                if (no_2)
                {
                    // The end of the last line is projected onto the second-to-last line. That
                    // line is cut to end at the foot, and the last line runs from the foot to the
                    // original end.
                    var line1 = getLines[count];
                    var line2 = getLines[cou];
                    var point = line1.GetEndPoint(1);
                    var pointLine = point.GetProject(line2);
                    getLines[count] = Line.CreateBound(pointLine, point);
                    getLines[cou] = Line.CreateBound(line2.GetEndPoint(0), pointLine);
                }
            }
        }
        /// <summary>
        /// 将支管按系统分组
        /// </summary>
        /// <param name="pipes"></param>
        /// <param name="curves"></param>
        /// <param name="unitPipes"></param>
        public Dictionary<string, List<Pipe>> GroupSystemPipes(List<Pipe> pipes, List<Curve> curves, out List<Pipe> unitPipes)
        {
            // Every boundary curve is assumed to share the first curve's Z; each riser's start
            // point is flattened to that Z before the point-in-polygon test.
            var curveZ = curves.First().GetEvaluate().Z;
            unitPipes = new List<Pipe>();
            foreach (var item in pipes)
            {
                if (!WaterPipe.IsValid(item, Doc))
                    continue;
                var location = (item.Location as LocationCurve).Curve.GetEndPoint(0).UniteZ(curveZ);
                if (location.IsInPolygon(curves, false))
                {
                    unitPipes.Add(item);
                }
            }
            var keyValue = new Dictionary<string, List<Pipe>>();
            // The unit's risers are grouped by system abbreviation. The same list is also returned
            // through unitPipes for use as obstacles.
            foreach (var item in unitPipes)
            {
                var systemPre = WaterPipe.GetMepSystemAbbreviate(item, Doc);
                if (keyValue.ContainsKey(systemPre))
                {
                    keyValue[systemPre].Add(item);
                }
                else
                {
                    var newPipes = new List<Pipe>();
                    newPipes.Add(item);
                    keyValue.Add(systemPre, newPipes);
                }
            }
            return keyValue;
        }

        /// <summary>
        /// Routes and creates the horizontal pipes that join the first and last risers of
        /// samezPipes on getLevel. The boundary is built from the unit's public rooms, the
        /// obstacles are the risers padded by clear width, and GetRouts picks the route. ZLevel
        /// returns the level elevation.
        /// </summary>
        public List<Pipe> GetPipes(Level getLevel, string unitName, MEPCurveType mEPCurveType, List<Pipe> unitPipes, List<Pipe> samezPipes, out double ZLevel)
        {
            var viewPlan = getLevel.GetViewPlan(Doc, null, "给排水建模平面");
            var levelZ = getLevel.Elevation;
            ZLevel = levelZ;
            //获取顶层高度
            var topLevel = getLevel.GetTopLevel(Doc);
            var levelZ1 = 0d;
            if (topLevel != null)
            {
                levelZ1 = topLevel.Elevation;
            }
            //获取户内 和 部分公区
            var roomPipes = new List<Element>();
            var publicRoomsgetLevel = new List<Room>();
            // Room boundary for the unit; plumbing-well pipes are also added to roomPipes when a
            // riser stands in that well.
            var roomCurves = GetMaxBounds(viewPlan, unitName, samezPipes, levelZ, ref roomPipes, ref publicRoomsgetLevel);
            var wallAndBoxLines = FireHydrantUtil.WallAndBoxLines(Doc, commandData, publicRoomsgetLevel, levelZ);
            var wallRectangle = FireHydrantUtil.GetWallRectangle(Doc, wallAndBoxLines, roomCurves);

            var pipeBounds = PipeBounds(roomPipes, unitPipes, levelZ, out List<Pipe> needBoxPipes);
            var pipeBoxLines = PipeBoxLines(needBoxPipes, samezPipes, levelZ);
            var boundCurvesBak = FireHydrantUtil.GetBoundCurves(Doc, pipeBounds, roomCurves, wallRectangle, viewPlan);
            // Merging bounding curves within 0.001 ft first gives GetMinWidth a clean set of
            // lines.
            JtCurve.Merge(ref boundCurvesBak, 0.001);
            var minClearWidth = FireHydrantUtil.GetMinWidth(boundCurvesBak.GetLinesByCurves());
            //获取添加偏移值得线集合
            var pipeBounds1 = PipeBounds2(needBoxPipes, samezPipes, levelZ, minClearWidth / 2);
            var boundCurves = FireHydrantUtil.GetBoundCurves(Doc, pipeBounds1, roomCurves, wallRectangle, viewPlan);
            JtCurve.Merge(ref boundCurves, 0.001);
            // Route ends are the top end points of the first and last risers, flattened to the
            // level elevation.
            var pipeStart = samezPipes.First().GetCurve().GetEndPoint(1).UniteZ(levelZ);
            var pipeEnd = samezPipes.Last().GetCurve().GetEndPoint(1).UniteZ(levelZ);
            // Each end gets its own copy of the bounding curves, so each map is built from a
            // separate curve list.
            var boundCurvesStart = boundCurves.CopyCurves();
            var boundCurvesEnd = boundCurves.CopyCurves();
            var pointGroupStart = SafePath.GetMapData(Doc, viewPlan, boundCurvesStart, minClearWidth, pipeStart);
            var pointGroupEnd = SafePath.GetMapData(Doc, viewPlan, boundCurvesEnd, minClearWidth, pipeEnd);
            //获取顺流搜索的阻隔线段集合
            var pipeBoxLines1 = PipeBoxLines(needBoxPipes, samezPipes, levelZ, 2);
            var getRouteCurves = new List<Curve>();
            getRouteCurves.AddRange(pipeBoxLines1);
            getRouteCurves.AddRange(wallRectangle.MergeCollection());
            var getLines = GetRouts(pointGroupStart, pointGroupEnd, pipeStart, pipeEnd, wallAndBoxLines, pipeBoxLines, pipeBoxLines1, minClearWidth, boundCurves, getRouteCurves);
            // The pipes are offset 500 mm below the level above. With a level at 3000 mm and the
            // level above at 6000 mm, the offset is 2500 mm; with no level above, the upper height
            // is taken as 0.
            var structureBoolders = levelZ1 - levelZ - 500.MmToFoot();
            var systemType = WaterPipe.GetMepSystemType(samezPipes.First(), Doc);

            var pipesL = FireHydrantUtil.CreatePipes(Doc, getLines, systemType, mEPCurveType, getLevel, structureBoolders);
            return pipesL;
        }

        /// <summary>
        /// 求得两点间的水平路由
        /// </summary>
        /// <param name="pointGroups"></param>
        /// <param name="pointGroups1"></param>
        /// <param name="startPoint"></param>
        /// <param name="enPoint"></param>
        /// <param name="wallAndBoxLines"></param>
        /// <param name="pipeBoxLines"></param>
        /// <param name="pipeBoxLines2"></param>
        /// <param name="minClearWidth"></param>
        /// <param name="newRoomCurves"></param>
        /// <param name="pipeAndWallLines"></param>
        /// <returns></returns>
        public List<Line> GetRouts(MapDataInfo pointGroups, MapDataInfo pointGroups1, XYZ startPoint, XYZ enPoint, Dictionary<ElementId, List<Line>> wallAndBoxLines, List<Line> pipeBoxLines, List<Line> pipeBoxLines2, int minClearWidth, List<Curve> newRoomCurves, List<Curve> pipeAndWallLines)
        {
            //障碍物线
            var obstacle = new List<Line>();
            // Every wall and box line is flattened into one obstacle list, used to count crossings
            // when routes are scored.
            foreach (var item in wallAndBoxLines)
            {
                obstacle.AddRange(item.Value);
            }
            // First pass, searching from startPoint to enPoint on the first map. If no path
            // exists, paths are tried between every pair of usable points found around each end,
            // and the results are merged into pathTypeDc1 by key.
            var pathTypeDc1 = SafePath.GetPointGroupTypePaths(Doc, startPoint, enPoint, pointGroups, minClearWidth);
            if (pathTypeDc1.Count == 0)
            {
                var myRouteXyzs = FireHydrantUtil.GetusablePoints(pointGroups, startPoint, minClearWidth, newRoomCurves, pipeAndWallLines);
                var reRouteXyzs = FireHydrantUtil.GetusablePoints(pointGroups, enPoint, minClearWidth, newRoomCurves, pipeAndWallLines);
                foreach (var locxyz in myRouteXyzs)
                {
                    foreach (var redxyz in reRouteXyzs)
                    {
                        if (locxyz.IsEqual(redxyz, 0.001))
                            continue;
                        var getRouteXyzTypes = SafePath.GetPointGroupTypePaths(Doc, locxyz, redxyz, pointGroups, minClearWidth);
                        foreach (var item in getRouteXyzTypes)
                        {
                            var isHave = false;
                            var pathAstStep = new List<PointGroupResultData>();
                            // When a key already exists, a new candidate is collected once if its
                            // line set differs from at least one stored path of that key and is
                            // not already collected. Otherwise the new key and its paths are added
                            // as they are.
                            foreach (var ist in pathTypeDc1)
                            {
                                if (item.Key == ist.Key)
                                {
                                    isHave = true;
                                    foreach (var astrip in item.Value)
                                    {
                                        var asLine = FireHydrantUtil.GetNewLines(astrip.AstirsLines);
                                        foreach (var ast in ist.Value)
                                        {
                                            var otherPathLines = FireHydrantUtil.GetNewLines(ast.AstirsLines);
                                            if (otherPathLines.IsEqual(asLine))
                                                continue;
                                            var isCollect = true;
                                            foreach (var pathStep in pathAstStep)
                                            {
                                                var pathL = FireHydrantUtil.GetNewLines(pathStep.AstirsLines);
                                                if (pathL.IsEqual(asLine))
                                                {
                                                    isCollect = false;
                                                    break;
                                                }
                                            }
                                            if (isCollect)
                                                pathAstStep.Add(astrip);
                                        }
                                    }
                                    ist.Value.AddRange(pathAstStep);
                                    break;
                                }
                            }
                            if (!isHave)
                            {
                                pathTypeDc1.Add(item.Key, item.Value);
                            }
                        }
                    }
                }
            }
            // The key of the path group to use is taken from the collected groups, whether or not
            // any paths were found.
            var minPathKey = FireHydrantUtil.GetPointGroupType(pathTypeDc1);
            //得到自己组合的结果
            var lastLines = new List<Line>();
            if (pathTypeDc1.Count != 0)
            {
                var dicValueRoute = pathTypeDc1[minPathKey];
                var routeShows = new List<SelectLinesClass>();
                foreach (var item in dicValueRoute)
                {
                    var myAstClone = item.AstirsLines;
                    var newLines = FireHydrantUtil.GetNewLines(myAstClone);
                    //将起始点加上
                    if (newLines.Count == 0)
                    {
                        continue;
                    }
                    // Each candidate is extended with lines from startPoint to its first point and
                    // from its last point to enPoint, then adjusted by SetRoute.
                    var routeStart = Line.CreateBound(startPoint, myAstClone.First().Start);
                    var routeEnd = Line.CreateBound(myAstClone.Last().End, enPoint);
                    FireHydrantUtil.SetRoute(routeStart, routeEnd, startPoint, enPoint, wallAndBoxLines, pipeBoxLines2, ref newLines);
                    var isExit = FireHydrantUtil.IsExit(newLines, wallAndBoxLines);
                    var ise = GsPipesCmd.FightCount(newLines, pipeBoxLines);
                    var isStart = FireHydrantUtil.IsLessLine(newLines);
                    //不与其他管道打架，不穿墙，不折弯
                    if (!isExit && ise == -1)
                    {
                        var alLine = 0.0d;
                        foreach (var we in newLines)
                        {
                            alLine += we.Length;
                        }
                        if (isStart)
                        {
                            continue;
                        }
                        var intter = GsPipesCmd.FightCount(newLines, obstacle);
                        routeShows.Add(new SelectLinesClass(newLines, newLines.Count - 1, intter, alLine));
                    }
                }
                if (routeShows.Count != 0)
                {
                    FireHydrantUtil.GetLastLines(routeShows, ref lastLines);
                }
            }
            //得到建筑标高的路由结果
            var pathTypeDc2 = SafePath.GetPointGroupTypePaths(Doc, enPoint, startPoint, pointGroups1, minClearWidth);
            if (pathTypeDc2.Count == 0)
            {
                var myRouteXyzs = FireHydrantUtil.GetusablePoints(pointGroups1, enPoint, minClearWidth, newRoomCurves, pipeAndWallLines);
                var reRouteXyzs = FireHydrantUtil.GetusablePoints(pointGroups1, startPoint, minClearWidth, newRoomCurves, pipeAndWallLines);
                foreach (var locxyz in myRouteXyzs)
                {
                    foreach (var redxyz in reRouteXyzs)
                    {
                        if (locxyz.IsEqual(redxyz, 0.001))
                            continue;
                        var getRouteXyzTypes = SafePath.GetPointGroupTypePaths(Doc, locxyz, redxyz, pointGroups1, minClearWidth);
                        foreach (var item in getRouteXyzTypes)
                        {
                            var isHave = false;
                            var pathAstStep = new List<PointGroupResultData>();
                            foreach (var ist in pathTypeDc2)
                            {
                                if (item.Key == ist.Key)
                                {
                                    isHave = true;
                                    foreach (var astrip in item.Value)
                                    {
                                        var asLine = FireHydrantUtil.GetNewLines2(astrip.AstirsLines);
                                        foreach (var ast in ist.Value)
                                        {
                                            var otherPathLines = FireHydrantUtil.GetNewLines2(ast.AstirsLines);

                                            if (otherPathLines.IsEqual(asLine))
                                                continue;
                                            var isCollect = true;
                                            foreach (var pathStep in pathAstStep)
                                            {
                                                var pathL = FireHydrantUtil.GetNewLines2(pathStep.AstirsLines);
                                                if (pathL.IsEqual(asLine))
                                                {
                                                    isCollect = false;
                                                    break;
                                                }
                                            }
                                            if (isCollect)
                                                pathAstStep.Add(astrip);
                                        }
                                    }
                                    ist.Value.AddRange(pathAstStep);
                                    break;
                                }
                            }
                            if (!isHave)
                            {
                                pathTypeDc2.Add(item.Key, item.Value);
                            }
                        }
                    }
                }
            }
            var minPathKey1 = FireHydrantUtil.GetPointGroupType(pathTypeDc2);
            //得到标高的结果
            var lastLines1 = new List<Line>();
            if (pathTypeDc2.Count != 0)
            {
                var dicValueRoute = pathTypeDc2[minPathKey1];
                var routeShows = new List<SelectLinesClass>();
                foreach (var item in dicValueRoute)
                {
                    var asRoute = item.AstirsLines;
                    var newLines = FireHydrantUtil.GetNewLines2(asRoute);
                    if (newLines.Count == 0)
                    {
                        continue;
                    }
                    var routeStart = Line.CreateBound(startPoint, asRoute.Last().End);
                    var routeEnd = Line.CreateBound(enPoint, asRoute.First().Start);
                    FireHydrantUtil.SetRoute(routeStart, routeEnd, startPoint, enPoint, wallAndBoxLines, pipeBoxLines2, ref newLines);
                    var isExit = FireHydrantUtil.IsExit(newLines, wallAndBoxLines);
                    var ise = GsPipesCmd.FightCount(newLines, pipeBoxLines);
                    var isStart = FireHydrantUtil.IsLessLine(newLines);
                    //不与其他管道打架，不穿墙，不折弯
                    if (!isExit && ise == -1)
                    {
                        var alLine = 0.0d;
                        foreach (var we in newLines)
                        {
                            alLine += we.Length;
                        }
                        if (isStart)
                        {
                            continue;
                        }
                        var intter = GsPipesCmd.FightCount(newLines, obstacle);
                        routeShows.Add(new SelectLinesClass(newLines, newLines.Count - 1, intter, alLine));
                    }
                }
                if (routeShows.Count != 0)
                {
                    FireHydrantUtil.GetLastLines(routeShows, ref lastLines1);
                }
            }
            // If one pass produced nothing the other's result is returned, so an empty list comes
            // back only when both are empty.
            if (lastLines.Count == 0)
            {
                return lastLines1;
            }
            else if (lastLines1.Count == 0)
            {
                return lastLines;
            }
            else
            {
                // With two routes: avoid the one that crosses walls, then prefer fewer obstacle
                // hits. Next prefer the one without turns other than 0, 90, 180 or 270, then the
                // shorter total length, then fewer lines. A full tie returns the first pass's
                // route.
                var isObs = FireHydrantUtil.IsExit(lastLines, wallAndBoxLines);
                var isObs1 = FireHydrantUtil.IsExit(lastLines1, wallAndBoxLines);
                if (isObs)
                {
                    return lastLines1;
                }
                else if (isObs1)
                {
                    return lastLines;
                }
                else
                {
                    var aimCount = GsPipesCmd.FightCount(lastLines, obstacle);
                    var aimCount1 = GsPipesCmd.FightCount(lastLines1, obstacle);
                    if (aimCount > aimCount1)
                    {
                        return lastLines1;
                    }
                    else if (aimCount < aimCount1)
                    {
                        return lastLines;
                    }
                    else
                    {
                        var isStart = false;
                        // Consecutive straight (0 or 180) joints are skipped; any joint that is
                        // not also 90 or 270 marks the route as having an oblique turn.
                        for (int i = 0; i < lastLines.Count; i++)
                        {
                            if (i + 1 == lastLines.Count)
                                break;
                            if ((lastLines[i].GetAngle(lastLines[i + 1]) == 180 || lastLines[i].GetAngle(lastLines[i + 1]) == 0))
                            {
                                continue;
                            }
                            if ((lastLines[i].GetAngle(lastLines[i + 1]) != 270 && lastLines[i].GetAngle(lastLines[i + 1]) != 90))
                            {
                                isStart = true;
                                break;
                            }
                        }
                        var isStart1 = false;
                        for (int i = 0; i < lastLines1.Count; i++)
                        {
                            if (i + 1 == lastLines1.Count)
                                break;
                            if ((lastLines1[i].GetAngle(lastLines1[i + 1]) == 180 || lastLines1[i].GetAngle(lastLines1[i + 1]) == 0))
                            {
                                continue;
                            }
                            if ((lastLines1[i].GetAngle(lastLines1[i + 1]) != 270 && lastLines1[i].GetAngle(lastLines1[i + 1]) != 90))
                            {
                                isStart1 = true;
                                break;
                            }
                        }
                        if (isStart && !isStart1)
                            return lastLines1;
                        else if (!isStart && isStart1)
                            return lastLines;
                        else
                        {
                            double allLength = 0;
                            foreach (var item in lastLines)
                            {
                                allLength += item.Length;
                            }
                            double allLength1 = 0;
                            foreach (var item1 in lastLines1)
                            {
                                allLength1 += item1.Length;
                            }
                            if (allLength > allLength1)
                            {
                                return lastLines1;
                            }
                            else if (allLength < allLength1)
                            {
                                return lastLines;
                            }
                            else
                            {
                                if (lastLines.Count > lastLines1.Count)
                                {
                                    return lastLines1;
                                }
                                else
                                {
                                    return lastLines;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 求出消火栓所属楼层公区的封闭边界
        /// </summary>
        /// <param name="viewPlan"></param>
        /// <param name="unitName"></param>
        /// <param name="samezPipes"></param>
        /// <param name="Z"></param>
        /// <param name="roomPipes"></param>
        /// <param name="publicRoomsgetLevel"></param>
        /// <returns></returns>
        public List<Curve> GetMaxBounds(ViewPlan viewPlan, string unitName, List<Pipe> samezPipes, double Z, ref List<Element> roomPipes, ref List<Room> publicRoomsgetLevel)
        {
            //存放房间外包围
            var allBounds = new List<Curve>();
            // Rooms visible in the plan view; rooms with an empty or null "户型信息" and a "单元信息"
            // equal to unitName are the unit's public rooms.
            var stairRooms = new FilteredElementCollector(Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_Rooms).Cast<Room>().ToList();
            publicRoomsgetLevel = new List<Room>();
            Room limitPipeSelect = null;
            foreach (var item1 in stairRooms)
            {
                var parameter = item1.LookupParameter("户型信息");
                if (parameter != null && parameter.StorageType == StorageType.String)
                {
                    var type = parameter.AsString();
                    var unitType = item1.LookupParameter("单元信息").AsString();
                    if ((type == null || type == "") && unitType.Equals(unitName))
                    {
                        var name = item1.GetName();
                        // Electric wells, wind shafts and elevators are left out. A plumbing well
                        // is held aside (the last one found wins) rather than added directly.
                        if (!name.IsElectricWells() && !name.IsWindShaft() && !name.IsElevator())
                        {
                            if (name.IsPlumbingWell())
                            {
                                limitPipeSelect = item1;
                                continue;
                            }
                            publicRoomsgetLevel.Add(item1);
                        }
                    }
                }
            }
            // The well joins the boundary only if one of the risers starts inside it, judged at
            // the room's location Z. Its pipes, gathered with the argument 4, then become
            // obstacles through roomPipes.
            if (limitPipeSelect != null)
            {
                var point = (limitPipeSelect.Location as LocationPoint).Point;
                var pz = point.Z;
                var isHavePipe = false;
                foreach (var pipe in samezPipes)
                {
                    var pipexyz = pipe.GetCurve().GetEndPoint(0).UniteZ(pz);
                    if (limitPipeSelect.IsPointInRoom(pipexyz))
                    {
                        isHavePipe = true;
                        break;
                    }
                }
                if (isHavePipe)
                {
                    roomPipes.AddRange(limitPipeSelect.GetRoomPipes(Doc, viewPlan, 4));
                    publicRoomsgetLevel.Add(limitPipeSelect);
                }
            }
            // The inner boundary of the rooms is used when available. If it is empty, the merged
            // outer boundary offset by 200 mm is used instead. The curves are set to Z in either
            // case.
            allBounds = FireHydrantUtil.GetInSideBounds(publicRoomsgetLevel, InOutType.In, Doc, commandData);
            if (allBounds.Count == 0)
            {
                allBounds = publicRoomsgetLevel.GetMaxBounds(Doc, viewPlan);
                JtCurve.Merge(ref allBounds, 0.001);
                var boolean = allBounds.CreateViaOffset(200.MmToFoot(), false, ref allBounds);
            }
            allBounds.SetCurvesZ(Z);
            return allBounds;
        }

        /// <summary>
        /// 获取每根管距离墙和底边框高度宽度范围
        /// </summary>
        /// <param name="roomPipes"></param>
        /// <returns></returns>
        public List<List<Curve>> PipeBounds(List<Element> roomPipes, List<Pipe> unitPipes, double Z, out List<Pipe> needBoxPipes)
        {
            // Obstacle boxes for risers. The valid room pipes come first, then unit risers not
            // already listed. needBoxPipes returns this combined list.
            var pipeBounds = new List<List<Curve>>();
            needBoxPipes = new List<Pipe>();
            if (roomPipes != null)
            {
                foreach (var item in roomPipes)
                {
                    if (!WaterElementId.IsValid(item, Doc))
                        continue;
                    needBoxPipes.Add(item as Pipe);
                }
            }
            foreach (var item in unitPipes)
            {
                if (!WaterPipe.IsValid(item, Doc))
                    continue;
                if (WaterPipe.IsExit(item, needBoxPipes))
                {
                    continue;
                }
                needBoxPipes.Add(item);
            }
            foreach (var item in needBoxPipes)
            {
                // Half-width in millimetres is outer diameter / 2 + 80, so a 100 mm pipe gets 130
                // mm. Pipes that are not vertical still add an empty list, keeping one entry per
                // pipe.
                var paraConvertValue = item.GetParameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).AsDouble().FootToMm();
                paraConvertValue = paraConvertValue / 2 + 80;
                var pipeBound = new List<Curve>();
                if (item.IsZMepCurve())
                {
                    pipeBound = FireHydrantUtil.PipelineRange(paraConvertValue, item.GetCurve().GetEvaluate());
                    pipeBound.SetCurvesZ(Z);
                }
                pipeBounds.Add(pipeBound);
            }
            return pipeBounds;
        }
        /// <summary>
        /// 获取水平搜寻使用的包围集合
        /// </summary>
        /// <param name="needBoxPipes"></param>
        /// <param name="samezPipes"></param>
        /// <param name="Z"></param>
        /// <param name="minWidth"></param>
        /// <returns></returns>
        public List<List<Curve>> PipeBounds2(List<Pipe> needBoxPipes, List<Pipe> samezPipes, double Z, double minWidth)
        {
            // Same padding as PipeBounds, except that the risers being joined, matched by identity
            // or by their flattened point, are taken out. They get their own range using minWidth
            // instead, so the route can reach them.
            var pipeBounds1 = new List<List<Curve>>();
            var samePipeXyzs = new List<XYZ>();
            samezPipes.ForEach(x => samePipeXyzs.Add(x.GetCurve().GetEvaluate().UniteZ(Z)));
            var frontier = new List<Pipe>();
            foreach (var item in needBoxPipes)
            {
                if (!WaterPipe.IsValid(item, Doc))
                    continue;
                if (WaterPipe.IsExit(item, samezPipes) || item.GetCurve().GetEvaluate().UniteZ(Z).IsContains(samePipeXyzs))
                {
                    continue;
                }
                frontier.Add(item);
            }
            foreach (var item in frontier)
            {
                var paraConvertValue = item.GetParameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).AsDouble().FootToMm();
                paraConvertValue = paraConvertValue / 2 + 80;
                var pipeBound = new List<Curve>();
                if (item.IsZMepCurve())
                {
                    pipeBound = FireHydrantUtil.PipelineRange(paraConvertValue, item.GetCurve().GetEvaluate());
                    pipeBound.SetCurvesZ(Z);
                }
                // Curves are set to Z for every remaining pipe, including the empty lists of pipes
                // that are not vertical.
                pipeBound.SetCurvesZ(Z);
                pipeBounds1.Add(pipeBound);
            }
            foreach (var item in samezPipes)
            {
                var pipeBound = FireHydrantUtil.PipelineRange(minWidth, item.GetCurve().GetEvaluate());
                pipeBound.SetCurvesZ(Z);
                pipeBounds1.Add(pipeBound);
            }
            return pipeBounds1;
        }
        /// <summary>
        /// 求得管线集合的边框线
        /// </summary>
        /// <param name="needBoxPipes"></param>
        /// <param name="samezPipes"></param>
        /// <param name="Z"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<Line> PipeBoxLines(List<Pipe> needBoxPipes, List<Pipe> samezPipes, double Z, int type = 1)
        {
            // Box lines for risers, excluding the risers being joined. Type 1 pads to the outer
            // radius only (50 mm for a 100 mm pipe); any other type adds 80 mm (130 mm).
            var pipeBounds = new List<Line>();
            var samePipeXyzs = new List<XYZ>();
            samezPipes.ForEach(x => samePipeXyzs.Add(x.GetCurve().GetEvaluate().UniteZ(Z)));
            var frontier = new List<Pipe>();
            foreach (var item in needBoxPipes)
            {
                if (!WaterPipe.IsValid(item, Doc))
                    continue;
                if (WaterPipe.IsExit(item, samezPipes) || item.GetCurve().GetEvaluate().UniteZ(Z).IsContains(samePipeXyzs))
                {
                    continue;
                }
                frontier.Add(item);
            }
            foreach (var item in frontier)
            {
                var paraConvertValue = item.GetParameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).AsDouble().FootToMm();
                if (type == 1)
                {
                    paraConvertValue = paraConvertValue / 2;
                }
                else
                {
                    paraConvertValue = paraConvertValue / 2 + 80;
                }
                var pipeBound = new List<Curve>();
                if (item.IsZMepCurve())
                {
                    pipeBound = FireHydrantUtil.PipelineRange(paraConvertValue, item.GetCurve().GetEvaluate());
                }
                pipeBound.SetCurvesZ(Z);
                pipeBounds.AddRange(pipeBound.GetLinesByCurves());
            }
            return pipeBounds;
        }
        /// <summary>
        /// 获取附属物相对于第一根管线得位置
        /// </summary>
        /// <param name="firstPipe"></param>
        public XYZ GetAccesoriesPoint(Pipe firstPipe)
        {
            // Point 150 mm straight below the pipe's highest connector, where a valve is placed on
            // a riser.
            var getLineConnector = FireHydrantUtil.GetZMaxCon(firstPipe);
            var lineCon = getLineConnector.Origin;
            var accessoriesPoint = new XYZ(lineCon.X, lineCon.Y, lineCon.Z - 150.MmToFoot());
            return accessoriesPoint;
        }
        /// <summary>
        /// 放置一个族
        /// </summary>
        /// <param name="placePoint"></param>
        /// <param name="familySymbol"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public FamilyInstance GetInstance(XYZ placePoint, FamilySymbol familySymbol, Level level = null)
        {
            // Places a valve at placePoint and turns it to face away from the nearest hydrant. The
            // instance is committed first so that its Room and location can be read.
            FamilyInstance gage = null;
            using (var tran = new Transaction(Doc, "Transaction"))
            {
                tran.Start();
                tran.HandleError();
                gage = Doc.Create.NewFamilyInstance(placePoint, familySymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                tran.Commit();
            }
            var originLocation = gage.GetPoint();
            var roomInfo = gage.Room;
            var currentFamilies = new List<FamilyInstance>();
            // The hydrant list comes from the valve's room level when it has a room; otherwise
            // from the level argument, which must then be non-null.
            foreach (var item in keys)
            {
                if (roomInfo != null)
                {
                    if (roomInfo.LevelId == item.Key.Id)
                    {
                        currentFamilies = item.Value;
                        break;
                    }
                }
                else
                {
                    if (level.Id == item.Key.Id)
                    {
                        currentFamilies = item.Value;
                        break;
                    }
                }
            }
            var placePoint1 = gage.GetPoint();
            FamilyInstance calcutaLocationXFamily = null;
            double minDis = double.MaxValue;
            // Nearest hydrant measured in plan; if the level has none, the valve is returned as
            // placed, without rotation.
            foreach (var item2 in currentFamilies)
            {
                if (item2.GetPoint().UniteZ(0).DistanceTo(placePoint1.UniteZ(0)) < minDis)
                {
                    minDis = item2.GetPoint().UniteZ(0).DistanceTo(placePoint1.UniteZ(0));
                    calcutaLocationXFamily = item2;
                }
            }
            if (calcutaLocationXFamily == null)
                return gage;
            XYZ unitMoveAgXyz = null;
            // Target direction: for a hydrant inside a room, from the nearest point on the room
            // boundary toward the hydrant; otherwise the reverse of the hydrant's facing.
            if (calcutaLocationXFamily.Room != null)
            {
                var getRoom = calcutaLocationXFamily.Room;
                var aimPoint = calcutaLocationXFamily.GetPoint();
                var getCurves = getRoom.GetCurve().MergeCollection();
                double minDis1 = double.MaxValue;
                XYZ aimCurvePoint = null;
                foreach (var aimCurve in getCurves)
                {
                    var projectPoint = aimPoint.UniteZ(aimCurve.GetEvaluate().Z).GetProject(aimCurve.GetLine());
                    if (projectPoint.DistanceTo(aimPoint.UniteZ(projectPoint.Z)) < minDis1)
                    {
                        minDis1 = projectPoint.DistanceTo(aimPoint.UniteZ(projectPoint.Z));
                        aimCurvePoint = projectPoint;
                    }
                }
                unitMoveAgXyz = Line.CreateBound(aimCurvePoint, aimPoint.UniteZ(aimCurvePoint.Z)).Direction.GetNormal();
            }
            else
            {
                unitMoveAgXyz = calcutaLocationXFamily.FacingOrientation.GetNormal().Negate();
            }
            var moveAngle = unitMoveAgXyz;
            // Chooses between 360 minus the plain angle and the angle from the overload taking
            // true. The choice depends on whether rotating the facing by that angle, as
            // GetRoteOration does, lands on the target within 0.01.
            var rotateAngle = gage.FacingOrientation.GetAngle(moveAngle);
            var rotatedFacing = gage.FacingOrientation.GetRoteOration(rotateAngle, false);
            double aimAngle;
            if (moveAngle.IsVectorsEqual(rotatedFacing, true, 0.01))
            {
                aimAngle = 360 - gage.FacingOrientation.GetAngle(moveAngle);
            }
            else
            {
                aimAngle = gage.FacingOrientation.GetAngle(moveAngle, true);
            }
            // Air-valve families are tipped 90° about an axis through the point along -Y. Other
            // valves are tipped 90° about Y and then turned about Z by -(aimAngle - 90)°, so an
            // aimAngle of 90 needs no turn.
            if (gage.GetParameter("族").AsValueString().Contains("排气"))
            {
                var axis1 = placePoint1.GetAxisRotation(XYZ.BasisY.Negate());
                using (var tran = new Transaction(Doc, "排气阀的上下旋转"))
                {
                    tran.Start();
                    tran.HandleError();
                    ElementTransformUtils.RotateElement(Doc, gage.Id, axis1, 90d.AngleToRadian());
                    Doc.Regenerate();
                    tran.Commit();
                }
            }
            else
            {
                using (var trans = new Transaction(Doc, "阀门的放倒"))
                {
                    trans.Start();
                    ElementTransformUtils.RotateElement(Doc, gage.Id, placePoint1.GetAxisRotation(XYZ.BasisY), 90d.AngleToRadian());
                    trans.Commit();
                }
                using (var tran = new Transaction(Doc, "Transaction"))
                {
                    tran.Start();
                    ElementTransformUtils.RotateElement(Doc, gage.Id, placePoint1.GetAxisRotation(XYZ.BasisZ), -(aimAngle - 90).AngleToRadian());
                    tran.Commit();
                }
            }
            // If the placed location differs from the requested point by more than 0.001 ft, the
            // valve is moved by the difference. The check also keeps Line.CreateBound from
            // receiving a zero-length line.
            if (!placePoint.IsEqual(originLocation, 0.001))
            {
                var trueLine = Line.CreateBound(originLocation, placePoint);
                using (var tran = new Transaction(Doc, "Transaction"))
                {
                    tran.Start();
                    tran.HandleError();
                    ElementTransformUtils.MoveElement(Doc, gage.Id, trueLine.Direction * trueLine.Length);
                    tran.Commit();
                }
            }
            return gage;
        }
        /// <summary>
        /// 创建排气阀
        /// </summary>
        /// <param name="noCon"></param>
        /// <param name="pipe"></param>
        /// <param name="level"></param>
        public void CreateevacutionInstance(Connector noCon, Pipe pipe, Level level = null)
        {
            // Places an air valve at a free connector. The symbol is activated in its own
            // transaction before GetInstance places it.
            var pressureGauge = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "排气阀");
            using (var tran = new Transaction(Doc, "Transaction"))
            {
                tran.Start();
                tran.HandleError();
                if (!pressureGauge.IsActive)
                    pressureGauge.Activate();
                tran.Commit();
            }
            var locPoint = noCon.Origin;
            var drainGateInstance = GetInstance(locPoint, pressureGauge, level);
            using (var tran = new Transaction(Doc, "Transaction"))
            {
                tran.Start();
                tran.HandleError();
                using (var subTransaction = new SubTransaction(Doc))
                {
                    subTransaction.Start();
                    // The nominal diameter is set to 100 mm converted to feet in a
                    // sub-transaction, before the valve is connected to the pipe at the
                    // connector's point.
                    drainGateInstance.GetParameter("公称直径").Set(UnitConversion.ToFoot(100d));
                    subTransaction.Commit();
                }
                drainGateInstance.PipeConToInstance(locPoint, pipe);
                tran.Commit();
            }
        }
    }

}
