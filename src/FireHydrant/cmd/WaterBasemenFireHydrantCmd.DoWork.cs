/*
 * Runs the basement fire-hydrant command inside one transaction group. It reads stored hydrant
 * placement records and keeps those on levels below elevation zero. It then resolves pipe and
 * system types and asks the user whether risers form rings per unit or for the whole building, and
 * which walls hold the inlets. Next it builds a path-search map on the inlet walls' level and
 * routes pipes from the existing risers to those walls. Shared class fields (levelf1, pipesf1,
 * routClass, mapDataInfo, chooseWalls, allDPipes, allLines) carry state between this method and
 * the helpers it calls in a fixed order: CreateInstances, CreatePipes, StandpipeRing, the wall
 * routing, then UnderLoopRou.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.XmlConfig;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Doc.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    using Global = ObnoRex.RevitCommon.Global.Global;
    using LogHelper = ObnoRex.RevitCommon.LogHelper;
    /// <summary>
    /// 地下室生成消火栓(双进水口情况)
    /// </summary>
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// The result is Succeeded on every path, including after a caught exception, so problems
        /// reach the user only through userMessage and cathMessage when ExportMessage runs.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The group wraps every transaction the helpers start, and Assimilate at the end
                // merges them. An exception outside the inner try skips Assimilate, and the group
                // is disposed by the using block without it.
                using (TransactionGroup group = new TransactionGroup(Doc, "地下室创建消火栓"))
                {
                    group.Start();

                    #region 处理数据
                    // RevitDateGet fills this list in place. Each record carries a level id and
                    // XyzAndSystem entries whose Type strings are checked for 高区 below.
                    List<AutoPlaceFireHydrantEntity> storeEntitys = new List<AutoPlaceFireHydrantEntity>();
                    StoreDateInfoRepair.RevitDateGet(Doc, storeEntitys);
                    foreach (AutoPlaceFireHydrantEntity fire in storeEntitys)
                    {
                        // Every record is inspected, including ground and upper levels, because
                        // the zero-elevation record decides whether the building has a high/low
                        // split before non-basement records are skipped.
                        var level = Doc.GetElement(fire.LevelId) as Level;
                        var elevation = level.Elevation;
                        // Only a level at exactly elevation 0 becomes levelf1. If any of its
                        // entries has a type containing 高区, isConHeightPipe is set and stays true
                        // for the rest of the run.
                        if (elevation == 0)
                        {
                            levelf1 = level;
                            foreach (var x in fire.XyzAndSystem)
                            {
                                if (x.Type.Contains("高区"))
                                {
                                    isConHeightPipe = true;
                                    break;
                                }
                            }
                        }
                        // Levels at or above zero are dropped here, so only strictly negative
                        // levels reach underAllLevels and autoPlaceFireHydrantEntitys.
                        if (elevation >= 0)
                            continue;
                        underAllLevels.Add(Doc.GetElement(fire.LevelId) as Level);
                        autoPlaceFireHydrantEntitys.Add(fire);
                    }
                    // Highest basement first: with records at -4000 mm and -8000 mm, the -4000 mm
                    // record comes first after sorting.
                    autoPlaceFireHydrantEntitys = autoPlaceFireHydrantEntitys.OrderByDescending(x => (Doc.GetElement(x.LevelId) as Level).Elevation).ToList();
                    // Every pipe created by this command uses this one pipe type, looked up by the
                    // category label and type name.
                    mEPCurveType = WaterPipe.GetMEPCurveTypeByName(Doc, "管道类型", "热浸镀锌钢管");
                    // With a high/low split, two system types are resolved: DXHS into
                    // mEPSystemType and GXHS into gMEPSystemType. Without a split only XHS is
                    // resolved, and gMEPSystemType keeps whatever value it already had.
                    if (isConHeightPipe)
                    {
                        //如果为高低区
                        mEPSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "DXHS");
                        gMEPSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "GXHS");
                    }
                    else
                    {
                        //如果不是高低区
                        mEPSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "XHS");
                    }
                    // For any classification other than 居住, levelf1 is replaced by the level
                    // GetTopLevel returns for the highest business or complete level. This
                    // overrides the zero-elevation level chosen in the loop above.
                    var businessRoom = FireHydrantUtil.BusinessRoom(Doc, false);
                    if (!businessRoom.Name.Equals("居住"))
                    {
                        // Business and complete levels are merged and sorted descending, so
                        // First() is the highest of both lists.
                        List<Level> levels = new List<Level>();
                        levels.AddRange(businessRoom.BusinessLevels);
                        levels.AddRange(businessRoom.CompleteLevels);
                        levels = levels.OrderByDescending(x => x.Elevation).ToList();
                        levelf1 = levels.First().GetTopLevel(Doc);
                    }
                    // Existing fire risers on levelf1 are pipes referenced to that level whose
                    // system abbreviation contains XHS, which also matches DXHS and GXHS. Their
                    // start point must lie exactly at the level elevation.
                    pipesf1 = (from x in new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeCurves).OfClass(typeof(Pipe)).Cast<Pipe>()
                               where x.ReferenceLevel.Id == levelf1.Id &&
                               WaterPipe.GetMepSystemAbbreviate(x, Doc).Contains("XHS") &&
                               x.GetCurve().GetEndPoint(0).Z == levelf1.Elevation
                               select x).ToList();
                    // Public rooms come from levelf1's plan view and are grouped by unit name.
                    // Each key in unitRooms triggers one round of wall picking in per-unit mode.
                    List<Room> elements1 = GetPublicRooms1(Doc, levelf1.GetViewPlan(Doc));
                    Dictionary<string, List<Room>> unitRooms = FireHydrantUtil.GetUnitRooms(elements1);
                    // Filled only in per-unit mode, with one wall group per unit key.
                    // Whole-building mode leaves it empty.
                    List<UnitCyclWallGroupClass> unitWallGroups = new List<UnitCyclWallGroupClass>();
                    #region 接收墙体
                    // These hold the latest picks. wall1 is read after both modes, because its
                    // level becomes the routing level.
                    Wall wall1 = null;
                    Wall wall2 = null;
                    Wall wall3 = null;
                    Wall wall4 = null;
                    // The first command link chooses per-unit rings and sets conWay. Any other
                    // dialog result, including closing it, takes the whole-building branch.
                    TaskDialog taskDialog = new TaskDialog("青禾提示");
                    taskDialog.MainContent = "此楼的消火栓立管是整体成环还是单元成环";
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "单元成环");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "整体成环");
                    TaskDialogResult result = taskDialog.Show();
                    if (result == TaskDialogResult.CommandLink1)
                    {
                        conWay = true;
                        if (isConHeightPipe)
                        {
                            // For each unit the user picks two low-zone walls, then two high-zone
                            // walls. The high pair is passed to the group constructor before the
                            // low pair.
                            foreach (var item in unitRooms)
                            {
                                TaskDialog.Show("青禾提示", item.Key + "存在高低区, 请选择两个低区进水口的墙体");
                                // Each pick is expected to be a wall, since the cast yields null
                                // for any other element. Cancelling a pick throws out to the outer
                                // catch, which skips Assimilate.
                                wall1 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                                wall2 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                                TaskDialog.Show("青禾提示", item.Key + "存在高低区, 请选择两个高区进水口的墙体");
                                wall3 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                                wall4 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                                // chooseWalls gathers distinct wall ids across all units, so a
                                // wall picked twice or shared by two units is stored once.
                                if (!chooseWalls.IsContains(wall1.Id)) chooseWalls.Add(wall1.Id);
                                if (!chooseWalls.IsContains(wall2.Id)) chooseWalls.Add(wall2.Id);
                                if (!chooseWalls.IsContains(wall3.Id)) chooseWalls.Add(wall3.Id);
                                if (!chooseWalls.IsContains(wall4.Id)) chooseWalls.Add(wall4.Id);
                                List<Wall> wall1_2 = new List<Wall>();
                                // The per-unit lists also drop a repeated pick, so a group holds a
                                // single wall if the user picked the same wall twice.
                                if (!wall1_2.IsContains(wall1)) wall1_2.Add(wall1);
                                if (!wall1_2.IsContains(wall2)) wall1_2.Add(wall2);
                                List<Wall> wall3_4 = new List<Wall>();
                                if (!wall3_4.IsContains(wall3)) wall3_4.Add(wall3);
                                if (!wall3_4.IsContains(wall4)) wall3_4.Add(wall4);
                                unitWallGroups.Add(new UnitCyclWallGroupClass(item.Key, wall3_4, wall1_2));
                            }
                        }
                        else
                        {
                            // Without a split, each unit gets one pair of inlet walls, built with
                            // the constructor that takes only the name and one list.
                            foreach (var item in unitRooms)
                            {
                                TaskDialog.Show("青禾提示", item.Key + "请选择两个进水口的墙体");
                                wall1 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                                wall2 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                                if (!chooseWalls.IsContains(wall1.Id)) chooseWalls.Add(wall1.Id);
                                if (!chooseWalls.IsContains(wall2.Id)) chooseWalls.Add(wall2.Id);
                                List<Wall> wall1_2 = new List<Wall>();
                                if (!wall1_2.IsContains(wall1)) wall1_2.Add(wall1);
                                if (!wall1_2.IsContains(wall2)) wall1_2.Add(wall2);
                                unitWallGroups.Add(new UnitCyclWallGroupClass(item.Key, wall1_2));
                            }
                        }
                    }
                    else
                    {
                        // In whole-building mode with a split, four walls are picked once for the
                        // building. Walls 3 and 4 are recorded here, and walls 1 and 2 are
                        // recorded by the shared lines after the branch.
                        if (isConHeightPipe)
                        {
                            TaskDialog.Show("青禾提示", "存在高低区, 请选择两个低区进水口的墙体");
                            wall1 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                            wall2 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                            TaskDialog.Show("青禾提示", "存在高低区, 请选择两个高区进水口的墙");
                            wall3 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                            wall4 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                            if (!chooseWalls.IsContains(wall3.Id)) chooseWalls.Add(wall3.Id);
                            if (!chooseWalls.IsContains(wall4.Id)) chooseWalls.Add(wall4.Id);
                        }
                        else
                        {
                            // In whole-building mode without a split, only wall1 and wall2 are
                            // set, and wall3 and wall4 stay null.
                            TaskDialog.Show("青禾提示", "请选择两个进水口的墙体");
                            wall1 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                            wall2 = Doc.GetElement(UIDoc.Selection.PickObject(ObjectType.Element)) as Wall;
                        }
                        if (!chooseWalls.IsContains(wall1.Id)) chooseWalls.Add(wall1.Id);
                        if (!chooseWalls.IsContains(wall2.Id)) chooseWalls.Add(wall2.Id);
                    }
                    #endregion
                    // Routing works on wall1's level, not on levelf1. That level's plan view
                    // drives the room lookup, the obstacle lines and the search map.
                    var levelf11 = Doc.GetElement(wall1.LevelId) as Level;
                    var viewPlanf11 = levelf11.GetViewPlan(Doc);
                    GetWallsRooms(viewPlanf11);
                    var level1Ele = levelf11.Elevation;
                    // GetSafetyLines returns the obstacle lines as lines2 and sets the
                    // wallAndBoxLines field through out. width, the minimum width over those
                    // lines, is passed to every path search as its step.
                    var lines2 = GetSafetyLines(levelf11, viewPlanf11, pipesf1, true, out wallAndBoxLines, out List<Line> lines1, out List<List<Curve>> listofLines, out List<Curve> curves1);
                    var width = FireHydrantUtil.GetMinWidth(lines2.GetLinesByCurves());
                    var curves = lines2.CopyCurves();
                    MapDataInfo mapDataInfof1 = SafePath.GetMapData(Doc, viewPlanf11, curves, width);
                    // The lines from GetNoXHSPipesLines, computed against lines2, are stored in
                    // routClass for the routing helpers.
                    var xHSGLines = GetNoXHSPipesLines(levelf11, lines2);
                    // topLevel is the level above the routing level. It moves one level further up
                    // when GetViewPlan returns null for the routing level.
                    var topLevel = levelf11.GetTopLevel(Doc);
                    var viewPlan = levelf11.GetViewPlan(Doc);
                    if (viewPlan == null)
                    {
                        topLevel = topLevel.GetTopLevel(Doc);
                    }
                    // The drainage elevation is 400 mm, about 1.312 ft, below topLevel. For
                    // example, a top level at 3.0 m gives 2.6 m.
                    var drainageEle = topLevel.Elevation - 400.MmToFoot();
                    #region 参数赋值
                    // routClass bundles the map, width, line sets, elevations and views so the
                    // routing helpers read one object. Its pipeLevel and offset are used when
                    // route pipes are created below.
                    routClass = new RoutClass(mapDataInfof1, width,
                        lines1, listofLines, lines2, wallAndBoxLines, xHSGLines, drainageEle,
                        levelf11, level1Ele, viewPlanf11, topLevel);
                    #endregion
                    // A second set of obstacle curves is merged into the first map. The merged map
                    // is the mapDataInfo used by every GetPath call, and it is also written to
                    // baseMapDataInfo.xml under the store path.
                    var curves2 = GetSafetyLines2(levelf11, viewPlanf11, pipesf1, false, curves1, listofLines);
                    mapDataInfo = SafePath.SetMapData(mapDataInfof1, curves2);
                    SafePath.WriteMapDataInfoXMLData(mapDataInfo, Global.GetDFRevitStorePath(LogHelper.SoftWareType.市政), "baseMapDataInfo.xml");
                    // Order matters here. Instances are placed first, then pipes are created, and
                    // StandpipeRing splits those pipes into commList and gradePipes, which
                    // UnderLoopRou consumes at the end.
                    CreateInstances();
                    this.CreatePipes(out List<Pipe> pipes);
                    StandpipeRing(pipes, out List<Pipe> commList, out List<Pipe> gradePipes);
                    // A failure while connecting inlet walls to risers is caught here, so the
                    // basement loop routing after this block still runs.
                    try
                    {
                        bool res = true;
                        if (conWay)
                        {
                            // dict1 maps unit names to their risers among pipesf1, and dict2 maps
                            // unit names to wall ids. A unit with no matching key in dict2 ends up
                            // with an empty wall list and takes the multi-wall branch.
                            var dict1 = GetUnitPipes(elements1, pipesf1);
                            var dict2 = GetUnitWalls();
                            foreach (var item in dict1)
                            {
                                List<Wall> walls = new List<Wall>();
                                foreach (var item1 in dict2)
                                {
                                    if (item.Key.Equals(item1.Key))
                                    {
                                        item1.Value.ForEach(x => walls.Add(Doc.GetElement(x) as Wall));
                                        break;
                                    }
                                }
                                var vsPipe = item.Value;
                                // With exactly one wall, all of the unit's risers are routed to
                                // that wall as side-by-side runs. Zero or several walls go to
                                // UnitNoWallRouts, using the wall groups picked earlier.
                                if (walls.Count == 1)
                                {
                                    var wall = walls.First();
                                    // The wall's location line is flattened to the routing
                                    // elevation. The pipe ends are later projected onto it and
                                    // spaced along it.
                                    var line1 = wall.GetCurve().GetLine().UniteZ(level1Ele);
                                    var dir = line1.Direction.GetNormal();
                                    List<LayoutRouteEntity> routeEntities = new List<LayoutRouteEntity>();
                                    var room = GetWallRoom(viewPlanf11, wall);
                                    // The search target is the wall curve on the room side
                                    // (InOutType.IN), moved 50 mm along the vector between the
                                    // wall line and that curve, so paths end just off the wall.
                                    var wallCur = wall.GetInOutCurve(commandData, Doc, room, InOutType.IN).UniteZ(level1Ele);
                                    var vsLine = line1.ToLineVector(wallCur.GetLine());
                                    var wallCur1 = wallCur.MoveCurve(vsLine, 50.MmToFoot()).UniteZ(level1Ele);
                                    var wallCurs = new List<Curve>() { wallCur1 };
                                    foreach (var item2 in vsPipe)
                                    {
                                        var xyz = item2.GetCurve().GetEndPoint(0).UniteZ(level1Ele);
                                        // For each riser, one depth-first search from the riser
                                        // start finds a reachable point po on the target curve. A
                                        // second search returns the segments from po back to the
                                        // riser, and the last segment is then adjusted to end at
                                        // the riser point.
                                        var path = SafePath.GetPath(Doc, xyz, wallCurs, mapDataInfo, out XYZ po, width, 200, SearchType.DFS);
                                        var astirsLines = SafePath.GetPath(Doc, po, xyz, mapDataInfo, width, SearchType.DFS);
                                        var linesLis = new List<Line>();
                                        foreach (var item1 in astirsLines)
                                        {
                                            linesLis.Add(Line.CreateBound(item1.Start, item1.End));
                                        }
                                        linesLis.Last().SetLinesByLast(linesLis, xyz);
                                        routeEntities.Add(new LayoutRouteEntity(item2.Id, linesLis));
                                    }
                                    StringBuilder sortMessage = null;
                                    // GetSortLoopLines reorders routeEntities in place, through
                                    // ref, with a 10 mm tolerance. Any message it builds is
                                    // appended to cathMessage.
                                    ElectricLine.GetSortLoopLines(Doc, ref routeEntities, 10.MmToFoot(), ref sortMessage);
                                    cathMessage.AddLine(sortMessage);
                                    var linef1 = routeEntities.First().LoopLines;
                                    var line1f1 = linef1.First();
                                    var line2f1 = routeEntities.Last().LoopLines;
                                    var line3f1 = line2f1.First();
                                    // vecf1 is taken between the first segments of the last and
                                    // first routes. The room clearance along it decides on which
                                    // side of the first route the run ends are spread.
                                    var vecf1 = line3f1.ToLineVector(line1f1);
                                    var distance = GetNearDis(room, line1f1, vecf1);
                                    var isFar = false;
                                    XYZ xYZ = null;
                                    // The clearance must exceed 200 mm per route plus 100 mm; for
                                    // 3 routes that is 700 mm. If it does, the spread follows
                                    // vecf1. Otherwise it uses the vector computed with the two
                                    // segments in the opposite order.
                                    if (distance > (routeEntities.Count * 200).MmToFoot() + 100.MmToFoot())
                                    {
                                        xYZ = vecf1;
                                        isFar = true;
                                    }
                                    else
                                    {
                                        xYZ = line1f1.ToLineVector(line3f1);
                                    }
                                    // The first route's start is projected onto the wall line, and
                                    // a segment runs to whichever wall end lies in the chosen
                                    // direction. If the first end does not match, the other end is
                                    // used without a further check.
                                    var xyzf1 = (line1f1.GetEndPoint(0)).GetProject(line1);
                                    Line line = null;
                                    var line4 = Line.CreateBound(xyzf1, line1.GetEndPoint(0));
                                    if (line4.Direction.GetNormal().IsVectorsEqual(xYZ))
                                    {
                                        line = line4;
                                    }
                                    else
                                    {
                                        line = Line.CreateBound(xyzf1, line1.GetEndPoint(1));
                                    }
                                    // GetPoints splits this segment with a step argument of 200,
                                    // the same figure as the per-route clearance above. Each route
                                    // takes one point by index, so there must be at least as many
                                    // points as routes.
                                    var xyzs = GetPoints(line, true, 200);
                                    if (isFar)
                                    {
                                        var index = -1;
                                        // index counts up from 0 while i counts down, so in the
                                        // far case the last route gets xyzs[0] and the order is
                                        // mirrored.
                                        for (int i = routeEntities.Count - 1; i >= 0; i--)
                                        {
                                            index++;
                                            var routeEntity = routeEntities[i];
                                            var linesd = routeEntity.LoopLines;
                                            linesd.First().SetLinesByFirst(linesd, xyzs[index]);
                                        }
                                    }
                                    else
                                    {
                                        var index = -1;
                                        for (int i = 0; i < routeEntities.Count; i++)
                                        {
                                            index++;
                                            var routeEntity = routeEntities[i];
                                            var linesd = routeEntity.LoopLines;
                                            linesd.First().SetLinesByFirst(linesd, xyzs[index]);
                                        }
                                    }
                                    // The first loop line of each route gets no pipe. The system
                                    // type is copied from the route's riser, so high-zone and
                                    // low-zone risers keep their own systems.
                                    foreach (var item1 in routeEntities)
                                    {
                                        var pipe11 = Doc.GetElement(item1.ElementId) as Pipe;
                                        var mEPSystemType1 = WaterPipe.GetMepSystemType(pipe11, Doc);
                                        var otherLines = item1.LoopLines.Where(x => !x.IsEqual(item1.LoopLines.FirstOrDefault())).ToList();
                                        var ps = FireHydrantUtil.CreatePipes(Doc, otherLines, mEPSystemType1, mEPCurveType, routClass.pipeLevel, routClass.offset);
                                        var firstPipe = ps.FirstOrDefault();
                                        // GetOutPipe builds the outlet through the wall from the
                                        // first new pipe. Any extra pipe it creates joins ps, so
                                        // it is tracked with the rest.
                                        var outPipe = GetOutPipe(Doc, firstPipe, wall, out Pipe extraOutPipe, true);
                                        if (extraOutPipe != null)
                                        {
                                            ps.Add(extraOutPipe);
                                        }
                                        // The pipes are connected to the riser at the end of the
                                        // last loop line, and the outlet connector is then set at
                                        // the routing elevation along the outlet's direction.
                                        LastPipeCon(ps, item1.LoopLines.Last().GetEndPoint(1), pipe11);
                                        SetPipeConOrign(outPipe, outPipe.GetMepCurveConnector().Origin, level1Ele,
                                        outPipe.GetCurve().GetLine().Direction);
                                        var pipeLines = new List<Line>();
                                        foreach (var item2 in ps)
                                        {
                                            pipeLines.Add(item2.GetCurve().GetLine());
                                        }
                                        // Only pipes whose system name lacks G go into allDPipes,
                                        // while the lines of every pipe go into both allLines and
                                        // alldLines.
                                        if (!mEPSystemType1.Name.Contains("G"))
                                        {
                                            allDPipes.AddRange(ps);
                                        }
                                        allLines.AddRange(pipeLines);
                                        alldLines.AddRange(pipeLines);
                                    }
                                }
                                else
                                {
                                    // Risers are put into buckets. With a split, the key is G if
                                    // the system abbreviation contains G and D otherwise. Without
                                    // a split, the 环管 integer parameter decides: 1 gives H and any
                                    // other value gives X.
                                    var dict3 = new Dictionary<string, List<Pipe>>();
                                    foreach (var item1 in vsPipe)
                                    {
                                        string tag = null;
                                        if (isConHeightPipe)
                                        {
                                            var abbreviate = WaterPipe.GetMepSystemAbbreviate(item1, Doc);
                                            if (abbreviate.Contains("G"))
                                            {
                                                tag = "G";
                                            }
                                            else
                                            {
                                                tag = "D";
                                            }
                                        }
                                        else
                                        {
                                            var have = item1.GetParameter("环管").AsInteger();
                                            if (have == 1)
                                            {
                                                tag = "H";
                                            }
                                            else
                                            {
                                                tag = "X";
                                            }
                                        }
                                        if (dict3.ContainsKey(tag))
                                        {
                                            dict3[tag].Add(item1);
                                        }
                                        else
                                        {
                                            var ps = new List<Pipe>();
                                            ps.Add(item1);
                                            dict3.Add(tag, ps);
                                        }
                                    }
                                    // If no picked group has this unit's name, a new empty group
                                    // is used instead.
                                    var unitCycl = new UnitCyclWallGroupClass();
                                    foreach (var item1 in unitWallGroups)
                                    {
                                        if (item1.UnitName.Equals(item.Key))
                                        {
                                            unitCycl = item1;
                                            break;
                                        }
                                    }
                                    // With a split, G risers go to HPipes and every other bucket
                                    // to LPipes. Without one, all buckets are merged into HPipes,
                                    // so the non-split case routes everything through HWalls and
                                    // HPipes.
                                    if (isConHeightPipe)
                                    {
                                        foreach (var item1 in dict3)
                                        {
                                            if (item1.Key.Equals("G"))
                                            {
                                                unitCycl.HPipes = item1.Value;
                                            }
                                            else
                                            {
                                                unitCycl.LPipes = item1.Value;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        List<Pipe> pipe12 = new List<Pipe>();
                                        foreach (var item1 in dict3)
                                        {
                                            pipe12.AddRange(item1.Value);
                                        }
                                        unitCycl.HPipes = pipe12;
                                    }
                                    // UnitNoWallRouts is called once per zone with a split, high
                                    // zone first, and once otherwise, always on the routing
                                    // level's plan view and obstacle lines.
                                    if (isConHeightPipe)
                                    {
                                        UnitNoWallRouts(unitCycl.HWalls, unitCycl.HPipes, elements1, width, level1Ele, lines2, viewPlanf11);
                                        UnitNoWallRouts(unitCycl.LWalls, unitCycl.LPipes, elements1, width, level1Ele, lines2, viewPlanf11);
                                    }
                                    else
                                    {
                                        UnitNoWallRouts(unitCycl.HWalls, unitCycl.HPipes, elements1, width, level1Ele, lines2, viewPlanf11);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Whole-building mode passes all four picks to one routine. wall3 and
                            // wall4 are null when there is no high/low split.
                            EntiretyRoutZMethod(wall1, wall2, wall3, wall4);
                        }
                    }
                    catch (Exception e)
                    {
                        // The user sees a generic message about the failed link between the inlet
                        // positions and the risers above, and the exception detail goes to
                        // cathMessage.
                        userMessage.AddLine("进单体位置与地上立管之间的路由连接失败");
                        cathMessage.AddLine(e.ExceptionMessage());
                    }

                    #endregion

                    //地下各个层

                    UnderLoopRou(commList, gradePipes);
                   
                    // Reached only when nothing outside the inner try threw. It merges all
                    // transactions started in the group into a single one.
                    group.Assimilate();
                }
            }
            catch (Exception e)
            {
                // This also catches a cancelled pick. The exception text is logged, and the group
                // has already been left without Assimilate.
                cathMessage.AddLine(e.ExceptionMessage());
            }
            // Runs on both the success and the failure path, so collected messages are always
            // reported before the command returns.
            ExportMessage();
            return Result.Succeeded;
        }
    }
}
