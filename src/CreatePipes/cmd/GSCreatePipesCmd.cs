/*
 * Lays out household cold- and hot-water pipes for one residential unit in a Revit plan and joins
 * them with fittings. ColdRout gathers the unit's rooms, the pipe at the entry door and per-room
 * routing entities from GsPipesUtil. From these it derives both cold and hot routing lines,
 * creates and connects the cold pipes, and leaves the hot data in static fields. HotRout reads
 * those fields to create and connect the hot pipes, so it has work only after ColdRout has run.
 * RoomInConPipe joins pipes inside one room, RoomAndPublicPipeCons ties room pipes to the public
 * run, and PublicPipesCons closes the remaining open ends, each through CreateFittings and
 * GetParallelPipes.
 */
#region Header

using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnitType = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo.UnitType;

#endregion

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// Manual mode means the command opens its own transactions; every model change below sits in
    /// an explicit Transaction, TransactionGroup or SubTransaction rather than one supplied by
    /// Revit.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class GSCreatePipesCmd : YjBaseCommand
    {
        /// <summary>
        /// The collector tank ColdRout finds standing in a unit room. HotRout creates nothing while
        /// this is null. Being static, it carries from a ColdRout call to the following HotRout
        /// call.
        /// </summary>
        private static FamilyInstance waterHeadterInstance = null;

        //布线路经
        private static List<RoutPath> routPaths = new List<RoutPath>();

        //连接管路和出户门的管道
        private static List<PipeAndLineEntity> pipeAndLines = new List<PipeAndLineEntity>();

        //热 水   布局类
        private static List<Line> hotLines = new List<Line>();

        //热水最开始的线
        private static List<Line> roomHotLines = new List<Line>();

        //房间
        private static List<Room> rooms = new List<Room>();

        /// <summary>
        /// 管道类型
        /// </summary>
        private static MEPCurveType mEPCurveType = null;

        /// <summary>
        /// Routing for a kitchen served by a cold angle valve instead of a stop valve. ColdRout
        /// resets it to null, fills it in the kitchen branch and appends it to hotRoutings. When it
        /// is non-null, both public connection passes also add the entry-chain pipes to the set
        /// they join.
        /// </summary>
        private static RoutingPipesEntity kitchenroutingRout = null;

        //水专业涉及到的房间
        private static List<Room> waterRooms = new List<Room>();

        //出户门管道
        private static Pipe entryDoorPipe = null;

        //偏移量
        private static double offsetPipe = -1;

        //房间的线
        private static List<Curve> roomCurves = new List<Curve>();

        //房间所在标高
        private static Level roomLevel = null;

        //热水的布局
        private static List<RoutingPipesEntity> hotRoutings = new List<RoutingPipesEntity>();

        /// <summary>
        /// Interactive path-search run that only draws lines. The user picks rooms, then the target
        /// pipes, then the source pipes, then a start point. Room outlines are drawn in orange, a
        /// Normal search runs from the start point between the two pipe sets, and its segments are
        /// drawn as model lines. It returns Succeeded whatever the search yields.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The cast yields null when the active view is not a plan view; viewPlan is handed
            // unchanged to map building and the Normal search.
            ViewPlan viewPlan = YjBaseCommand.Doc.ActiveView as ViewPlan;
            // This value is passed as the slab thickness to the map builder and to both path
            // searches.
            int slab_thickness = 98;
            // 选择房间
            List<Reference> resRoom = YjBaseCommand.UIDoc.Selection.PickObjects(ObjectType.Element, JtFilter.GetSelectFilter(FilterType.Room)).ToList();
            // Each picked reference becomes a Room. The picks go through the room selection
            // filter, so the list matches the selection order.
            List<Room> allSelectRooms = new List<Room>();
            // 转换房间
            foreach (Reference r in resRoom)
            {
                allSelectRooms.Add(YjBaseCommand.Doc.GetElement(r) as Room);
            }

            // GetRoomLineList reports area and length problems through these builders. DoWork
            // never reads them.
            StringBuilder lengthStringBuilder;
            StringBuilder areaStringBuilder;
            //布线房间线
            List<Curve> roomLineLists = WaterGetRoomCurves.GetRoomLineList(allSelectRooms, YjBaseCommand.Doc, 0, out areaStringBuilder,
                out lengthStringBuilder);

            // Drawing every outline inside one group and calling Assimilate merges all the outline
            // curves into a single undo step.
            using (TransactionGroup group = new TransactionGroup(YjBaseCommand.Doc, "房间路线"))
            {
                group.Start();
                foreach (Curve vRoomLine in roomLineLists)
                {
                    JtDocument.CreateCurveByLines(YjBaseCommand.Doc, vRoomLine, null, "房间路线",
                        JtAutodeskColor.GetColor(ColorType.Orange), -1);
                }
                // Assimilate must come after all drawing calls so that every outline curve falls
                // inside the merged group.
                group.Assimilate();
            }
            // The search map is built from the same outline curves. Those curves were produced at
            // elevation 0, the third argument of GetRoomLineList.
            MapDataInfo mapData = SafePath.GetMapData(YjBaseCommand.Doc, viewPlan, roomLineLists, slab_thickness);

            // 原始数据
            List<Curve> resCurveSearchEnd = YjBaseCommand.UIDoc.Selection.PickObjects(ObjectType.Element,
                    JtFilter.GetSelectFilter(FilterType.Pipes))
                .Select(x => YjBaseCommand.Doc.GetElement(x).GetCurve()).ToList();
            // The first pick set is the search target and this second one the source. The order of
            // the two prompts matters because GetPath takes the start curves before the end
            // curves.
            List<Curve> resCurveSearchStart = YjBaseCommand.UIDoc.Selection.PickObjects(ObjectType.Element,
                    JtFilter.GetSelectFilter(FilterType.Pipes))
                .Select(x => YjBaseCommand.Doc.GetElement(x).GetCurve()).ToList();

            // 选择出发点
            XYZ startPoint = YjBaseCommand.UIDoc.Selection.PickPoint();

            // 开始布线
            List<AstirsLine> paths = SafePath.GetPath(YjBaseCommand.Doc, viewPlan, startPoint, resCurveSearchStart, resCurveSearchEnd,
                out XYZ end, slab_thickness, 200, SearchType.Normal);

            // A second, Fast search runs from the picked point to the end point returned by the
            // Normal search, over the outline map.
            List<AstirsLine> linesNew = SafePath.GetPath(YjBaseCommand.Doc, startPoint, end, mapData, slab_thickness, SearchType.Fast);

            // Only the Normal search result becomes model lines, one bound line per segment from
            // its Start to its End.
            foreach (AstirsLine vLine in paths)
            {
                Line curve = Line.CreateBound(vLine.Start, vLine.End);
                JtDocument.CreateCurveByLines(YjBaseCommand.Doc, curve);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// 冷水
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="unitTypeReturn"></param>
        /// <param name="cathMessage"></param>
        /// <param name="userMessage"></param>
        public static void ColdRout(Document Doc, UnitType unitTypeReturn, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            //初始化整个布局类
            double h = -1;
            // Collects the horizontal pipes joined to the entry pipe. It is cleared later and
            // rebuilt from a second connector chain.
            List<Line> publicWaterRouts = new List<Line>();
            // Resets the shared state that HotRout reads. routPaths and pipeAndLines are not reset
            // here. roomCurves, roomLevel, mEPCurveType, offsetPipe and entryDoorPipe are
            // reassigned further down.
            waterRooms = new List<Room>();
            hotLines = new List<Line>();
            roomHotLines = new List<Line>();
            hotRoutings = new List<RoutingPipesEntity>();
            kitchenroutingRout = null;
            waterHeadterInstance = null;
            List<RoutingPipesEntity> coldRoutings = new List<RoutingPipesEntity>();
            // 初始化工具类
            GsPipesUtil gsPipesUtil = new GsPipesUtil();
            //厨房管道
            Pipe kitchenPipe = null;
            // This instance is replaced later by the map built over the rest rooms.
            MapDataInfo mapData = new MapDataInfo();
            List<Curve> curves = null;
            int getMinWallWidthByRoomsutil = -1;
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Set from the room level further down; all room utilities and path searches use that
            // plan, except the kitchen search, which takes the active view.
            ViewPlan viewPlan = null;
            List<ElementId> roomIds = new List<ElementId>();
            // The unit's entry door comes from the unit data. Its point orders the bathrooms and
            // is given to the balcony layout, and its door line locates the entry pipe.
            FamilyInstance entryDoor = unitTypeReturn.door;
            XYZ entryDoorPoint = entryDoor.GetPoint();
            Line entryDoorLineBase = entryDoor.GetDoorLine();
            rooms = new List<Room>();
            // rooms refers to the unit's own list. Every room loop below, including those in
            // HotRout, walks it.
            rooms = unitTypeReturn.rooms;
            List<ElementId> publicRoomIds = new List<ElementId>();
            rooms.ForEach(x => publicRoomIds.Add(x.Id));
            // Despite the variable name, these are pipe accessories anywhere in the document whose
            // names contain 角阀-冷水. The same list is narrowed later in the kitchen branch.
            List<FamilyInstance> doors = new FilteredElementCollector(Doc)
              .OfCategory(BuiltInCategory.OST_PipeAccessory)
              .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
              .Where(x => x.Name.Contains("角阀-冷水")).ToList();
            // When the document has no such valves, this check is skipped and routing continues.
            // When it has some, at least one must stand in a unit room, or ColdRout returns with a
            // message. A valve without a room leaves isFlag at its previous value.
            if (doors != null && doors.Count != 0)
            {
                // isFlag becomes true at the first valve whose room id is among the unit's rooms,
                // and the loop stops there.
                bool isFlag = false;
                foreach (var door in doors)
                {
                    if (door.Room != null)
                    {
                       isFlag = publicRoomIds.IsContains(door.Room.Id);       
                    }
                    if (isFlag)
                    {
                        break;
                    }
                }

                if (!isFlag)
                {
                    userMessage.AddLine("请检查此户型是否包含角阀");
                    return;
                }
            }

            // roomIds mirrors publicRoomIds. It is passed to BathRoomPipes and used for the heater
            // lookup below.
            roomIds = new List<ElementId>();
            rooms.ForEach(x =>
            {
                roomIds.Add(x.Id);
            });
            // Adds the room on the other side of the entry door to waterRooms. When ToRoom belongs
            // to the unit, FromRoom is added; otherwise ToRoom is added if present. Connectors
            // lying in waterRooms are skipped by PublicPipesCons, and these rooms stay out of the
            // rest-room map.
            Room ToRoom = entryDoor.ToRoom;
            Room FromRoom = entryDoor.FromRoom;
            if (ToRoom != null && roomIds.Contains(ToRoom.Id))
            {
                if (FromRoom != null)
                {
                    waterRooms.Add(FromRoom);
                }
            }
            else if (ToRoom != null)
            {
                waterRooms.Add(ToRoom);
            }
            // The first room's level stands for the whole unit, so rooms must not be empty. The
            // plan named 给排水建模平面 on that level is the view given to the routing utilities.
            roomLevel = rooms.First().Level;
            viewPlan = roomLevel.GetViewPlan(Doc, null, "给排水建模平面");
            // h is the level elevation in feet. Routing points and lines are flattened to it with
            // UniteZ or SetCurvesZ.
            h = roomLevel.Elevation;
            //布线的房间线
            roomCurves = WaterGetRoomCurves.GetRoomLineList(rooms, Doc, h, out StringBuilder areaStringBuilder, out StringBuilder lengthStringBuilder);

            // Length problems go to the user message and area problems to the catch message. Any
            // message later prevents the heater-distance sort of hot routings.
            if (lengthStringBuilder.Length > 0 || areaStringBuilder.Length > 0)
            {
                userMessage.AddLine(lengthStringBuilder);
                cathMessage.AddLine(areaStringBuilder);
            }

            // The thickest wall of the unit, in millimetres. It serves as the tolerance for the
            // entry connector test and sizes gsPipesUtil.wallWidth.
            double maxWallWidth = SegmentationUtil.GetMaxWallWidthByRooms(Doc, rooms);
            // Candidates are pipes on the room level whose 系统类型 value contains 家用冷水. The same list
            // is reused to find the pipe crossing a kitchen door.
            List<Pipe> pipes = new FilteredElementCollector(Doc)
                  .OfCategory(BuiltInCategory.OST_PipeCurves)
                  .OfClass(typeof(Pipe)).Cast<Pipe>()
                  .Where(x => x != null && x.ReferenceLevel.Id == roomLevel.Id
                  && x.GetParameter("系统类型").AsValueString().Contains("家用冷水")).ToList();
            // The cold pipe found against the entry door line is the root of the unit's supply.
            // Without it ColdRout stops with a message and nothing is routed.
            entryDoorPipe = WaterPipe.GetInterPipe(pipes, Doc, entryDoorLineBase);
            if (entryDoorPipe == null)
            {
                userMessage.AddLine("查看入户门处是否存在管道");
                return;
            }

            //和出户门相连的管道
            List<PipeAndLineEntity> coldPipeAndLines = new List<PipeAndLineEntity>();
            // Receives the pipes and fittings connected from the qualifying entry connector, as
            // gathered by MainGetConnectorPipe.
            List<ParentPipe> connectorPipes = new List<ParentPipe>();
            StringBuilder pipe_id = new StringBuilder();
            // Uses only the first entry-pipe connector that lies inside the room outline, or
            // within the thickest wall width of the nearest outline line. From it, the chain of
            // connected pipes and fittings is gathered. Example: with a 240 mm wall (about 0.79
            // ft), a connector 0.5 ft outside the outline still qualifies.
            foreach (Connector connector in entryDoorPipe.ConnectorManager.Connectors)
            {
                // Moving the connector to the Z of the first outline curve keeps pipe height out
                // of the 2D polygon and distance tests.
                XYZ connectorPoint = connector.Origin.UniteZ(roomCurves.First().GetEvaluate().Z);
                Line nearLine = WaterLine.GetNearLine(connectorPoint, WaterLine.GetLinesByCurves(roomCurves));
                if (connectorPoint.IsInPolygon(roomCurves) || nearLine.Distance(connectorPoint) < maxWallWidth.MmToFoot())
                {
                    // Passing the list in and taking the result back lets MainGetConnectorPipe add
                    // to the chain.
                    connectorPipes = CommonUtil.MainGetConnectorPipe(connector, connectorPipes);
                    foreach (ParentPipe vConnectorPipe in connectorPipes)
                    {
                        pipe_id.Append(vConnectorPipe.Element.Id?.ToString() + ";");
                    }
                    break;
                }
            }

            // Keeps chain pipes whose two end Z values agree to two decimals, which drops risers.
            // Example: ends at Z 9.843 and 9.841 both round to 9.84 and count as horizontal.
            foreach (ParentPipe vConnectorPipe in connectorPipes)
            {
                if (vConnectorPipe.ParentType == ParentType.Pipe)
                {
                    Pipe selectPipe = vConnectorPipe.Element as Pipe;
                    Curve pipeCurve = selectPipe.GetCurve();
                    XYZ cStart = pipeCurve.GetEndPoint(0);
                    XYZ cEnd = pipeCurve.GetEndPoint(1);
                    // Rounding before comparing absorbs small height noise that exact equality
                    // would reject.
                    if (Math.Round(cStart.Z, 2) == Math.Round(cEnd.Z, 2))
                    {
                        coldPipeAndLines.Add(new PipeAndLineEntity(selectPipe, pipeCurve));
                        publicWaterRouts.Add(pipeCurve.GetLine());
                    }
                }
            }

            //连接出户门管路
            MEPSystemType mepSystemType = entryDoorPipe.GetMepSystemType(Doc);
            // The curve type and offset taken from the entry pipe are stored statically and used
            // for every pipe created here and in HotRout. The system type above serves only the
            // cold pipes.
            mEPCurveType = entryDoorPipe.GetMEPCurveType(Doc);
            offsetPipe = entryDoorPipe.GetElementOffset();

            // Worked: a thickest wall of 240 mm gives 120 + 200 = 320 mm, about 1.05 ft.
            gsPipesUtil.wallWidth = (maxWallWidth / 2.0).MmToFoot() + 200.MmToFoot();
            // Thinnest wall in mm, rounded by Convert.ToInt32 and reduced by 2. For example, 100
            // mm gives 98. The same value is the spacing argument of the rest-room map below.
            getMinWallWidthByRoomsutil = Convert.ToInt32(SegmentationUtil.GetMinWallWidthByRooms(Doc, rooms)) - 2;
            gsPipesUtil.getMinWallWidthByRoomsutil = getMinWallWidthByRoomsutil;

            // The kitchen's hot angle valve. Its outflow connector starts the kitchen hot path in
            // the filter branch further down.
            FamilyInstance kitchenWaterDoor = null;
            List<RoutingPipesEntity> kitchenRoutings = new List<RoutingPipesEntity>();
            //厨房滤水机处单独太靠，不跟随房间其他线
            bool biaoji = false;
            // KitchenRoomPipes returns these two through out parameters. A non-null
            // kitchenRemoveFilter selects the path-search branch when the kitchen's hot routing is
            // derived.
            List<Curve> kitchenRemoveFilter = new List<Curve>();
            Line kitchenRestRoomLine = null;
            // Classifies each unit room by name. Bathrooms, balconies and kitchens get routing
            // entities from GsPipesUtil; wash rooms only join waterRooms. A room that fails writes
            // both messages and is left out of coldRoutings, and the loop goes on.
            foreach (Room room in rooms)
            {
                string roomName = room.GetName();
                if (roomName.IsBathroom())
                {
                    waterRooms.Add(room);
                    //卫生间布局构成
                    RoutingPipesEntity routingRout = new RoutingPipesEntity();
                    // BathRoomPipes fills routingRout through ref. A non-empty first out builder
                    // marks failure, and the second builder's text is shown to the user.
                    gsPipesUtil.BathRoomPipes(Doc, room, viewPlan, roomIds, roomCurves, ref routingRout, out StringBuilder stringBuilder, out StringBuilder userMessage1);
                    // Failure is judged by the internal builder only. The user-facing text is just
                    // copied into the message.
                    if (stringBuilder.Length > 0)
                    {
                        userMessage.AddLine("卫生间创建失败, id为: \t" + room.Id?.ToString() + "\n\t" + userMessage1?.ToString());
                        cathMessage.AddLine(stringBuilder);
                        continue;
                    }
                    coldRoutings.Add(routingRout);
                    continue;
                }
                if (roomName.IsBalcony())
                {
                    waterRooms.Add(room);
                    RoutingPipesEntity routingRout = new RoutingPipesEntity();
                    gsPipesUtil.BalconyRoomPipes(Doc, room, viewPlan, roomCurves, ref routingRout,
                        entryDoorPoint, out StringBuilder stringBuilder,
                        out StringBuilder userMessage2);
                    if (stringBuilder.Length > 0)
                    {
                        userMessage.AddLine("阳台创建失败, id为: \t" + room.Id?.ToString() + "\n\t" + userMessage2?.ToString());
                        cathMessage.AddLine(stringBuilder);
                    }
                    else
                    {
                        // A balcony routing is kept only when BalconyRoomPipes has set its Room.
                        if (routingRout.Room != null)
                        {
                            coldRoutings.Add(routingRout);
                        }
                    }
                    continue;
                }

                if (roomName.IsKitchen())
                {
                    //面积是 0 的时候跳过
                    if (room.GetParameter(BuiltInParameter.ROOM_AREA).AsDouble() == 0.0)
                    {
                        continue;
                    }
                    // A kitchen named 西厨 is skipped after the area test. It gets no routing and
                    // does not join waterRooms.
                    if (roomName.Contains("西厨"))
                    {
                        biaoji = true;
                        continue;
                    }
                    // Only a routed kitchen joins waterRooms, which keeps its connectors out of
                    // the public join.
                    waterRooms.Add(room);
                    RoutingPipesEntity routingRout = new RoutingPipesEntity();
                    // Takes the first hot angle valve in the kitchen. It is read again only in the
                    // kitchen path-search branch.
                    List<FamilyInstance> filterInstances = new FilteredElementCollector(Doc)
                        .OfCategory(BuiltInCategory.OST_PipeAccessory)
                        .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                        .Where(x => x.Room != null && x.Room.Id == room.Id &&
                                    x.Name.Contains("角阀-热水")).ToList();
                    if (filterInstances != null && filterInstances.Count != 0)
                    {
                        kitchenWaterDoor = filterInstances.First();
                    }
                    // A stop valve (截止阀) in the kitchen chooses the filter-machine layout. Without
                    // one, the cold angle valve layout is built.
                    List<FamilyInstance> kitchenInstances = new FilteredElementCollector(Doc)
                       .OfCategory(BuiltInCategory.OST_PipeAccessory)
                       .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                       .Where(x => x.Room != null && x.Room.Id == room.Id &&
                                   x.Name.Contains("截止阀")).ToList();

                    if (kitchenInstances != null && kitchenInstances.Count > 0)
                    {
                        //滤水机布管
                        FamilyInstance kitchenInstance = new FilteredElementCollector(Doc)
                            .OfCategory(BuiltInCategory.OST_PipeAccessory)
                            .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                            .Where(x => x.Room != null && x.Room.Id == room.Id && x.Name.Contains("截止阀")).First();
                        if (kitchenInstance != null)
                        {
                            // KitchenRoomPipes returns the kitchen pipe it builds. That pipe is
                            // later moved by the cold route path, joined with the room pipes, and
                            // switches the hot offset to the right-hand side.
                            kitchenPipe = gsPipesUtil.KitchenRoomPipes(Doc, room, roomLevel, viewPlan, kitchenInstance, coldPipeAndLines,
                                ref routingRout, connectorPipes, out StringBuilder stringBuilder,
                                out StringBuilder userMessage3, out kitchenRemoveFilter,
                                out kitchenRestRoomLine);
                            if (stringBuilder.Length > 0)
                            {
                                userMessage.AddLine("厨房创建失败, id为: \t" + room.Id?.ToString() + "\n\t" + userMessage3?.ToString());
                                cathMessage.AddLine(stringBuilder);
                                continue;
                            }
                            else
                            {
                                coldRoutings.Add(routingRout);
                            }
                        }
                    }
                    else
                    {
                        List<PipePointEntity> pp = new List<PipePointEntity>();
                        bool fic = false;
                        FamilyInstance kitchenDoor = null;
                        // Reassigning doors narrows the outer list to this kitchen's cold angle
                        // valves. A later kitchen then filters from the narrowed list.
                        doors = doors.Where(x =>
                            x.Room != null && x.Room.Id == room.Id && x.Name.Contains("角阀-冷水")).ToList();
                        if (doors != null && doors.Count != 0)
                        {
                            kitchenDoor = doors.First();
                        }
                        // Without a cold angle valve in the kitchen, this kitchen gets no routing
                        // and a message is written.
                        if (kitchenDoor == null)
                        {
                            userMessage.AddLine("查看厨房中是否有角阀-冷水的族");
                            continue;
                        }

                        // The cold valve point picks the nearest room-boundary wall, which decides
                        // between the two line shapes below.
                        XYZ kitchenDoorPoint = kitchenDoor.GetPoint();
                        Dictionary<Element, Curve> walls =
                            WaterRoom.GetRoomElementAndCurve(room, Doc);
                        Element kithcenClosestWall = null;
                        Curve kithcenClosestCurve = null;
                        new GsPipesUtil().GetWallByPoint(kitchenDoorPoint, walls, ref kithcenClosestWall,
                            ref kithcenClosestCurve);
                        // The kitchen's first door supplies the host wall and the door line. A
                        // kitchen without doors makes First throw.
                        FamilyInstance kitchenDoorIntance =
                            room.GetDoors(Doc).First();
                        Wall kitchenWall = kitchenDoorIntance.Host as Wall; //出户门房间内对应的墙
                        Line kitchenWallLine = kitchenWall.GetCurve().GetLine();
                        Line doorCurve = kitchenDoorIntance.GetDoorLine();
                        // A hot angle valve must exist in the kitchen. Its point, flattened to h,
                        // starts the routing line.
                        List<FamilyInstance> hotWaterCutOff = GetInstances(Doc, room);
                        if (hotWaterCutOff == null || hotWaterCutOff.Count == 0)
                        {
                            userMessage.AddLine("请查看厨房是否存在热水角阀");
                            continue;
                        }
                        XYZ startPoint = hotWaterCutOff.First().GetPoint().UniteZ(h);
                        // When the valve's wall is parallel to the door wall, the line runs
                        // straight from the hot valve toward the door. The valve point is
                        // projected onto the door line and pushed past it, away from the valve, by
                        // half the wall width plus 300 mm. Example: a 200 mm wall gives 100 + 300
                        // = 400 mm, about 1.31 ft.
                        if (kithcenClosestCurve.GetLine().IsParallel(kitchenWallLine))
                        {
                            fic = true;
                            //计算冷水和热水角阀中间线
                            XYZ end = startPoint.GetProject(doorCurve).UniteZ(h);
                            Line temp = Line.CreateBound(end, startPoint);
                            XYZ temp1 = temp.Direction.GetNormal();
                            // Wall.Width is already in feet, so only the 300 mm part is converted.
                            XYZ new1 = end.GetExtendPoint(temp1.Negate(), kitchenWall.Width / 2.0 + 300.MmToFoot());
                            pp.Add(new PipePointEntity(new1, startPoint, temp1, Line.CreateBound(new1, startPoint), true));
                        }
                        else
                        {
                            // Otherwise the line follows the cold pipe crossing the door line. The
                            // hot valve is projected onto that pipe, then onto the door line, and
                            // pushed past the wall by half its width plus 300 mm. Both ends are
                            // then shifted 100 mm (about 0.33 ft) to the left of the pipe
                            // direction.
                            Pipe interPipe = WaterPipe.GetInterPipe(pipes, Doc, doorCurve);
                            Line lpipe = interPipe.GetCurve().GetLine();
                            XYZ pipeNor = lpipe.Direction.GetNormal();
                            XYZ end = startPoint.GetProject(lpipe).UniteZ(h);
                            //关键的那个点
                            XYZ doorFootPoint = end.GetProject(doorCurve).UniteZ(h);
                            Line tshape = Line.CreateBound(end, doorFootPoint); //厨房的起点的水平线
                            XYZ tshapeNor = tshape.Direction.GetNormal();
                            XYZ wallPoint = doorFootPoint.GetExtendPoint(tshapeNor, kitchenWall.Width / 2.0 + 300.MmToFoot());
                            XYZ left = XYZHelp.LeftDirection(pipeNor);
                            XYZ tstart = wallPoint.GetExtendPoint(left, 100.MmToFoot());
                            //排水管上的终点
                            XYZ tend = end.GetExtendPoint(left, 100.MmToFoot());
                            pp.Add(new PipePointEntity(tstart, tend, pipeNor, Line.CreateBound(tstart, tend), true));
                        }

                        // This routing is flagged as a need line and kept out of coldRoutings. It
                        // is appended to hotRoutings after the derived hot routings.
                        kitchenroutingRout = new RoutingPipesEntity(room.Id, room, pp, fic, doorCurve, kitchenDoor);
                    }
                    continue;
                }

                // A wash room with a non-zero area joins waterRooms only, with no routing.
                if (room.IsWashRoom())
                {
                    if (room.GetParameter(BuiltInParameter.ROOM_AREA).AsDouble() == 0.0)
                    {
                        continue;
                    }
                    waterRooms.Add(room);
                }
            }
            // Rooms not in waterRooms form the rest area. Its lines, built with a 100 mm value at
            // elevation h, make up the rest-room map.
            List<Room> restRoom = new List<Room>();
            foreach (Room room in rooms)
            {
                bool flag = false;
                foreach (Room wr in waterRooms)
                {
                    if (room.Id == wr.Id)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    restRoom.Add(room);
                }
            }
            // Area and length problems found here are appended to the builders from the first
            // outline pass, not to the messages.
            List<Line> waterLines = WaterGetRoomCurves.GetRoomLines(Doc, restRoom, h,
                100.MmToFoot(), out StringBuilder string1, out StringBuilder string2);
            curves = WaterLine.GetCurvesByLines(waterLines);
            WaterLine.SetCurvesZ(curves, h);
            if (string1.Length > 0)
            {
                areaStringBuilder.AddLine(string1);
            }
            if (string2.Length > 0)
            {
                lengthStringBuilder.AddLine(string2);
            }
            mapData = SafePath.GetMapData(Doc, viewPlan, curves, getMinWallWidthByRoomsutil);
            List<ParentPipe> getConnectorPipe = new List<ParentPipe>();
            // Second gather of the entry pipe's chain. This time only a connector strictly inside
            // the outline qualifies, with no wall-width tolerance.
            foreach (Connector connector in entryDoorPipe.ConnectorManager.Connectors)
            {
                XYZ connectorPoint = connector.Origin.UniteZ(roomCurves.First().GetEvaluate().Z);
                if (connectorPoint.IsInPolygon(roomCurves))
                {
                    getConnectorPipe =
                        CommonUtil.MainGetConnectorPipe(connector, getConnectorPipe);
                    break;
                }
            }

            // Rebuilds publicWaterRouts from that chain. A pipe whose direction has an absolute Z
            // between 0.99 and 1 is near vertical and skipped. Fittings contribute their
            // bounding-box lines, and a fitting whose box lines throw is skipped. Example: a
            // direction Z of 0.995 is skipped; 0.5 is kept.
            publicWaterRouts.Clear();
            foreach (ParentPipe vparentPipe in getConnectorPipe)
            {
                if (vparentPipe.ParentType == ParentType.Pipe)
                {
                    if (1 >= Math.Abs(((vparentPipe.Element as Pipe).GetCurve() as Line).Direction.Z) &&
                       0.99 <= Math.Abs(((vparentPipe.Element as Pipe).GetCurve() as Line).Direction.Z))
                    {
                        continue;
                    }
                    publicWaterRouts.Add(((vparentPipe.Element as Pipe).GetCurve() as Line));
                }
                if (vparentPipe.ParentType == ParentType.PipeFitting)
                {
                    try
                    {
                        // GetBoxLines can throw for a fitting. The catch skips that fitting
                        // instead of aborting the rebuild.
                        publicWaterRouts.AddRange((vparentPipe.Element as FamilyInstance).GetBoxLines(Doc));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }
            // Flattens every public route line to the level elevation.
            WaterLine.SetCurvesZ(publicWaterRouts, h);


            //热水管的挡位
            MEPSystemType mepSystemType1 = WaterPipe.GetMepSystemTypeByName(Doc, "家用热水");
            // Searches the room plan view for collector tank families, vertical or horizontal
            // (集热器水箱-立式 or 集热器水箱-卧式), as electrical equipment. The first one standing in a unit
            // room becomes the shared heater instance.
            List<FamilyInstance> familyInstances = new FilteredElementCollector(Doc, viewPlan.Id)
                 .OfCategory(BuiltInCategory.OST_ElectricalEquipment)
                 .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                 .Where(x => x.Symbol.FamilyName.Contains("集热器水箱-立式") || x.Symbol.FamilyName.Contains("集热器水箱-卧式")).ToList();
            Room waterHeadterRoom = null;
            XYZ waterHeadterPoint = null;
            if (familyInstances != null || familyInstances.Count != 0)
            {
                foreach (FamilyInstance vFamilyInstance in familyInstances)
                {
                    Room fRRoom = vFamilyInstance.Room;
                    if (fRRoom != null && roomIds.Contains(fRRoom.Id))
                    {
                        waterHeadterInstance = vFamilyInstance;
                        waterHeadterRoom = fRRoom;
                        // waterHeadterPoint holds the room's point, not the tank's.
                        waterHeadterPoint = fRRoom.GetPoint();
                        break;
                    }
                }
            }
            //隔断墙上的线 热水
            List<Line> routWallLines = new List<Line>(); //一个房间有一根线
            List<Pipe> interPipes = new List<Pipe>(); //备用的线
            // The heater room's need line, set while the hot lines are derived. It is the
            // reference point for sorting hot routings.
            Line waterHeadterRoomLine = null;
            // Derives one hot routing per cold routing, offset from the cold lines so both can run
            // side by side. Kitchen, paired-fixture and plain cases differ.
            foreach (RoutingPipesEntity coldRouting in coldRoutings)
            {
                List<PipePointEntity> pipePoints = new List<PipePointEntity>();
                Room room = coldRouting.Room;
                // DoorRangeIsExit chooses between the kitchen re-route, placing need lines against
                // a paired fixture, and the plain offset rule in the else branch.
                if (coldRouting.DoorRangeIsExit == true)
                {
                    FamilyInstance door = coldRouting.FamilyInstance;
                    string doorType = door.Symbol.FamilyName;
                    // For a kitchen with a filter result, a new path is searched from the hot
                    // valve's outflow connector to the rest-room line, over a map built from
                    // kitchenRemoveFilter. kitchenWaterDoor must have been found in the kitchen
                    // branch.
                    if (room.IsKitchen() && kitchenRemoveFilter != null)
                    {
                        //热水-> 冷水
                        List<Connector> connectors = kitchenWaterDoor.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                        Connector connector = null;
                        foreach (Connector c in connectors)
                        {
                            if (c.Direction == FlowDirectionType.Out)
                            {
                                connector = c;
                                break;
                            }
                        }
                        WaterLine.SetCurvesZ(kitchenRemoveFilter, h);
                        // This map uses the active view, not the 给排水建模平面 plan, and passes 100 as
                        // its spacing value.
                        MapDataInfo mapData1 = SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan, kitchenRemoveFilter, 100);
                        //起点
                        XYZ routeStart = connector.Origin.UniteZ(kitchenRemoveFilter[0].GetEvaluate().Z);

                        //终点
                        XYZ end = null;
                        // The target is the rest-room line lifted to the filter curves' Z. The
                        // values 600 and 200 are passed straight to the search.
                        List<AstirsLine> routLinesTest = SafePath.GetPath(Doc, routeStart, new List<Curve> { kitchenRestRoomLine.UniteZ(kitchenRemoveFilter[0].GetEvaluate().Z) }, mapData1, out end, 600, 200, SearchType.Fast);
                        List<Line> groundLines = new List<Line>();
                        foreach (var vroundLine in routLinesTest)
                        {
                            groundLines.Add(Line.CreateBound(vroundLine.Start, vroundLine.End));
                        }
                        JtDocument.CreateLineByPoints(Doc, end);
                        // SetLinesByFirst orders the segments starting from routeStart. The loop
                        // below depends on that order because it reworks only the last segment.
                        WaterLine.SetLinesByFirst(groundLines[0], groundLines, routeStart);
                        List<Line> afterCorrectActionLines = new List<Line>();
                        int countIndex = 0;
                        // The last segment is lengthened 300 mm beyond its end and reversed.
                        // Example: a last segment from (0,0) to (1,0) ft becomes a line from
                        // (1.98,0) to (0,0), since 300 mm is about 0.98 ft.
                        foreach (Line vCorrectLines in groundLines)
                        {
                            countIndex++;
                            if (countIndex == groundLines.Count)
                            {
                                XYZ normal = vCorrectLines.Direction.GetNormal();
                                XYZ end1 = vCorrectLines.GetEndPoint(1) + 300.MmToFoot() * normal; //末端点
                                afterCorrectActionLines.Add(Line.CreateBound(end1, vCorrectLines.GetEndPoint(0)));
                            }
                            else
                            {
                                afterCorrectActionLines.Add(vCorrectLines);
                            }
                        }
                        groundLines = afterCorrectActionLines;
                        foreach (Line vGroundLine in groundLines)
                        {
                            // Only segments crossing the rest-room line are marked as need lines.
                            // Later, these are the lines tied to the door.
                            if (vGroundLine.IsIntersect(kitchenRestRoomLine))
                            {
                                //这是最终布局的线
                                pipePoints.Add(new PipePointEntity(vGroundLine.GetEndPoint(0), vGroundLine.GetEndPoint(1), vGroundLine.Direction, vGroundLine, true));
                            }
                            else
                            {
                                pipePoints.Add(new PipePointEntity(vGroundLine.GetEndPoint(0), vGroundLine.GetEndPoint(1), vGroundLine.Direction, vGroundLine, false));
                            }
                        }
                    }
                    else
                    {
                        // Each pipe point is shifted 100 mm to the left of its direction and
                        // flattened to h before the need-line rules apply.
                        foreach (PipePointEntity vpp in coldRouting.PipePoints)
                        {
                            XYZ normal = vpp.Direction;
                            XYZ left = XYZHelp.LeftDirection(normal);

                            XYZ start = vpp.Start.GetExtendPoint(left, 100.MmToFoot()).UniteZ(h);
                            XYZ end = vpp.End.GetExtendPoint(left, 100.MmToFoot()).UniteZ(h);
                            // For a need line, the hot line is placed against a paired fixture
                            // point. That is connector 2 of a bathtub or shower, or the hot angle
                            // valve whose stored MemberId equals the cold valve's.
                            if (vpp.IsNeedLine)
                            {
                                //找到同主管道的,求出户门和主管道的交叉点，连接当中的线
                                FamilyInstance forPoint = null; //备用的族
                                XYZ forStartPoint = null; //备用的点
                                // The category test separates plumbing fixtures (bath or shower by
                                // family name) from pipe accessories (cold angle valves).
                                if (door.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures)
                                {
                                    if (doorType.Contains("浴盆") || doorType.Contains("淋浴"))
                                    {
                                        forStartPoint = door.GetInstanceConnector(2).Origin;
                                        forPoint = door;
                                    }
                                }
                                else if (door.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory)
                                {
                                    if (doorType.Contains("角阀-冷水"))
                                    {
                                        List<FamilyInstance> filterDoors =
                                            GetInstances(Doc, room);
                                        DFAngleValueInfoEntity storeFamilyInfoEntityByDoor =
                                            new DFAngleValueInfoEntity();
                                        // Reads the data stored on the cold valve. Convert.ToInt32
                                        // requires MemberId to be numeric text, while the matching
                                        // below compares the MemberId strings.
                                        StoreDateInfoRepair.RevitDateGet(Doc, door.Id, storeFamilyInfoEntityByDoor);
                                        ElementId doorMemberId = new ElementId(Convert.ToInt32(storeFamilyInfoEntityByDoor.MemberId));
                                        List<FamilyInstance> doors2 = GetInstances(Doc, room);
                                        foreach (FamilyInstance vfilterDoor in doors2)
                                        {
                                            DFAngleValueInfoEntity storeFamilyInfoEntityByDoor2 =
                                                new DFAngleValueInfoEntity();
                                            StoreDateInfoRepair.RevitDateGet(Doc, vfilterDoor.Id,
                                                storeFamilyInfoEntityByDoor2);
                                            if (storeFamilyInfoEntityByDoor2.MemberId.Equals(storeFamilyInfoEntityByDoor.MemberId))
                                            {
                                                forPoint = vfilterDoor;
                                                forStartPoint = forPoint.GetPoint();
                                                break;
                                            }
                                        }
                                    }
                                }
                                // With a paired point, its distance an1 from the cold line is
                                // applied along the perpendicular to both ends, and the start is
                                // pulled back 150 mm against the direction. Example: a valve 0.5
                                // ft off the line moves both ends 0.5 ft toward it, then the start
                                // another 0.49 ft back.
                                if (forPoint != null)
                                {
                                    //获取关键点
                                    XYZ planeXYZ = forStartPoint.GetProject(vpp.Line);
                                    Line t1 = Line.CreateBound(planeXYZ, forStartPoint);
                                    XYZ normal1 = t1.Direction.GetNormal();
                                    double an1 = t1.Length;
                                    XYZ key1 = vpp.Start.GetExtendPoint(normal1, an1).UniteZ(h);
                                    key1 = key1.GetExtendPoint(normal.Negate(), 150.MmToFoot());
                                    XYZ key2 = vpp.End.GetExtendPoint(normal1, an1).UniteZ(h);
                                    Line newLine = Line.CreateBound(key1, key2);
                                    pipePoints.Add(new PipePointEntity(key1, key2, vpp.Direction, newLine, vpp.IsNeedLine));
                                    // When this room holds the heater, its need line becomes the
                                    // reference for the sort below.
                                    if (waterHeadterRoom != null && room.Id == waterHeadterRoom.Id)
                                    {
                                        waterHeadterRoomLine = newLine;
                                    }
                                }
                                else
                                {
                                    //找不到的时候
                                    start = start.GetExtendPoint(normal.Negate(), 150.MmToFoot());
                                    // Without a paired point, the 100 mm left-offset line is used,
                                    // with its start already pulled back 150 mm.
                                    Line newLine = Line.CreateBound(start, end);
                                    pipePoints.Add(new PipePointEntity(start, end, vpp.Direction, newLine, vpp.IsNeedLine));
                                    if (waterHeadterRoom != null && room.Id == waterHeadterRoom.Id)
                                    {
                                        waterHeadterRoomLine = newLine;
                                    }
                                }
                            }
                            else
                            {
                                Line newLine = Line.CreateBound(start, end);
                                pipePoints.Add(new PipePointEntity(start, end, vpp.Direction, newLine, vpp.IsNeedLine));
                            }
                        }
                    }
                }
                else
                {
                    // Routings outside the door-range case get only the 100 mm offset. The side is
                    // left, or right for the kitchen once a filter pipe exists, and need lines
                    // have their start pulled back 150 mm.
                    foreach (PipePointEntity vpp in coldRouting.PipePoints)
                    {
                        XYZ normal = vpp.Direction;
                        XYZ left = XYZHelp.LeftDirection(normal);
                        if (room.IsKitchen() && kitchenPipe != null)
                        {
                            left = XYZHelp.RightDirection(normal);
                        }
                        XYZ start = vpp.Start.GetExtendPoint(left, 100.MmToFoot()).UniteZ(h);
                        XYZ end = vpp.End.GetExtendPoint(left, 100.MmToFoot()).UniteZ(h);
                        Line newLine = Line.CreateBound(start, end);
                        if (vpp.IsNeedLine)
                        {
                            start = start.GetExtendPoint(normal.Negate(), 150.MmToFoot());
                            newLine = Line.CreateBound(start, end);
                            if (waterHeadterRoom != null && room.Id == waterHeadterRoom.Id)
                            {
                                waterHeadterRoomLine = newLine;
                            }
                        }
                        pipePoints.Add(new PipePointEntity(start, end, vpp.Direction, newLine, vpp.IsNeedLine));
                    }
                }
                // The hot routing keeps the room id, room, flag, door line and fixture of its cold
                // source, with the shifted pipe points.
                hotRoutings.Add(new RoutingPipesEntity(coldRouting.RoomId, room, pipePoints, coldRouting.DoorRangeIsExit, coldRouting.DoorLine,
                    coldRouting.FamilyInstance));
            }

            //厨房的放在最后
            if (kitchenroutingRout != null)
            {
                // The angle-valve kitchen routing is appended after the derived ones. The sort
                // below can still move it.
                hotRoutings.Add(kitchenroutingRout);
            }

            if (cathMessage.Length == 0 && userMessage.Length == 0 && waterHeadterRoomLine != null)
            {
                // Hot routings are ordered by the distance from each door line's midpoint to the
                // heater room line. This happens only when no message has been raised and the
                // heater room line is set.
                hotRoutings = hotRoutings.OrderBy(x =>
                                x.DoorLine.GetEvaluate().DistanceTo(waterHeadterRoomLine.GetEndPoint(0))).ToList();
            }

            //卫生间按到入户门的距离排在最前面
            List<RoutingPipesEntity> afterMoveFilterRouts = new List<RoutingPipesEntity>();
            foreach (RoutingPipesEntity vhotRouting in coldRoutings)
            {
                if (RoomUtil.IsWc(vhotRouting.Room))
                {
                    afterMoveFilterRouts.Add(vhotRouting);
                }
            }

            // Example: routings for a balcony, a bathroom 8 ft away and a bathroom 3 ft away end
            // up ordered: the 3 ft bathroom, the 8 ft bathroom, then the balcony.
            afterMoveFilterRouts = afterMoveFilterRouts.OrderBy(x => x.DoorLine.GetEvaluate().DistanceTo(entryDoorPoint)).ToList();
            foreach (RoutingPipesEntity vhotRouting in coldRoutings)
            {
                if (!afterMoveFilterRouts.Contains(vhotRouting))
                {
                    afterMoveFilterRouts.Add(vhotRouting);
                }
            }
            coldRoutings = afterMoveFilterRouts;
            //修改管子路径
            Room kituchenRoom = null;
            // The first kitchen whose Name lacks 西 supplies the polygon that keeps kitchen need
            // lines out of afterRemovepipeLines.
            foreach (Room vRoom in rooms)
            {
                if (vRoom.IsKitchen() && !vRoom.Name.Contains("西"))
                {
                    kituchenRoom = vRoom;
                    break;
                }
            }

            // MergeCollection joins the kitchen's boundary curves. The list is empty when no such
            // kitchen exists, and then every need line is kept.
            List<Curve> kitchenRoomCurve = kituchenRoom != null ? kituchenRoom.GetCurve().MergeCollection() : new List<Curve>();
            List<RoutingPipesEntity> publicRoutings = new List<RoutingPipesEntity>(); //公区线

            List<RoutingPipesEntity> hotwaterwRoutings = new List<RoutingPipesEntity>();
            List<Line> afterRemovepipeLines = new List<Line>(); //路径
            List<Line> roomColdLines = new List<Line>();
            List<Line> afterMovePipeLines = new List<Line>(); //连接门到主管道
            // Splits each cold routing. Need lines ending outside the kitchen polygon gather in
            // afterRemovepipeLines and form a routing whose base point is where the door line,
            // extended with a 200 mm value, meets the need line. All other lines become in-room
            // cold lines.
            foreach (RoutingPipesEntity hotRouting in coldRoutings)
            {
                RoutingPipesEntity r1 = new RoutingPipesEntity();
                List<PipePointEntity> pps = new List<PipePointEntity>();
                foreach (PipePointEntity ppd in hotRouting.PipePoints)
                {
                    if (ppd.IsNeedLine)
                    {
                        XYZ ZGetEndPoint = (ppd.Line as Curve).GetEndPoint(1);
                        // The end point is lifted to the kitchen outline's Z before the polygon
                        // test.
                        if (kitchenRoomCurve.Count == 0 || !ZGetEndPoint.UniteZ(kitchenRoomCurve[0].GetEvaluate().Z).IsInPolygon(kitchenRoomCurve))
                        {
                            afterRemovepipeLines.Add(ppd.Line);
                        }
                        PipePointEntity pipePoint = new PipePointEntity(ppd.Line);
                        pps.Add(pipePoint);
                        r1.PipePoints = pps;
                        r1.DoorLine = hotRouting.DoorLine;
                        r1.Room = hotRouting.Room;
                        r1.BasePoint = hotRouting.DoorLine.Extend(200.MmToFoot(), 0).GetInterPoint(ppd.Line);
                    }
                    else
                    {
                        roomColdLines.Add(ppd.Line);
                    }
                }
                hotwaterwRoutings.Add(r1);
            }

            // The same split for hot routings. Need lines go to hotLines and the rest to
            // roomHotLines, both of which HotRout consumes.
            foreach (RoutingPipesEntity hotRouting in hotRoutings)
            {
                RoutingPipesEntity r1 = new RoutingPipesEntity();
                List<PipePointEntity> pps = new List<PipePointEntity>();
                foreach (PipePointEntity ppd in hotRouting.PipePoints)
                {
                    if (ppd.IsNeedLine)
                    {
                        hotLines.Add(ppd.Line);
                        PipePointEntity pipePoint = new PipePointEntity(ppd.Line);
                        pps.Add(pipePoint);
                        r1.PipePoints = pps;
                        r1.DoorLine = hotRouting.DoorLine;
                        r1.Room = hotRouting.Room;
                        r1.BasePoint = hotRouting.DoorLine.GetInterPoint(ppd.Line);
                    }
                    else
                    {
                        roomHotLines.Add(ppd.Line);
                    }
                }
                publicRoutings.Add(r1);
            }

            //选择最佳方案
            Dictionary<List<RoutPath>, int> filterBestRoutPath = new Dictionary<List<RoutPath>, int>();
            Dictionary<List<RoutPath>, int> filterBestRoutPath2 = new Dictionary<List<RoutPath>, int>();
            foreach (KeyValuePair<List<RoutPath>, int> vFilterRoutPath in filterBestRoutPath2)
            {
                List<RoutPath> key = vFilterRoutPath.Key;
                int value = vFilterRoutPath.Value;
                filterBestRoutPath.Add(key, value);
            }
            var min = int.MaxValue;
            foreach (KeyValuePair<List<RoutPath>, int> vFilterBestRoutPath in filterBestRoutPath)
            {
                if (vFilterBestRoutPath.Value < min)
                {
                    routPaths = vFilterBestRoutPath.Key;
                    min = vFilterBestRoutPath.Value;
                }
            }

            // For a path whose attribute is exactly 冷, the kitchen pipe's start is moved to a
            // point KichDis mm from its crossing with the kitchen door, against the pipe
            // direction. Each non-kitchen need line then gets a line from its end to a point
            // OtherDis mm back from its door crossing. kitchenPipe must be set here.
            foreach (RoutPath vRoutPath in routPaths)
            {
                if (vRoutPath.attribute.Equals("冷"))//是冷水的时候
                {
                    Curve curve1 = kitchenPipe.GetCurve();
                    XYZ keypoint = curve1.GetEndPoint(0);
                    XYZ moveTop = null;
                    // When several kitchens without 西 exist, the last one's door decides moveTop.
                    foreach (Room vFilterRoom in rooms)
                    {
                        if (vFilterRoom.IsKitchen() && !vFilterRoom.Name.Contains("西"))
                        {
                            List<FamilyInstance> kitchenRoomDoors = vFilterRoom.GetDoors(Doc);
                            FamilyInstance doorIntance = kitchenRoomDoors.First();
                            Line kituchenRoomDoorCurve = DoorHelpExtended.GetDoorCurve(doorIntance);
                            XYZ doorKeypoint =
                                kituchenRoomDoorCurve.GetInterPoint(
                                    curve1.GetLine().UniteZ(kituchenRoomDoorCurve.GetEvaluate().Z));
                            // Example: KichDis of 300 puts moveTop about 0.98 ft from the door
                            // crossing, on the side opposite the pipe direction.
                            moveTop = doorKeypoint + vRoutPath.KichDis.MmToFoot() *
                                      curve1.GetLine().Direction.GetNormal().Negate().GetNormal();
                        }
                    }

                    using (Transaction trans = new Transaction(Doc, "修改管道"))
                    {
                        trans.Start();
                        // Moving the kitchen pipe is committed on its own, before any route pipe
                        // exists.
                        WaterPipe.MovePipeCon(kitchenPipe, keypoint, moveTop);
                        trans.Commit();
                    }
                    foreach (RoutingPipesEntity vPipe in coldRoutings)
                    {
                        if (vPipe.Room.IsKitchen())
                        {
                            continue;
                        }

                        foreach (PipePointEntity vpPipe in vPipe.PipePoints)
                        {
                            if (vpPipe.IsNeedLine)
                            {
                                XYZ down = vpPipe.Line.Direction.GetNormal().Negate().GetNormal();
                                // Example: OtherDis of 150 puts the line's far point about 0.49 ft
                                // from the door crossing.
                                XYZ keyPoint = vpPipe.Line.GetInterPoint(vPipe.DoorLine);
                                XYZ constentPoint = keyPoint + vRoutPath.OtherDis.MmToFoot() * down;
                                afterMovePipeLines.Add(Line.CreateBound(vpPipe.Line.GetEndPoint(1), constentPoint));
                            }
                        }
                    }
                }
            }
            // These door lines are created as in-room cold pipes below, so they take part in the
            // room joins.
            roomColdLines.AddRange(afterMovePipeLines);

            //冷水管 静向走线
            List<Line> overlappingLines = new List<Line>();
            // Within each cold path, every pair of distinct overlapping segments marks its shorter
            // member, or the second when both are equally long. A segment lying on a longer one
            // therefore does not become a duplicate pipe. Lines equal within 0.01 are not
            // compared.
            foreach (RoutPath path in routPaths)
            {
                if (path.attribute.Contains("冷"))
                {
                    foreach (Line line1 in path.Path)
                    {
                        var xyz1 = line1;
                        foreach (Line vLine2 in path.Path)
                        {
                            var xyz2 = vLine2;
                            if (!JtCurve.IsEqual(xyz1, xyz2, 0.01))
                            {
                                if (JtLine.GetOverlappingLine(xyz1, xyz2) != null)
                                {
                                    if (xyz1.Length < xyz2.Length)
                                    {
                                        overlappingLines.Add(xyz1);
                                    }
                                    else
                                    {
                                        overlappingLines.Add(xyz2);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Removes the marked segments from the path lists in place, before any pipe is
            // created.
            for (int routPathsCount = 0; routPathsCount < routPaths.Count; routPathsCount++)
            {
                if (routPaths[routPathsCount].attribute.Contains("冷"))
                {
                    for (int linesCount = 0; linesCount < routPaths[routPathsCount].Path.Count; linesCount++)
                    {
                        foreach (Line vLine2 in overlappingLines)
                        {
                            var xyz2 = vLine2;
                            if (JtCurve.IsEqual(routPaths[routPathsCount].Path[linesCount], xyz2, 0.01))
                            {
                                routPaths[routPathsCount].Path.RemoveAt(linesCount);
                            }
                        }
                    }
                }
            }


            List<Pipe> newPipes = new List<Pipe>();

            // Each remaining cold path segment becomes a pipe with the entry pipe's system type,
            // curve type and offset, on the room level, with a 20 mm value. Each pipe has its own
            // transaction.
            foreach (RoutPath path in routPaths)
            {
                if (path.attribute.Contains("冷"))
                {
                    foreach (Line line in path.Path)
                    {
                        var start = line.GetEndPoint(0);
                        var end = line.GetEndPoint(1);
                        using (Transaction trans = new Transaction(Doc, "创建管子路由"))
                        {
                            trans.Start();
                            Pipe pipe = WaterPipe.CreatePipe(Doc, mepSystemType, mEPCurveType, roomLevel, start, end,
                                offsetPipe, 20.MmToFoot());


                            newPipes.Add(pipe);
                            trans.Commit();
                        }
                    }
                }
            }

            #region  新增方法简化布线
            //cold room pipe
            List<Pipe> coldRoomcPipes = new List<Pipe>();
            // In-room cold lines become pipes the same way. These pipes are the ones joined room
            // by room.
            foreach (Line vRoomPath in roomColdLines)
            {
                XYZ start = vRoomPath.GetEndPoint(0);
                XYZ end = vRoomPath.GetEndPoint(1);
                using (Transaction trans = new Transaction(Doc, "创建房间管子冷"))
                {
                    trans.Start();
                    Pipe pipe = WaterPipe.CreatePipe(Doc, mepSystemType, mEPCurveType, roomLevel, start, end,
                        offsetPipe, 20.MmToFoot());
                    coldRoomcPipes.Add(pipe);
                    trans.Commit();
                }
            }

            // The kitchen filter pipe takes part in the room joins as well.
            if (kitchenPipe != null)
            {
                coldRoomcPipes.Add(kitchenPipe);
            }
            // A pipe with either end inside a room's merged outline joins that room's batch, so a
            // pipe touching two rooms is processed in both. Each batch is joined by RoomInConPipe
            // in its own transaction.
            foreach (Room vRoom in rooms)
            {
                //房间线
                List<Curve> roomLineList = new List<Curve>();
                roomLineList = vRoom.GetCurve().MergeCollection();
                List<ElementId> comparePipes = new List<ElementId>();
                foreach (Pipe vRoomPipe in coldRoomcPipes)
                {
                    var vLine = vRoomPipe.GetCurve().GetLine();
                    // Ends are lifted to the outline's Z so the polygon test works in plan.
                    if (vLine.GetEndPoint(1).UniteZ(roomLineList[0].GetEvaluate().Z).IsInPolygon(roomLineList) ||
                       vLine.GetEndPoint(0).UniteZ(roomLineList[0].GetEvaluate().Z).IsInPolygon(roomLineList))
                    {
                        comparePipes.Add(vRoomPipe.Id);
                    }
                }

                if (comparePipes.Count() != 0)
                {
                    //批量连接
                    using (Transaction trans = new Transaction(Doc, "连接屋内管道"))
                    {
                        trans.Start();
                        RoomInConPipe(comparePipes);
                        trans.Commit();
                    }
                }
            }

            // One transaction holds the public joins. Room pipes first meet the public segments;
            // then every still-valid pipe, plus the entry-chain pipes when an angle-valve kitchen
            // exists, goes through PublicPipesCons. An exception writes both messages, and the
            // transaction is committed in either outcome.
            using (Transaction trans = new Transaction(Doc, "Transaction"))
            {
                trans.Start();
                trans.HandleError();
                bool falg = false;
                try
                {
                    // Passing newPipes lets RoomAndPublicPipeCons grow it with pipes produced by
                    // fittings, so the id list below includes them.
                    RoomAndPublicPipeCons(coldRoomcPipes, newPipes, "cold", ref falg, ref userMessage);

                    List<ElementId> remainPipes = new List<ElementId>();
                    List<Pipe> addCoPipes = new List<Pipe>();
                    addCoPipes.AddRange(coldRoomcPipes);
                    addCoPipes.AddRange(newPipes);
                    foreach (Pipe pipe1 in addCoPipes)
                    {
                        bool isValid = WaterPipe.IsValid(pipe1, Doc);
                        if (!isValid)
                        {
                            continue;
                        }
                        if (!remainPipes.Contains(pipe1.Id))
                            remainPipes.Add(pipe1.Id);
                    }
                    // The entry-chain pipes are added without the validity and duplicate checks
                    // used for the other pipes.
                    if (kitchenroutingRout != null)
                    {
                        foreach (PipeAndLineEntity vPipeAndLine in coldPipeAndLines)
                        {
                            remainPipes.Add(vPipeAndLine.Pipe.Id);
                        }
                    }

                    PublicPipesCons(remainPipes, waterRooms, "cold", ref falg);
                }
                catch (Exception e)
                {
                    falg = true;
                    cathMessage.AddLine(e.ExceptionMessage());
                    userMessage.AddLine("冷水路由连接失败");
                }

                if (falg)
                {
                    trans.Commit();
                }
                else
                {
                    trans.Commit();
                }
            }

            #endregion
        }

        /// <summary>
        /// 热水
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="cathMessage"></param>
        /// <param name="userMessage"></param>
        public static void HotRout(Document Doc, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            // Builds the hot pipes from state left by ColdRout: hotLines, roomHotLines,
            // hotRoutings, routPaths, rooms, roomLevel, mEPCurveType and offsetPipe. Nothing is
            // created when ColdRout found no collector tank.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // Hot pipes use the 家用热水 system type but the entry pipe's curve type and offset stored
            // by ColdRout.
            MEPSystemType mepSystemType = WaterPipe.GetMepSystemTypeByName(Doc, "家用热水");
            if (waterHeadterInstance != null)
            {
                #region 基于热水路由完毕管道以及线

                List<Line> routLine = new List<Line>();
                List<Pipe> hotPipes = new List<Pipe>();
                // Every path whose attribute contains 热 repeats the steps below, so each such path
                // adds its own door lines to roomHotLines.
                foreach (RoutPath vRoutPath in routPaths)
                {
                    if (vRoutPath.attribute.Contains("热"))
                    {
                        // For each hot need line ending in a room, the first door whose curve
                        // crosses it gives a point. That point is offset KichDis mm for the main
                        // kitchen, or OtherDis mm elsewhere, against the line direction, and the
                        // resulting lines collect in routLine.
                        foreach (Line hotLine in hotLines)
                        {
                            XYZ endPoints = hotLine.GetEndPoint(1);
                            foreach (Room vRoom in rooms)
                            {
                                // The end point is tested at its own Z against the merged outline,
                                // without flattening.
                                List<Curve> curves = vRoom.GetCurve().MergeCollection();
                                if (endPoints.IsInPolygon(curves))
                                {
                                    List<FamilyInstance> doors = vRoom.GetDoors(Doc);
                                    XYZ doorKeyPoint = null;
                                    foreach (var vDoor in doors)
                                    {
                                        Line line = DoorHelpExtended.GetDoorCurve(vDoor);
                                        doorKeyPoint = line.GetInterPoint(hotLine.UniteZ(line.GetEvaluate().Z));
                                        if (doorKeyPoint != null)
                                        {
                                            break;
                                        }
                                    }
                                    //一个方向 需要从门口来确定线性走向
                                    XYZ doorOffsetPoint = null;
                                    if (vRoom.IsKitchen() && !vRoom.Name.Contains("西"))
                                    {
                                        doorOffsetPoint = doorKeyPoint + vRoutPath.KichDis.MmToFoot() *
                                                   hotLine.Direction.GetNormal().Negate().GetNormal();
                                    }
                                    else
                                    {
                                        doorOffsetPoint = doorKeyPoint + vRoutPath.OtherDis.MmToFoot() *
                                                   hotLine.Direction.GetNormal().Negate().GetNormal();
                                    }
                                    //生热水
                                    Line doorOffsetLine = Line.CreateBound(hotLine.GetEndPoint(1), doorOffsetPoint);
                                    routLine.Add(doorOffsetLine);
                                }
                            }
                        }

                        // For each hot routing's need line, adds a line from its end to the door
                        // crossing pulled back KichDis mm (kitchen) or OtherDis mm (other rooms)
                        // to the in-room hot lines. Example: a KichDis of 300 is about 0.98 ft.
                        foreach (RoutingPipesEntity vhRoutingPipesEntity in hotRoutings)
                        {
                            if (vhRoutingPipesEntity.Room.IsKitchen())
                            {
                                foreach (PipePointEntity vpp in vhRoutingPipesEntity.PipePoints)
                                {
                                    if (vpp.IsNeedLine)
                                    {
                                        XYZ down = vpp.Line.Direction.GetNormal().Negate().GetNormal();
                                        XYZ star = vpp.Line.GetInterPoint(vhRoutingPipesEntity.DoorLine);
                                        star = star + vRoutPath.KichDis.MmToFoot() * down;
                                        Line dayong = Line.CreateBound(vpp.Line.GetEndPoint(1), star);
                                        roomHotLines.Add(dayong);
                                    }
                                }
                            }
                            else
                            {
                                foreach (PipePointEntity vpp in vhRoutingPipesEntity.PipePoints)
                                {
                                    if (vpp.IsNeedLine)
                                    {
                                        XYZ down = vpp.Line.Direction.GetNormal().Negate().GetNormal();
                                        XYZ star = vpp.Line.GetInterPoint(vhRoutingPipesEntity.DoorLine);
                                        star = star + vRoutPath.OtherDis.MmToFoot() * down;
                                        Line dayong = Line.CreateBound(vpp.Line.GetEndPoint(1), star);
                                        roomHotLines.Add(dayong);
                                    }
                                }
                            }
                        }

                        // The path segments become hot pipes, each in its own transaction, on the
                        // level and offset stored by ColdRout.
                        foreach (Line line in vRoutPath.Path)
                        {
                            var start = line.GetEndPoint(0);
                            var end = line.GetEndPoint(1);
                            using (Transaction trans = new Transaction(Doc, "创建管子路由"))
                            {
                                trans.Start();
                                Pipe pipe = WaterPipe.CreatePipe(Doc, mepSystemType, mEPCurveType, roomLevel, start, end,
                                    offsetPipe, 20.MmToFoot());
                                hotPipes.Add(pipe);
                                trans.Commit();
                            }
                        }
                    }
                }

                //开始连接房间里面的热水线
                List<Pipe> roomHotPipses = new List<Pipe>();
                // In-room hot lines become pipes. Each room's batch is then joined the same way as
                // on the cold side.
                foreach (Line vRoomLine in roomHotLines)
                {
                    XYZ start = vRoomLine.GetEndPoint(0);
                    XYZ end = vRoomLine.GetEndPoint(1);
                    using (Transaction trans = new Transaction(Doc, "创建房间管子热"))
                    {
                        trans.Start();
                        Pipe pipe = WaterPipe.CreatePipe(Doc, mepSystemType, mEPCurveType, roomLevel, start, end,
                            offsetPipe, 20.MmToFoot());
                        roomHotPipses.Add(pipe);
                        trans.Commit();
                    }
                }

                foreach (Room vRoom in rooms)
                {
                    //房间线
                    List<Curve> roomLineList = vRoom.GetCurve().MergeCollection();
                    List<ElementId> comparePipes = new List<ElementId>();
                    foreach (Pipe vRoomPipe in roomHotPipses)
                    {
                        var vLine = vRoomPipe.GetCurve().GetLine();
                        if (vLine.GetEndPoint(1).UniteZ(roomLineList[0].GetEvaluate().Z).IsInPolygon(roomLineList) ||
                            vLine.GetEndPoint(0).UniteZ(roomLineList[0].GetEvaluate().Z).IsInPolygon(roomLineList))
                        {
                            comparePipes.Add(vRoomPipe.Id);
                        }
                    }

                    if (comparePipes.Count() != 0)
                    {
                        //批量连接
                        using (Transaction trans = new Transaction(Doc, "连接屋内管道"))
                        {
                            trans.Start();
                            RoomInConPipe(comparePipes);
                            trans.Commit();
                        }
                    }
                }

                // Same public join sequence as ColdRout, with the hot pipe sets. Here the
                // kitchen-chain pipes come from pipeAndLines. Errors go to the messages, and the
                // transaction is committed.
                using (Transaction trans = new Transaction(Doc, "Transaction"))
                {
                    trans.Start();
                    trans.HandleError();
                    //隔墙移动热水器设备后需要处理
                    bool falg = false;
                    //热  房间线开始连接
                    try
                    {
                        RoomAndPublicPipeCons(roomHotPipses, hotPipes, "hot", ref falg, ref userMessage);
                        List<ElementId> remainPipes = new List<ElementId>();
                        List<Pipe> hotResultPipes = new List<Pipe>();
                        hotResultPipes.AddRange(roomHotPipses);
                        hotResultPipes.AddRange(hotPipes);
                        foreach (Pipe pipe1 in hotResultPipes)
                        {
                            bool isValid = WaterPipe.IsValid(pipe1, Doc);
                            if (!isValid)
                            {
                                continue;
                            }
                            if (!remainPipes.Contains(pipe1.Id))
                                remainPipes.Add(pipe1.Id);
                        }
                        if (kitchenroutingRout != null)
                        {
                            foreach (PipeAndLineEntity vPipeAndLine in pipeAndLines)
                            {
                                remainPipes.Add(vPipeAndLine.Pipe.Id);
                            }
                        }
                        PublicPipesCons(remainPipes, waterRooms, "hot", ref falg);
                    }
                    catch (Exception e)
                    {
                        falg = true;
                        cathMessage.AddLine(e.ExceptionMessage());
                        userMessage.AddLine("热水路由连接失败");
                    }

                    falg = false;
                    if (falg)
                    {
                        trans.Commit();
                    }
                    else
                    {
                        trans.Commit();
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// 获取集热器的位置
        /// </summary>
        /// <param name="Doc">document</param>
        /// <param name="viewPlan">楼层平面</param>
        /// <param name="roomIds">能连接的房间的集合</param>
        /// <returns>集热器所在房间</returns>
        public static Room GetWaterHeaterRoom(Document Doc, ViewPlan viewPlan, List<ElementId> roomIds)
        {
            // Finds collector tanks visible in the given view and returns the room of the first
            // one standing in a room listed in roomIds, or null.
            List<FamilyInstance> familyInstances = new FilteredElementCollector(Doc, viewPlan.Id)
               .OfCategory(BuiltInCategory.OST_ElectricalEquipment)
               .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
               .Where(x => x.Symbol.FamilyName.Contains("集热器水箱-立式") || x.Symbol.FamilyName.Contains("集热器水箱-卧式")).ToList();
            // This local shadows the static field of the same name, so this lookup leaves the
            // shared heater instance unchanged.
            FamilyInstance waterHeadterInstance = null;
            Room waterHeadterRoom = null;
            if (familyInstances != null || familyInstances.Count != 0)
            {
                foreach (FamilyInstance vFamilyInstance in familyInstances)
                {
                    Room fRRoom = vFamilyInstance.Room;
                    if (fRRoom != null && roomIds.Contains(fRRoom.Id))
                    {
                        waterHeadterInstance = vFamilyInstance;
                        waterHeadterRoom = fRRoom;
                        break;
                    }
                }
            }
            return waterHeadterRoom;
        }

        #region 布线方式改进


        /// <summary>
        ///  房间线和公区布管方式
        /// </summary>
        /// <param name="coldRoomcPipes"></param>
        /// <param name="coldAllPublicPipes"></param>
        /// <param name="isColdorHot"></param>
        /// <param name="falg"></param>
        /// <param name="userMessage"></param>
        /// <returns></returns>
        private static void RoomAndPublicPipeCons(List<Pipe> coldRoomcPipes, List<Pipe> coldAllPublicPipes, string isColdorHot, ref bool falg, ref StringBuilder userMessage)
        {
            // Doc here is the inherited YjBaseCommand.Doc, not a parameter. Each room pipe is tied
            // to the public set at its start point. Public pipes with an end within 0.1 ft (about
            // 30 mm) get a fitting through CreateFittings. Failing that, the nearest public pipe
            // gets a tee when the start projects onto it, the two are not parallel and the gap is
            // under 200 mm.
            foreach (Pipe vPipe in coldRoomcPipes)
            {
                // Pipes consumed by earlier fitting calls are no longer valid and are skipped, on
                // both the room and public side.
                bool isValid = WaterPipe.IsValid(vPipe, Doc);
                if (!isValid)
                {
                    continue;
                }
                //终点
                XYZ start = ((vPipe.GetCurve() as Line).GetEndPoint(0));
                // Only the room pipe's start point is matched against the public pipe ends.
                List<Pipe> sameLinePipes = new List<Pipe>();
                foreach (Pipe pMe in coldAllPublicPipes)
                {
                    bool validByPipe = WaterPipe.IsValid(pMe, Doc);
                    if (!validByPipe)
                    {
                        continue;
                    }
                    XYZ pMestart = ((pMe.GetCurve() as Line).GetEndPoint(0));
                    XYZ pMeEnd = ((pMe.GetCurve() as Line).GetEndPoint(1));
                    if (start.IsEqual(pMestart, 0.1) || start.IsEqual(pMeEnd, 0.1))
                    {
                        sameLinePipes.Add(pMe);
                    }
                }

                // Example: a start 0.4 ft (about 122 mm) from a perpendicular public pipe,
                // projecting onto it, gets a tee. At 0.7 ft (about 213 mm) it stays unjoined,
                // because 200 mm is about 0.66 ft.
                if (sameLinePipes.Count == 0)
                {
                    //找肯定存在的管子进行创建
                    Pipe creteSourcePipe = null;
                    Line closestPipe = null;
                    double distance = double.MaxValue;
                    for (int i = 0; i < coldAllPublicPipes.Count; i++)
                    {
                        Pipe vp = coldAllPublicPipes[i];
                        bool isValid1 = WaterPipe.IsValid(vp, Doc);
                        if (!isValid1)
                        {
                            continue;
                        }
                        // The room pipe itself is skipped if it is also in the public list.
                        if (vPipe.Id == vp.Id)
                        {
                            continue;
                        }
                        Line line1 = (vp.GetCurve() as Line);
                        double dis = line1.Distance(start);
                        if (dis < distance)
                        {
                            creteSourcePipe = vp;
                            closestPipe = line1;
                            distance = dis;
                        }
                    }

                    if (closestPipe != null)
                    {
                        XYZ projectPoint = start.GetProject(closestPipe);
                        if (projectPoint.IsInLine(closestPipe) && !(vPipe.GetCurve() as Line).IsParallel(closestPipe))
                        {
                            if (distance < 200.MmToFoot())
                            {
                                MEPCurve sourceCurve = creteSourcePipe;
                                MEPCurve roomCurve = vPipe;
                                MEPCurve newCurve = null;
                                using (SubTransaction st = new SubTransaction(Doc))
                                {
                                    st.Start();
                                    // The public pipe is the run and the room pipe the branch. The
                                    // pipes returned through the refs join the public list so
                                    // later room pipes can meet them.
                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref sourceCurve, roomCurve, ref newCurve);
                                    st.Commit();
                                }

                                if (!WaterPipe.IsIncludePipe(sourceCurve as Pipe, coldAllPublicPipes, Doc))
                                {
                                    coldAllPublicPipes.Add(sourceCurve as Pipe);
                                }
                                if (!WaterPipe.IsIncludePipe(roomCurve as Pipe, coldAllPublicPipes, Doc))
                                {
                                    coldAllPublicPipes.Add(roomCurve as Pipe);
                                }
                                if (newCurve != null)
                                {
                                    if (!WaterPipe.IsIncludePipe(newCurve as Pipe, coldAllPublicPipes, Doc))
                                    {
                                        coldAllPublicPipes.Add(newCurve as Pipe);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //创建连接走三通生成四通 走四通生成 5个三通
                    Element fittingSelectsPipe = CreateFittings(sameLinePipes, vPipe, out List<Pipe> fittingSelectsrPipes);
                    // A failed fitting sets falg, writes the cold or hot message and ends the
                    // whole loop, leaving the remaining room pipes unjoined.
                    if (fittingSelectsPipe == null)
                    {
                        falg = true;
                        if (isColdorHot.Equals("hot"))
                        {
                            userMessage.AddLine("房间内热水路由和公区路由连接失败!");
                        }
                        else if (isColdorHot.Equals("cold"))
                        {
                            userMessage.AddLine("房间内冷水路由和公区路由连接失败!");
                        }

                        break;
                    }

                    // Pipes returned by CreateFittings join the public list when still valid and
                    // not already in it.
                    foreach (var vFittingSelectsrPipe in fittingSelectsrPipes)
                    {
                        bool validByPipe = WaterPipe.IsValid(vFittingSelectsrPipe, Doc);
                        if (!validByPipe)
                        {
                            continue;
                        }

                        if (!WaterPipe.IsIncludePipe(vFittingSelectsrPipe, coldAllPublicPipes, Doc))
                        {
                            coldAllPublicPipes.Add(vFittingSelectsrPipe);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 公区管子的连接
        /// </summary>
        /// <param name="remainPipes"></param>
        /// <param name="waterRooms"></param>
        /// <param name="isColdOrHot"></param>
        /// <param name="falg"></param>
        /// <returns></returns>
        private static void PublicPipesCons(List<ElementId> remainPipes, List<Room> waterRooms, string isColdOrHot, ref bool falg)
        {
            // Doc is the inherited static. con is passed by ref to every NewTeeFittingAuto call
            // and so carries over between calls.
            int con = 0;
            List<ElementId> incluedeProcessPipeIds = new List<ElementId>();
            // Walks remainPipes, which grows as fittings create pipes. After an open connector is
            // handled, i becomes -1 so the scan restarts at index 0. incluedeProcessPipeIds makes
            // a restart skip pipes already handled, so the walk ends once no unhandled pipe
            // remains.
            for (int i = 0; i < remainPipes.Count; i++)
            {
                Pipe pipe1 = Doc.GetElement(remainPipes[i]) as Pipe;
                bool isValid = WaterPipe.IsValid(pipe1, Doc);
                if (!isValid)
                {
                    continue;
                }
                //保证选中的管子没有连接过一次，用于判断依据的应该是线
                if (incluedeProcessPipeIds.Contains(remainPipes[i]))
                {
                    continue;
                }
                incluedeProcessPipeIds.Add(remainPipes[i]);
                // A connector inside any water room, tested at the room point's Z, is left for the
                // room-side joins.
                foreach (Connector conn1 in pipe1.ConnectorManager.Connectors)
                {
                    XYZ xyz1 = conn1.Origin;
                    bool isInRoom = false;
                    foreach (Room v_room in waterRooms)
                    {
                        double z1 = v_room.GetPoint().Z;
                        if (v_room.IsPointInRoom(xyz1.UniteZ(z1)))
                        {
                            isInRoom = true;
                            break;
                        }
                    }
                    if (isInRoom == true)
                    {
                        continue;
                    }

                    // Only open connectors are joined. Other pipes with an open connector at the
                    // same point, within 0.001 ft, are collected first.
                    if (!conn1.IsConnected)
                    {
                        List<Pipe> samePipes = new List<Pipe>();
                        for (int j = 0; j < remainPipes.Count; j++)
                        {
                            Pipe pipe2 = Doc.GetElement(remainPipes[j]) as Pipe;
                            bool valid = WaterPipe.IsValid(pipe2, Doc);
                            if (!valid)
                            {
                                continue;
                            }
                            //保证直接测试的不是同一条管子
                            if (pipe1.Id == pipe2.Id) continue;
                            foreach (Connector conn2 in pipe2.ConnectorManager.Connectors)
                            {
                                if (!conn2.IsConnected)
                                {
                                    if (xyz1.IsEqual(conn2.Origin, 0.001))
                                    {
                                        samePipes.Add(pipe2);
                                    }
                                }
                            }
                        }

                        // With no coincident end, the nearest other pipe and its connector closest
                        // to the open end decide the join.
                        if (samePipes.Count == 0)
                        {
                            //找剩余剩余管子中的最近点,然后比较
                            Pipe creteSourcePipe = null;
                            Line closePipe = null;
                            double distance = double.MaxValue;
                            for (int j = 0; j < remainPipes.Count; j++)
                            {
                                Pipe pipe2 = Doc.GetElement(remainPipes[j]) as Pipe;
                                bool valid = WaterPipe.IsValid(pipe2, Doc);
                                if (!valid)
                                {
                                    continue;
                                }
                                //保证直接测试的不是同一条管子
                                if (pipe1.Id == pipe2.Id) continue;
                                Line line1 = (pipe2.GetCurve() as Line);
                                double dis = line1.Distance(xyz1);
                                if (dis < distance)
                                {
                                    creteSourcePipe = pipe2;
                                    closePipe = line1;
                                    distance = dis;
                                }
                            }
                            XYZ projectPoint = xyz1.GetProject(closePipe);
                            //最近管子上离该点最近的连接件
                            Connector closestConnector = null;
                            double closestDistance = double.MaxValue;
                            foreach (Connector vConnector in creteSourcePipe.ConnectorManager.Connectors)
                            {
                                double connectorDistance = vConnector.Origin.DistanceTo(xyz1);
                                if (connectorDistance < closestDistance)
                                {
                                    closestConnector = vConnector;
                                    closestDistance = connectorDistance;
                                }
                            }
                            // A tee onto the nearest pipe is made when the end projects onto it,
                            // or lies within 0.1 ft of its line, and that pipe's nearest connector
                            // is more than 80 mm (about 0.26 ft) away. For example, an end 0.5 ft
                            // from that connector gets a tee, while one 0.2 ft away goes to the
                            // else branch.
                            if ((projectPoint.IsInLine(closePipe) || closePipe.Distance(projectPoint) < 0.1) && closestConnector.Origin.DistanceTo(xyz1) > 80.MmToFoot())
                            {
                                MEPCurve sourceCurve = creteSourcePipe;
                                MEPCurve selectCurve = pipe1;
                                MEPCurve newCurve = null;
                                using (SubTransaction st = new SubTransaction(Doc))
                                {
                                    st.Start();
                                    try
                                    {
                                        // If the tee call throws, both pipe ids are shown in
                                        // dialogs and the sub-transaction is still committed.
                                        MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref sourceCurve, ref selectCurve, ref newCurve, ref con);
                                    }
                                    catch (Exception)
                                    {
                                        TaskDialog.Show("标题", creteSourcePipe.Id.ToString());
                                        TaskDialog.Show("标题", pipe1.Id.ToString());
                                    }
                                    st.Commit();
                                }
                                // Pipes returned through the refs are queued in remainPipes, so
                                // each gets its own pass.
                                if (sourceCurve != null && sourceCurve.Id != null)
                                {
                                    if (!remainPipes.Contains(sourceCurve.Id)) { remainPipes.Add(sourceCurve.Id); }
                                }
                                if (selectCurve != null && selectCurve.Id != null)
                                {
                                    if (!remainPipes.Contains(selectCurve.Id)) { remainPipes.Add(selectCurve.Id); }
                                }
                                if (newCurve != null && newCurve.Id != null)
                                {
                                    if (!remainPipes.Contains(newCurve.Id)) { remainPipes.Add(newCurve.Id); }
                                }
                            }
                            else
                            {
                                //连接不上的地方就是需要斜着走的地方
                                if (closestConnector.IsConnected)
                                {
                                    // When the nearby connector already has a fitting, that
                                    // fitting is deleted. The pipes it held (other than pipe1),
                                    // plus the nearest pipe, are joined with pipe1 by one larger
                                    // fitting. For example, an elbow's two pipes plus pipe1 become
                                    // a tee.
                                    List<Pipe> twoUselessPipes = new List<Pipe>();
                                    FamilyInstance familyInstance1 = null;
                                    foreach (Connector refsQr in closestConnector.AllRefs)
                                    {
                                        Element owner = refsQr.Owner;
                                        if (owner.Id.Equals(pipe1.Id))
                                        {
                                            continue;
                                        }
                                        if (owner is FamilyInstance)
                                        {
                                            familyInstance1 = owner as FamilyInstance;
                                            foreach (Connector conFamilyInfo in (owner as FamilyInstance).MEPModel.ConnectorManager.Connectors)
                                            {
                                                if (conFamilyInfo.IsConnected)
                                                {
                                                    foreach (Connector con1 in conFamilyInfo.AllRefs)
                                                    {
                                                        Element owner2 = con1.Owner;
                                                        if (owner2.Id.Equals(owner.Id) || owner2.Id.Equals(pipe1.Id))
                                                        {
                                                            continue;
                                                        }
                                                        if (owner2 is MEPCurve)
                                                        {
                                                            twoUselessPipes.Add(owner2 as Pipe);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The fitting is deleted inside the caller's transaction,
                                    // before its replacement is built.
                                    Doc.Delete(familyInstance1.Id);
                                    if (!WaterPipe.IsIncludePipe(creteSourcePipe, twoUselessPipes, Doc))
                                    {
                                        twoUselessPipes.Add(creteSourcePipe);
                                    }
                                    // CreateFittings returns null for unsupported counts. Null
                                    // sets falg and ends this pipe's connector loop.
                                    Element ret = CreateFittings(twoUselessPipes, pipe1, out List<Pipe> retList);
                                    if (ret == null)
                                    {
                                        falg = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // When the nearby connector is open, the two pipes are joined
                                    // by ElowOrMerge.
                                    using (var pp2 = new SubTransaction(Doc))
                                    {
                                        pp2.Start();
                                        MEPCurveLinkUtils.ElowOrMerge(pipe1, creteSourcePipe, false);
                                        pp2.Commit();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Coincident ends get a fitting chosen by their count, and valid
                            // results are queued.
                            Element ret = CreateFittings(samePipes, pipe1, out List<Pipe> retList);
                            if (ret == null)
                            {
                                falg = true;
                                break;
                            }
                            foreach (Pipe vpipe in retList)
                            {
                                bool isValidbyret = WaterPipe.IsValid(vpipe, Doc);
                                if (!isValidbyret)
                                {
                                    continue;
                                }
                                if (!remainPipes.Contains(vpipe.Id))
                                {
                                    remainPipes.Add(vpipe.Id);
                                }
                            }
                        }
                        // The restart is set after every open connector handled here, including
                        // ones whose tee attempt did nothing.
                        i = -1;
                    }
                }
            }
        }

        /// <summary>
        /// 完成管道的创建 建议返回值是Pipe
        /// </summary>
        /// <param name="samePipes">筛选出来的和选择线相同的线</param>
        /// <param name="pipe1">选择的管子</param>
        /// <returns></returns>
        private static Element CreateFittings(List<Pipe> samePipes, Pipe pipe1, out List<Pipe> returnPipes)
        {
            // Picks the fitting by how many pipes meet pipe1: one gives ElowOrMerge, two a tee,
            // three a cross. Any other count returns null with an empty returnPipes. The two- and
            // three-pipe cases append pipe1 to the caller's samePipes list.
            Element ret = null;
            returnPipes = new List<Pipe>();
            if (samePipes.Count == 1)
            {
                using (SubTransaction group1 = new SubTransaction(Doc))
                {
                    group1.Start();
                    ret = MEPCurveLinkUtils.ElowOrMerge(pipe1, samePipes.First(), false);
                    returnPipes.Add(pipe1);
                    returnPipes.Add(samePipes.First());
                    group1.Commit();
                }
            }
            else if (samePipes.Count == 2)
            {
                samePipes.Add(pipe1);
                // The entry whose value is null is the branch; the parallel pair is the run.
                // Example: A and B collinear with C perpendicular map to {A: B, C: null}, so A and
                // B are the run ends and C the branch.
                Dictionary<Pipe, Pipe> keyValuePairs = GetParallelPipes(samePipes);
                MEPCurve mePipe1 = null;
                MEPCurve mePipe2 = null;
                MEPCurve mePipe3 = null;
                foreach (var vkeyValuePair in keyValuePairs)
                {
                    if (vkeyValuePair.Value == null)
                    {
                        mePipe2 = vkeyValuePair.Key;
                    }
                    else
                    {
                        mePipe1 = vkeyValuePair.Key;
                        mePipe3 = vkeyValuePair.Value;
                    }
                }
                using (SubTransaction group1 = new SubTransaction(Doc))
                {
                    group1.Start();
                    ret = MEPCurveLinkUtils.NewTeeFitting(Doc, ref mePipe1, mePipe2, ref mePipe3);
                    group1.Commit();
                }
                returnPipes.Add(mePipe1 as Pipe);
                returnPipes.Add(mePipe2 as Pipe);
                returnPipes.Add(mePipe3 as Pipe);
            }
            else if (samePipes.Count == 3)
            {
                samePipes.Add(pipe1);
                // With four pipes, GetParallelPipes yields two parallel pairs. The first entry
                // enumerated gives the first and fourth cross arguments, the second entry the
                // middle two.
                Dictionary<Pipe, Pipe> keyValuePairs = GetParallelPipes(samePipes);
                MEPCurve mePipe1 = null;
                MEPCurve mePipe2 = null;
                MEPCurve mePipe3 = null;
                MEPCurve mePipe4 = null;
                int queueCount = 0;
                foreach (var vkeyValuePair in keyValuePairs)
                {
                    queueCount++;
                    if (queueCount == 1)
                    {
                        mePipe1 = vkeyValuePair.Key;
                        mePipe4 = vkeyValuePair.Value;
                    }
                    else
                    {
                        mePipe2 = vkeyValuePair.Key;
                        mePipe3 = vkeyValuePair.Value;
                    }
                }
                using (SubTransaction group1 = new SubTransaction(Doc))
                {
                    group1.Start();
                    ret = MEPCurveLinkUtils.NewCrossFitting(Doc, ref mePipe1, mePipe2, mePipe3, ref mePipe4);
                    group1.Commit();
                }
                returnPipes.Add(mePipe1 as Pipe);
                returnPipes.Add(mePipe2 as Pipe);
                returnPipes.Add(mePipe3 as Pipe);
                returnPipes.Add(mePipe4 as Pipe);
            }

            return ret;
        }

        /// <summary>
        /// 创建三通
        /// </summary>
        /// <param name="samePipes"></param>
        /// <returns></returns>
        private static Element CreateFittings(List<Pipe> samePipes)
        {
            // Overload taking the full pipe set: two pipes give ElowOrMerge, three
            // NewTeeFittingAuto, and four a cross built from the parallel pairs. Other counts
            // return null.
            Element ret = null;
            int temp = 0;
            if (samePipes.Count == 2)
            {
                using (SubTransaction group1 = new SubTransaction(Doc))
                {
                    group1.Start();
                    ret = MEPCurveLinkUtils.ElowOrMerge(samePipes.First(), samePipes.Last(), false);
                    group1.Commit();
                }
            }
            else if (samePipes.Count == 3)
            {
                MEPCurve oneMeCurve = samePipes[0];
                MEPCurve twoMeCurve = samePipes[1];
                MEPCurve threeMeCurve = samePipes[2];
                using (SubTransaction @group = new SubTransaction(Doc))
                {
                    @group.Start();
                    ret = MEPCurveLinkUtils.NewTeeFittingAuto(Doc, ref oneMeCurve, ref twoMeCurve, ref threeMeCurve, ref temp);
                    @group.Commit();
                }

            }
            else if (samePipes.Count == 4)
            {
                Dictionary<Pipe, Pipe> keyValuePairs = GetParallelPipes(samePipes);
                MEPCurve mePipe1 = null;
                MEPCurve mePipe2 = null;
                MEPCurve mePipe3 = null;
                MEPCurve mePipe4 = null;
                int queueCount = 0;
                foreach (var vkeyValuePair in keyValuePairs)
                {
                    queueCount++;
                    if (queueCount == 1)
                    {
                        mePipe1 = vkeyValuePair.Key;
                        mePipe4 = vkeyValuePair.Value;
                    }
                    else
                    {
                        mePipe2 = vkeyValuePair.Key;
                        mePipe3 = vkeyValuePair.Value;
                    }
                }

                using (SubTransaction group1 = new SubTransaction(Doc))
                {
                    group1.Start();
                    ret = MEPCurveLinkUtils.NewCrossFitting(Doc, ref mePipe1, mePipe2, mePipe3, ref mePipe4);
                    group1.Commit();
                }
            }
            return ret;
        }

        /// <summary>
        /// 获取平行管子
        /// </summary>
        /// <param name="pipes"></param>
        /// <returns>key去创新value判断</returns>
        private static Dictionary<Pipe, Pipe> GetParallelPipes(List<Pipe> pipes)
        {
            // Maps each pipe to the first other pipe parallel to it, or to null. A pipe already
            // stored as a value gets no entry of its own. Example: for A, B, C, D with A parallel
            // to B and C parallel to D, the result is {A: B, C: D}.
            Dictionary<Pipe, Pipe> pipeSames = new Dictionary<Pipe, Pipe>();
            for (int i = 0; i < pipes.Count; i++)
            {
                bool isRef = false;
                foreach (KeyValuePair<Pipe, Pipe> vpipeSame in pipeSames)
                {
                    if (vpipeSame.Value == null)
                    {
                        continue;
                    }
                    if (vpipeSame.Value.Id == pipes[i].Id)
                    {
                        isRef = true;
                        break;
                    }
                }
                if (isRef)
                {
                    continue;
                }
                Line line1 = pipes[i].GetCurve().GetLine();
                Pipe securceCreate = null;
                for (int j = 0; j < pipes.Count; j++)
                {
                    if (i == j)
                    {
                        continue;

                    }
                    Line line2 = pipes[j].GetCurve().GetLine();
                    // The first parallel match wins. With three mutually parallel pipes, only the
                    // first found is paired.
                    bool bo = line1.IsParallel(line2);
                    if (bo)
                    {
                        securceCreate = pipes[j];
                        break;
                    }

                }
                pipeSames.Add(pipes[i], securceCreate);
            }
            return pipeSames;
        }

        #endregion

        /// <summary>
        /// 获取厨房热水
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <returns></returns>
        private static List<FamilyInstance> GetInstances(Document Doc, Room room)
        {
            // Returns the pipe accessories in the room whose names contain 角阀-热水, in collector
            // order. Callers check for null or empty before use.
            List<FamilyInstance> hotWaterCutOff = new List<FamilyInstance>();
            List<FamilyInstance> familyInstance = new FilteredElementCollector(Doc)
               .OfCategory(BuiltInCategory.OST_PipeAccessory)
               .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
               .Where(x => x.Room != null && x.Room.Id == room.Id &&
                           x.Name.Contains("角阀-热水")).ToList();
            if (familyInstance != null || familyInstance.Count != 0)
            {
                hotWaterCutOff.AddRange(familyInstance);

            }
            else
            {
                return null;
            }

            return hotWaterCutOff;
        }

        /// <summary>
        /// 用来连接该线上的管子
        /// </summary>
        /// <param name="roomPipes"></param>
        private static void RoomInConPipe(List<ElementId> roomPipes)
        {
            // Doc is the inherited static. r3 and a4 live outside the loop, so each fallback
            // NewTeeFittingAuto call sees the values left by the previous one.
            MEPCurve r3 = null;
            int a4 = 0;
            // roomPipes grows as fittings add pipes, and the loop bound is re-read on each pass.
            for (int roomPipesCount = 0; roomPipesCount < roomPipes.Count; roomPipesCount++)
            {

                Pipe selectPipe = Doc.GetElement(roomPipes[roomPipesCount]) as Pipe;
                bool isValid = WaterPipe.IsValid(selectPipe, Doc);
                if (!isValid)
                {
                    continue;
                }
                Line selectLine = selectPipe.GetCurve().GetLine();
                XYZ xyz1 = selectLine.GetEndPoint(0);
                XYZ xyz2 = selectLine.GetEndPoint(1);
                //获取未连接的件,与房间里面管子连接
                foreach (Connector conn1 in selectPipe.ConnectorManager.Connectors)
                {
                    if (conn1.IsConnected)
                    {
                        continue;
                    }
                    XYZ origal = conn1.Origin;
                    List<Pipe> samePipes = new List<Pipe>();
                    foreach (ElementId cld in roomPipes)
                    {
                        Pipe pipe2 = Doc.GetElement(cld) as Pipe;
                        bool isPipeValid = WaterPipe.IsValid(pipe2, Doc);
                        if (!isPipeValid)
                        {
                            continue;
                        }
                        //保证直接测试的不是同一条管子
                        if (selectPipe.Id == pipe2.Id)
                        {
                            continue;
                        }
                        Line line1 = pipe2.GetCurve().GetLine();
                        XYZ absStart = line1.GetEndPoint(0);
                        XYZ absEnd = line1.GetEndPoint(1);
                        if (origal.IsContains(line1.Tessellate().ToList()) || origal.DistanceTo(absStart) < 0.01 || origal.DistanceTo(absEnd) < 0.01)
                        {
                            samePipes.Add(pipe2);
                        }
                    }
                    // With no exact partner, any other pipe with an open connector within 150 mm
                    // (about 0.49 ft) is accepted.
                    if (samePipes.Count == 0)
                    {
                        double lengthForShort = 150.MmToFoot();
                        foreach (var roomOtherPipeId in roomPipes)
                        {
                            Pipe roomOtherPipe = Doc.GetElement(roomOtherPipeId) as Pipe;
                            bool isValidbyRoomOtherPipe = WaterPipe.IsValid(roomOtherPipe, Doc);
                            if (!isValidbyRoomOtherPipe)
                            {
                                continue;
                            }
                            //保证直接测试的不是同一条管子
                            if (selectPipe.Id == roomOtherPipe.Id)
                            {
                                continue;
                            }
                            Line line1 = roomOtherPipe.GetCurve().GetLine();
                            foreach (Connector vConnector in roomOtherPipe.ConnectorManager.Connectors)
                            {
                                if (vConnector.IsConnected)
                                {
                                    continue;
                                }
                                XYZ origal2 = vConnector.Origin;
                                if (origal.IsContains(line1.Tessellate().ToList()) || origal.DistanceTo(origal2) < lengthForShort)
                                {
                                    samePipes.Add(roomOtherPipe);
                                }
                            }

                        }
                        // The first candidate is joined. If ret2 is found, the candidate is the
                        // run of a tee; if only ret4 is found, the selected pipe is the run;
                        // otherwise an elbow joins them.
                        if (samePipes.Count != 0)
                        {
                            Line firstLine = samePipes.First().GetCurve().GetLine();
                            Line secondLine = selectPipe.GetCurve().GetLine();
                            CurveRelationUtil.IntersectCurve(secondLine, firstLine, out XYZ ret2, true, true, false);
                            CurveRelationUtil.IntersectCurve(secondLine, firstLine, out XYZ ret4, true, false, true);

                            MEPCurve ret7 = samePipes.First();
                            MEPCurve selectPipe8 = selectPipe;
                            MEPCurve ret9 = null;

                            if (ret2 != null)
                            {
                                using (SubTransaction se = new SubTransaction(Doc))
                                {
                                    se.Start();

                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref ret7, selectPipe8, ref ret9);
                                    se.Commit();
                                }
                            }
                            else if (ret4 != null)
                            {
                                using (SubTransaction se = new SubTransaction(Doc))
                                {
                                    se.Start();
                                    MEPCurveLinkUtils.NewTeeFitting(Doc, ref selectPipe8, ret7, ref ret9);
                                    se.Commit();
                                }
                            }
                            else
                            {
                                using (SubTransaction se = new SubTransaction(Doc))
                                {
                                    se.Start();
                                    MEPCurveLinkUtils.NewElbowFitting(Doc, ret7, selectPipe8, false);
                                    se.Commit();
                                }
                            }
                            // A pipe created by the tee is appended and the counter reset to 0, so
                            // scanning resumes at index 1 after the increment. If that pipe is
                            // already listed, the loop moves to the next connector.
                            if (ret9 != null)
                            {
                                if (roomPipes.IsContains(ret9.Id))
                                {
                                    continue;
                                }
                                roomPipes.Add(ret9.Id);
                                roomPipesCount = 0;
                            }
                            if (!roomPipes.IsContains(ret7.Id))
                                roomPipes.Add(ret7.Id);

                            // Breaking ends this pipe's connector loop after a single join, since
                            // its connectors have changed.
                            break;
                        }

                        else
                        {
                            // Last resort: the first other pipe whose line contains either end of
                            // the selected pipe, or lies within 202 mm (about 0.66 ft) of either
                            // end, gets an automatic tee.
                            Pipe pipeResult = null;
                            foreach (var vroomPipe in roomPipes)
                            {
                                Pipe pipe2 = Doc.GetElement(vroomPipe) as Pipe;
                                bool isPipeValid = WaterPipe.IsValid(pipe2, Doc);
                                if (!isPipeValid)
                                {
                                    continue;
                                }
                                //保证直接测试的不是同一条管子
                                if (selectPipe.Id == pipe2.Id) continue;
                                //选择一个合适的管子
                                Line line1 = pipe2.GetCurve().GetLine();
                                if (xyz2.IsInLine(line1, false) || xyz1.IsInLine(line1, false)|| line1.Distance(xyz2)<202.MmToFoot()||line1.Distance(xyz1)<202.MmToFoot())
                                {
                                    pipeResult = pipe2;
                                    break;
                                }
                            }


                            if (pipeResult == null)
                            {
                                continue;
                            }

                            using (SubTransaction se = new SubTransaction(Doc))
                            {
                                se.Start();
                                // When a fitting is made, the selected pipe and the returned r3
                                // are queued if not already listed.
                                FamilyInstance r2 = MEPCurveLinkUtils.NewTeeFittingAuto(selectPipe, pipeResult, ref r3, ref a4);
                                if (r2 != null)
                                {
                                    if (!roomPipes.IsContains(selectPipe.Id))
                                        roomPipes.Add(selectPipe.Id);
                                    if (r3 != null)
                                    {
                                        if (!roomPipes.IsContains(r3.Id))
                                            roomPipes.Add(r3.Id);
                                    }
                                }
                                se.Commit();
                            }
                        }
                    }
                    else
                    {
                        // Exact partners are joined by CreateFittings. Valid new pipes are queued,
                        // and the connector loop ends once a fitting exists.
                        Element te = CreateFittings(samePipes, selectPipe, out List<Pipe> te2);
                        if (te != null)
                        {

                            foreach (Pipe vte2 in te2)
                            {
                                bool isValidbyte2 = WaterPipe.IsValid(vte2, Doc);
                                if (!isValidbyte2)
                                {
                                    continue;
                                }
                                if (roomPipes.IsContains(vte2.Id))
                                {
                                    continue;
                                }
                                roomPipes.Add(vte2.Id);

                            }

                            break;
                        }
                    }
                }
            }

        }
    }
}
