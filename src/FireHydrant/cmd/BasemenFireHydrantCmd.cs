/*
 * Lays out fire-hydrant cabinets on the basement levels of a Revit model, then hands the result to
 * a modeless review window. DoWork runs the stages in order inside one transaction group. It
 * places cabinets at stored points on the highest basement level and groups them by fire-zone
 * filled region. JudgeCover then checks single and double coverage per zone and adds or relocates
 * cabinets along the evacuation route. Finally each cabinet is copied or re-placed on the lower
 * basement levels. Each later stage first checks that cathMessage is still empty, so an error
 * recorded earlier skips it and the window. The helpers share state that DoWork fills first:
 * familySymbolUtensil, coverData, the riser circles in GetPipeArcs that deletions look up by
 * centre, and usedInstancePoints, which stops GetRealPoint from trying a candidate point twice in
 * one run.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using ObnoRex.Calculation.Method.Rooms;
using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.ExternalEventHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.EvacuationRoute.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireCoverage.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.FireCoverage.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Core;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.NearestRoute.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.GlobeValue;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.ParentWindowHandle;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.form;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// Manual mode is needed because every step below opens and commits its own Transaction inside
    /// the TransactionGroup that DoWork starts.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class BasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// 日志
        /// </summary>
        private DebugLog debugLog = new DebugLog("地下室消火栓", SoftWareType.RevitPlugIn);
        /// <summary>
        /// 错误信息
        /// </summary>
        private StringBuilder cathMessage = new StringBuilder();
        /// <summary>
        /// 用户信息
        /// </summary>
        private StringBuilder userMessage = new StringBuilder();
        /// <summary>
        /// 消防栓覆盖参数
        /// </summary>
        CoverData coverData = null;
        /// <summary>
        /// 族类型
        /// </summary>
        FamilySymbol familySymbolUtensil = null;

        /// <summary>
        /// Stored riser points of the level whose placement data is read, filled in DoWork before
        /// PlaceFire runs. Each entry's Type has the form "&lt;name&gt;-&lt;number&gt;", and
        /// PlaceFire splits it on '-' to pair a riser with a stored cabinet point.
        /// </summary>
        List<FireHydrantXyzEntity> pipePointEntitys = new List<FireHydrantXyzEntity>();

        /// <summary>
        /// Set to Doc as the first step of DoWork and not read again within this class.
        /// </summary>
        public Document document;

        /// <summary>
        /// Model curves of the red 55 mm riser circles drawn by CreateCircle. GetNewEntitys reads
        /// the first circle's centre Z and deletes the circles whose centres match removed
        /// cabinets. JudgeCover removes the circle whose centre equals a rejected candidate's
        /// PipePoint. Circles drawn directly inside GetFillUpPoint are not added here, so these
        /// lookups never find them.
        /// </summary>
        List<Element> GetPipeArcs = new List<Element>();

        /// <summary>
        /// Level groups from JtLevel.GetEntityLevels, keyed by string. DoWork reads them to sort
        /// levels: groups holding one level are basement candidates, larger groups yield the level
        /// whose stored points are placed.
        /// </summary>
        public Dictionary<string, List<Level>> keyValuePairs = new Dictionary<string, List<Level>>();

        /// <summary>
        /// Candidate keys that GetRealPoint has already consumed. Because the list lives for the
        /// whole command, a point handed out once is skipped in every later zone and room.
        /// </summary>
        List<XYZ> usedInstancePoints = new List<XYZ>();

        /// <summary>
        /// 构成消火栓内容语句
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Stays null unless every stage finished with cathMessage empty. It is invoked only
            // after the TransactionGroup's using block ends, so the window opens on a committed
            // model.
            Action showWindow = null;
            try
            {
                // Kept in a public field; the working code below uses Doc directly.
                document = Doc;
                // All the short transactions below merge into this group. Assimilate at the end
                // turns them into one undo step. If an exception escapes before that, disposing
                // the unfinished group rolls every change back.
                using (TransactionGroup tg = new TransactionGroup(Doc, "地下消火栓"))
                {
                    tg.Start();
                    List<AutoPlaceFireHydrantEntity> autoPlaceFireHydrantEntities = new List<AutoPlaceFireHydrantEntity>();
                    // Fills the list with the stored per-level placement entries. Each entry
                    // carries a LevelId, the cabinet points with their type tags (XyzsAndType) and
                    // the riser points (XyzAndSystem).
                    StoreDateInfoRepair.RevitDateGet(Doc, autoPlaceFireHydrantEntities);
                    List<Level> allLsLevels = new List<Level>();
                    Dictionary<string, List<Level>> keyValuePairs = new Dictionary<string, List<Level>>();
                    // The field gets every level group. The local dictionary of the same name
                    // declared just above collects only the groups with more than one level.
                    this.keyValuePairs = JtLevel.GetEntityLevels(Doc);
                    foreach (var element in this.keyValuePairs)
                    {
                        // Multi-level groups are kept for choosing firstAndlLevel. Single-level
                        // groups are the only ones tested as basement levels.
                        if (element.Value.Count > 1)
                        {
                            keyValuePairs.Add(element.Key, element.Value);
                            continue;
                        }
                        Level level = element.Value.First();
                        // A single level counts as a basement level only if its elevation is below
                        // zero and it has a plan view named "给排水建模平面". For example, a level at
                        // -4.5 m with that view qualifies; a level at 0 or one without the view
                        // does not.
                        ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面", null);
                        if (level.Elevation < 0 && !(viewPlan is null))
                        {
                            allLsLevels.Add(element.Value.First());
                        }
                    }
                    // Sorting by group size puts the largest multi-level group first;
                    // firstAndlLevel is its first level. With no multi-level group, First throws
                    // and the outer catch records the error.
                    keyValuePairs = keyValuePairs.OrderByDescending(o => o.Value.Count).ToDictionary(o => o.Key, p => p.Value);
                    Level firstAndlLevel = keyValuePairs.First().Value.First();
                    // Highest elevation first, so maxLevel is the basement level nearest the
                    // ground. With levels at -4.5 m and -8.0 m, the -4.5 m level is laid out and
                    // the -8.0 m level is mapped from it later. An empty list makes First throw.
                    allLsLevels = allLsLevels.OrderByDescending(x => x.Elevation).ToList();
                    var maxLevel = allLsLevels.First();
                    // viewPlan1 is the "建筑建模平面" plan of maxLevel. It is made the active view and
                    // scopes the room, door and elevator collectors and every coverage calculation
                    // for the top basement level.
                    var viewPlan1 = maxLevel.GetViewPlan(Doc, null, "建筑建模平面", null);
                    var maxLevelEle = maxLevel.Elevation;
                    commandData.Application.ActiveUIDocument.ActiveView = viewPlan1;
                    List<AutoPlaceFireHydrantEntity> placeFireHydrantEntities = new List<AutoPlaceFireHydrantEntity>();
                    foreach (AutoPlaceFireHydrantEntity autoPlaceFireHydrantEntity in autoPlaceFireHydrantEntities)
                    {
                        Level level = Doc.GetElement(autoPlaceFireHydrantEntity.LevelId) as Level;
                        if (level.Elevation >= 0)
                        {
                            continue;
                        }
                        if (WaterLevel.IsExit(level, allLsLevels))
                        {
                            placeFireHydrantEntities.Add(autoPlaceFireHydrantEntity);
                        }
                    }
                    // isNew stays false, so ShowForm passes 2 to the form.
                    bool isNew = false;
                    bool IsFrontRoomJudge = false;
                    if (!IsFrontRoomJudge)
                    {
                        // coverData is built here with fixed arguments and is then shared by every
                        // FireHydrantLayout.GetFireCoverage call in this class, including those in
                        // GetFillUpPoint and FillEntity.
                        coverData = new CoverData(20000, 7000);
                    }
                    //族的汇总
                    List<FamilyInstance> doors = new FilteredElementCollector(Doc, viewPlan1.Id)
                         .OfClass(typeof(FamilyInstance))
                         .Cast<FamilyInstance>()
                         .Where(x => x.Symbol.FamilyName.Contains("客梯") || x.Symbol.FamilyName.Contains("货梯") || x.Symbol.FamilyName.Contains("医梯")
                         || x.Symbol.FamilyName.Contains("住宅梯"))
                         .ToList();
                    // Collects the host elements of elevator families, matched by the family-name
                    // substrings above. These ids travel as the liftWalls parameter of PlaceFire,
                    // AgainPlaceInstance and FillRoomCurveAndWallEntity. Elevator instances
                    // without a host are skipped.
                    List<ElementId> doorElementIds = new List<ElementId>();
                    foreach (var item in doors)
                    {
                        if (item.Host == null) continue;
                        doorElementIds.Add(item.Host.Id);
                    }
                    // getSymbol is the type used for stored points tagged "familySymbol".
                    // familySymbolUtensil, found by the "700" and "消防柜" filters, is used
                    // everywhere else, including all cabinets placed later by FillEntity and
                    // GetFillUpPoint.
                    FamilySymbol getSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_FireAlarmDevices, "消火栓箱");
                    familySymbolUtensil = WaterFamilySymbol.GetSymbolByCategoryByName(Doc, BuiltInCategory.OST_FireAlarmDevices, "700", "消防柜");
                    // Revit cannot place an instance of an inactive FamilySymbol, so both symbols
                    // are activated in a transaction of their own before any placement. A null
                    // lookup result throws on IsActive and ends the command through the outer
                    // catch.
                    using (Transaction transaction = new Transaction(Doc, "激活族"))
                    {
                        transaction.Start();
                        JtTransaction.HandleError(transaction);
                        if (!familySymbolUtensil.IsActive)
                            familySymbolUtensil.Activate();
                        if (!getSymbol.IsActive)
                            getSymbol.Activate();
                        transaction.Commit();
                    }
                    // The cabinet points and riser points come from the entry stored for
                    // firstAndlLevel, while placement happens on maxLevel. If no entry matches,
                    // both lists stay empty and no cabinet is placed in the next loop.
                    List<FireHydrantXyzEntity> xYZsAndType = new List<FireHydrantXyzEntity>();
                    foreach (AutoPlaceFireHydrantEntity autoPlaceFireHydrantEntity in autoPlaceFireHydrantEntities)
                    {
                        if (autoPlaceFireHydrantEntity.LevelId == firstAndlLevel.Id)
                        {
                            xYZsAndType = autoPlaceFireHydrantEntity.XyzsAndType;
                            pipePointEntitys = autoPlaceFireHydrantEntity.XyzAndSystem;
                            break;
                        }
                    }
                    // In spite of its name, liftWalls holds every room visible in viewPlan1. It
                    // serves as the full room list for placement, fire-zone building and coverage
                    // checks.
                    List<Room> liftWalls = JtFilter.GetElementsByClassAndCategory<SpatialElement>(Doc, BuiltInCategory.OST_Rooms, viewPlan1.Id).Cast<Room>().ToList();
                    List<Room> publicRooms = FireHydrantUtil.GetPublicRooms(liftWalls);
                    // Fire zones of maxLevel, with boundaries flattened to maxLevelEle. A failure
                    // inside GetFilledRegion writes to cathMessage, which makes the check below
                    // skip all placement.
                    List<PartitionFireEntity> partitionFireEntities = GetFilledRegion(maxLevel.Id, liftWalls, maxLevelEle);
                    List<PartitionFireEntity> copyPartitionFireEntities = new List<PartitionFireEntity>();
                    if (cathMessage.Length == 0)
                    {
                        foreach (FireHydrantXyzEntity fireHydrantXyzEntity in xYZsAndType)
                        {
                            XYZ getPoint = fireHydrantXyzEntity.XYZ;
                            // The type tag decides both the symbol and symbolType: "familySymbol"
                            // takes getSymbol with symbolType false. "familySymbolUtensil" or any
                            // other tag takes familySymbolUtensil with symbolType true.
                            bool symbolType = true;
                            FamilySymbol getSymbol1 = null;
                            if (fireHydrantXyzEntity.Type.Equals("familySymbolUtensil"))
                            {
                                getSymbol1 = familySymbolUtensil;
                            }
                            else if (fireHydrantXyzEntity.Type.Equals("familySymbol"))
                            {
                                getSymbol1 = getSymbol;
                                symbolType = false;
                            }
                            else
                            {
                                getSymbol1 = familySymbolUtensil;
                            }
                            //查找相交房间
                            Room getRoom = null;
                            // Room.IsPointInRoom tests a 3D point, so the stored point is lifted
                            // to each room's location Z before the test. The first room that
                            // contains it wins.
                            foreach (var room in liftWalls)
                            {
                                if (room.IsPointInRoom(getPoint.UniteZ(room.GetPoint().Z)))
                                {
                                    getRoom = room;
                                    break;
                                }
                            }
                            XYZ newInstancePoint = null;
                            FireHydrantClass fireHydrantClasse = null;
                            bool IsFireRoom = true;
                            // When no room contains the point, or it falls in a plumbing well,
                            // FireHydrantUtil.GetFireRoom supplies another room. IsFireRoom
                            // becomes false, which later shifts the coverage point back from the
                            // cabinet.
                            if (getRoom is null || JtRoom.IsPlumbingWell(getRoom))
                            {
                                getRoom = FireHydrantUtil.GetFireRoom(Doc, liftWalls, getPoint, commandData);
                                IsFireRoom = false;
                            }
                            try
                            {
                                // PlaceFire creates the instance in its own transactions and
                                // returns it through the ref argument. If it throws,
                                // fireHydrantClasse stays null and this point is left out of every
                                // fire zone.
                                PlaceFire(getRoom, fireHydrantXyzEntity, maxLevelEle, getPoint, getSymbol1, symbolType, publicRooms, doorElementIds, ref fireHydrantClasse);
                                if (IsFireRoom)
                                {
                                    newInstancePoint = fireHydrantClasse.familyInstance.GetPoint().UniteZ(maxLevelEle);
                                }
                                else
                                {
                                    // For a substituted room, the coverage point is moved 150 mm
                                    // opposite the cabinet's facing. With facing (0, 1, 0), the
                                    // point moves from y to y - 0.492 ft.
                                    XYZ negate = fireHydrantClasse.familyInstance.FacingOrientation.Negate();
                                    newInstancePoint = fireHydrantClasse.familyInstance.GetPoint().UniteZ(maxLevelEle).GetExtendPoint(negate, JtUnitConversion.MmToFoot(150));
                                }
                            }
                            catch (Exception ee)
                            {
                                // The room name and id go to userMessage for the dialog; the
                                // exception text goes to cathMessage, which skips the later
                                // stages.
                                cathMessage.AddLine(ee.ExceptionMessage());
                                userMessage.AddLine(getRoom.GetName() + "布置失败,房间id为:" + getRoom.Id);
                            }
                            try
                            {
                                // Only cabinets that were actually created are grouped into zones
                                // and get a coverage polygon.
                                if (!(fireHydrantClasse is null))
                                {
                                    // Cabinets in a room whose name contains one of the three
                                    // front-room names are flagged. The flag is passed into
                                    // BaseMenFireEntity, and later steps read it back as IsCancle.
                                    bool IsFrontRoom = false;
                                    if (getRoom.GetName().Contains("合用前室") || getRoom.GetName().Contains("共用前室") || getRoom.GetName().Contains("消防电梯前室"))
                                    {
                                        IsFrontRoom = true;
                                    }
                                    //取得消火栓工作的半径
                                    PartitionFireEntity partitionFireEntity = new PartitionFireEntity();
                                    // The first zone whose boundary polygon contains the coverage
                                    // point wins. If none does, the freshly constructed
                                    // PartitionFireEntity is used as it is.
                                    foreach (var item in partitionFireEntities)
                                    {
                                        if (newInstancePoint.IsInPolygon(item.FilledCurves, false))
                                        {
                                            partitionFireEntity = item;
                                            break;
                                        }
                                    }
                                    // Coverage is computed from the coverage point, clipped by the
                                    // zone boundary and sized by coverData. The out message is
                                    // appended to cathMessage, so a non-empty message stops the
                                    // later stages.
                                    FireHydrantInfo fireHydrantInfo1 = new FireHydrantInfo(commandData, newInstancePoint, viewPlan1, partitionFireEntity.FilledCurves, coverData);
                                    List<List<Curve>> allFireHydrantCurve_1 = new List<List<Curve>>();
                                    StringBuilder usreMessage = new StringBuilder();
                                    allFireHydrantCurve_1 = FireHydrantLayout.GetFireCoverage(fireHydrantInfo1, out usreMessage);
                                    cathMessage.AddLine(usreMessage);

                                    bool IsAdd = false;
                                    //存储防火分区
                                    foreach (var item in copyPartitionFireEntities)
                                    {
                                        // Zones are matched by FilledRegion id, so all cabinets in
                                        // one filled region share one PartitionFireEntity.
                                        // copyPartitionFireEntities ends up holding only zones
                                        // that received at least one cabinet.
                                        if (item.FilledRegion.Id == partitionFireEntity.FilledRegion.Id)
                                        {
                                            BaseMenFireEntity baseMenFireEntity = new BaseMenFireEntity(fireHydrantClasse.familyInstance, getRoom, allFireHydrantCurve_1, IsFrontRoom,
                                                      newInstancePoint, fireHydrantClasse.InstanceLines, fireHydrantClasse.symbolType, fireHydrantClasse.PipeXyz);
                                            item.BaseMenFireEntities.Add(baseMenFireEntity);
                                            IsAdd = true;
                                            break;
                                        }
                                    }
                                    // The first cabinet in a zone creates the zone entry, copying
                                    // the region, boundary and room curves and starting its
                                    // cabinet list with that one entity.
                                    if (!IsAdd)
                                    {
                                        List<BaseMenFireEntity> baseMenFireEntities = new List<BaseMenFireEntity>();
                                        baseMenFireEntities.Add(new BaseMenFireEntity(fireHydrantClasse.familyInstance, getRoom, allFireHydrantCurve_1, IsFrontRoom,
                                                      newInstancePoint, fireHydrantClasse.InstanceLines, fireHydrantClasse.symbolType, fireHydrantClasse.PipeXyz));
                                        PartitionFireEntity partitionFireEntity1 = new PartitionFireEntity(partitionFireEntity.FilledRegion, partitionFireEntity.FilledCurves,
                                            partitionFireEntity.RoomsCurves, baseMenFireEntities);
                                        copyPartitionFireEntities.Add(partitionFireEntity1);
                                    }
                                }
                            }
                            catch (Exception ee)
                            {
                                userMessage.AddLine("存储数据失败");
                                cathMessage.AddLine(ee.ExceptionMessage());
                            }
                        }
                    }
                    // Collects JudgeCover's output for maxLevel and then, during the mapping
                    // below, for each lower level. The mapping loop reads the same list.
                    List<PartitionFireEntity> allPartitionFireEntities = new List<PartitionFireEntity>();
                    try
                    {
                        if (cathMessage.Length == 0)
                        {
                            // Evacuation route lines of the top basement plan. Route errors are
                            // logged, but JudgeCover still runs in this block.
                            List<Line> getRunLine = EvacuationRouteCalculation.GetMergeRouteLines(commandData, Doc, viewPlan1, out StringBuilder errorMessage);
                            if (errorMessage.Length != 0)
                            {
                                cathMessage.AddLine(errorMessage);
                            }
                            // Each zone is judged with the top level's public rooms and route
                            // lines, and with liftWalls, the level's full room list, as allRooms.
                            foreach (var item in copyPartitionFireEntities)
                            {
                                JudgeCover(item, publicRooms, getRunLine, maxLevel, liftWalls, ref allPartitionFireEntities);
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        userMessage.AddLine("单双栓判断失败");
                        cathMessage.AddLine(ee.ExceptionMessage());
                    }
                    try
                    {
                        if (cathMessage.Length == 0)
                        {
                            // Index 0 is maxLevel, already laid out above, so mapping starts at
                            // the next lower basement level.
                            for (int i = 1; i < allLsLevels.Count; i++)
                            {
                                Level level = allLsLevels[i];
                                ViewPlan viewPlan2 = level.GetViewPlan(Doc, null, "给排水建模平面", null);
                                // Rooms of this level, taken from its "给排水建模平面" plan, used to find
                                // the room under each mapped cabinet.
                                List<Room> levelRooms = JtFilter.GetElementsByClassAndCategory<SpatialElement>(Doc, BuiltInCategory.OST_Rooms, viewPlan2.Id).Cast<Room>().ToList();
                                List<PartitionFireEntity> copyPartitionFireEntities1 = new List<PartitionFireEntity>();
                                foreach (PartitionFireEntity partitionFireEntity in allPartitionFireEntities)
                                {
                                    PartitionFireEntity partitionFireEntity1 = new PartitionFireEntity();
                                    List<BaseMenFireEntity> baseMenFireEntities = new List<BaseMenFireEntity>();
                                    bool IsSatisfy = false;
                                    // Every cabinet of every recorded zone is carried down to this
                                    // level, at the same XY point as the cabinet it comes from.
                                    foreach (BaseMenFireEntity baseMenFireEntity in partitionFireEntity.BaseMenFireEntities)
                                    {
                                        Room room = null;
                                        // If no room on this level contains the point, room stays
                                        // null. The calls that follow then throw and end the
                                        // mapping through the catch, which reports "映射到其余楼层失败".
                                        foreach (var r in levelRooms)
                                        {
                                            if (r.IsPointInRoom(baseMenFireEntity.InstancePoint.UniteZ(r.GetPoint().Z)))
                                            {
                                                room = r;
                                                break;
                                            }
                                        }
                                        XYZ insPoint = baseMenFireEntity.FamilyInstance.GetPoint();
                                        FireHydrantClass fireHydrantClasse = new FireHydrantClass();
                                        // The outline recorded for the upper cabinet is tested
                                        // against this level's room walls at maxLevelEle. If it
                                        // still fits a wall, the cabinet is copied in place;
                                        // otherwise a new spot is searched.
                                        bool IsAccord = IsAccordWith(room, baseMenFireEntity.InstanceLines, maxLevelEle, out Line getWallLine);
                                        if (IsAccord)
                                        {
                                            // The source cabinet's id is passed on, so the riser
                                            // circle on this level gets the same "立管-<id>" label
                                            // as the one on the upper level.
                                            fireHydrantClasse = CreateAccordInstance(getWallLine, room, insPoint, level, familySymbolUtensil, baseMenFireEntity.IsCancle,
                                                                     baseMenFireEntity.SymbolType, baseMenFireEntity.PipePoint, baseMenFireEntity.FamilyInstance.Id);
                                        }
                                        else
                                        {
                                            // A re-placed cabinet marks the whole zone as
                                            // unsatisfied. Only such zones get new coverage and a
                                            // new JudgeCover pass below.
                                            IsSatisfy = true;
                                            AgainPlaceInstance(room, insPoint, liftWalls, doorElementIds, familySymbolUtensil, true, baseMenFireEntity.IsCancle, ref fireHydrantClasse);
                                            // The circle for a re-placed cabinet is also labelled
                                            // with the upper cabinet's id, even though the cabinet
                                            // itself is new.
                                            CreateCircle(fireHydrantClasse.PipeXyz, level, baseMenFireEntity.FamilyInstance.Id.IntegerValue);
                                        }
                                        // Coverage bounds are left null here; they are computed
                                        // further down, and only for zones that need a second
                                        // check.
                                        baseMenFireEntities.Add(new BaseMenFireEntity(fireHydrantClasse.familyInstance, room,
                                                null, baseMenFireEntity.IsCancle,
                                                baseMenFireEntity.InstancePoint, fireHydrantClasse.InstanceLines, fireHydrantClasse.symbolType, fireHydrantClasse.PipeXyz));
                                    }
                                    // IsSatisfy is true only when every cabinet of the zone fitted
                                    // its wall unchanged.
                                    if (IsSatisfy)
                                        partitionFireEntity1.IsSatisfy = false;
                                    else
                                        partitionFireEntity1.IsSatisfy = true;
                                    partitionFireEntity1.FilledRegion = partitionFireEntity.FilledRegion;
                                    partitionFireEntity1.FilledCurves = partitionFireEntity.FilledCurves;
                                    partitionFireEntity1.RoomsCurves = partitionFireEntity.RoomsCurves;
                                    partitionFireEntity1.BaseMenFireEntities = baseMenFireEntities;
                                    copyPartitionFireEntities1.Add(partitionFireEntity1);
                                }
                                // Route lines and public rooms are taken from this level's plan,
                                // while allRooms passed to JudgeCover below is still the top
                                // level's room list.
                                List<Line> runLines = EvacuationRouteCalculation.GetMergeRouteLines(commandData, Doc, viewPlan2, out StringBuilder errorMessage);
                                List<Room> publicRooms1 = FireHydrantUtil.GetPublicRooms(Doc, viewPlan2);
                                foreach (var item in copyPartitionFireEntities1)
                                {
                                    // Zones where every cabinet was copied unchanged need no
                                    // further work and are not added to allPartitionFireEntities
                                    // for this level.
                                    if (item.IsSatisfy == true)
                                        continue;
                                    foreach (BaseMenFireEntity baseMenFireEntity in item.BaseMenFireEntities)
                                    {
                                        // Coverage is recomputed from the upper level's coverage
                                        // point and the top level's view, clipped by the zone
                                        // boundary.
                                        FireHydrantInfo fireHydrantInfo_1 = new FireHydrantInfo(commandData, baseMenFireEntity.InstancePoint, viewPlan1, item.FilledCurves, coverData);
                                        List<List<Curve>> allFireHydrantCurve_1 = new List<List<Curve>>();
                                        StringBuilder usreMessage = new StringBuilder();
                                        allFireHydrantCurve_1 = FireHydrantLayout.GetFireCoverage(fireHydrantInfo_1, out usreMessage);
                                        baseMenFireEntity.InstanceBounds = allFireHydrantCurve_1;
                                    }
                                    JudgeCover(item, publicRooms1, runLines, level, liftWalls, ref allPartitionFireEntities);
                                }
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        userMessage.AddLine("映射到其余楼层失败");
                        cathMessage.AddLine(ee.ExceptionMessage());
                    }
                    // The save helper and external event are prepared only when no error was
                    // collected. A modeless window cannot change the document directly, so its
                    // confirm goes through the registered external event.
                    if (cathMessage.Length == 0)
                    {
                        SaveFireHydrantInfo saveFireHydrantUtil = new SaveFireHydrantInfo() { Doc = Doc };
                        ExternalEventHandlerBase externalEvent = new ExternalEventUtil(Doc);
                        externalEvent.RegisterEvent();
                        // The window is deferred until the group is assimilated, so it only sees
                        // committed elements.
                        showWindow = () => ShowForm(commandData, externalEvent, saveFireHydrantUtil, isNew);
                    }
                    // Merges every transaction committed above into one undo entry named "地下消火栓".
                    tg.Assimilate();
                }
                // The review window (modeless) opens once the layout is committed; its code is a method of its own, so the layout runs where WPF cannot load.
                showWindow?.Invoke();
            }
            catch (Exception ee)
            {
                // Exceptions are only recorded. The command still returns Succeeded, and
                // ExportMessage decides which dialog the user sees.
                cathMessage.AddLine(ee.ExceptionMessage());
            }
            ExportMessage();
            return Result.Succeeded;
        }

        /// <summary>Opens the review window (typeCmd 2 for the basement), whose confirm stores the layout through the external event.</summary>
        private void ShowForm(ExternalCommandData commandData, ExternalEventHandlerBase externalEvent, SaveFireHydrantInfo saveFireHydrantUtil, bool isNew)
        {
            // The form gets this command instance as well, so it can reach its public members.
            AutoPlaceFireHydrantForm autoPlaceFireHydrantForm = new AutoPlaceFireHydrantForm(commandData, externalEvent,
                saveFireHydrantUtil, isNew ? 1 : 2, this);
            // Owned by the Revit main window, so the modeless form stays in front of it.
            ParentWPFOwner.SetWinOwner(autoPlaceFireHydrantForm);
            // Manual start-up location lets Left and Top, in WPF device-independent units, fix the
            // form near the top-left of the screen.
            autoPlaceFireHydrantForm.WindowStartupLocation = WindowStartupLocation.Manual;
            autoPlaceFireHydrantForm.Left = 225;
            autoPlaceFireHydrantForm.Top = 150;
            autoPlaceFireHydrantForm.Show();
        }

        /// <summary>
        /// 判断房间和线是否合适
        /// </summary>
        /// <param name="getRoom"></param>
        /// <param name="insanceLines"></param>
        /// <param name="Z"></param>
        /// <param name="getWallLine"></param>
        /// <returns></returns>
        public bool IsAccordWith(Room getRoom, List<Line> insanceLines, double Z, out Line getWallLine)
        {
            // Only the longest outline lines take part; ties are all kept. A 700 × 240 mm outline
            // gives both 700 mm sides. An empty outline leaves length at MinValue and
            // instanceLines empty.
            List<Line> instanceLines = new List<Line>();
            double length = double.MinValue;
            foreach (var line in insanceLines)
            {
                if (line.Length > length)
                {
                    length = line.Length;
                }
            }
            // Exact equality is safe here because length was copied from one of these same Length
            // values.
            foreach (var line in insanceLines)
            {
                if (line.Length == length)
                {
                    instanceLines.Add(line);
                }
            }
            // Outline and room boundary are both flattened to Z, so the comparison is purely in
            // plan.
            instanceLines.SetCurvesZ(Z);
            // The room's boundary loops are merged into one curve list before comparison.
            List<Curve> allWallCurve = getRoom.GetCurve().MergeCollection();
            allWallCurve.SetCurvesZ(Z);
            getWallLine = null;
            // FireHydrantUtil.IsAccordWith gives the verdict and the matched wall line;
            // getWallLine is what CreateAccordInstance later orients the new cabinet against.
            FireHydrantUtil.IsAccordWith(allWallCurve, instanceLines, out bool isAccord, out getWallLine);
            return isAccord;
        }

        /// <summary>
        /// 创建可以的消火栓
        /// </summary>
        /// <param name="getWallLine"></param>
        /// <param name="getRoom"></param>
        /// <param name="xYZ"></param>
        /// <param name="level"></param>
        /// <param name="getSymbol"></param>
        /// <param name="IsFireFront"></param>
        /// <param name="symbolType">true为单栓式，false为双栓式</param>
        /// <returns></returns>
        public FireHydrantClass CreateAccordInstance(Line getWallLine, Room getRoom, XYZ xYZ, Level level, FamilySymbol getSymbol, bool IsFireFront, bool symbolType, XYZ pipePoint, ElementId pipeEleId)
        {
            FireHydrantClass fireHydrantClasse = new FireHydrantClass();
            // The vector comes from the matched wall line and the room. The instance is created
            // facing its negation.
            XYZ vector_1 = WaterLine.GetVectorByRoom(getWallLine, getRoom);
            FamilyInstance fire = null;
            using (Transaction transaction = new Transaction(Doc, "Transaction"))
            {
                transaction.Start();
                JtTransaction.HandleError(transaction);
                // CreateInstance places getSymbol at xYZ on the given level, so on lower levels
                // the copy sits at the upper cabinet's XY point.
                fire = FireHydrantUtil.CreateInstance(Doc, xYZ, level, vector_1.Negate(), getSymbol);
                transaction.Commit();
            }
            // Only the top-level placement passes null. There the circle is labelled with the new
            // cabinet's own id; mapped copies pass the upper cabinet's id.
            if (pipeEleId == null)
            {
                pipeEleId = fire.Id;
            }
            // The riser circle is drawn at the stored pipe point. It is not created from the
            // instance, so it stays at the same XY on every level.
            CreateCircle(pipePoint, level, pipeEleId.IntegerValue);
            List<Line> instanceLines = GetInstanceLines(fire, symbolType);
            // The outline is read from the placed instance itself, so the mapping stage later
            // tests the real geometry rather than the stored box lines.
            fireHydrantClasse = new FireHydrantClass(fire, instanceLines, symbolType, getRoom, null, pipePoint, null, IsFireFront, getSymbol, 2, false, level, false);
            return fireHydrantClasse;
        }

        /// <summary>
        /// The outline of a placed cabinet: a single-bolt one (symbolType true) takes the auxiliary
        /// lines drawn in the "大风_单双栓专用线" style, a double-bolt one its box lines.
        /// </summary>
        private List<Line> GetInstanceLines(FamilyInstance fire, bool symbolType)
        {
            // Single-bolt cabinets use the lines drawn in the "大风_单双栓专用线" style under "辅助线";
            // double-bolt cabinets fall back to the instance's bounding-box lines.
            if (symbolType)
            {
                List<string> lineStyleNames = new List<string>();
                lineStyleNames.Add("大风_单双栓专用线");
                return FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, fire, lineStyleNames,
                    "辅助线");
            }
            return fire.GetBoxLines(Doc);
        }

        /// <summary>
        /// 放置消火栓
        /// </summary>
        /// <param name="getRoom"></param>
        /// <param name="xYZ"></param>
        /// <param name="Z"></param>
        /// <param name="getSymbol"></param>
        /// <param name="symbolType">true为单栓式，false为双栓式</param>
        public void PlaceFire(Room getRoom, FireHydrantXyzEntity fireHydrantXyzEntity, double Z, XYZ xYZ, FamilySymbol getSymbol, bool symbolType, List<Room> publicRooms, List<ElementId> liftWalls, ref FireHydrantClass coypFireHydrantClasse)
        {
            // The room's own level, not maxLevel, receives the cabinet and its riser circle.
            Level level = getRoom.Level;
            //假如是前室
            string roomName = getRoom.GetName();
            bool IsFireFront = false;
            // A front-room flag is passed on to the created FireHydrantClass and to the
            // re-placement search.
            if (roomName.Contains("合用前室") || roomName.Contains("消防电梯前室") || roomName.Contains("共用前室"))
            {
                IsFireFront = true;
            }
            // The stored box lines of this point decide between placing exactly at the stored
            // point and searching the room again.
            bool isAccord = IsAccordWith(getRoom, fireHydrantXyzEntity.BoxLines, Z, out Line getWallLine);
            if (isAccord)
            {
                XYZ pipePoint = null;
                // Riser entries have Type "<name>-<number>". A pair matches when the number equals
                // the cabinet's InstancId and the name contains "低区管" or "立管". For example, Type
                // "立管-12" pairs with InstancId 12. A Type without '-' makes the index throw.
                foreach (var entity in pipePointEntitys)
                {
                    string[] TypeCount = entity.Type.Split('-');
                    if (Convert.ToInt32(TypeCount[1]) == fireHydrantXyzEntity.InstancId && (TypeCount[0].Contains("低区管") || TypeCount[0].Contains("立管")))
                    {
                        pipePoint = entity.XYZ;
                        break;
                    }
                }
                // The null pipe-element id makes CreateAccordInstance label the riser circle with
                // the new cabinet's own id.
                coypFireHydrantClasse = CreateAccordInstance(getWallLine, getRoom, xYZ, level, getSymbol, IsFireFront, symbolType, pipePoint, null);
                return;
            }
            // The stored point is used only as the reference for sorting walls by distance. The
            // stored riser is ignored, and the circle goes to the PipeXyz that the search
            // produces.
            AgainPlaceInstance(getRoom, xYZ, publicRooms, liftWalls, getSymbol, symbolType, IsFireFront, ref coypFireHydrantClasse);
            // If the search finds no spot, the ref argument stays null and this line throws.
            // DoWork's catch then reports the room as failed.
            CreateCircle(coypFireHydrantClasse.PipeXyz, level, coypFireHydrantClasse.familyInstance.Id.IntegerValue);
        }

        public void CreateCircle(XYZ pipeXyz, Level level, int id)
        {
            //创建一个圆
            Arc circle = WaterLine.CreateArc(Doc, pipeXyz.UniteZ(level.Elevation), JtUnitConversion.MmToFoot(55));
            // Creating the model curve needs a transaction. The circle lies on the sketch plane of
            // the level's "给排水建模平面" view at level elevation, with a 55 mm radius.
            using (Transaction transaction = new Transaction(Doc, "crate arc"))
            {
                transaction.Start();
                // Red colour and the "立管-<id>" style name are applied through SetLineColor. The id
                // is an element id, which links the circle to its cabinet.
                var color1 = new Color(255, 0, 0);
                var element2 = Doc.Create.NewModelCurve(circle, level.GetViewPlan(Doc, null, "给排水建模平面", null).SketchPlane).SetLineColor(Doc, "立管-" + id, color1);
                // Recorded so that GetNewEntitys and JudgeCover can find and delete the circle by
                // its centre later.
                GetPipeArcs.Add(element2);
                transaction.Commit();
            }
        }

        public void AgainPlaceInstance(Room getRoom, XYZ xYZ, List<Room> publicRooms, List<ElementId> liftWalls, FamilySymbol getSymbol, bool symbolType, bool IsFireFront, ref FireHydrantClass coypFireHydrantClasse)
        {
            // Uses the room's level and its water-drainage plan, so walls, doors and windows are
            // collected on the level being placed.
            Level level = getRoom.Level;
            ViewPlan viewPlan1 = level.GetViewPlan(Doc, null, "给排水建模平面", null);
            double Z = level.Elevation;
            List<ElementId> publicRoomIds = new List<ElementId>();
            publicRooms.ForEach(x => publicRoomIds.Add(x.Id));
            // The AutoPlaceFireHydrantCmd helpers read static fields. These four must be set
            // before DarkInstance, HalfSpaceOpen, BrightInstance or GetPlaceEntity run, and
            // because the builders are shared by reference, errors written there land in this
            // command's messages.
            AutoPlaceFireHydrantCmd.document = Doc;
            AutoPlaceFireHydrantCmd.Z = Z;
            AutoPlaceFireHydrantCmd.cathMessage = cathMessage;
            AutoPlaceFireHydrantCmd.userMessage = userMessage;
            //取得窗户和门集合
            List<FamilyInstance> allDoorWindow = JtFilter.GetFilter(Doc, new BuiltInCategory[] { BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors }, viewPlan1.Id)
                .Cast<FamilyInstance>().ToList();
            //取得墙的集合
            List<Wall> allWalls = JtFilter.GetFilter(Doc, new BuiltInCategory[] { BuiltInCategory.OST_Walls }, viewPlan1.Id)
                 .Cast<Wall>().ToList();
            // Walls whose Function parameter is 1, which Revit uses for exterior walls, form
            // outWalls for DarkInstance.
            List<Wall> outWalls = new List<Wall>();
            foreach (Wall wall in allWalls)
            {
                if (wall.get_Parameter(BuiltInParameter.FUNCTION_PARAM).AsInteger() == 1)
                {
                    outWalls.Add(wall);
                }
            }
            //取得房间的边界
            List<ElementId> wallIds = new List<ElementId>();
            // Ids of the elements bounding the room, passed to the helpers with the other wall and
            // door data.
            foreach (var item in getRoom.GetRoomElementAndCurve(Doc))
            {
                wallIds.Add(item.Key.Id);
            }
            // One result variable is carried across all wall entities; the loops stop at the first
            // entity that yields a family instance.
            FireHydrantClass fireHydrantClasse = null;
            bool IsFirstRoom = false;
            string roomName = getRoom.GetName();
            // Rooms whose name contains "楼" take wall entities from GetPlaceEntity and use
            // HalfSpaceOpen as a fallback. Other rooms build them with FillRoomCurveAndWallEntity
            // and use BrightInstance.
            if (roomName.Contains("楼"))
            {
                List<RoomCurveAndWallEntity> roomCurveAndWallEntities = AutoPlaceFireHydrantCmd.GetPlaceEntity(getRoom, level, allDoorWindow, out Curve outCurve, out List<FamilyInstance> familyInstances, out List<RoomCurveAndWallEntity> familyInstances1);
                if (!(roomCurveAndWallEntities is null))
                {
                    // Each wall entity is scored by the distance from the reference point to its
                    // first remaining curve longer than 700 mm. Entities without such a curve are
                    // left out. For curves of 500 mm and 1200 mm, the 1200 mm curve sets the
                    // score.
                    Dictionary<RoomCurveAndWallEntity, double> keyValuePairs = new Dictionary<RoomCurveAndWallEntity, double>();
                    foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in roomCurveAndWallEntities)
                    {
                        foreach (Curve curve in roomCurveAndWallEntity.RemainCurves)
                        {
                            if (curve.Length > JtUnitConversion.MmToFoot(700))
                            {
                                keyValuePairs.Add(roomCurveAndWallEntity, curve.Distance(xYZ));
                                break;
                            }
                        }
                    }
                    // Nearest wall first, so the spot chosen is the first workable one closest to
                    // the stored or mapped point.
                    keyValuePairs = keyValuePairs.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);
                    foreach (var keyValuePair in keyValuePairs)
                    {
                        RoomCurveAndWallEntity roomCurveAndWallEntity = keyValuePair.Key;
                        List<Line> insanceLines = null;
                        // DarkInstance is tried first on each wall. The fallback runs only when it
                        // leaves no family instance.
                        AutoPlaceFireHydrantCmd.DarkInstance(roomCurveAndWallEntity, outWalls, ref fireHydrantClasse, getRoom, publicRooms, 2, publicRoomIds,
                            liftWalls, familyInstances1, wallIds, allDoorWindow, getSymbol, ref IsFirstRoom);
                        // The fallback uses the door box lines flattened to the level elevation,
                        // so new cabinets keep clear of door swings found on this level.
                        if (fireHydrantClasse is null || fireHydrantClasse.familyInstance is null)
                        {
                            List<FamilyInstance> doors = getRoom.GetDoors(familyInstances);
                            List<Line> allLines = new List<Line>();
                            foreach (var door in doors)
                            {
                                allLines.AddRange(door.GetBoxLines(Doc));
                            }
                            allLines.SetCurvesZ(Z);
                            XYZ newInstancePoint = null;
                            AutoPlaceFireHydrantCmd.HalfSpaceOpen(roomCurveAndWallEntity, ref newInstancePoint, symbolType, 2, ref insanceLines, allLines, getSymbol, outCurve, ref fireHydrantClasse, familyInstances1,
                                getRoom, allDoorWindow, liftWalls, publicRoomIds, wallIds);
                        }
                        // The first wall that produces an instance gets its metadata filled in and
                        // ends the search.
                        if (!(fireHydrantClasse is null || fireHydrantClasse.familyInstance is null))
                        {
                            fireHydrantClasse.InstanceRoom = getRoom;
                            fireHydrantClasse.symbolType = symbolType;
                            // In rooms matched by the "楼" branch, the front-room flag is cleared
                            // whatever the caller passed.
                            fireHydrantClasse.IsFireFront = false;
                            // When the helper returned no outline lines, they are read from the
                            // placed instance, as single-bolt style lines or box lines according
                            // to symbolType.
                            fireHydrantClasse.InstanceLines = insanceLines ?? GetInstanceLines(fireHydrantClasse.familyInstance, symbolType);
                            fireHydrantClasse.FamilySymbol = getSymbol;
                            fireHydrantClasse.SingleOrDoube = 2;
                            fireHydrantClasse.IsWellPlacePipe = IsFirstRoom;
                            fireHydrantClasse.Level = level;
                            break;
                        }
                    }
                }
            }
            else
            {
                //取得门的集合
                List<FamilyInstance> doorWindows = getRoom.GetDoorWindows(allDoorWindow);
                // Only the doors among the room's openings provide the lines new cabinets must
                // keep clear of.
                List<FamilyInstance> doors = getRoom.GetDoors(doorWindows);
                List<Line> allLines = new List<Line>();
                foreach (var door in doors)
                {
                    allLines.AddRange(door.GetBoxLines(Doc));
                }
                //取得房间开门的集合
                List<RoomCurveAndWallEntity> familyInstances1 = FireHydrantUtil.FillRoomCurveAndWallEntity(Doc, getRoom, doorWindows, liftWalls, Z);
                // Same nearest-wall scoring as above, except that walls flagged liftOnWall are
                // skipped, so no cabinet goes on a wall that hosts an elevator.
                Dictionary<RoomCurveAndWallEntity, double> keyValuePairs = new Dictionary<RoomCurveAndWallEntity, double>();
                foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in familyInstances1)
                {
                    if (roomCurveAndWallEntity.liftOnWall)
                        continue;
                    foreach (Curve curve in roomCurveAndWallEntity.RemainCurves)
                    {
                        if (curve.Length > JtUnitConversion.MmToFoot(700))
                        {
                            keyValuePairs.Add(roomCurveAndWallEntity, curve.Distance(xYZ));
                            break;
                        }
                    }
                }
                // Sorted by distance before the walls are tried in order.
                keyValuePairs = keyValuePairs.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);
                foreach (var keyValuePair in keyValuePairs)
                {
                    RoomCurveAndWallEntity roomCurveAndWallEntity = keyValuePair.Key;
                    List<Line> insanceLines = null;
                    // Same two-step attempt as in the other branch, but the fallback is
                    // BrightInstance and it receives the caller's front-room flag.
                    AutoPlaceFireHydrantCmd.DarkInstance(roomCurveAndWallEntity, outWalls, ref fireHydrantClasse, getRoom, publicRooms, 2, publicRoomIds,
                        liftWalls, familyInstances1, wallIds, allDoorWindow, getSymbol, ref IsFirstRoom);
                    if (fireHydrantClasse is null || fireHydrantClasse.familyInstance is null)
                    {
                        XYZ newInstancePoint = null;
                        AutoPlaceFireHydrantCmd.BrightInstance(roomCurveAndWallEntity, ref newInstancePoint, symbolType, 2, ref insanceLines, allLines, getSymbol, ref fireHydrantClasse, familyInstances1,
                                getRoom, allDoorWindow, liftWalls, publicRoomIds, wallIds, IsFireFront);
                    }
                    if (!(fireHydrantClasse is null || fireHydrantClasse.familyInstance is null))
                    {
                        fireHydrantClasse.InstanceRoom = getRoom;
                        fireHydrantClasse.symbolType = symbolType;
                        // Here the caller's front-room flag is kept.
                        fireHydrantClasse.IsFireFront = IsFireFront;
                        fireHydrantClasse.InstanceLines = insanceLines ?? GetInstanceLines(fireHydrantClasse.familyInstance, symbolType);
                        fireHydrantClasse.FamilySymbol = getSymbol;
                        fireHydrantClasse.SingleOrDoube = 2;
                        fireHydrantClasse.IsWellPlacePipe = IsFirstRoom;
                        fireHydrantClasse.Level = level;
                        break;
                    }
                }
            }
            // The caller's value is overwritten only on success; otherwise it keeps whatever it
            // held before the call.
            if (!(fireHydrantClasse is null))
            {
                coypFireHydrantClasse = fireHydrantClasse;
            }
        }

        /// <summary>
        /// 获取各防火分区数据
        /// </summary>
        /// <param name="levelId"></param>
        /// <param name="publicRooms"></param>
        /// <param name="Z"></param>
        public List<PartitionFireEntity> GetFilledRegion(ElementId levelId, List<Room> publicRooms, double Z)
        {
            // One PartitionFireEntity is built per filled region on the level's fire-zone area
            // plan. Any exception leaves the list as far as it got and stops the placement stage
            // through cathMessage.
            List<PartitionFireEntity> partitionFireEntities = new List<PartitionFireEntity>();
            try
            {
                FilteredElementCollector filteredElementCollector = new FilteredElementCollector(Doc);
                // The area plan is the first one named with "防火" whose generating level is
                // levelId. With none, FirstOrDefault yields null and the next call throws into the
                // catch.
                ViewPlan viewPlan1 = filteredElementCollector.OfClass(typeof(ViewPlan)).Where(x => ((x as ViewPlan).ViewType == ViewType.AreaPlan) && x.Name.Contains("防火") && (((x as ViewPlan).GenLevel != null) && (x as ViewPlan).GenLevel.Id == levelId)).FirstOrDefault() as ViewPlan;
                List<FilledRegion> filledRegions = viewPlan1.GetAllFireZoneByView<FilledRegion>();
                foreach (FilledRegion filledRegion in filledRegions)
                {
                    // Only the first boundary loop of each filled region is used as the zone
                    // outline.
                    List<Curve> filledCurves = filledRegion.GetBoundaries().FirstOrDefault().ToList();
                    filledCurves.SetCurvesZ(Z);
                    List<List<Curve>> roomCurves1 = new List<List<Curve>>();
                    List<List<Curve>> roomCurves1s = new List<List<Curve>>();
                    // Rooms are assigned to a zone by their location point, so a room straddling
                    // two zones counts only in the zone that holds its point.
                    foreach (var room in publicRooms)
                    {
                        // The room point is lowered to Z to match the flattened zone outline
                        // before the polygon test.
                        if (room.GetPoint().UniteZ(Z).IsInPolygon(filledCurves, false))
                        {
                            List<List<Curve>> curves1 = new List<List<Curve>>();
                            foreach (var item in room.GetCurve())
                            {
                                var list = item;
                                list.SetCurvesZ(Z);
                                JtCurve.Merge(ref list, 0.001);
                                curves1.Add(list);
                            }
                            // Elevators, tube wells, electrical rooms and patios do not count
                            // toward the area to be covered. Their outlines are added to the zone
                            // boundary instead of to RoomsCurves.
                            if (room.IsElevator() || room.IsTubeWell() || room.IsElectricRooms() || room.IsPatio())
                            {
                                roomCurves1s.AddRange(curves1);
                            }
                            else
                            {
                                roomCurves1.AddRange(curves1);
                            }
                        }
                    }
                    // The excluded rooms' loops are merged and appended to the zone outline, and
                    // LineGroupSorting reorders the combined curves with a 0.001 tolerance.
                    List<Curve> curves = roomCurves1s.MergeCollection();
                    filledCurves.AddRange(curves);
                    filledCurves.LineGroupSorting(null, 0.001);
                    // RoomsCurves holds only the rooms that must be covered. JudgeCover sums their
                    // areas as the target to compare coverage against.
                    partitionFireEntities.Add(new PartitionFireEntity(filledRegion, filledCurves, roomCurves1));
                }
            }
            catch (Exception ee)
            {
                userMessage.AddLine("获取防火分区失败");
                cathMessage.AddLine(ee.ExceptionMessage());
            }
            return partitionFireEntities;
        }

        /// <summary>
        /// 获取集合内的电气类房间
        /// </summary>
        /// <returns></returns>
        public Dictionary<Room, List<Wall>> GetElectricRooms(List<Room> rooms, Document Doc)
        {
            // Maps each electrical room to its walls. GetFillUpPoint uses the result to refuse a
            // narrow-corridor spot on a wall shared with one of these rooms.
            Dictionary<Room, List<Wall>> keyValuePairs = new Dictionary<Room, List<Wall>>();
            foreach (Room room in rooms)
            {
                if (room.IsElectricRooms())
                {
                    keyValuePairs.Add(room, RoomUtils.GetRoomWalls(room, Doc));
                }
            }
            return keyValuePairs;
        }

        /// <summary>
        /// 获取布置点位
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <param name="basePoint"></param>
        /// <param name="moveDis"></param>
        /// <returns></returns>
        public Dictionary<XYZ, XYZ> GetFirePlacePoints(Document Doc, Room room, XYZ basePoint, double moveDis, out List<RoomCurveAndWallEntity> roomCurveAndWallEntities)
        {
            // Keys are cabinet centre candidates and values are the matching riser points. Both
            // are laid out along the room's usable wall curves in steps of moveDis, nearest wall
            // first.
            Dictionary<XYZ, XYZ> allChoicePoints = new Dictionary<XYZ, XYZ>();
            //初始化
            Level level = room.Level;
            ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面", null);
            double Z = level.Elevation;
            // Doors and windows of the room's level plan give the door outlines that candidates
            // must avoid.
            List<FamilyInstance> allDoorWindows = JtFilter.GetFilter(Doc, new BuiltInCategory[] { BuiltInCategory.OST_Windows, BuiltInCategory.OST_Doors }, viewPlan.Id)
                .Cast<FamilyInstance>().ToList();
            List<FamilyInstance> doorWindows = room.GetDoorWindows(allDoorWindows);
            List<FamilyInstance> doors = room.GetDoors(doorWindows);
            List<Line> doorLines = new List<Line>();
            foreach (var door in doors)
            {
                doorLines.AddRange(door.GetBoxLines(Doc));
            }
            // Elevator hosts are collected again on this plan, so walls hosting elevators are
            // flagged and skipped below.
            List<FamilyInstance> doorsOr = new FilteredElementCollector(Doc, viewPlan.Id)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .Where(x => x.Symbol.FamilyName.Contains("客梯") || x.Symbol.FamilyName.Contains("货梯") || x.Symbol.FamilyName.Contains("医梯")
                || x.Symbol.FamilyName.Contains("住宅梯"))
                .ToList();
            List<ElementId> doorElementIds = new List<ElementId>();
            foreach (var item in doorsOr)
            {
                if (item.Host == null) continue;
                doorElementIds.Add(item.Host.Id);
            }
            roomCurveAndWallEntities = FireHydrantUtil.FillRoomCurveAndWallEntity(Doc, room, doorWindows, doorElementIds, Z);
            Dictionary<RoomCurveAndWallEntity, double> keyValuePairs = new Dictionary<RoomCurveAndWallEntity, double>();
            foreach (RoomCurveAndWallEntity roomCurveAndWallEntity in roomCurveAndWallEntities)
            {
                // Walls hosting an elevator never receive a candidate.
                if (roomCurveAndWallEntity.liftOnWall)
                    continue;
                foreach (Curve curve in roomCurveAndWallEntity.RemainCurves)
                {
                    // A curve qualifies at 1000 mm, with 0.01 ft of slack. A 998 mm curve is
                    // 0.0066 ft short and still kept, while a 990 mm curve is 0.033 ft short and
                    // dropped.
                    if (curve.Length - JtUnitConversion.MmToFoot(1000) < -0.01)
                    {
                        continue;
                    }
                    else
                    {
                        keyValuePairs.Add(roomCurveAndWallEntity, curve.Distance(basePoint));
                        break;
                    }
                }
            }
            // Wall entities are tried in order of their first qualifying curve's distance to
            // basePoint, so candidates near the route come first in the dictionary.
            keyValuePairs = keyValuePairs.OrderBy(o => o.Value).ToDictionary(o => o.Key, p => p.Value);
            foreach (var kvp in keyValuePairs)
            {
                RoomCurveAndWallEntity curveEntity = kvp.Key;
                foreach (var curve in curveEntity.RemainCurves)
                {
                    if (curve.Length - JtUnitConversion.MmToFoot(1000) < -0.01)
                    {
                        continue;
                    }
                    else
                    {
                        // pt1 is the start of the wall curve and vector runs along it toward pt2.
                        XYZ pt1 = curve.GetEndPoint(0), pt2 = curve.GetEndPoint(1);
                        XYZ vector = curve.GetLine().Direction.GetNormal();
                        // vector1 points from the curve start to its projection on the location
                        // line of the entity's first wall, so vector1.Negate() points from that
                        // wall line back toward the room side.
                        XYZ roomPoint = pt1.GetProject(Doc.GetElement(curveEntity.Walls.First()).GetCurve().GetLine());
                        XYZ vector1 = Line.CreateBound(pt1.UniteZ(roomPoint.Z), roomPoint).Direction.GetNormal();
                        // point1, 450 mm from the curve start, is the centre of a 700 mm box whose
                        // end then sits 100 mm from the corner. point3, 500 mm further on at 950
                        // mm, is its riser point.
                        XYZ point1 = pt1.GetExtendPoint(vector, JtUnitConversion.MmToFoot(450));
                        XYZ point3 = pt1.GetExtendPoint(vector, JtUnitConversion.MmToFoot(950));
                        // Walks along the curve with step moveDis. On a 3000 mm curve with a 1000
                        // mm step, centres at 450 and 1450 mm are tried; the next one at 2450 mm
                        // lies 550 mm from the end, under the 600 mm limit, so the walk stops.
                        while (true)
                        {
                            List<Line> instanceLines = new List<Line>();
                            // A 700 × 240 mm rectangle is built around point1, 240 mm deep along
                            // vector1.Negate().
                            XYZ boxEdgeStart = point1.GetExtendPoint(vector, JtUnitConversion.MmToFoot(350));
                            XYZ boxEdgeEnd = point1.GetExtendPoint(vector.Negate(), JtUnitConversion.MmToFoot(350));
                            XYZ point6 = boxEdgeStart.GetExtendPoint(vector1.Negate(), JtUnitConversion.MmToFoot(240));
                            XYZ point7 = boxEdgeEnd.GetExtendPoint(vector1.Negate(), JtUnitConversion.MmToFoot(240));
                            instanceLines.Add(Line.CreateBound(boxEdgeStart, boxEdgeEnd));
                            instanceLines.Add(Line.CreateBound(point6, point7));
                            instanceLines.Add(Line.CreateBound(boxEdgeStart, point6));
                            instanceLines.Add(Line.CreateBound(boxEdgeEnd, point7));
                            // Without doors, the level elevation is used.
                            instanceLines.SetCurvesZ(doorLines.Count > 0 ? doorLines.First().GetEndPoint(0).Z : Z);
                            // A candidate is rejected if its box crosses any door outline or if
                            // its centre lies inside one of the outlines built from the door
                            // lines.
                            bool IsIntersect = instanceLines.IsIntersetLines(doorLines);
                            if (!IsIntersect)
                            {
                                List<List<Line>> combinationLines = doorLines.CombinationLine();
                                foreach (var line in combinationLines)
                                {
                                    if (point1.IsInPolygon(line.GetCurvesByLines(), false))
                                    {
                                        IsIntersect = true;
                                        break;
                                    }
                                }
                            }
                            bool issameRoom = false;
                            // In front rooms, FireHydrantUtil.IsMinWidth checks the box against a
                            // 2390 mm width requirement, and a true result rejects the candidate.
                            if (room.GetName().Contains("合用") || room.GetName().Contains("共用") || room.GetName().Contains("消防电梯前室"))
                            {
                                issameRoom = FireHydrantUtil.IsMinWidth(point1, vector1, roomCurveAndWallEntities, JtUnitConversion.MmToFoot(240), curveEntity, JtUnitConversion.MmToFoot(2390));
                            }
                            // Rejected candidates are simply not recorded; the walk still
                            // advances.
                            if (IsIntersect || issameRoom)
                            {
                            }
                            else
                            {
                                allChoicePoints.Add(point1, point3);
                            }
                            XYZ nextPoint = point1.GetExtendPoint(vector, moveDis);
                            // The walk stops once the next centre leaves the curve or comes within
                            // 600 mm of the curve end, so no box runs past the end of the wall.
                            if (!(nextPoint.IsInLine(curve, false) && (nextPoint.DistanceTo(pt2) >= JtUnitConversion.MmToFoot(600))))
                            {
                                break;
                            }
                            point3 = point3.GetExtendPoint(vector, moveDis);
                            point1 = nextPoint;
                        }
                    }
                }
            }
            return allChoicePoints;
        }

        /// <summary>
        /// 获取固定的补偿点位
        /// </summary>
        /// <param name="runLines"></param>
        /// <param name="partitionFireEntity"></param>
        public void GetFillUpPoint(PartitionFireEntity partitionFireEntity, List<Room> publicRooms, List<Line> paths, List<Room> allRooms, Level level, ref List<BaseMenFireEntity> copyBaseMenFireEntitys)
        {
            // Runs when the zone is fully covered once but not twice. For each unit of rooms it
            // keeps one cabinet and deletes the rest of a pair, then adds one cabinet along the
            // nearest route so that the pair's coverage overlaps.
            XYZ useInstancePoint = null;
            //初始化参数
            ViewPlan viewPlan1 = level.GetViewPlan(Doc, null, "给排水建模平面", null);
            double Z = level.Elevation;
            try
            {
                // GetUnitRooms groups the rooms by a string key. Each unit's boundary is the
                // merged outline of all its rooms.
                Dictionary<string, List<Room>> unitRooms1 = FireHydrantUtil.GetUnitRooms(allRooms);
                Dictionary<string, List<Curve>> boundCurvesByFireRegion = new Dictionary<string, List<Curve>>();
                foreach (var keyValuePair in unitRooms1)
                {
                    List<Curve> regionCurves = new List<Curve>();
                    foreach (Room room in keyValuePair.Value)
                    {
                        regionCurves.AddRange(room.GetCurve().MergeCollection());
                    }
                    boundCurvesByFireRegion.Add(keyValuePair.Key, regionCurves);
                }
                Dictionary<string, List<BaseMenFireEntity>> allInstance = new Dictionary<string, List<BaseMenFireEntity>>();
                foreach (var keyValuePair in boundCurvesByFireRegion)
                {
                    // The unit outline's own Z is used, so the containment test works whatever
                    // height the outline was built at.
                    double Zone = keyValuePair.Value.First().GetEvaluate().Z;
                    List<BaseMenFireEntity> baseMenFireEntities1 = new List<BaseMenFireEntity>();
                    foreach (BaseMenFireEntity baseMenFireEntity in partitionFireEntity.BaseMenFireEntities)
                    {
                        if (baseMenFireEntity.InstancePoint.UniteZ(Zone).IsInPolygon(keyValuePair.Value, false))
                        {
                            baseMenFireEntities1.Add(baseMenFireEntity);
                        }
                    }
                    allInstance.Add(keyValuePair.Key, baseMenFireEntities1);
                }
                // Cabinets in no unit's rooms are neither kept nor deleted by the per-unit fill-up
                // below: they stay where they are and are handed on with the zone.
                copyBaseMenFireEntitys.AddRange(partitionFireEntity.BaseMenFireEntities.Where(x => !allInstance.Values.Any(v => v.Contains(x))));
                // NearPath search data is prepared once per unit of public rooms and reused for
                // every route length measured below.
                Dictionary<string, NearPathSearchRooms> keyValuePairLevelId = new Dictionary<string, NearPathSearchRooms>();
                Dictionary<string, List<Room>> keyValuePairs = FireHydrantUtil.GetUnitRooms(publicRooms);
                foreach (var keyValuePair in keyValuePairs)
                {
                    keyValuePairLevelId.Add(keyValuePair.Key, NearPath.SetNearPathSearchRooms(Doc, viewPlan1, keyValuePair.Value));
                }
                Dictionary<ElementId, Dictionary<XYZ, XYZ>> getRoomPlacePoints = new Dictionary<ElementId, Dictionary<XYZ, XYZ>>();
                foreach (var keyValuePair in allInstance)
                {
                    // A public-room unit matches when its key contains this unit's key. With no
                    // match searchRooms1 stays null.
                    NearPathSearchRooms searchRooms1 = null;
                    foreach (var keyValuePair1 in keyValuePairLevelId)
                    {
                        if (keyValuePair1.Key.Contains(keyValuePair.Key))
                        {
                            searchRooms1 = keyValuePair1.Value;
                            break;
                        }
                    }
                    List<BaseMenFireEntity> baseMenFireEntities1 = keyValuePair.Value;
                    // Units without a cabinet are skipped, so they get no supplementary cabinet
                    // here.
                    if (baseMenFireEntities1.Count == 0)
                        continue;
                    BaseMenFireEntity copyBaseMenFireEntity = baseMenFireEntities1.First();
                    // Of exactly two cabinets, one flagged IsCancle is kept; if both are flagged,
                    // the later one wins. Otherwise a front room or elevator hall wins, then a
                    // staircase, and failing that the first one. The other cabinet is deleted.
                    // With any other count, the first cabinet is carried forward and nothing is
                    // deleted.
                    if (baseMenFireEntities1.Count == 2)
                    {
                        bool IsEle = false;
                        foreach (var item1 in baseMenFireEntities1)
                        {
                            if (item1.IsCancle)
                            {
                                IsEle = true;
                                copyBaseMenFireEntity = item1;
                            }
                        }
                        if (!IsEle)
                        {
                            BaseMenFireEntity baseMenFireEntity = null;
                            BaseMenFireEntity item = baseMenFireEntities1.First();
                            BaseMenFireEntity item1 = baseMenFireEntities1.Last();
                            if (item.Room.IsFrontRoom() || item.Room.IsElevatorHall())
                            {
                                copyBaseMenFireEntity = item;
                                baseMenFireEntity = item1;
                            }
                            else if (item1.Room.IsFrontRoom() || item1.Room.IsElevatorHall())
                            {
                                copyBaseMenFireEntity = item1;
                                baseMenFireEntity = item;
                            }
                            else
                            {
                                if (item.Room.IsStaircase())
                                {
                                    copyBaseMenFireEntity = item;
                                    baseMenFireEntity = item1;
                                }
                                else if (item1.Room.IsStaircase())
                                {
                                    copyBaseMenFireEntity = item1;
                                    baseMenFireEntity = item;
                                }
                                else
                                {
                                    baseMenFireEntity = item1;
                                }
                            }
                            using (Transaction transaction = new Transaction(Doc, "Transaction"))
                            {
                                transaction.Start();
                                JtTransaction.HandleError(transaction);
                                Doc.Delete(baseMenFireEntity.FamilyInstance.Id);
                                transaction.Commit();
                            }
                        }
                    }
                    // The kept cabinet goes to the output, and the search below starts from its
                    // position.
                    copyBaseMenFireEntitys.Add(copyBaseMenFireEntity);
                    List<Room> referenceRooms = new List<Room>();
                    foreach (var keyValuePair1 in unitRooms1)
                    {
                        if (keyValuePair1.Key.Equals(keyValuePair.Key))
                        {
                            foreach (Room room in keyValuePair1.Value)
                            {
                                // The kept cabinet's own room is left out, so the new cabinet goes
                                // into a different room of the unit.
                                if (room.Id.IsEquals(copyBaseMenFireEntity.Room.Id))
                                    continue;
                                referenceRooms.Add(room);
                            }
                            break;
                        }
                    }
                    XYZ baseInstancePoint = copyBaseMenFireEntity.InstancePoint;
                    useInstancePoint = null;
                    // Route lines are tried in order of how close their end point is to the kept
                    // cabinet.
                    paths = paths.OrderBy(x => x.GetEndPoint(1).DistanceTo(baseInstancePoint)).ToList();
                    List<ElementId> usedRoomIds = new List<ElementId>();
                    foreach (Line path in paths)
                    {
                        XYZ defultPoint = path.GetEndPoint(0);
                        Room getRoom = null;
                        // An unused front room in the unit is preferred for every path. Only
                        // without one is the room containing the path's start point used.
                        foreach (Room room in referenceRooms)
                        {
                            if (usedRoomIds.IsContains(room.Id))
                                continue;
                            if (room.IsFrontRoom())
                            {
                                getRoom = room;
                                break;
                            }
                        }
                        Room getUseRoom = null;
                        if (!(getRoom is null))
                        {
                            getUseRoom = getRoom;
                        }
                        else
                        {
                            List<Room> publicRooms1 = referenceRooms.Where(x => x.IsPointInRoomZ(defultPoint)).ToList();
                            if (publicRooms1.Count == 0)
                            {
                                continue;
                            }
                            getUseRoom = publicRooms1.First();
                        }
                        // Each room is tried at most once per unit, even when several paths lead
                        // into it.
                        if (usedRoomIds.IsContains(getUseRoom.Id))
                            continue;
                        else
                        {
                            usedRoomIds.Add(getUseRoom.Id);
                            // Candidate points for the room come from the shared cache, computed
                            // on first use with a 750 mm step, or re-sorted by distance to the
                            // kept cabinet.
                            Dictionary<XYZ, XYZ> roomPlacePoints = GetRealPoints(getRoomPlacePoints, getUseRoom, baseInstancePoint);
                            foreach (var roomPlacePoint in roomPlacePoints)
                            {
                                XYZ useRoomPoint = roomPlacePoint.Key.UniteZ(Z);
                                bool IsChange = false;
                                // A candidate within 240 mm of a cabinet already in this unit is
                                // skipped.
                                foreach (BaseMenFireEntity baseMenFireEntity in keyValuePair.Value)
                                {
                                    if (baseMenFireEntity.FamilyInstance.GetPoint().UniteZ(Z).DistanceTo(useRoomPoint) < JtUnitConversion.MmToFoot(240))
                                    {
                                        IsChange = true;
                                        break;
                                    }
                                }
                                if (IsChange)
                                    continue;
                                List<Dictionary<Wall, Curve>> wallsCurves = getUseRoom.GetWallAndCurve(Doc);
                                Curve outWallCurve = null; Wall upWall = null;
                                // The wall nearest the candidate gives the inward direction zones.
                                // The test point sits 0.3 ft into the room at the kept cabinet's
                                // height.
                                GlobeValueUtil.GetWallByPoint(useRoomPoint, wallsCurves, ref upWall, ref outWallCurve);
                                XYZ zones = WaterLine.GetVectorByRoom(outWallCurve.GetLine(), getUseRoom);
                                //先计算是否够大
                                XYZ newBaseInstance = useRoomPoint.GetExtendPoint(zones, 0.3).UniteZ(baseInstancePoint.Z);
                                // Route distance from the kept cabinet to the test point. Only
                                // candidates more than 7000 mm of walking away are considered, so
                                // a closer spot is passed over.
                                List<Line> runLines1 = NearPath.GetNearPathOfLines(Doc, copyBaseMenFireEntity.Room, getUseRoom, baseInstancePoint, newBaseInstance, searchRooms1);
                                double allLength = 0;
                                runLines1.ForEach(x => allLength += x.Length);
                                if (allLength > JtUnitConversion.MmToFoot(7000))
                                {
                                    FireHydrantInfo fireHydrantInfo_1 = new FireHydrantInfo(commandData, newBaseInstance, viewPlan1, partitionFireEntity.FilledCurves, coverData);
                                    List<List<Curve>> allFireHydrantCurve_1 = new List<List<Curve>>();
                                    StringBuilder usreMessage = new StringBuilder();
                                    allFireHydrantCurve_1 = FireHydrantLayout.GetFireCoverage(fireHydrantInfo_1, out usreMessage);
                                    // A coverage message is logged and ends the search in this
                                    // room.
                                    if (usreMessage.Length > 0)
                                    {
                                        cathMessage.AddLine(usreMessage);
                                        break;
                                    }
                                    // The candidate is accepted when
                                    // FireHydrantLayout.IsDoubleBoltCover accepts the pair in
                                    // either order: the kept cabinet's coverage against the
                                    // candidate's, or the other way round.
                                    if (FireHydrantLayout.IsDoubleBoltCover(copyBaseMenFireEntity.InstanceBounds, allFireHydrantCurve_1) || FireHydrantLayout.IsDoubleBoltCover(allFireHydrantCurve_1, copyBaseMenFireEntity.InstanceBounds))
                                    {
                                        useInstancePoint = useRoomPoint;
                                        // A ray 50 ft long into the room from the candidate is
                                        // used to measure the clear width in front of the wall.
                                        Line line = Line.CreateBound(useInstancePoint, useInstancePoint.GetExtendPoint(zones, 50));
                                        double moveDistance = double.MaxValue;
                                        foreach (var wallsCurve in wallsCurves)
                                        {
                                            foreach (var item in wallsCurve)
                                            {
                                                // The host wall itself is ignored, so the nearest
                                                // hit is the opposite wall.
                                                if (item.Key.Id.Equals(upWall.Id))
                                                    continue;
                                                XYZ interPoint = item.Value.GetLine().GetInterPoint(line, false, null);
                                                if (!(interPoint is null))
                                                {
                                                    double dis = interPoint.UniteZ(Z).DistanceTo(useInstancePoint);
                                                    if (dis < moveDistance)
                                                    {
                                                        moveDistance = dis;
                                                    }
                                                }
                                            }
                                        }
                                        // By default the riser point is 120 mm from the
                                        // candidate's riser point toward the room interior.
                                        XYZ point = roomPlacePoint.Value.GetExtendPoint(zones, JtUnitConversion.MmToFoot(120));
                                        FamilyInstance familyInstance = null;
                                        // In a corridor whose clear width minus the 240 mm cabinet
                                        // depth is below 1190 mm, the narrow variant is used. A
                                        // 1400 mm corridor gives 1160 mm and takes that branch; a
                                        // 1500 mm corridor gives 1260 mm and does not.
                                        if (getUseRoom.IsCorridor() && moveDistance - JtUnitConversion.MmToFoot(240) < JtUnitConversion.MmToFoot(1190))
                                        {
                                            //判断分隔物
                                            Dictionary<Room, List<Wall>> electricRooms = GetElectricRooms(allRooms, Doc);
                                            // In the narrow case, a candidate on a wall shared
                                            // with an electrical room is skipped.
                                            bool isDoor = false;
                                            foreach (var item in electricRooms)
                                            {
                                                if (upWall.IsConWall(item.Value))
                                                {
                                                    isDoor = true;
                                                    break;
                                                }
                                            }
                                            if (isDoor)
                                                continue;
                                            // In the narrow case the riser point goes 120 mm
                                            // toward the wall instead, and CreateInstance is
                                            // called with false.
                                            point = roomPlacePoint.Value.GetExtendPoint(zones.Negate(), JtUnitConversion.MmToFoot(120));
                                            double offSetDouble = 0;
                                            using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                            {
                                                transaction.Start();
                                                JtTransaction.HandleError(transaction);
                                                familyInstance = FireHydrantUtil.CreateInstance(Doc, useInstancePoint, level, zones.Negate(), false,
                                                                            familySymbolUtensil, ref offSetDouble);
                                                transaction.Commit();
                                            }
                                        }
                                        else
                                        {
                                            double offSetDouble = 0;
                                            using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                            {
                                                transaction.Start();
                                                JtTransaction.HandleError(transaction);
                                                familyInstance = FireHydrantUtil.CreateInstance(Doc, useInstancePoint, level, zones.Negate(), true,
                                                                                            familySymbolUtensil, ref offSetDouble);
                                                transaction.Commit();
                                            }
                                        }
                                        // A null instance leaves the candidate loop running.
                                        // useInstancePoint is already set, though, so the path
                                        // loop still stops after this room.
                                        if (!(familyInstance is null))
                                        {
                                            // This riser circle is drawn and labelled with the new
                                            // cabinet's id, but it is not added to GetPipeArcs.
                                            var arc = WaterLine.CreateArc(Doc, point.UniteZ(level.Elevation), JtUnitConversion.MmToFoot(55));
                                            using (Transaction transaction = new Transaction(Doc, "crate arc"))
                                            {
                                                transaction.Start();
                                                var color1 = new Color(255, 0, 0);
                                                var element2 = Doc.Create.NewModelCurve(arc, level.GetViewPlan(Doc, null, "给排水建模平面", null).SketchPlane).SetLineColor(Doc, "立管-" + familyInstance.Id, color1);
                                                transaction.Commit();
                                            }
                                            List<string> lineStyleNames = new List<string>();
                                            lineStyleNames.Add("大风_单双栓专用线");
                                            List<Line> lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames,
                                                 "辅助线");
                                            // The entity is stored with its coverage, single-bolt
                                            // outline and riser point. Its instance point sits 0.2
                                            // ft opposite the cabinet's facing.
                                            copyBaseMenFireEntitys.Add(new BaseMenFireEntity(familyInstance, getUseRoom,
                                                allFireHydrantCurve_1, false,
                                                useInstancePoint.GetExtendPoint(familyInstance.FacingOrientation.Negate(), 0.2), lines, true, point));
                                            // The first cabinet placed ends the search for this
                                            // unit.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            // Once a candidate has passed the coverage test, no further paths are
                            // tried for this unit.
                            if (!(useInstancePoint is null))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Any failure stops the fill-up for all remaining units of the zone; cabinets
                // already added to copyBaseMenFireEntitys stay in the list.
                userMessage.AddLine("补充点位失败,以满足单栓覆盖");
                cathMessage.AddLine(ee.ExceptionMessage());
            }
        }

        /// <summary>
        /// 判段是否覆盖
        /// </summary>
        /// <param name="baseMenFireEntities">图元集合</param>
        /// <param name="runlines">单线</param>
        /// <param name="Z">高度</param>
        public void JudgeCover(PartitionFireEntity partitionFireEntity1, List<Room> publicRooms, List<Line> paths, Level level, List<Room> allRooms, ref List<PartitionFireEntity> copyPartitionFireEntities)
        {
            // Coverage of every cabinet in the zone is merged into one set of loops, which is
            // compared with the area that has to be covered.
            List<List<Curve>> allSplitBound_1 = new List<List<Curve>>();
            foreach (BaseMenFireEntity baseMenFireEntity in partitionFireEntity1.BaseMenFireEntities)
            {
                foreach (List<Curve> curves in baseMenFireEntity.InstanceBounds)
                {
                    allSplitBound_1.Add(curves);
                }
            }
            JtCurve.MergeGroups(ref allSplitBound_1, 0.001, null);
            double allRegionArea = 0;
            foreach (var item in allSplitBound_1)
            {
                allRegionArea += item.GetCalculateArea();
            }
            //防火分区的面积
            double roomAreaData = 0;
            // The target area is the sum of RoomsCurves, so the rooms that GetFilledRegion
            // excluded are not part of it.
            foreach (var item in partitionFireEntity1.RoomsCurves)
            {
                roomAreaData += item.GetCalculateArea();
            }
            // Areas are compared in m². With 500 m² to cover and 499.6 m² covered, the difference
            // of 0.4 m² is below 1, so the zone counts as fully covered.
            double valueData = Math.Abs(allRegionArea.SquareFeetToSquareMeter() - roomAreaData.SquareFeetToSquareMeter());
            if (valueData < 1)
            {
                //判断重叠部分和未覆盖部分
                //1.计算重叠面积和重叠区域
                List<List<Curve>> curveBoundary = new List<List<Curve>>();
                // singleIds holds the cabinets already visited as the outer member of a pair. Each
                // unordered pair is therefore intersected once: (i, c) is skipped whenever c ≤ i.
                List<ElementId> singleIds = new List<ElementId>();
                List<BaseMenFireEntity> allBaseMenFireEntity = partitionFireEntity1.BaseMenFireEntities;
                for (int i = 0; i < allBaseMenFireEntity.Count; i++)
                {
                    BaseMenFireEntity baseMenFireEntity = allBaseMenFireEntity[i];
                    singleIds.Add(baseMenFireEntity.FamilyInstance.Id);
                    for (int k = 0; k < baseMenFireEntity.InstanceBounds.Count; k++)
                    {
                        List<Curve> curves1 = baseMenFireEntity.InstanceBounds[k];
                        //匹配其余
                        for (int c = 0; c < allBaseMenFireEntity.Count; c++)
                        {
                            if (i == c)
                            {
                                continue;
                            }
                            BaseMenFireEntity baseMenFireEntity1 = allBaseMenFireEntity[c];
                            if (singleIds.IsContains(baseMenFireEntity1.FamilyInstance.Id))
                            {
                                continue;
                            }
                            for (int z = 0; z < baseMenFireEntity1.InstanceBounds.Count; z++)
                            {
                                List<Curve> curves2 = baseMenFireEntity1.InstanceBounds[z];
                                // Every overlap piece between two different cabinets' coverage
                                // loops is kept, and the pieces are merged into one overlap area.
                                var intersections = curves1.GetAlienIntersection(curves2);
                                if (intersections.Count > 0)
                                {
                                    curveBoundary.Add(intersections);
                                }
                            }
                        }
                    }
                }
                JtCurve.MergeGroups(ref curveBoundary, 0.001, null);
                double allOverlap = 0;
                foreach (var item in curveBoundary)
                {
                    allOverlap += item.GetCalculateArea();
                }
                // Double coverage counts as complete when the overlap is within 0.5 m² of the
                // target. With a 500 m² target and 320 m² of overlap, the 180 m² gap sends the
                // zone to GetFillUpPoint.
                double valueDataa = Math.Abs(allOverlap.SquareFeetToSquareMeter() - roomAreaData.SquareFeetToSquareMeter());
                if (valueDataa > 0.5)
                {
                    List<BaseMenFireEntity> getAllBases = new List<BaseMenFireEntity>();
                    // The zone is replaced by one carrying the cabinets that GetFillUpPoint kept
                    // or added.
                    GetFillUpPoint(partitionFireEntity1, publicRooms, paths, allRooms, level, ref getAllBases);
                    copyPartitionFireEntities.Add(new PartitionFireEntity(partitionFireEntity1.FilledRegion, partitionFireEntity1.FilledCurves,
                      partitionFireEntity1.RoomsCurves, getAllBases));
                }
                else
                {
                    // A zone already covered twice is passed on unchanged.
                    copyPartitionFireEntities.Add(partitionFireEntity1);
                }
            }
            else
            {
                // For a zone not even covered once, only front-room cabinets survive. They are
                // chained into a new layout while new cabinets are placed every 17 m along the
                // route.
                List<BaseMenFireEntity> getAllBases = GetNewEntitys(partitionFireEntity1);
                // Every route segment end is a candidate start or end point.
                List<XYZ> useSigleFirePoint = new List<XYZ>();
                foreach (Line line in paths)
                {
                    useSigleFirePoint.Add(line.GetEndPoint(0));
                    useSigleFirePoint.Add(line.GetEndPoint(1));
                }
                // Route points are sorted by X, then Y. The smallest becomes the start and the
                // largest the end, so the route is walked from low X to high X.
                useSigleFirePoint = useSigleFirePoint.OrderBy(x => x.X).ThenBy(x => x.Y).ToList();
                XYZ stPoint = useSigleFirePoint.First();
                XYZ enPoint = useSigleFirePoint.Last();
                ///求取起点房间
                Room getStPointRoom = GetRoomByPoint(publicRooms, stPoint);
                // BreadthPath finds the route segments between the two points; later steps measure
                // distance along these segments.
                List<Line> newRunLines = BreadthPath.GetNearPathByPath(paths.GetCurvesByLines(), stPoint, enPoint, out double pathLength);
                //先求假定点
                ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面", null);
                // The direction of the first segment fixes which rooms GetReferRooms treats as
                // lying on the start axis.
                XYZ normal = newRunLines.First().Direction.GetNormal();
                List<Room> getDirSameRooms = GetReferRooms(allRooms, newRunLines.First());
                // GetUnrealFirstPoint may move stPoint along the route or to a safe-path point,
                // and may also change the start room.
                GetUnrealFirstPoint(ref stPoint, viewPlan, publicRooms, getDirSameRooms, ref getStPointRoom, newRunLines);
                ///取得点
                //存储一切满足有过消火栓点
                Line crtLine = WaterLine.GetLineByPoint(stPoint, newRunLines);
                // Candidate points are cached per room, so a room visited again reuses its list,
                // and usedInstancePoints keeps spent candidates out.
                Dictionary<ElementId, Dictionary<XYZ, XYZ>> getRoomPlacePoints = new Dictionary<ElementId, Dictionary<XYZ, XYZ>>();
                // The start room is sampled with a 1000 mm step; rooms reached later through
                // GetRealPoints use 750 mm.
                var getInitPoints = GetFirePlacePoints(Doc, getStPointRoom, stPoint, JtUnitConversion.MmToFoot(1000),
                    out List<RoomCurveAndWallEntity> nouse);
                getRoomPlacePoints.Add(getStPointRoom.Id, getInitPoints);
                // The first cabinet is placed at the first candidate that GetRealPoint accepts
                // from the start room.
                BaseMenFireEntity copyBaseMenFireEntity = GetRealPoint(getInitPoints, stPoint, getStPointRoom,
                                     level, partitionFireEntity1.FilledCurves, crtLine);
                List<BaseMenFireEntity> copyBaseMenFireEntitys = new List<BaseMenFireEntity>();
                copyBaseMenFireEntitys.Add(copyBaseMenFireEntity);
                copyBaseMenFireEntitys.AddRange(getAllBases);
                // Kept front-room cabinets already chained in. Each is used once as a link in the
                // chain.
                List<BaseMenFireEntity> allPointEntitys = new List<BaseMenFireEntity>();
                BaseMenFireEntity baseMenFireEntity = new BaseMenFireEntity();
                baseMenFireEntity = copyBaseMenFireEntity;
                // allInstanceCurves is the area the next candidate must overlap. previouseBounds
                // accumulates the coverage of all cabinets in the chain.
                List<List<Curve>> allInstanceCurves = copyBaseMenFireEntity.InstanceBounds;
                List<List<Curve>> previouseBounds = new List<List<Curve>>();
                previouseBounds.AddRange(copyBaseMenFireEntity.InstanceBounds);
                //汇总已布置点
                while (true)
                {
                    // Each pass first looks for a kept front-room cabinet, not yet used, whose
                    // coverage passes IsDoubleBoltCover against the current area.
                    BaseMenFireEntity anotherBaseMenFireEntity = null;
                    foreach (BaseMenFireEntity item in getAllBases)
                    {
                        bool IsExit = false;
                        foreach (BaseMenFireEntity item1 in allPointEntitys)
                        {
                            if (item.FamilyInstance.Id == item1.FamilyInstance.Id)
                            {
                                IsExit = true;
                                break;
                            }
                        }
                        if (IsExit)
                            continue;
                        if (FireHydrantLayout.IsDoubleBoltCover(allInstanceCurves, item.InstanceBounds))
                        {
                            anotherBaseMenFireEntity = item;
                            break;
                        }
                    }
                    // A kept cabinet becomes the next link, and the walk restarts from the point
                    // of the route nearest to it.
                    if (!(anotherBaseMenFireEntity is null))
                    {
                        allPointEntitys.Add(anotherBaseMenFireEntity);
                        XYZ point = anotherBaseMenFireEntity.FamilyInstance.GetPoint();
                        // The nearest route line to the cabinet is tessellated, and its closest
                        // vertex is the new walking start.
                        Line nearLine = WaterLine.GetNearLine(point, paths);
                        XYZ nearPoint = XYZHelp.GetNearPointByPoint(point, nearLine.Tessellate().ToList());
                        List<Line> runLines = BreadthPath.GetNearPathByPath(paths.GetCurvesByLines(), nearPoint, enPoint, out double disOut);
                        double dis = point.DistanceTo(nearPoint);
                        // The cabinet's offset from the route counts as distance already walked. A
                        // cabinet 2 m off the route puts the next point 15 m along the route from
                        // its nearest point.
                        GetNextPoint(runLines, dis, out XYZ getNextPoint, out Line getNextPointInLine);
                        if (!(getNextPoint is null))
                        {
                            // The room containing the next point supplies candidates from the
                            // cache or computes them fresh.
                            Room getNextPointRoom = GetRoomByPoint(publicRooms, getNextPoint);
                            Dictionary<XYZ, XYZ> getNextPointRoomPoints = GetRealPoints(getRoomPlacePoints, getNextPointRoom, getNextPoint);
                            // FillList2 is called with allInstanceCurves as its ref argument and
                            // previouseBounds as the base. The target area becomes the previous
                            // coverage minus the new cabinet's, keeping only the pieces that touch
                            // the new coverage.
                            FillList2(ref allInstanceCurves, previouseBounds, anotherBaseMenFireEntity.InstanceBounds);
                            FillList1(ref previouseBounds, anotherBaseMenFireEntity.InstanceBounds);
                            // Candidates are placed one by one until one overlaps the target area.
                            // Rejected ones are deleted together with their riser circles.
                            while (true)
                            {
                                BaseMenFireEntity getNextBaseMenEntity = GetRealPoint(getNextPointRoomPoints, getNextPoint,
                                    getNextPointRoom, level, partitionFireEntity1.FilledCurves, getNextPointInLine);
                                if (getNextBaseMenEntity is null || getNextBaseMenEntity.FamilyInstance is null)
                                    break;
                                // An accepted candidate becomes the current cabinet and the
                                // walking position moves to its route point and segment.
                                if (FireHydrantLayout.IsDoubleBoltCover(allInstanceCurves, getNextBaseMenEntity.InstanceBounds))
                                {
                                    FillList2(ref allInstanceCurves, previouseBounds, getNextBaseMenEntity.InstanceBounds);
                                    FillList1(ref previouseBounds, getNextBaseMenEntity.InstanceBounds);
                                    copyBaseMenFireEntity = getNextBaseMenEntity;
                                    copyBaseMenFireEntitys.Add(getNextBaseMenEntity);
                                    crtLine = getNextPointInLine;
                                    stPoint = getNextPoint;
                                    newRunLines = runLines;
                                    break;
                                }
                                // The rejected cabinet and the circle whose centre equals its
                                // PipePoint are removed in one transaction.
                                using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                {
                                    transaction.Start();
                                    JtTransaction.HandleError(transaction);
                                    Doc.Delete(getNextBaseMenEntity.FamilyInstance.Id);
                                    foreach (Element element in GetPipeArcs)
                                    {
                                        if (((element as ModelCurve).GetCurve() as Arc).Center.IsEqual(getNextBaseMenEntity.PipePoint, 0.001))
                                        {
                                            Doc.Delete(element.Id);
                                            GetPipeArcs.Remove(element);
                                            break;
                                        }
                                    }
                                    transaction.Commit();
                                }
                            }
                            // The outer loop starts again from the updated coverage, looking for
                            // the next kept cabinet first.
                            continue;
                        }
                        // When the route ends before 17 m, FillEntity makes sure the route end is
                        // covered, and the loop then ends.
                        FillEntity(ref copyBaseMenFireEntitys, enPoint, publicRooms, level, partitionFireEntity1.FilledCurves, getRoomPlacePoints);
                    }
                    //不足两个点
                    else
                    {
                        // Without a kept cabinet to link, the walk continues along the segments
                        // after the current one.
                        int index = WaterLine.GetLineIndex(crtLine, newRunLines);
                        List<Line> futureLines = new List<Line>();
                        for (int i = index + 1; i < newRunLines.Count; i++)
                        {
                            futureLines.Add(newRunLines[i]);
                        }
                        // Distance from stPoint to the end of its segment counts as already
                        // walked. Five metres left on the current segment and a 20 m next segment
                        // put the next point 12 m into that segment.
                        double dis = stPoint.DistanceTo(crtLine.GetEndPoint(1));
                        GetNextPoint(futureLines, dis, out XYZ getNextPoint, out Line getNextPointInLine);
                        if (!(getNextPoint is null))
                        {
                            Room getNextPointRoom = GetRoomByPoint(publicRooms, getNextPoint);
                            Dictionary<XYZ, XYZ> getNextPointRoomPoints = GetRealPoints(getRoomPlacePoints, getNextPointRoom, getNextPoint);
                            // This inner loop ends when a candidate overlaps the existing
                            // coverage, or when GetRealPoint returns an empty entity because every
                            // point in the room has been used.
                            while (true)
                            {
                                BaseMenFireEntity getNextBaseMenEntity = GetRealPoint(getNextPointRoomPoints, getNextPoint,
                                    getNextPointRoom, level, partitionFireEntity1.FilledCurves, getNextPointInLine);
                                // Setting getNextPoint to null here means the route end is handled
                                // next, and the loop stops.
                                if (getNextBaseMenEntity is null || getNextBaseMenEntity.FamilyInstance is null)
                                {
                                    getNextPoint = null;
                                    break;
                                }
                                if (FireHydrantLayout.IsDoubleBoltCover(allInstanceCurves, getNextBaseMenEntity.InstanceBounds))
                                {
                                    FillList2(ref allInstanceCurves, previouseBounds, getNextBaseMenEntity.InstanceBounds);
                                    FillList1(ref previouseBounds, getNextBaseMenEntity.InstanceBounds);
                                    copyBaseMenFireEntitys.Add(getNextBaseMenEntity);
                                    crtLine = getNextPointInLine;
                                    stPoint = getNextPoint;
                                    break;
                                }
                                using (Transaction transaction = new Transaction(Doc, "Transaction"))
                                {
                                    transaction.Start();
                                    JtTransaction.HandleError(transaction);
                                    Doc.Delete(getNextBaseMenEntity.FamilyInstance.Id);
                                    foreach (Element element in GetPipeArcs)
                                    {
                                        if (((element as ModelCurve).GetCurve() as Arc).Center.IsEqual(getNextBaseMenEntity.PipePoint, 0.001))
                                        {
                                            Doc.Delete(element.Id);
                                            GetPipeArcs.Remove(element);
                                            break;
                                        }
                                    }
                                    transaction.Commit();
                                }
                            }
                            // An accepted cabinet keeps the loop going; it ends only after the
                            // route end has been checked.
                            if (!(getNextPoint is null))
                                continue;
                        }
                        // Makes sure the route end point lies inside some cabinet's coverage
                        // before the zone is recorded.
                        FillEntity(ref copyBaseMenFireEntitys, enPoint, publicRooms, level, partitionFireEntity1.FilledCurves, getRoomPlacePoints);
                    }
                    // Any path through the loop body that does not continue ends it here.
                    break;
                }
                // The zone gets the new chain, the kept front-room cabinets and any cabinet added
                // at the route end.
                copyPartitionFireEntities.Add(new PartitionFireEntity(partitionFireEntity1.FilledRegion, partitionFireEntity1.FilledCurves,
                                partitionFireEntity1.RoomsCurves, copyBaseMenFireEntitys));
            }
        }

        /// <summary>
        /// 对list进行筛选
        /// </summary>
        /// <param name="allInstanceCurves"></param>
        /// <param name="nextBaseMenFireCurves"></param>
        public void FillList1(ref List<List<Curve>> allInstanceCurves, List<List<Curve>> nextBaseMenFireCurves)
        {
            //筛选没有重复的
            foreach (List<Curve> curves in nextBaseMenFireCurves)
            {
                // Each new loop is either skipped as an exact duplicate, merged into the first
                // existing loop it crosses, or appended.
                bool IsExit = false;
                foreach (List<Curve> curves1 in allInstanceCurves)
                {
                    if (curves1.IsEqual(curves))
                    {
                        IsExit = true;
                        break;
                    }
                }
                if (!IsExit)
                {
                    //剩余合并
                    foreach (List<Curve> curves1 in allInstanceCurves)
                    {
                        if (curves1.IsCrocess(curves))
                        {
                            // Removing from the list inside the foreach is allowed only because
                            // the loop breaks right after the change.
                            allInstanceCurves.Remove(curves1);
                            // The crossing loops are replaced by their union, so overlapping
                            // coverage stays as one loop.
                            List<Curve> lsSetCurves = curves1.GetAlienUnion(curves);
                            allInstanceCurves.Add(lsSetCurves);
                            IsExit = true;
                            break;
                        }
                    }
                    if (!IsExit)
                        allInstanceCurves.Add(curves);
                }
            }
        }


        /// <summary>
        /// 对工作区域重新空的划分
        /// </summary>
        /// <param name="allInstanceCurves"></param>
        /// <param name="nextBaseMenFireCurves"></param>
        public void FillList2(ref List<List<Curve>> previouseBounds, List<List<Curve>> allInstanceCurves, List<List<Curve>> nextBaseMenFireCurves)
        {
            // The base loops and the new loops are each merged before the subtraction.
            List<Curve> oldCurves = allInstanceCurves.MergeCollection();
            List<Curve> newCurves = nextBaseMenFireCurves.MergeCollection();
            // The part of the base area not covered by the new loops is split back into closed
            // groups with a 0.001 tolerance.
            List<Curve> allDis = oldCurves.GetAllSubtraction(newCurves);
            List<List<Curve>> newGroups = allDis.CombinationGrouping(0.001);
            // The ref list is replaced, not edited, so the caller's variable points to the new
            // list afterwards.
            previouseBounds = new List<List<Curve>>();
            //筛选没有重复的
            foreach (List<Curve> curves in newGroups)
            {
                // Only the leftover groups that touch one of the new loops are kept. For a base of
                // two loops, one of which the new coverage crosses, only that loop's leftover
                // survives.
                foreach (List<Curve> curves1 in nextBaseMenFireCurves)
                {
                    if (curves1.IsCrocess(curves))
                    {
                        previouseBounds.Add(curves);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 剔除重叠的消火栓
        /// </summary>
        /// <param name="partitionFireEntity"></param>
        /// <returns></returns>
        public List<BaseMenFireEntity> GetNewEntitys(PartitionFireEntity partitionFireEntity)
        {
            // Front-room cabinets whose room names contain "合用", "共用" or "消防电梯" are returned and
            // kept. All other cabinets are deleted together with their riser circles.
            List<BaseMenFireEntity> baseMenFireEntities = new List<BaseMenFireEntity>();
            List<ElementId> elementIds = new List<ElementId>();
            List<XYZ> xYZs = new List<XYZ>();
            // All riser circle centres are assumed to share the first circle's Z. An empty
            // GetPipeArcs makes First throw.
            double Z = ((GetPipeArcs.First() as ModelCurve).GetCurve() as Arc).Center.Z;
            foreach (var item in partitionFireEntity.BaseMenFireEntities)
            {
                string roomName = item.Room.GetName();
                if (roomName.IsFrontRoom())
                {
                    if (roomName.Contains("合用") || roomName.Contains("共用") || roomName.Contains("消防电梯"))
                    {
                        baseMenFireEntities.Add(item);
                    }
                    else
                    {
                        elementIds.Add(item.FamilyInstance.Id);
                        xYZs.Add(item.PipePoint.UniteZ(Z));
                    }
                }
                else
                {
                    elementIds.Add(item.FamilyInstance.Id);
                    xYZs.Add(item.PipePoint.UniteZ(Z));
                }
            }
            // Cabinets and circles are deleted in one transaction, so the zone loses them as a
            // single change.
            using (Transaction transaction = new Transaction(Doc, "Transaction"))
            {
                transaction.Start();
                JtTransaction.HandleError(transaction);
                Doc.Delete(elementIds);
                for (int i = 0; i < GetPipeArcs.Count; i++)
                {
                    // After each removal the scan restarts from the beginning. Setting i to -1
                    // makes the loop step to index 0 after the list shifts.
                    if (((GetPipeArcs[i] as ModelCurve).GetCurve() as Arc).Center.IsContains(xYZs))
                    {
                        Doc.Delete(GetPipeArcs[i].Id);
                        GetPipeArcs.RemoveAt(i);
                        i = -1;
                    }
                }
                transaction.Commit();
            }
            return baseMenFireEntities;
        }

        /// <summary>
        /// 获取其余楼层存在的同一方位的消火栓（解决赋值）
        /// </summary>
        /// <param name="allRooms"></param>
        /// <param name="line"></param>
        public List<Room> GetReferRooms(List<Room> allRooms, Line line)
        {
            // Collects rooms considered to lie on the axis of the given route line. The result
            // feeds GetUnrealFirstPoint.
            List<Room> getSameAxisRooms = new List<Room>();
            //求该最大单线的法线
            XYZ normal = line.Direction.GetNormal();
            //求取法线的垂线
            List<XYZ> normals = normal.GetVertical();
            //求取线平移之后的线条
            XYZ basePoint = line.GetEndPoint(0);
            // moveLine is a 20 ft line across the route line, centred on its start point, reaching
            // 10 ft to each side.
            XYZ getNewPoint = basePoint.GetExtendPoint(normals.First(), 10);
            XYZ getSecPoint = basePoint.GetExtendPoint(normals.Last(), 10);
            Line moveLine = Line.CreateBound(getNewPoint, getSecPoint);
            // A room is added when the direction from its location point to its projection on
            // moveLine matches the line's normal, as judged by IsVectorsEqual with 0.01 tolerance.
            foreach (var room in allRooms)
            {
                XYZ roomBasePoint = room.GetPoint();
                XYZ pointProject = roomBasePoint.GetProject(moveLine);
                XYZ normalAgain = Line.CreateBound(roomBasePoint, pointProject).Direction.GetNormal();
                if (normal.IsVectorsEqual(normalAgain, true, 0.01))
                {
                    getSameAxisRooms.Add(room);
                }
            }
            // Any non-corridor room whose boundary crosses moveLine is also added, unless it is
            // already in the list.
            foreach (var room in allRooms)
            {
                if (room.IsCorridor())
                    continue;
                List<Curve> curves = room.GetCurve().MergeCollection();
                bool isInters = false;
                foreach (var curve in curves)
                {
                    if (moveLine.IsIntersect(curve))
                    {
                        isInters = true;
                        break;
                    }
                }
                if (isInters)
                    if (!getSameAxisRooms.IsContains(room))
                        getSameAxisRooms.Add(room);
            }
            return getSameAxisRooms;
        }

        /// <summary>
        /// 通过点获取轴线房间
        /// </summary>
        /// <param name="publicRooms"></param>
        /// <param name="basePoint"></param>
        /// <returns></returns>
        public Room GetRoomByPoint(List<Room> publicRooms, XYZ basePoint)
        {
            // Returns the first room whose outline, tested with IsPointInRoomZ, contains the
            // point, or null when none does.
            Room useRoom = null;
            foreach (var room in publicRooms)
            {
                if (room.IsPointInRoomZ(basePoint))
                {
                    useRoom = room;
                    break;
                }
            }
            return useRoom;
        }

        /// <summary>
        /// 获取存在的点
        /// </summary>
        /// <param name="stPoint"></param>
        public void GetUnrealFirstPoint(ref XYZ stPoint, ViewPlan viewPlan1, List<Room> publicRooms, List<Room> getDirSameRooms, ref Room getStPointRoom, List<Line> runLines)
        {
            // Route search data for all public rooms, used to measure walking distance from each
            // axis room to the current start point.
            NearPathSearchRooms nearPathSearchRooms = NearPath.SetNearPathSearchRooms(Doc, viewPlan1, publicRooms);
            List<FamilyInstance> doorWindows = JtFilter.GetElementsByClassAndCategory<FamilyInstance>(Doc, BuiltInCategory.OST_Doors, viewPlan1.Id)
                 .Cast<FamilyInstance>().ToList();
            // Outer boundary of all public rooms; door locations are pushed across it to find the
            // public room in front of each door.
            List<Curve> curves = publicRooms.GetMaxBounds(Doc, viewPlan1);
            Dictionary<Room, double> getAllRoomPoint = new Dictionary<Room, double>();
            // Each axis room with a door gets a score: the walking distance from its door to the
            // start point plus the room's depth. Rooms without doors are ignored.
            foreach (var room in getDirSameRooms)
            {
                List<FamilyInstance> doors = room.GetDoors(doorWindows);
                if (doors.Count == 0)
                    continue;
                // Only the room's first door is used.
                XYZ doorLocation = doors.First().GetPoint();
                Line getLine = WaterLine.GetNearLine(doorLocation, WaterLine.GetLinesByCurves(curves));
                XYZ projectPoint = doorLocation.GetProject(getLine);
                Line getWallLine = Line.CreateBound(projectPoint, doorLocation);
                // The door point is moved across its nearest boundary line and 20 mm beyond it, so
                // it lands in the public room in front of the door.
                doorLocation = doorLocation.GetExtendPoint(getWallLine.Direction.Negate(), 
                    getWallLine.Length + JtUnitConversion.MmToFoot(20));
                Room getDoorLocationRoom = GetRoomByPoint(publicRooms, doorLocation);
                List<Line> userunLines = NearPath.GetNearPathOfLines(Doc, getDoorLocationRoom, getStPointRoom, doorLocation, stPoint, nearPathSearchRooms);
                double allLength = 0;
                userunLines.ForEach(x => allLength += x.Length);
                // The room's depth is measured perpendicular to the door's host wall, using the
                // midpoints of all walls parallel to it.
                List<Dictionary<Wall, Curve>> wallsCoures = room.GetWallAndCurve(Doc);
                Wall doorHostWall = doors.First().Host as Wall;
                Line doorHostLine = doorHostWall.GetCurve().GetLine();
                List<Curve> getSameDirLines = new List<Curve>();
                foreach (var dic in wallsCoures)
                {
                    foreach (var item in dic)
                    {
                        if (item.Value.GetLine().IsParallel(doorHostLine))
                        {
                            getSameDirLines.Add(item.Value);
                        }
                    }
                }
                XYZ roomPoint = doorHostLine.GetEvaluate();
                XYZ vcector = roomPoint.GetExtendPoint(doorHostLine.Direction.GetVertical().First(), 1);
                Line getCoureLine = Line.CreateBound(roomPoint, vcector);
                List<XYZ> pois = new List<XYZ>();
                foreach (var item in getSameDirLines)
                {
                    pois.Add(item.GetEvaluate().GetProject(getCoureLine));
                }
                // Points sorted along that perpendicular. The distance between the first and last
                // gives the room depth added to the walking distance.
                List<XYZ> sameAxisPoints = pois.SortByOrderByThenBy(5, false);
                double roomLength = sameAxisPoints.First().DistanceTo(sameAxisPoints.Last());
                allLength += roomLength;
                getAllRoomPoint.Add(room, allLength);
            }
            // The largest score decides the case. If no axis room has a door, the dictionary is
            // empty and First throws.
            getAllRoomPoint = getAllRoomPoint.OrderByDescending(o => o.Value).ToDictionary(o => o.Key, p => p.Value);
            double maxValue = getAllRoomPoint.First().Value;
            double returnValue = JtUnitConversion.MmToFoot(10000);
            // If some room is more than 10 m away, the start point is replaced by the SafePath
            // result snapped onto the route.
            if (maxValue > returnValue)
            {
                List<Curve> curvess = publicRooms.GetMaxBounds(Doc, viewPlan1);
                curvess.HandleCurves();
                // The clear width passed to SafePath is the smallest clear width of the
                // public-room outline in mm, minus 2, capped at 200. A 150.3 mm width gives 148; a
                // 1500 mm width gives 200.
                int valueFire = Convert.ToInt32(JtLine.GetMinClearWidth(curvess.GetLinesByCurves(), 9999, false)
                                  .FootToMm()) - 2;
                if (valueFire > 200) valueFire = 200;
                List<AstirsLine> eversLines = SafePath.GetPath(Doc, viewPlan1, stPoint, runLines.GetCurvesByLines(), curvess, out XYZ pointss,
                       valueFire, 200);
                runLines.IsPointInLine(ref pointss);
                stPoint = pointss;
            }
            else
            {
                // Otherwise the start moves forward along the first segment by the missing
                // distance. A largest score of 7.5 m shifts it 2.5 m.
                double dis = returnValue - maxValue;
                XYZ getPoint = stPoint.GetExtendPoint(runLines.First().Direction.GetNormal(), dis);
                if (getPoint.IsInLine(runLines.First(), false))
                {
                    stPoint = getPoint;
                }
                else
                {
                    // When the shift would leave the first segment, the walk continues over the
                    // later segments with GetNextPoint's 17 m rule, and the start room is looked
                    // up again.
                    double dis1 = stPoint.DistanceTo(runLines.First().GetEndPoint(1));
                    List<Line> later = new List<Line>();
                    for (int i = 0; i < runLines.Count; i++)
                    {
                        if (i == 0)
                        {
                        }
                        else
                        later.Add(runLines[i]);
                    }
                    GetNextPoint(later, dis1, out XYZ getPoint1, out Line getNextPointInLineOut);
                    stPoint = getPoint1;
                    getStPointRoom = GetRoomByPoint(publicRooms, getPoint1);
                }
            }
        }

        /// <summary>
        /// 计算实际点
        /// </summary>
        /// <param name="returnPoints"></param>
        /// <param name="stPoint"></param>
        /// <param name="getStPointRoom"></param>
        /// <param name="level"></param>
        /// <param name="filledCurves"></param>
        /// <param name="getStPointInLine"></param>
        /// <returns></returns>
        public BaseMenFireEntity GetRealPoint(Dictionary<XYZ, XYZ> returnPoints, XYZ stPoint, Room getStPointRoom,
            Level level, List<Curve> filledCurves, Line getStPointInLine)
        {
            // Walls and their curves of the room are read once and reused for every candidate
            // tried.
            List<Dictionary<Wall, Curve>> outWallsCurves = getStPointRoom.GetWallAndCurve(Doc);
            XYZ normal = getStPointInLine.Direction.GetNormal();
            BaseMenFireEntity backBaseMenFireEntity = new BaseMenFireEntity();
            foreach (var item_0 in returnPoints)
            {
                // A point used once is never tried again during the command, even in another zone.
                if (usedInstancePoints.IsContains(item_0.Key))
                    continue;
                XYZ projectPoint = item_0.Key.GetProject(getStPointInLine);
                XYZ getAxisNormal = Line.CreateBound(projectPoint, stPoint).Direction.GetNormal();
                // Only candidates whose projection on the segment, joined to the start point, runs
                // along the segment direction pass, with 0.01 tolerance.
                if (getAxisNormal.IsVectorsEqual(normal, true, 0.01))
                {
                    // The point is marked as used before placement, so a candidate that FillEntity
                    // rejects is also spent.
                    usedInstancePoints.Add(item_0.Key);
                    backBaseMenFireEntity = FillEntity(getStPointRoom, item_0.Key, item_0.Value, level, filledCurves, outWallsCurves);
                    // The first candidate that gives a cabinet ends the search.
                    if (!(backBaseMenFireEntity is null))
                    {
                        break;
                    }
                }
            }
            // The result is an empty entity whose FamilyInstance is null when no candidate passed
            // the direction test. It is null when the last tried candidate was rejected by
            // FillEntity.
            return backBaseMenFireEntity;
        }

        /// <summary>
        /// 根据移动点、路由线、路由线所在房间然后计算路口点
        /// </summary>
        /// <param name="getStPointRoom"></param>
        /// <param name="instancePoint">移动点</param>
        /// <param name="pipeBasePoint">移动点移动后的基础线</param>
        /// <param name="level"></param>
        /// <param name="filledCurves"></param>
        /// <param name="outWallsCurves"></param>
        /// <returns></returns>
        public BaseMenFireEntity FillEntity(Room getStPointRoom, XYZ instancePoint, XYZ pipeBasePoint, Level level,
            List<Curve> filledCurves, List<Dictionary<Wall, Curve>> outWallsCurves)
        {
            // Places a single-bolt cabinet at the candidate facing into the room, moves it in
            // narrow spaces, and computes its coverage and riser point. It returns null when the
            // spot is blocked.
            BaseMenFireEntity baseMenFireEntity = new BaseMenFireEntity();
            ViewPlan viewPlan = level.GetViewPlan(Doc, null, "给排水建模平面", null);
            baseMenFireEntity.Room = getStPointRoom;
            Curve getWallLine = null;
            Wall getWall = null;
            // The wall nearest the candidate gives the inward direction. The cabinet is created
            // facing the negation of that direction.
            GlobeValueUtil.GetWallByPoint(instancePoint, outWallsCurves, ref getWall, ref getWallLine);
            XYZ vdir = WaterLine.GetVectorByRoom(getWallLine.GetLine(), getStPointRoom);
            FamilyInstance familyInstance = null;
            double offSetDouble = 0;
            using (Transaction transaction = new Transaction(Doc, "Transaction"))
            {
                transaction.Start();
                JtTransaction.HandleError(transaction);
                // CreateInstance reports through offSetDouble a distance that the narrow case
                // below moves the cabinet by.
                familyInstance = FireHydrantUtil.CreateInstance(Doc, instancePoint, level, vdir.Negate(), true,
                                                                familySymbolUtensil, ref offSetDouble);
                transaction.Commit();
            }
            // The instance location taken here, before any move, is the point used for coverage.
            XYZ point = familyInstance.GetPoint();
            baseMenFireEntity.InstancePoint = point;
            List<string> lineStyleNames = new List<string>();
            lineStyleNames.Add("大风_单双栓专用线");
            List<Line> lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames,
                 "辅助线");
            // Clear distance from the cabinet to the nearest other wall along the room-facing
            // direction. It is MaxValue when nothing is hit, which keeps the normal case.
            double disValue = GetDis(point, vdir, outWallsCurves, getWall);
            bool IsOpen = false;
            // With less than 1190 mm left after subtracting offSetDouble, the spot counts as
            // narrow. A 1300 mm clearance with a 200 mm offset leaves 1100 mm and takes this
            // branch.
            if (disValue - offSetDouble < JtUnitConversion.MmToFoot(1190))
            {
                // A narrow spot whose outline runs along walls, or whose riser circle touches
                // walls, more than once is abandoned and the cabinet deleted.
                bool issIsMove = GetInsterNum(outWallsCurves, lines, pipeBasePoint);
                if (issIsMove)
                {
                    using (var transaction = new Transaction(Doc, "Transaction"))
                    {
                        transaction.Start();
                        JtTransaction.HandleError(transaction);
                        Doc.Delete(familyInstance.Id);
                        transaction.Commit();
                    }
                    return null;
                }
                IsOpen = true;
                using (var transaction = new Transaction(Doc, "Transaction"))
                {
                    transaction.Start();
                    JtTransaction.HandleError(transaction);
                    // The cabinet is moved by offSetDouble along the facing vector, and its
                    // outline lines are read again after the move.
                    ElementTransformUtils.MoveElement(Doc, familyInstance.Id, vdir.Negate() * offSetDouble);
                    transaction.Commit();
                }
                lines = FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, familyInstance, lineStyleNames,
                    "辅助线");
            }
            // Coverage is clipped by the zone boundary; its message goes to cathMessage and stops
            // later stages.
            FireHydrantInfo fireHydrantInfo1 = new FireHydrantInfo(commandData, baseMenFireEntity.InstancePoint,
                        viewPlan, filledCurves, coverData);
            List<List<Curve>> allFireHydrantCurve_1 = new List<List<Curve>>();
            StringBuilder usreMessage = new StringBuilder();
            allFireHydrantCurve_1 = FireHydrantLayout.GetFireCoverage(fireHydrantInfo1, out usreMessage);
            cathMessage.AddLine(usreMessage);
            baseMenFireEntity.FamilyInstance = familyInstance;
            baseMenFireEntity.InstanceBounds = allFireHydrantCurve_1;
            baseMenFireEntity.InstanceLines = lines;
            XYZ getPipePoint = null;
            if (IsOpen)
            {
                // In the narrow case the riser point lies 140 mm along the cabinet's facing from
                // the candidate riser point; otherwise it lies 100 mm opposite.
                getPipePoint = pipeBasePoint.GetExtendPoint(familyInstance.FacingOrientation, JtUnitConversion.MmToFoot(140));
            }
            else
            {
                getPipePoint = pipeBasePoint.GetExtendPoint(familyInstance.FacingOrientation.Negate(), JtUnitConversion.MmToFoot(100));
            }
            // Every placed cabinet gets a riser circle labelled with its own id and recorded in
            // GetPipeArcs.
            CreateCircle(getPipePoint, level, familyInstance.Id.IntegerValue);
            baseMenFireEntity.PipePoint = getPipePoint;
            return baseMenFireEntity;
        }

        /// <summary>
        /// 是否存在门
        /// </summary>
        /// <param name="outWallsCurves"></param>
        /// <param name="lines"></param>
        /// <param name="pipeBasePoint"></param>
        /// <returns></returns>
        public bool GetInsterNum(List<Dictionary<Wall, Curve>> outWallsCurves, List<Line> lines, XYZ pipeBasePoint)
        {
            // Returns true when the cabinet outline touches walls at more than one place, or when
            // the 55 mm riser circle crosses more than one wall curve.
            bool isMove = false;
            int intersectNum = 0;
            List<Curve> curves = new List<Curve>();
            foreach (var item in outWallsCurves)
            {
                foreach (var item1 in item)
                {
                    curves.Add(item1.Value);
                }
            }
            // The outline is lowered to the wall curves' height so the collinear tests compare
            // lines on one plane.
            lines.SetCurvesZ(curves.First().GetEndPoint(0).Z);
            foreach (var line in lines)
            {
                XYZ pt1 = line.GetEndPoint(0);
                XYZ pt2 = line.GetEndPoint(1);
                foreach (var curve in curves)
                {
                    Line line1 = curve.GetLine();
                    // A contact counts only for a wall line collinear with the outline line within
                    // 0.01 ft, and only when one of the outline line's ends lies on that wall
                    // curve.
                    if (line.IsCollinear(line1, 0.01))
                    {
                        XYZ interPoint1 = curve.Project(pt1).XYZPoint;
                        XYZ interPoint2 = curve.Project(pt2).XYZPoint;
                        if (pt1.IsEqual(interPoint1, 0.01) || pt2.IsEqual(interPoint2, 0.01))
                        {
                            intersectNum++;
                            // Counting stops at two because two contacts already decide the
                            // answer.
                            if (intersectNum > 1)
                            {
                                break;
                            }
                        }
                    }
                }
                if (intersectNum > 1)
                {
                    break;
                }
            }
            int intersectNum1 = 0;
            // The riser circle has the same 55 mm radius as the drawn circles. Touching two walls,
            // for example in a corner, marks the spot as blocked.
            Arc arc = JtArc.CreateRound(pipeBasePoint, JtUnitConversion.MmToFoot(55));
            foreach (var item in curves)
            {
                if (arc.IsIntersect(item))
                {
                    intersectNum1++;
                    if (intersectNum1 > 1)
                        break;
                }
            }
            if (intersectNum > 1 || intersectNum1 > 1)
            {
                isMove = true;
            }
            return isMove;
        }

        /// <summary>
        /// 获取和门的最小距离
        /// </summary>
        /// <returns></returns>
        public double GetDis(XYZ newInstancePoint, XYZ instanceDir, List<Dictionary<Wall, Curve>> outWallsCurves, Wall getWall)
        {
            double uppointValue = newInstancePoint.Z;
            // A 50 ft ray from the point; hits on the cabinet's own wall are ignored, so the
            // result is the distance to the facing wall.
            Line changeLine = Line.CreateBound(newInstancePoint, newInstancePoint.GetExtendPoint(instanceDir, 50));
            double dis = double.MaxValue;
            foreach (var item in outWallsCurves)
            {
                foreach (var item1 in item)
                {
                    if (item1.Key.Id.Equals(getWall.Id))
                        continue;
                    XYZ interPoint = item1.Value.GetLine().GetInterPoint(changeLine, false, null);
                    if (!(interPoint is null))
                    {
                        double dis1 = interPoint.UniteZ(uppointValue).DistanceTo(newInstancePoint);
                        if (dis1 < dis)
                        {
                            dis = dis1;
                        }
                    }
                }
            }
            return dis;
        }

        /// <summary>
        /// 获取满17米的下一个房间点位
        /// </summary>
        /// <param name="newRunLines"></param>
        /// <param name="dis"></param>
        /// <param name="nextPointInLine"></param>
        public void GetNextPoint(List<Line> newRunLines, double dis, out XYZ getNextPoint, out Line nextPointInLine)
        {
            // Both outputs stay null when the segments are shorter in total than 17 m minus the
            // starting distance.
            getNextPoint = null;
            nextPointInLine = null;
            // 17 m is the walking distance between consecutive cabinets along the route.
            double value = JtUnitConversion.MmToFoot(17000);
            foreach (var line in newRunLines)
            {
                // dis already includes the distance walked before the first segment. With dis = 2
                // m and segments of 10 m and 12 m, the first brings it to 12 m; the second reaches
                // 24 m, so the point lies 5 m into the second segment.
                double dis1 = dis + line.Length;
                if (dis1 > value)
                {
                    double moveValue = value - dis;
                    getNextPoint = line.GetEndPoint(0).GetExtendPoint(line.Direction, moveValue);
                    nextPointInLine = line;
                    break;
                }
                else if (dis1 == value)
                {
                    // An exact 17 m lands on the segment's end point.
                    getNextPoint = line.GetEndPoint(1);
                    nextPointInLine = line;
                }
                else
                {
                    // Segments that do not reach 17 m are added to the distance walked and the
                    // search moves on.
                    dis += line.Length;
                }
            }
        }

        /// <summary>
        /// 根据之前的关系继续求值
        /// </summary>
        /// <param name="getRoomPlacePoints">之前房间已求的布置点位</param>
        /// <param name="nextPointRoom">接下来的房间</param>
        /// <param name="getNextPoint">之后的点位</param>
        /// <returns>返回需要求的布置点位</returns>
        public Dictionary<XYZ, XYZ> GetRealPoints(Dictionary<ElementId, Dictionary<XYZ, XYZ>> getRoomPlacePoints, Room nextPointRoom,
            XYZ getNextPoint)
        {
            // Returns the candidate points of a room, computed once with a 750 mm step and cached
            // by room id in the dictionary shared by JudgeCover and GetFillUpPoint.
            Dictionary<XYZ, XYZ> getReturnPoints = new Dictionary<XYZ, XYZ>();
            ElementId is01 = nextPointRoom.Id;
            foreach (var item in getRoomPlacePoints)
            {
                if (item.Key.IsEquals(is01))
                {
                    getReturnPoints = item.Value;
                    break;
                }
            }
            // A room seen for the first time is sampled and stored. A cached room's points are
            // re-sorted so the candidate nearest the new reference point comes first.
            if (!getRoomPlacePoints.ContainsKey(is01))
            {
                getReturnPoints = GetFirePlacePoints(Doc, nextPointRoom, getNextPoint, JtUnitConversion.MmToFoot(750),
                    out List<RoomCurveAndWallEntity> nouse);
                getRoomPlacePoints.Add(is01, getReturnPoints);
            }
            else
            {
                getReturnPoints = getReturnPoints.OrderBy(x => x.Key.DistanceTo(getNextPoint)).ToDictionary(x => x.Key, x => x.Value);
            }
            return getReturnPoints;
        }

        /// <summary>
        /// 合理补充
        /// </summary>
        /// <param name="getAllBases"></param>
        /// <param name="enPoint"></param>
        /// <param name="publicRooms"></param>
        /// <param name="level"></param>
        /// <param name="filledCurves"></param>
        /// <param name="getRoomPlacePoints"></param>
        public void FillEntity(ref List<BaseMenFireEntity> getAllBases, XYZ enPoint, List<Room> publicRooms,
            Level level, List<Curve> filledCurves,
            Dictionary<ElementId, Dictionary<XYZ, XYZ>> getRoomPlacePoints)
        {
            // Counts the cabinets whose coverage contains the route end point; the first
            // containing loop is enough for each cabinet.
            int valueData = 0;
            foreach (BaseMenFireEntity item in getAllBases)
            {
                foreach (List<Curve> curves in item.InstanceBounds)
                {
                    if (enPoint.IsInPolygon(curves, false))
                    {
                        valueData++;
                        break;
                    }
                }
            }
            // Only an uncovered route end gets an extra cabinet, placed at the first candidate of
            // the room holding the end point.
            if (valueData < 1)
            {
                Room getCptRoom = GetRoomByPoint(publicRooms, enPoint);
                Dictionary<XYZ, XYZ> getCptRoomPoints = GetRealPoints(getRoomPlacePoints, getCptRoom, enPoint);
                List<Dictionary<Wall, Curve>> outCptWallsCurves = getCptRoom.GetWallAndCurve(Doc);
                // An empty candidate list makes First throw, and the calling stage records the
                // error.
                BaseMenFireEntity getCmoEntity = FillEntity(getCptRoom, getCptRoomPoints.First().Key, getCptRoomPoints.First().Value, level, filledCurves, outCptWallsCurves);
                getAllBases.Add(getCmoEntity);
            }
        }

        /// <summary>
        /// 导出信息
        /// </summary>
        public void ExportMessage()
        {
            //导出日志文件
            if (cathMessage.Length > 0)
            {
                // Collected error text always goes to the debug log.
                debugLog.Error(cathMessage.ToString());
                // The generic failure dialog appears only when there are errors but no user-facing
                // message.
                if (userMessage.Length == 0)
                {
                    JtTaskDialog.Show(TaskDialog, "地下消火栓创建失败,请联系开发人员!");
                }
            }
            //导出覆盖算法的数据
            if (userMessage.Length > 0)
            {
                // User messages are shown whenever present, whether or not errors were logged.
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
        }
    }
}
