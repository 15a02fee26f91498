/*
 * Lays out cold-water pipes for one residential unit in a Revit model, starting from the cold pipe
 * that crosses the unit's entrance door. It first checks for cold angle valves, then collects the
 * horizontal cold pipes connected to the entrance pipe and asks GsPipesUtil for a routing in each
 * bathroom, balcony and kitchen. A path map is built over the rooms that are not water rooms, and
 * public routes are drawn from it toward the bathrooms and balconies. New pipes are created and
 * connected in separate transactions inside one transaction group. State is kept in static fields
 * of the partial class, and the two message builders double as failure flags: once either holds
 * text, the later routing and connection steps are skipped.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.util;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.export;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.pojo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.UseRoomInfo.util;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.GetWaterRoomRectangle.cmd;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    public partial class GsPipesCmd : YjBaseCommand
    {
       
        /// <summary>
        /// 家用冷水公区
        /// </summary>
        public static void GsPipes(Document Doc, UnitType unitTypeReturn)
        {
            // The static fields shared with the other parts of GsPipesCmd are reset on every call,
            // so routings, messages and the kitchen pipe from an earlier unit do not carry over.
            // Later steps test kitchenRoomPipe and kitchenroutingRout for null, so these resets
            // matter.
            coldPipeLines = new List<Line>();
            waterRooms = new List<Room>();
            coldRoutings = new List<RoutingPipesEntity>();
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            kitchenRoomPipe = null;
            kitchenroutingRout = null;
            gsPipesUtil = new GsPipesUtil(); // its path map is this unit's
            try
            {

                // The unit's entrance door is the anchor for the whole run. Its point orders the
                // bathroom and balcony routes, and its line is used to find the incoming cold
                // pipe.
                FamilyInstance door = unitTypeReturn.door;
                XYZ entryDoorPoint = door.GetPoint();
                // 0、获取入口门线
                Line entryDoorLine = door.GetDoorLine();
                #region 0、获取户型的最大外廓，需要获取每个房间
                rooms = new List<Room>();
                rooms = unitTypeReturn.rooms;
                // These are the Ids of the unit's rooms, used only by the angle-valve check below.
                List<ElementId> publicRoomIds = new List<ElementId>();
                rooms.ForEach(x => publicRoomIds.Add(x.Id));
                // The search covers every pipe accessory in the document whose name contains
                // "角阀-冷水", not just those in this unit. Narrowing to the unit happens in the loop
                // that follows.
                List<FamilyInstance> instances = new FilteredElementCollector(Doc)
                    .OfCategory(BuiltInCategory.OST_PipeAccessory)
                    .OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .Where(x => x.Name.Contains("角阀-冷水"))
                    .ToList();
                // The valve check only runs when at least one such accessory exists somewhere in
                // the model. If the document has none, the check passes and the run goes on.
                if (instances != null && instances.Count != 0)
                {
                    bool isHasColdAngleValve = false;
                    foreach (FamilyInstance instance in instances)
                    {
                        // One valve whose room is one of the unit's rooms is enough, so the loop
                        // stops at the first match.
                        if (instance.Room != null && publicRoomIds.IsContains(instance.Room.Id))
                        {
                            isHasColdAngleValve = true;
                            break;
                        }
                    }

                    if (!isHasColdAngleValve)
                    {
                        userMessage.AddLine("请检查此户型是否包含角阀");
                        // This return happens before the transaction group starts, so nothing is
                        // written to the model, and the message is still shown by the reporting
                        // code in the finally block.
                        return;
                    }
                }
                #endregion
                using (TransactionGroup transGroup = new TransactionGroup(Doc, "家用冷水管道"))
                {
                    // Every transaction started below belongs to this group. A return or exception
                    // before Assimilate leaves the group unfinished.
                    transGroup.Start();
                    // roomIds is a static field, and the bathroom routing call below reads it.
                    roomIds = new List<ElementId>();
                    rooms.ForEach(x =>
                    {
                        roomIds.Add(x.Id);
                    });
                    // 冷水不需要考虑公区
                    Room toRoom = door.ToRoom;
                    Room fromRoom = door.FromRoom;
                    // The entrance door joins a unit room to an outside room; whichever side is
                    // not in the unit is added first to the water rooms, so that outside room is
                    // kept out of the boundary built in step 4. A side with no room adds none.
                    if (toRoom != null && roomIds.Contains(toRoom.Id))
                    {
                        if (fromRoom != null)
                        {
                            waterRooms.Add(fromRoom);
                        }
                    }
                    else if (toRoom != null)
                    {
                        waterRooms.Add(toRoom);
                    }
                    #region 1、获取房间外凹的墙面线
                    // The first room's level serves as the level for the whole unit. An empty room
                    // list throws here, and the exception ends up in the outer catch.
                    roomLevel = rooms.First().Level;
                    //  获取视图平面
                    viewPlan = roomLevel.GetViewPlan(Doc, null, "给排水建模平面");
                    // The level elevation is the Z used to flatten the room outlines, faucet
                    // points and public pipe lines onto one plane.
                    Z = roomLevel.Elevation;
                    // Any text these builders return is copied into the messages. That text alone
                    // is enough to skip the public routing and connection steps later, even when
                    // the outline itself was built.
                    roomCurves = WaterGetRoomCurves.GetRoomLineList(rooms, Doc, Z, out StringBuilder erroCMDs, out StringBuilder erroUsers);
                    if (erroCMDs.Length > 0 || erroUsers.Length > 0)
                    {
                        userMessage.AddLine(erroUsers);
                        cathMessage.AddLine(erroCMDs);
                    }
                    #endregion
                    #region 2、给水管和洗衣机的判断
                    // 1. 先判断海拉管的位置
                    double getMaxWallWidthByRooms = SegmentationUtil.GetMaxWallWidthByRooms(Doc, rooms);
                    // The candidates are pipes on the unit's level whose "系统类型" parameter text
                    // contains "家用冷水". Pipes on other levels or in other systems are ignored.
                    List<Pipe> publicPipes = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeCurves).OfClass(typeof(Pipe)).Cast<Pipe>()
                                    .Where(x => x != null && x.ReferenceLevel.Id == roomLevel.Id && x.GetParameter("系统类型").AsValueString().Contains("家用冷水"))
                                    .ToList();
                    // When no cold pipe crosses the entry door line, the run stops inside the
                    // started transaction group. Nothing has been committed at that point, and the
                    // finally block still shows the message.
                    entryDoorPipe = publicPipes.GetInterPipe(Doc, entryDoorLine);
                    if (entryDoorPipe == null)
                    {
                        userMessage.AddLine("查看入户门处是否存在管道");
                        return;
                    }

                    List<PipeAndLineEntity> coldPipes = new List<PipeAndLineEntity>();
                    List<ParentPipe> cathPipes = new List<ParentPipe>();
                    StringBuilder errorPipes = new StringBuilder();
                    // The entrance pipe's connectors are checked in turn, and the first one that
                    // lies inside the unit is where the walk starts. A connector counts as inside
                    // when it falls within the room outline, or within one maximum wall width of
                    // the nearest outline line, so an end that sits in a wall still qualifies.
                    foreach (Connector connector in entryDoorPipe.ConnectorManager.Connectors)
                    {
                        // The connector is moved to the Z of the outline curves so that the
                        // polygon and distance tests work in one plane.
                        XYZ point = connector.Origin.UniteZ(roomCurves.First().GetEvaluate().Z);
                        Line nearLine = WaterLine.GetNearLine(point, curves: WaterLine.GetLinesByCurves(roomCurves));
                        if (point.IsInPolygon(roomCurves) || nearLine.Distance(point) < getMaxWallWidthByRooms.MmToFoot())
                        {
                            // MainGetConnectorPipe collects the network of elements reachable from
                            // this connector. The break below means only one connector's network
                            // is gathered.
                            cathPipes = ComputePipeDiameters.util.CommonUtil.MainGetConnectorPipe(connector, cathPipes, null);
                            foreach (var item in cathPipes)
                            {
                                errorPipes.Append(item.Element.Id + ";");
                            }
                            break;
                        }
                    }
                    // Of the collected elements, only pipes whose two end heights are equal after
                    // rounding to two decimals (feet) are kept. For example, ends at Z 9.843 and
                    // 9.8449 both round to 9.84, so the pipe is kept as horizontal. Risers and all
                    // other element types are dropped.
                    foreach (var item in cathPipes)
                    {
                        if (item.ParentType == ParentType.Pipe)
                        {
                            Pipe pipe = item.Element as Pipe;
                            Curve pipeCurve = pipe.GetCurve();
                            XYZ point = pipeCurve.GetEndPoint(0);
                            XYZ point1 = pipeCurve.GetEndPoint(1);
                            if (Math.Round(point.Z, 2) == Math.Round(point1.Z, 2))
                            {
                                coldPipes.Add(new PipeAndLineEntity(pipe, pipeCurve));
                                coldPipeLines.Add(pipeCurve.GetLine());
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }

                    #endregion

                    // The system type, pipe type and offset are taken from the entrance pipe, so
                    // every pipe created below matches it.
                    MEPSystemType mepSystemType = entryDoorPipe.GetMepSystemType(Doc);
                    mEPCurveType = entryDoorPipe.GetMEPCurveType(Doc);
                    offsetPipe = WaterElement.GetElementOffset(entryDoorPipe);

                    // The width is half the widest wall plus 200 mm, in feet. A widest wall of 240
                    // mm gives 120 + 200 = 320 mm, which is about 1.05 ft.
                    gsPipesUtil.wallWidth = (getMaxWallWidthByRooms / 2).MmToFoot() + 200.MmToFoot();
                    // The narrowest wall width in millimetres is rounded to an integer and reduced
                    // by 2, so a 200 mm wall gives 198. The same value is given to the path map in
                    // step 4.
                    getMinWallWidthByRooms = Convert.ToInt32(SegmentationUtil.GetMinWallWidthByRooms(Doc, rooms)) - 2;
                    gsPipesUtil.getMinWallWidthByRoomsutil = getMinWallWidthByRooms;
                    // 记录Routing
                    List<RoutingPipesEntity> routings = new List<RoutingPipesEntity>();
                    bool isHasWHR = false;
                    #region 3、判断房间类型(卫生间、阳台、厨房)
                    // Each room takes at most one branch, in the order bathroom, balcony, kitchen,
                    // laundry. Every room placed in waterRooms is left out of the public-area
                    // outline built in step 4.
                    foreach (Room room in rooms)
                    {
                        string roomName = room.GetName();
                        if (roomName.IsBathroom())
                        {
                            waterRooms.Add(room);
                            // 卫生间
                            RoutingPipesEntity routingRout = new RoutingPipesEntity();
                            gsPipesUtil.BathRoomPipes(Doc, room, viewPlan, roomIds, roomCurves, ref routingRout,
                                out StringBuilder erroCMD, out StringBuilder errUser);
                            // A failed room adds text to both builders. Besides reporting the
                            // failure, this switches the later steps to the fallback that keeps
                            // the per-room routings.
                            if (erroCMD.Length > 0)
                            {
                                userMessage.AddLine("卫生间创建失败, id为: \t" + room.Id.ToString() + "\n\t" + errUser.ToString());
                                cathMessage.AddLine(erroCMD);
                            }
                            else
                            {
                                routings.Add(routingRout);
                            }

                        }
                        else if (roomName.IsBalcony())
                        {
                            waterRooms.Add(room);
                            RoutingPipesEntity routingRout = new RoutingPipesEntity();
                            // 阳台
                            gsPipesUtil.BalconyRoomPipes(Doc, room, viewPlan, roomCurves, ref routingRout, entryDoorPoint, out StringBuilder errCMD, out StringBuilder errUSer);

                            if (errCMD.Length > 0)
                            {
                                userMessage.AddLine("阳台创建失败, id为: \t" + room.Id.ToString() + "\n\t" + errUSer.ToString());
                                cathMessage.AddLine(errCMD);
                            }
                            else
                            {
                                // A balcony routing is kept only when it both succeeded and was
                                // given a room. Step 1 reads item.Room when it sorts the routes.
                                if (routingRout.Room != null)
                                {
                                    routings.Add(routingRout);
                                }
                            }

                        }
                        else if (roomName.IsKitchen())
                        {
                            // 厨房
                            if (room.GetParameter(BuiltInParameter.ROOM_AREA).AsDouble() == 0)
                            {
                                continue;
                            }
                            // A kitchen whose name contains "西厨" is not routed; it only sets the
                            // flag that produces the manual-drawing message at the end. It also
                            // stays outside waterRooms, so it remains part of the public-area
                            // outline.
                            if (roomName.Contains("西厨"))
                            {
                                isHasWHR = true;
                                continue;
                            }

                            waterRooms.Add(room);
                            RoutingPipesEntity routingRout = new RoutingPipesEntity();
                            #region 四、厨房不需要计算段数
                            //获取房间内部的截止阀

                            List<FamilyInstance> listFaucet = new FilteredElementCollector(Doc)
                                .OfCategory(BuiltInCategory.OST_PipeAccessory)
                                .OfClass(typeof(FamilyInstance))
                                .Cast<FamilyInstance>()
                                .Where(x => x.Room != null && x.Room.Id == room.Id && x.Name.Contains("截止阀"))
                                .ToList();

                            if (listFaucet != null && listFaucet.Count > 0)
                            {
                                // The query above is run again and its first match is taken. The
                                // Count check above ensures there is one.
                                FamilyInstance filter = new FilteredElementCollector(Doc)
                                   .OfCategory(BuiltInCategory.OST_PipeAccessory)
                                   .OfClass(typeof(FamilyInstance))
                                   .Cast<FamilyInstance>()
                                   .Where(x => x.Room != null
                                   && x.Room.Id == room.Id
                                   && x.Name.Contains("截止阀"))
                                   .First();
                                if (filter != null)
                                {
                                    // The returned pipe is stored in the static kitchenRoomPipe,
                                    // so a later kitchen in the same unit replaces it. Once it is
                                    // set, step 1 routes from this pipe instead of the collected
                                    // cold pipes, and the connection step leaves those cold pipes
                                    // out of the pipes it connects.
                                    kitchenRoomPipe = gsPipesUtil.KitchenRoomPipes(
                                        Doc,
                                        room,
                                        roomLevel,
                                        viewPlan,
                                        filter,
                                        coldPipes,
                                        ref routingRout,
                                        cathPipes,
                                        out StringBuilder errCMD,
                                        out StringBuilder errUserCode,
                                        out List<Curve> outCurves,
                                        out Line doorline
                                        );

                                    if (errCMD.Length > 0)
                                    {
                                        userMessage.AddLine("厨房创建失败, id为: \t" + room.Id.ToString() + "\n\t" + errUserCode.ToString());
                                        cathMessage.AddLine(errCMD);
                                    }
                                    else
                                    {
                                        routings.Add(routingRout);
                                    }
                                }
                            }
                            else
                            {
                                // This branch builds a single route segment for the kitchen and
                                // stores it in kitchenroutingRout, not in routings. Any of the
                                // missing-item messages below skips this kitchen but also blocks
                                // the later public steps.
                                List<PipePointEntity> pipePoints = new List<PipePointEntity>();
                                bool isCookingTable = false;

                                #region 查找房间内的角阀
                                FamilyInstance angleValve = null;
                                instances = instances.Where(x => x.Room != null && x.Room.Id == room.Id && x.Name.Contains("角阀-冷水")).ToList();
                                if (instances != null && instances.Count != 0)
                                {
                                    angleValve = instances.First();
                                }
                                if (angleValve == null)
                                {
                                    userMessage.AddLine("查看厨房中是否有角阀-冷水的族");
                                    continue;
                                }
                                #endregion
                                #region 获取房间内部的角阀线、门线
                                XYZ valvePoint = angleValve.GetPoint();
                                Dictionary<Element, Curve> roomElementAndCurve = WaterRoom.GetRoomElementAndCurve(room, Doc);
                                Element interElement = null;
                                Curve interRoomCurve = null;

                                GsPipesUtil gsPipesUtil_ = new GsPipesUtil();
                                // GetWallByPoint fills interElement and interRoomCurve by
                                // reference from the room's boundary map, for the boundary at the
                                // valve point. Its curve is compared with the door's wall below.
                                gsPipesUtil_.GetWallByPoint(valvePoint, roomElementAndCurve, ref interElement, ref interRoomCurve);

                                // Only the kitchen's first door is used. Its host wall gives both
                                // the wall line and the thickness used for the offsets below.
                                FamilyInstance door_ = room.GetDoors(Doc).FirstOrDefault();
                                if (door_ == null)
                                {
                                    userMessage.AddLine("请查看厨房是否存在门");
                                    continue;
                                }
                                Wall wall = door_.Host as Wall;
                                Line angleWallLine = wall.GetCurve().GetLine();
                                Line doorline_ = door_.GetDoorLine();

                                List<FamilyInstance> faucet = GetInstances(Doc, room);
                                if (faucet == null || faucet.Count == 0)
                                {
                                    userMessage.AddLine("请查看厨房是否存在热水角阀");
                                    continue;
                                }
                                // The message here names this fixture as the hot-water angle
                                // valve. Its point, flattened to the level Z, is where the kitchen
                                // route ends.
                                XYZ projectPoint = faucet.First().GetPoint().UniteZ(Z);
                                #endregion
                                #region 计算房间内部公共管线的平行的线的点位
                                // When the valve's wall runs parallel to the door's wall, the
                                // route runs straight from the door to the fixture and the routing
                                // is marked as a cooking-table layout. The start point is the
                                // fixture projected onto the door line, pushed back by half the
                                // wall width plus 300 mm. For a 200 mm wall that is 100 + 300 =
                                // 400 mm.
                                if (interRoomCurve.GetLine().IsParallel(angleWallLine))
                                {
                                    isCookingTable = true;
                                    XYZ doorPoint = projectPoint.GetProject(doorline_).UniteZ(Z);
                                    Line baseLine = Line.CreateBound(doorPoint, projectPoint);
                                    XYZ normal = baseLine.Direction.GetNormal();
                                    XYZ endPoint = doorPoint.GetExtendPoint(normal.Negate(), wall.Width / 2 + 300.MmToFoot());
                                    pipePoints.Add(new PipePointEntity(endPoint, projectPoint, normal, Line.CreateBound(endPoint, projectPoint), true));
                                }
                                else//如果找到最近线，求重点到最近线的垂点，求垂点到线1的垂点，从垂点到该垂点连上一条线
                                {
                                    // In the other case the route follows the public pipe that
                                    // crosses the kitchen door line. The fixture is projected onto
                                    // that pipe, and that point is projected onto the door line.
                                    // The door-side end is pushed half a wall plus 300 mm along
                                    // the normal of the line between the two points, and both ends
                                    // are then shifted 100 mm to the left of the pipe direction,
                                    // so the route runs parallel to the pipe, 100 mm off it.
                                    Pipe nearPipe = publicPipes.GetInterPipe(Doc, doorline_);
                                    Line nearPipeLine = nearPipe.GetCurve().GetLine();
                                    XYZ normal = nearPipeLine.Direction.GetNormal();
                                    XYZ projectPoint2 = projectPoint.GetProject(nearPipeLine).UniteZ(Z);
                                    XYZ doorPoint = projectPoint2.GetProject(doorline_).UniteZ(Z);
                                    Line baseLine = Line.CreateBound(projectPoint2, doorPoint);
                                    XYZ normal_ = doorPoint.GetExtendPoint(baseLine.Direction.GetNormal(), (wall.Width / 2 + 300.MmToFoot()));
                                    XYZ leftDirection = XYZHelp.LeftDirection(normal);
                                    XYZ endPoint = normal_.GetExtendPoint(leftDirection, 100.MmToFoot());
                                    XYZ endPoint_ = projectPoint2.GetExtendPoint(leftDirection, 100.MmToFoot());
                                    pipePoints.Add(new PipePointEntity(endPoint, endPoint_, normal, Line.CreateBound(endPoint, endPoint_), true));
                                }
                                #endregion
                                #region 添加路由
                                kitchenroutingRout = new RoutingPipesEntity(room.Id, room, pipePoints, isCookingTable, doorline_, angleValve);
                                #endregion
                            }
                            #endregion
                        }
                        else if (room.IsWashRoom())
                        {
                            //  洗衣房
                            if (room.GetParameter(BuiltInParameter.ROOM_AREA).AsDouble() == 0)
                            {
                                continue;
                            }
                            waterRooms.Add(room);
                        }
                    }
                    #endregion

                    #region 4、公区外边线 

                    // The public area is made of the unit's rooms that are not water rooms. The
                    // path map built from its outline lets public routes run only through those
                    // rooms.
                    List<Room> outRoom = new List<Room>();
                    foreach (Room item in rooms)
                    {
                        bool isHasRoom = false;
                        foreach (Room room in waterRooms)
                        {
                            if (item.Id == room.Id)
                            {
                                isHasRoom = true;
                                break;
                            }
                        }
                        if (!isHasRoom)
                        {
                            outRoom.Add(item);
                        }
                    }
                    List<Line> roomLineList = WaterGetRoomCurves.GetRoomLineList(outRoom, Doc, Z, out StringBuilder errorCMD_, out StringBuilder errorUser_).GetLinesByCurves();
                    newRoomCurves = WaterLine.GetCurvesByLines(roomLineList);


                    if (errorCMD_.Length > 0)
                    {
                        cathMessage.AddLine(errorCMD_);
                    }
                    if (errorUser_.Length > 0)
                    {
                        userMessage.AddLine(errorUser_);
                    }
                    // The map is built from the outline curves, the view and the reduced minimum
                    // wall width. publicRout below searches it for the public routes.
                    pointGroups = SafePath.GetMapData(Doc, viewPlan, newRoomCurves, getMinWallWidthByRooms, null);


                    #endregion
                    #region 1、画线
                    List<Line> lines = new List<Line>();
                    List<PipePointEntity> publicPipePoints = new List<PipePointEntity>();
                    List<Pipe> pipes = new List<Pipe>();
                    List<RoutingPipesEntity> cRouts = new List<RoutingPipesEntity>();
                    //  为每个房间设置冷水管路由终点和起点坐标
                    if (cathMessage.Length == 0 && userMessage.Length == 0)
                    {
                        List<Curve> publicCurList = new List<Curve>();
                        // The routes start from the kitchen pipe when one was created. Otherwise
                        // they start from the collected horizontal cold pipes, flattened to the
                        // level Z.
                        if (kitchenRoomPipe == null)
                        {

                            foreach (var item in coldPipes)
                            {
                                publicCurList.Add(item.PipeCurve.GetLine().UniteZ(Z));
                            }
                        }
                        else
                        {

                            publicCurList.Add(kitchenRoomPipe.GetCurve().GetLine().UniteZ(Z));
                        }
                        List<RoutingPipesEntity> fangRouts = new List<RoutingPipesEntity>();
                        List<RoutingPipesEntity> yangRouts = new List<RoutingPipesEntity>();
                        // Only bathrooms (names containing "卫") and balconies (names containing
                        // "阳") are routed publicly. Each group is ordered by the distance from its
                        // room point to the entry door, and all bathrooms come before any balcony.
                        // A name containing both characters lands in both lists.
                        foreach (var item in routings)
                        {
                            if (item.Room == null)
                            {
                                continue;
                            }
                            if (item.Room.GetName().Contains("卫"))
                            {
                                fangRouts.Add(item);
                            }
                            if (item.Room.GetName().Contains("阳"))
                            {
                                yangRouts.Add(item);
                            }
                        }
                        fangRouts = fangRouts.OrderBy(x => x.Room.GetPoint().DistanceTo(entryDoorPoint)).ToList();
                        yangRouts = yangRouts.OrderBy(x => x.Room.GetPoint().DistanceTo(entryDoorPoint)).ToList();
                        cRouts.AddRange(fangRouts);
                        cRouts.AddRange(yangRouts);
                        bool isHasException = false;
                        try
                        {
                            // publicRout fills publicPipePoints in place with the segments to
                            // draw. A throw is recorded as a failure, and no public pipes are
                            // created.
                            GsPipesCmd.publicRout(cRouts, null, viewPlan, Z, publicCurList, pointGroups, kitchenRoomPipe, publicPipePoints);
                        }
                        catch (Exception e)
                        {
                            cathMessage.AddLine(e.ExceptionMessage());
                            userMessage.AddLine("公区冷水处理线失败");
                            isHasException = true;
                        }
                        if (!isHasException)
                        {
                            // 创建公区线
                            using (Transaction transaction = new Transaction(Doc, "公区冷"))
                            {
                                transaction.Start();
                                transaction.HandleError();
                                bool isRollBack = false;
                                try
                                {
                                    // The endpoints are flattened to Z 0, and the level,
                                    // offsetPipe and a 20 mm value are passed with them. If any
                                    // one pipe fails, the whole transaction is rolled back, so
                                    // either all public segments are created or none.
                                    foreach (var item in publicPipePoints)
                                    {
                                        XYZ start = item.Start.UniteZ(0);
                                        XYZ end = item.End.UniteZ(0);
                                        Pipe pipe = WaterPipe.CreatePipe(Doc, mepSystemType, mEPCurveType, roomLevel, start, end, offsetPipe,
                                                    20.MmToFoot());
                                        pipes.Add(pipe);
                                        lines.Add(item.Line);
                                    }
                                }
                                catch (Exception e)
                                {
                                    isRollBack = true;
                                    cathMessage.AddLine(e.ExceptionMessage());
                                    userMessage.AddLine("公共区域冷水路由创建失败");
                                }
                                if (isRollBack)
                                {
                                    transaction.RollBack();
                                }
                                else
                                {
                                    transaction.Commit();
                                }
                            }
                        }

                    }

                    #endregion
                    #region 2、房间内部连线
                    List<Pipe> allRoomPipes = new List<Pipe>();
                    bool isMatched = false;
                    // With no messages so far, only the publicly routed bathroom and balcony
                    // routings are drawn. Otherwise every routing that succeeded in step 3 is
                    // drawn using its own points.
                    if (cathMessage.Length == 0 && userMessage.Length == 0)
                    {
                        isMatched = true;
                        coldRoutings.AddRange(cRouts);
                    }
                    else
                    {
                        // 房间内部没有成功，还是需要用之前的算法
                        coldRoutings.AddRange(routings);
                    }

                    // This transaction runs whether or not earlier steps failed. It is rolled back
                    // as a whole if any room pipe or RoomInConPipe call throws.
                    using (Transaction transaction = new Transaction(Doc, "冷水"))
                    {
                        transaction.Start();
                        bool isRoolBack = false;
                        try
                        {
                            foreach (var item in coldRoutings)
                            {
                                //  1、生成管线
                                if (item.Room.IsKitchen())
                                {
                                    continue;
                                }
                                List<ElementId> roomRoomPipeIds = new List<ElementId>();
                                foreach (var pointEntity in item.PipePoints)
                                {
                                    XYZ start = pointEntity.Start.UniteZ(0);
                                    XYZ end = pointEntity.End.UniteZ(0);
                                    Pipe p = WaterPipe.CreatePipe(Doc, mepSystemType, mEPCurveType, roomLevel, start, end, offsetPipe, 20.MmToFoot());
                                    roomRoomPipeIds.Add(p.Id);
                                    allRoomPipes.Add(p);
                                    lines.Add(pointEntity.Line);
                                }
                                // RoomInConPipe is given the Ids of the pipes just created for
                                // this one room, so each room's segments are joined among
                                // themselves before any link to the public pipes.
                                RoomInConPipe(roomRoomPipeIds);
                            }
                        }
                        catch (Exception e)
                        {
                            isRoolBack = true;
                            cathMessage.AddLine(e.ExceptionMessage());
                            userMessage.AddLine("房间内冷水路由连接失败");
                        }
                        if (isRoolBack)
                        {
                            transaction.RollBack();
                        }
                        else
                        {
                            transaction.Commit();
                        }
                    }
                    // The kitchen pipe joins the room pipes so that the connection step links it
                    // to the public network like any other room branch.
                    if (kitchenRoomPipe != null)
                    {
                        allRoomPipes.Add(kitchenRoomPipe);
                    }
                    #endregion
                    #region 2、管线连接几何部件
                    // Connecting runs only when every earlier step left no messages. A failure
                    // anywhere above keeps the pipes already committed but leaves them
                    // unconnected.
                    if (cathMessage.Length == 0 && userMessage.Length == 0)
                    {
                        List<Pipe> mepCurves = new List<Pipe>();
                        // The collected cold pipes serve as public pipes only when there is no
                        // kitchen pipe, which matches the choice of route starts in step 1.
                        if (kitchenRoomPipe == null)
                        {
                            foreach (var item in coldPipes)
                            {
                                mepCurves.Add(item.Pipe);
                            }
                        }
                        mepCurves.AddRange(pipes);
                        using (Transaction transaction = new Transaction(Doc, "Transaction"))
                        {
                            transaction.Start();
                            transaction.HandleError();
                            bool isRollBack = false;
                            try
                            {
                                // RoomAndPublicPipeCons may set isRollBack and add text to
                                // userMessage through its ref parameters. The transaction is then
                                // rolled back even though no exception was thrown.
                                RoomAndPublicPipeCons(allRoomPipes, mepCurves, "cold", ref isRollBack, ref userMessage);
                                List<ElementId> allPipeIds = new List<ElementId>();
                                List<Pipe> allOflPipe = new List<Pipe>();
                                allOflPipe.AddRange(allRoomPipes);
                                allOflPipe.AddRange(mepCurves);
                                // Pipes that are no longer valid after the connection call are
                                // skipped, and each Id is added once.
                                foreach (var item in allOflPipe)
                                {
                                    bool valid = item.IsValid(Doc);
                                    if (!valid)
                                    {
                                        continue;
                                    }
                                    if (!allPipeIds.Contains(item.Id))
                                        allPipeIds.Add(item.Id);
                                }
                                // When the kitchen route was built without a stop valve, the
                                // collected cold pipe Ids are appended here without the validity
                                // and duplicate checks used above.
                                if (kitchenroutingRout != null)
                                {
                                    foreach (var item in coldPipes)
                                    {
                                        allPipeIds.Add(item.Pipe.Id);
                                    }
                                }
                                PublicPipesCons(allPipeIds, waterRooms, "cold", ref isRollBack);
                            }
                            catch (Exception e)
                            {
                                isRollBack = true;
                                cathMessage.AddLine(e.ExceptionMessage());
                                userMessage.AddLine("冷水路由连接失败");
                            }

                            if (isRollBack)
                            {
                                transaction.RollBack();
                            }
                            else
                            {
                                transaction.Commit();
                            }
                        }
                        // After a public-routing run, coldRoutings holds only bathroom and balcony
                        // routings. The first kitchen routing found in routings is appended to it.
                        if (isMatched)
                        {
                            foreach (var item in routings)
                            {
                                if (item.Room.IsKitchen())
                                {
                                    coldRoutings.Add(item);
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    if (isHasWHR)
                    {
                        userMessage.AddLine("西厨没有考虑在内,请手动辅助绘制!");
                    }
                    // Assimilate merges the committed transactions into one undo step. It is
                    // reached even after some inner steps failed, so partial results such as
                    // fallback room pipes stay in the model.
                    transGroup.Assimilate();
                }
            }
            catch (Exception E)
            {
                // An exception here skips Assimilate. The group is then disposed unfinished, which
                // rolls back its transactions. Only the log receives the text; the user sees a
                // dialog only if userMessage already held something.
                cathMessage.AddLine(E.ExceptionMessage());

            }
            finally
            {
                // Developer detail goes to the log and user-facing text goes to a dialog. This
                // happens on every exit, including the early returns.
                if (cathMessage.Length > 0)
                {
                    GsPipesCmd.debugLog.Error(cathMessage.ToString());
                }
                if (userMessage.Length > 0)
                {
                    JtTaskDialog.Show(YjBaseCommand.TaskDialog, userMessage.ToString());
                }
            }


        }
    }
}
