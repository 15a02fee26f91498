/*
 * Plans cold-water supply routes for a bathroom, a balcony and a kitchen in a Revit floor plan.
 * For bathrooms and balconies it only computes geometry. It groups the room's boundary lines,
 * sorts the fixtures onto those groups, and builds a list of PipePointEntity runs through a path
 * search followed by repeated snapping and shifting of segments. That list is handed back by ref
 * inside a RoutingPipesEntity. For the kitchen it creates real pipes, elbows and tees in a chain
 * of transactions and returns the last pipe. Each entry method catches its own exceptions into
 * cathMessage and puts user hints into userMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PointComputate;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Warm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using RT = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity.SearchType;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using Autodesk.Revit.UI;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.utils
{
    /// <summary>
    /// Keeps state between calls: a wall offset, a number for the path searches, and a search map
    /// that is built once and cached. The map is never cleared, so every later route computed with
    /// the same instance searches the map built from the curves of the first call that needed one.
    /// </summary>
    public class GsPipesUtil
    {
        /// <summary>
        /// Distance in feet by which route starts are pushed back through a wall, for example a
        /// start placed wallWidth outside a door. Every such offset in this class multiplies by it.
        /// It starts at -1 and nothing in this class assigns it.
        /// </summary>
        public double wallWidth = -1;
        /// <summary>
        /// Search map for Doc.GetPath. It is created lazily by ParWallRouting2, ParWallRouting or
        /// BalconyRoomRout2, whichever runs first, and is then shared by all three.
        /// </summary>
        private MapDataInfo pointGroupsUtil = null;
        /// <summary>
        /// Passed to GetMapData and GetPath and used in millimetre thresholds. Path segments
        /// shorter than this value plus 20 mm are dropped, and existing runs within twice this
        /// value count as touching. It starts at -1 and is not set in this class.
        /// </summary>
        public int getMinWallWidthByRoomsutil = -1;

        /// <summary>
        /// 浴室管道生成
        /// </summary>
        public void BathRoomPipes(Document Doc, Room bathRoom, ViewPlan viewPlan, List<ElementId> roomIds, List<Curve> roomCurves, ref RoutingPipesEntity routingPipesEntity, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            // Both builders are created before the try, so the caller always gets non-null message
            // buffers even when the first step throws.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                //第一步,获取房间外皮线
                Dictionary<Element, Curve> outElementsCurves;
                List<ElementId> roomEleIds;
                List<ElementId> roomInstances;
                // Collects the bathroom's boundary elements paired with their curves, the ids of
                // those elements, and the ids of all elements inside the room. All three feed the
                // routing calls below.
                GetRoomEles(Doc, bathRoom, out outElementsCurves, out roomEleIds, out roomInstances);

                //第二步,获取和卫生间相邻的房间的管道构造
                FamilyInstance bathRoomDoor = Doc.GetElement(JtRoom.GetDoors(bathRoom, Doc).First().Id) as FamilyInstance;
                // The rooms on both sides of that door. Only a neighbour that shares this door can
                // become the target room.
                List<ElementId> bathRoomList = new List<ElementId>();
                bathRoomList.Add(bathRoomDoor.ToRoom.Id);
                bathRoomList.Add(bathRoomDoor.FromRoom.Id);
                Room targetRoom = null;
                List<FamilyInstance> targetRoomInstances = new List<FamilyInstance>();
                List<ElementId> targetRoomInstanceIds = new List<ElementId>();
                List<ElementId> nearRoomIds = WaterRoom.GetNearRoom(bathRoom, Doc, roomIds, roomEleIds);
                // Walks the neighbours from WaterRoom.GetNearRoom and keeps the first one that
                // passes three tests. It must be reached through the bathroom door. Its name must
                // not contain 厨, 卧 or 衣帽 (kitchen, bedroom, cloakroom). It must hold a cold-water
                // angle valve or a faucet.
                foreach (ElementId roomId in nearRoomIds)
                {
                    if (!bathRoomList.Contains(roomId))
                        continue;
                    bool iskitchenExit = false;
                    Room meterialRoom = Doc.GetElement(roomId) as Room;
                    string name = meterialRoom.GetName();
                    if (name.Contains("厨") || name.Contains("卧") || name.Contains("衣帽"))
                        continue;
                    List<ElementId> listElements = meterialRoom.GetAllElements(Doc);
                    // Ids are added before the fixture test. So targetRoomInstanceIds gathers the
                    // elements of every neighbour that passed the door and name tests, not only
                    // those of the room finally chosen.
                    targetRoomInstanceIds.AddRange(listElements);
                    foreach (ElementId eleId in listElements)
                    {
                        FamilyInstance instance = Doc.GetElement(eleId) as FamilyInstance;
                        string familyName = instance.Symbol.FamilyName;
                        // Matches family names containing 角阀-冷水 (cold-water angle valve) or 水龙头
                        // (faucet). Every match is kept in targetRoomInstances.
                        if (familyName.Contains("角阀-冷水") || familyName.Contains("水龙头"))
                        {
                            targetRoomInstances.Add(instance);
                            iskitchenExit = true;
                        }
                    }
                    if (iskitchenExit)
                        targetRoom = meterialRoom;
                    if (iskitchenExit)
                        break;
                }
                // No qualifying neighbour was found, so the bathroom is routed on its own.
                if (targetRoom == null)
                {
                    ToiletRouting(Doc, bathRoom, viewPlan, outElementsCurves, roomCurves, roomInstances, ref routingPipesEntity);
                }
                else
                {
                    // Boundary elements of the target room with their curves. They are split below
                    // by how they relate to the bathroom door wall.
                    Dictionary<Element, Curve> targetRoomPipes = WaterRoom.GetRoomElementAndCurve(targetRoom, Doc);
                    FamilyInstance manifoldInstance = GetManifoldInstance(Doc,
                        roomInstances);
                    FamilyInstance manifoldInstanceTarget =
                        GetManifoldInstance(Doc, targetRoomInstanceIds); //获取目标房间的分水器
                    // This branch runs when the bathroom has a manifold, whatever the target room
                    // holds, or when neither room has one. The else branch therefore runs only
                    // when the target room alone has a manifold. Here the bathroom is routed
                    // first, and its first door run is then re-aimed toward the target room.
                    if (manifoldInstance != null || (manifoldInstance == null && manifoldInstanceTarget == null))
                    {
                        //目标房间和卫生间都有分水器或都没有,走原来的逻辑
                        ToiletRouting(Doc, bathRoom, viewPlan, outElementsCurves, roomCurves, roomInstances,
                            ref routingPipesEntity);
                        Wall doorWall = bathRoomDoor.Host as Wall;
                        Line doorWallLine = doorWall.GetCurve().GetLine();
                        List<ElementId> checkIsVerLines = new List<ElementId>(); //竖直的线平行直走
                        List<ElementId> crossLines = new List<ElementId>(); //横向的线，往后延长120毫米后拐着走
                        // Target-room boundary elements parallel to the bathroom door wall go into
                        // checkIsVerLines, and all others into crossLines. The door wall itself is
                        // left out of both lists.
                        foreach (var targetLine in targetRoomPipes)
                        {
                            if (targetLine.Key.Id == doorWall.Id)
                                continue;
                            if (targetLine.Value.GetLine().IsParallel(doorWallLine))
                                checkIsVerLines.Add(targetLine.Key.Id);
                            else
                                crossLines.Add(targetLine.Key.Id);
                        }
                        // Only family instances are kept. This list is the search set for doors
                        // and windows on the crossing walls further down.
                        List<FamilyInstance> targetRoomFamilyInstances = new List<FamilyInstance>();
                        foreach (ElementId targetRoomInstanceId in targetRoomInstanceIds)
                        {
                            Element element = Doc.GetElement(targetRoomInstanceId);
                            if (element is FamilyInstance)
                                targetRoomFamilyInstances.Add(element as FamilyInstance);
                        }
                        bool isOnDoorWall = false; //找到的点是否在当前门的墙上
                        FamilyInstance refInstance = null; //布线参照的族类
                        Wall refInstanceHost = null;
                        // Looks for an element in the target room that is hosted on a wall
                        // parallel to the door wall and whose own Room is the target room. The
                        // first hit becomes the reference instance, and its door line becomes the
                        // new start for the bathroom route.
                        foreach (ElementId targetRoomInstanceId in targetRoomInstanceIds)
                        {
                            Element element = Doc.GetElement(targetRoomInstanceId);
                            if (element is FamilyInstance)
                            {
                                Element host = (element as FamilyInstance).Host;
                                if (host != null)
                                {
                                    if (checkIsVerLines.Contains(host.Id)) //是垂直的墙
                                    {
                                        FamilyInstance hostedInstance = element as FamilyInstance;
                                        if (hostedInstance.Room != null && hostedInstance.Room.Id == targetRoom.Id)
                                        {
                                            refInstance = hostedInstance;
                                            refInstanceHost = host as Wall;
                                            isOnDoorWall = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (isOnDoorWall)
                        {
                            //目标房间和当前房间有相同的墙
                            Line doorLine = refInstance.GetDoorLine();
                            // UpdateToileAlreadyRout projects the start of the first flagged run
                            // onto this line and steps it back by wallWidth. The same line is then
                            // stored as the route's door line.
                            UpdateToileAlreadyRout(ref routingPipesEntity, doorLine);
                            routingPipesEntity.DoorLine = doorLine;
                        }
                        else
                        {
                            //目标房间和当前房间没有相同的墙
                            ModelLine otherModeLine = null;
                            // No hosted reference was found, so the fallback is the first
                            // room-separation model line among the parallel boundary elements.
                            foreach (ElementId checkIsVerLineId in checkIsVerLines)
                            {
                                Element element = Doc.GetElement(checkIsVerLineId);
                                if (element is ModelLine)
                                {
                                    otherModeLine = element as ModelLine;
                                    break;
                                }
                            }
                            if (otherModeLine != null)
                            {
                                //修改排水管的起点
                                UpdateToileAlreadyRout(ref routingPipesEntity,
                                    otherModeLine.GetCurve().GetLine());
                                routingPipesEntity.DoorLine = otherModeLine.GetCurve().GetLine();
                            }
                            else
                            {
                                FamilyInstance doorWindowsDoor = null;
                                // Next fallback: the first crossing wall that carries a door or
                                // window, taken from GetDoorWindowsDoorByWall over the target
                                // room's instances, whose first item belongs to the target room.
                                // Only that first item is checked on each wall.
                                foreach (ElementId crossLineId in crossLines)
                                {
                                    Element element = Doc.GetElement(crossLineId);
                                    if (element is Wall)
                                    {
                                        List<FamilyInstance> doorWindowsDoors =
                                            (element as Wall).GetDoorWindowsDoorByWall(targetRoomFamilyInstances);
                                        if (doorWindowsDoors != null)
                                        {
                                            FamilyInstance door = doorWindowsDoors.First();
                                            if (door.Room.Id == targetRoom.Id)
                                            {
                                                doorWindowsDoor = door;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The reference point for the reroute is the first cold valve or
                                // faucet found in the target room. isXDir starts false here
                                // because this branch runs only when isOnDoorWall is false. It
                                // becomes true when that fixture faces along the door wall line.
                                XYZ mSecondPoint = targetRoomInstances.First().GetPoint();
                                XYZ mSecondPointFacingOrientation = targetRoomInstances.First().FacingOrientation;
                                bool isXDir = isOnDoorWall;
                                if (mSecondPointFacingOrientation.IsVectorsEqual(doorWallLine.Direction)) //是x相同的情况，直着走
                                    isXDir = true;
                                if (doorWindowsDoor != null)
                                {
                                    Wall wall = doorWindowsDoor.Host as Wall;
                                    Curve wallCurve = wall.GetCurve();
                                    Line doorLine = doorWindowsDoor.GetDoorLine();
                                    // The manifold flag tells UpdateToileAlreadyRout2 whether the
                                    // bathroom holds a manifold. In this branch the flag is false
                                    // only when neither room has one.
                                    if (manifoldInstance != null)
                                    {
                                        UpdateToileAlreadyRout2(mSecondPoint, ref routingPipesEntity, doorLine, true, isXDir);
                                    }
                                    else
                                    {
                                        UpdateToileAlreadyRout2(mSecondPoint, ref routingPipesEntity, doorLine, false,
                                            isXDir);
                                    }
                                    routingPipesEntity.DoorLine = doorLine;
                                }
                                else
                                {
                                    ModelLine otherModeLine2 = null;
                                    // Last fallback: a room-separation model line among the
                                    // crossing boundary elements. If none exists, the bathroom
                                    // keeps the route from ToiletRouting and the user is told
                                    // pipes could not be generated.
                                    foreach (ElementId crossLineId in crossLines)
                                    {
                                        Element element = Doc.GetElement(crossLineId);
                                        if (element is ModelLine)
                                        {
                                            otherModeLine2 = element as ModelLine;
                                            break;
                                        }
                                    }
                                    Line doorLine2 = otherModeLine2 != null ? otherModeLine2.GetCurve().GetLine() : null;
                                    if (otherModeLine2 != null)
                                    {
                                        if (manifoldInstance != null)
                                        {
                                            UpdateToileAlreadyRout2(mSecondPoint, ref routingPipesEntity, doorLine2, true,
                                                isXDir);
                                        }
                                        else
                                        {
                                            UpdateToileAlreadyRout2(mSecondPoint, ref routingPipesEntity, doorLine2, false,
                                                isXDir);
                                        }
                                        routingPipesEntity.DoorLine = doorLine2;
                                    }
                                    else
                                    {
                                        userMessage.AddLine("卫生间无法生成管道");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //只有一个有,另一个布线
                        if (manifoldInstanceTarget != null)
                        {
                            //目标房间有分水器，卫生间没有
                            List<PipePointEntity> pipePointEntitys = new List<PipePointEntity>(); //管道集合
                            //找墙
                            Wall doorWall = null;
                            // The target room alone has a manifold. The bathroom then gets one
                            // straight run derived from that manifold instead of its own fixture
                            // routing.
                            Line doorLine = null;
                            List<Line> mCurves = new List<Line>();
                            // The target room's model lines are merged, and the first merged line
                            // serves as the door line.
                            foreach (var targetRoomPipe in targetRoomPipes)
                            {
                                if (targetRoomPipe.Key is ModelLine)
                                {
                                    mCurves.Add(targetRoomPipe.Value.GetLine());
                                }
                            }
                            JtLine.Merge(ref mCurves);
                            doorLine = mCurves.FirstOrDefault();
                            if (doorLine == null)
                            {
                                // Without model lines, the door line comes from the first hosted
                                // instance in the target room that opens from the target room or
                                // the bathroom to some other room or to no room.
                                List<ElementId> doorEleIds = new List<ElementId>();
                                doorEleIds.Add(targetRoom.Id);
                                doorEleIds.Add(bathRoom.Id);
                                foreach (ElementId targetRoomInstanceId in targetRoomInstanceIds)
                                {
                                    Element element = Doc.GetElement(targetRoomInstanceId);
                                    if (element is FamilyInstance)
                                    {
                                        FamilyInstance ints = element as FamilyInstance;
                                        Element host = (element as FamilyInstance).Host;
                                        if (host != null)
                                        {
                                            // True when exactly one side lies in the pair.
                                            // Example: FromRoom is the target room and ToRoom is
                                            // null or a corridor. A door between the bathroom and
                                            // the target room fails, because both of its sides are
                                            // in the pair.
                                            if (ints.FromRoom != null && doorEleIds.IsContains(ints.FromRoom.Id) && (ints.ToRoom == null || !doorEleIds.IsContains(ints.ToRoom.Id)) ||
                                                ints.ToRoom != null && doorEleIds.IsContains(ints.ToRoom.Id) && (ints.FromRoom == null || !doorEleIds.IsContains(ints.FromRoom.Id)))
                                            {
                                                doorLine = (element as FamilyInstance).GetDoorLine();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (KeyValuePair<Element, Curve> targetRoomPipe in targetRoomPipes)
                            {
                                if (targetRoomPipe.Key is Wall)
                                {
                                    doorWall = targetRoomPipe.Key as Wall;
                                    break;
                                }
                            }
                            // FirstRounts uses the manifold point, the door line, and the door
                            // line's GetEvaluate point as the door position. It yields one run
                            // perpendicular to the door line. The new entity replaces whatever
                            // routingPipesEntity held, with no return instance.
                            FirstRounts(manifoldInstanceTarget.GetPoint(), doorLine, doorLine.GetEvaluate(), ref pipePointEntitys);
                            routingPipesEntity = new RoutingPipesEntity(bathRoom.Id, bathRoom, pipePointEntitys, false, doorLine, null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the steps above is only recorded. routingPipesEntity keeps
                // whatever value it had reached.
                cathMessage.AddLine($"{e.ExceptionMessage()}");
            }
        }

        /// <summary>
        /// 阳台管道生成
        /// </summary>
        public void BalconyRoomPipes(Document Doc, Room balconyRoom, ViewPlan viewPlan, List<Curve> roomCurves, ref RoutingPipesEntity routingPipe, XYZ entryDoorPoint, out StringBuilder cathMessage, out StringBuilder userMessage)
        {
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            try
            {
                Dictionary<Element, Curve> outElementsCurves;
                List<ElementId> roomEleIds;
                List<ElementId> roomInstances;
                // Same collection as for the bathroom. GetInstances then keeps only faucets,
                // bathtubs, showers and cold-water angle valves.
                GetRoomEles(Doc, balconyRoom, out outElementsCurves, out roomEleIds, out roomInstances);
                List<FamilyInstance> balconyInstances = GetInstances(Doc, roomInstances);
                // A balcony without such fixtures gets no route, and routingPipe is left as the
                // caller passed it.
                if (balconyInstances != null && balconyInstances.Count != 0)
                {
                    List<FamilyInstance> balconyDoors = JtRoom.GetDoors(balconyRoom, Doc);
                    // Doors with no room on one side are dropped, so every remaining door joins
                    // the balcony to another room.
                    balconyDoors.RemoveAll(balconyDoor => balconyDoor.ToRoom == null || balconyDoor.FromRoom == null);

                    //找通往客厅、起居室或餐厅的门
                    FamilyInstance livingRoomDoor = null;
                    // The first door whose ToRoom, or failing that whose FromRoom, has a name
                    // containing 客厅, 起居 or 餐厅 (living, sitting or dining room) wins. List order
                    // decides between several such doors.
                    foreach (FamilyInstance door in balconyDoors)
                    {
                        Room toRoom = door.ToRoom;
                        if (toRoom != null && (toRoom.GetName().Contains("客厅") || toRoom.GetName().Contains("起居") || toRoom.GetName().Contains("餐厅")))
                        {
                            livingRoomDoor = door;
                            break;
                        }
                        Room fromRoom = door.FromRoom;
                        if (fromRoom != null && (fromRoom.GetName().Contains("客厅") || fromRoom.GetName().Contains("起居") || fromRoom.GetName().Contains("餐厅")))
                        {
                            livingRoomDoor = door;
                            break;
                        }
                    }
                    List<PipePointEntity> pipePointEntitys = new List<PipePointEntity>();
                    // A door to a living area exists, so the route starts at that door, exactly as
                    // for a bathroom without a manifold.
                    if (livingRoomDoor != null)
                    {
                        XYZ doorPoint;
                        Wall doorWall;
                        Curve doorWallcurve;
                        Line doorLine;
                        List<RoomLinesAndMembersEntity> lineAndMembersClasses;
                        GetDoorPars(livingRoomDoor, outElementsCurves, out doorPoint, out doorWall, out doorWallcurve, out doorLine,
                            out lineAndMembersClasses);
                        bool doorRangeIsExit = false;
                        FamilyInstance returnFamilyInstance = null;
                        RoutingBathAndBalconyRoom(Doc, viewPlan, balconyRoom, balconyInstances, doorPoint, doorWall, doorLine, outElementsCurves, lineAndMembersClasses, roomCurves, ref pipePointEntitys, ref doorRangeIsExit, ref returnFamilyInstance);
                        routingPipe = new RoutingPipesEntity(balconyRoom.Id, balconyRoom, pipePointEntitys, doorRangeIsExit, doorLine, returnFamilyInstance);
                    }
                    else
                    {
                        // Otherwise the route passes through an adjoining room via
                        // BalconyRoomRout. It uses the only door if there is one, and otherwise
                        // the door nearest the entry door.
                        if (balconyDoors.Count == 1)
                        {
                            FamilyInstance onlyDoor = balconyDoors.First();
                            BalconyRoomRout(Doc, viewPlan, onlyDoor, balconyRoom, balconyInstances, outElementsCurves, roomCurves, pipePointEntitys, ref routingPipe);
                        }
                        else
                        {
                            //取离入户门最近的门
                            FamilyInstance nearDoor = null;
                            double nearDistance = double.MaxValue;
                            foreach (FamilyInstance door in balconyDoors)
                            {
                                // Distance is measured in plan: each door point is moved to the
                                // entry door's elevation first. Example: doors 3.2 ft and 5.0 ft
                                // away give the 3.2 ft door. Strict < keeps the earlier door on a
                                // tie.
                                double distance = door.GetPoint().UniteZ(entryDoorPoint.Z).DistanceTo(entryDoorPoint);
                                if (distance < nearDistance)
                                {
                                    nearDistance = distance;
                                    nearDoor = door;
                                }
                            }
                            BalconyRoomRout(Doc, viewPlan, nearDoor, balconyRoom, balconyInstances, outElementsCurves, roomCurves, pipePointEntitys, ref routingPipe);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                cathMessage.AddLine($"{e.ExceptionMessage()}");
            }
        }

        /// <summary>
        /// 厨房管道生成
        /// </summary>
        public Pipe KitchenRoomPipes(Document Doc, Room kitchenRoom, Level level, ViewPlan viewPlan, FamilyInstance globeValueInstance, List<PipeAndLineEntity> pipeAndLineEntitys, ref RoutingPipesEntity routingPipe, List<ParentPipe> parentPipes, out StringBuilder cathMessage, out StringBuilder userMessage, out List<Curve> obstaclesCurves, out Line doorLinef)
        {
            // Outputs are set first, so every return, including the early ones inside
            // transactions, hands back defined values. resultPipe stays null unless the final
            // stage completes.
            doorLinef = null;
            obstaclesCurves = new List<Curve>();
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();
            double levelElevation = level.Elevation;
            Pipe resultPipe = null;
            try
            {
                //房间边界线，向外偏移
                List<Curve> roomBoundCurves = JtElementId.MergeCollection(JtRoom.GetCurve(kitchenRoom));
                SplitRectangle.HandleCurves(roomBoundCurves);
                using (Transaction offsetTrans = new Transaction(Doc, "www"))
                {
                    offsetTrans.Start();
                    ElectricLine.CreateViaOffset(roomBoundCurves, 150.MmToFoot(), true, ref roomBoundCurves);
                    offsetTrans.Commit();
                }
                // The search map is built from the offset boundary on the document's active view,
                // not on the viewPlan argument. The later obstacle map is derived from it.
                MapDataInfo mapData = Doc.GetMapData(Doc.ActiveView as ViewPlan, roomBoundCurves, 100);
                List<PipePointEntity> pipePointEntitys = new List<PipePointEntity>();
                bool doorRangeIsExit = false;
                XYZ globeValuePoint = globeValueInstance.GetPoint();

                //找离截止阀最近的管道
                List<Pipe> pipes = new List<Pipe>();
                Pipe nearPipe = null;
                double nearDistance = double.MaxValue;
                // Picks the supply pipe whose curve is closest to the globe valve point; strict <
                // keeps the first on ties. Every pipe is also collected for GetInterPipe later.
                foreach (PipeAndLineEntity pipeAndLineEntity in pipeAndLineEntitys)
                {
                    pipes.Add(pipeAndLineEntity.Pipe);
                    double distance = pipeAndLineEntity.PipeCurve.Distance(globeValuePoint);
                    if (distance < nearDistance)
                    {
                        nearPipe = pipeAndLineEntity.Pipe;
                        nearDistance = distance;
                    }
                }
                // The connector from PipeUtils.GetNoConnectedCon fixes pipeZ, the elevation used
                // for every horizontal run created below. The system type and pipe type are copied
                // from the same pipe.
                Connector nearPipeConnector = PipeUtils.GetNoConnectedCon(nearPipe);
                MEPSystemType systemType = WaterPipe.GetMepSystemType(nearPipe, Doc);
                MEPCurveType curveType = WaterPipe.GetMEPCurveType(nearPipe, Doc);
                Line nearPipeLine = nearPipe.GetCurve().GetLine();
                double pipeZ = nearPipeConnector.Origin.Z;

                //厨房里的洗涤盆和角阀
                FamilyInstance sinkInstance = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PlumbingFixtures).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .Where(x => x.Room != null && x.Room.Id == kitchenRoom.Id).First();
                // The first plumbing fixture in the kitchen is taken as the sink; First throws if
                // there is none. Valves are matched by instance Name containing 角阀-冷水 or 角阀-热水. A
                // missing hot valve only removes one obstacle, while a missing cold valve ends the
                // method.
                FamilyInstance coldValve = null;
                List<FamilyInstance> coldValves = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeFitting).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .Where(x => x.Room != null && x.Room.Id == kitchenRoom.Id && x.Name.Contains("角阀-冷水")).ToList();
                FamilyInstance hotValve = null;
                List<FamilyInstance> hotValves = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeFitting).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                    .Where(x => x.Room != null && x.Room.Id == kitchenRoom.Id && x.Name.Contains("角阀-热水")).ToList();
                if (hotValves != null && hotValves.Count != 0)
                    hotValve = hotValves.First();
                if (coldValves != null && coldValves.Count != 0)
                    coldValve = coldValves.First();
                if (coldValve == null)
                {
                    userMessage.AddLine("查看厨房中是否有角阀-冷水的族");
                    return null;
                }
                XYZ coldValvePoint = coldValve.GetPoint();

                //截止阀的两个连接件，近的连角阀，远的连主管
                Connector farConnector = null;
                Connector nearConnector = null;
                double connectorDistance = double.MaxValue;
                // Of the globe valve's connectors, the one closest to the cold valve becomes the
                // valve side. The first other connector found becomes the main side; with two
                // connectors that is simply the remaining one.
                foreach (Connector connector in globeValueInstance.MEPModel.ConnectorManager.Connectors)
                {
                    double distance = coldValvePoint.DistanceTo(connector.Origin);
                    if (distance < connectorDistance)
                    {
                        connectorDistance = distance;
                        nearConnector = connector;
                    }
                }
                foreach (Connector connector in globeValueInstance.MEPModel.ConnectorManager.Connectors)
                {
                    if (connector.Id != nearConnector.Id)
                    {
                        farConnector = connector;
                        break;
                    }
                }
                // Each connector's BasisZ gives the axis its stub follows. The pipe diameter is
                // the far connector's radius times two. valveLine joins the far and near origins
                // and is used for the parallel tests.
                XYZ farDir = farConnector.CoordinateSystem.BasisZ;
                XYZ nearDir = nearConnector.CoordinateSystem.BasisZ;
                double pipeDiameter = farConnector.Radius * 2;
                Line valveLine = Line.CreateBound(farConnector.Origin, nearConnector.Origin);
                Connector sinkConnector1 = sinkInstance.GetInstanceConnector(1);
                Connector sinkConnector2 = sinkInstance.GetInstanceConnector(2);
                // The line between the sink's first two connectors. Whether it is parallel to
                // valveLine decides the branch direction later.
                Line sinkLine = Line.CreateBound(sinkConnector1.Origin, sinkConnector2.Origin);
                // An 80 mm stub out of the main-side connector. Example: with the axis along +X,
                // the stub ends 80 mm further along X at the connector's height.
                XYZ farOffsetPoint = farConnector.Origin + farDir * 80.MmToFoot();

                //截止阀连主管
                using (Transaction trans = new Transaction(Doc, "创建管道"))
                {
                    trans.Start();
                    StringBuilder firstCath = null, firstUser = null;
                    // First transaction: a stub from the far connector and a riser up to pipeZ.
                    // The nearest supply pipe is then brought to the riser top and joined to it
                    // with an elbow.
                    Pipe firstPipe = WaterPipe.CreateFirstPipeByConnector(Doc, systemType, curveType, level, farConnector, farOffsetPoint, ref firstCath, ref firstUser);
                    // Returning inside the using block leaves this transaction uncommitted, so
                    // disposing it rolls back the pipes it created. The boundary offset, committed
                    // earlier, stays.
                    if (firstCath.Length > 0)
                    {
                        userMessage.AddLine(firstUser);
                        cathMessage.AddLine(firstCath);
                        return resultPipe;
                    }
                    // The riser top has the stub end's plan position at the supply pipe's
                    // elevation.
                    XYZ farUpPoint = farOffsetPoint.UniteZ(pipeZ);
                    StringBuilder elbowCath = null, elbowUser = null;
                    Pipe elbowPipe = WaterPipe.CreatePipeElbow(Doc, systemType, curveType, level, farOffsetPoint, farUpPoint, firstPipe, pipeDiameter, ref elbowCath, ref elbowUser);
                    if (elbowCath.Length > 0)
                    {
                        userMessage.AddLine(elbowUser);
                        cathMessage.AddLine(elbowCath);
                        return resultPipe;
                    }
                    // The foot of a perpendicular from the riser top onto the supply pipe line, at
                    // pipeZ. The gap between this foot and farUpPoint is how far the supply pipe
                    // has to move.
                    XYZ projectPoint = farUpPoint.GetProject(nearPipeLine).UniteZ(pipeZ);
                    if (valveLine.IsParallel(nearPipeLine))
                    {
                        // Parallel and almost touching (under 0.003 ft, about 0.9 mm): only the
                        // free connector is dragged to the riser top. This changes the pipe's
                        // length instead of shifting the pipe.
                        if (projectPoint.DistanceTo(farUpPoint) < 0.003)
                        {
                            using (SubTransaction subTrans = new SubTransaction(Doc))
                            {
                                subTrans.Start();
                                nearPipeConnector.Origin = farUpPoint;
                                subTrans.Commit();
                            }
                        }
                        else
                        {
                            // Otherwise the whole supply pipe is translated by the vector from the
                            // foot to the riser top, so its axis passes through the riser top.
                            // Example: a 0.4 ft sideways gap moves the pipe 0.4 ft across.
                            Line moveLine = Line.CreateBound(projectPoint, farUpPoint);
                            using (SubTransaction subTrans = new SubTransaction(Doc))
                            {
                                subTrans.Start();
                                ElementTransformUtils.MoveElement(Doc, nearPipe.Id, moveLine.Direction.GetNormal() * moveLine.Length);
                                subTrans.Commit();
                            }
                        }
                    }
                    else
                    {
                        // Not parallel: the same translation is applied, whatever the size of the
                        // gap.
                        Line moveLine = Line.CreateBound(projectPoint, farUpPoint);
                        using (SubTransaction subTrans = new SubTransaction(Doc))
                        {
                            subTrans.Start();
                            ElementTransformUtils.MoveElement(Doc, nearPipe.Id, moveLine.Direction.GetNormal() * moveLine.Length);
                            subTrans.Commit();
                        }
                    }
                    StringBuilder connectCath, connectUser;
                    // The elbow joins the riser to the moved supply pipe. Only after it succeeds
                    // is this transaction committed.
                    WaterPipe.CreateElbowInstance(Doc, elbowPipe, nearPipe, out connectCath, out connectUser);
                    if (connectCath.Length > 0)
                    {
                        userMessage.AddLine(connectUser);
                        cathMessage.AddLine(connectCath);
                        return resultPipe;
                    }
                    trans.Commit();
                }

                //截止阀连向角阀
                XYZ nearOffsetPoint = nearConnector.Origin.GetExtendPoint(nearDir, 80.MmToFoot());
                // Second transaction, on the valve side: an 80 mm stub from the near connector, a
                // riser to pipeZ, then a horizontal branch toward the cold valve. These variables
                // are declared outside because the tee stage needs them.
                Pipe nearFirstPipe = null;
                Pipe nearElbowPipe = null;
                Pipe branchPipe = null;
                XYZ nearUpPoint = null;
                XYZ branchEndPoint = null;
                Line nearFirstLine = null;
                using (Transaction trans = new Transaction(Doc, "创建管道"))
                {
                    trans.Start();
                    StringBuilder firstCath = null, firstUser = null;
                    nearFirstPipe = WaterPipe.CreateFirstPipeByConnector(Doc, systemType, curveType, level, nearConnector, nearOffsetPoint, ref firstCath, ref firstUser);
                    if (firstCath.Length > 0)
                    {
                        userMessage.AddLine(firstUser);
                        cathMessage.AddLine(firstCath);
                        return resultPipe;
                    }
                    nearUpPoint = nearOffsetPoint.UniteZ(pipeZ);
                    StringBuilder elbowCath = null, elbowUser = null;
                    nearElbowPipe = WaterPipe.CreatePipeElbow(Doc, systemType, curveType, level, nearOffsetPoint, nearUpPoint, nearFirstPipe, pipeDiameter, ref elbowCath, ref elbowUser);
                    if (elbowCath.Length > 0)
                    {
                        userMessage.AddLine(elbowUser);
                        cathMessage.AddLine(elbowCath);
                        return resultPipe;
                    }
                    nearFirstLine = nearFirstPipe.GetCurve().GetLine();
                    XYZ branchDir = null;
                    // The branch continues straight along the stub when the sink line is parallel
                    // to the valve line. Otherwise it follows the stub direction turned 90 degrees
                    // by RoteOration.
                    if (sinkLine.IsParallel(valveLine))
                    {
                        branchDir = nearFirstLine.Direction;
                    }
                    else
                    {
                        branchDir = nearFirstLine.Direction.RoteOration(90, false);
                    }
                    // A 1 ft reference line in that direction. Projecting the cold valve onto it,
                    // at pipeZ, gives the branch end, so the branch stops level with the valve.
                    // Example: a valve 0.9 ft along and 0.3 ft across gives an end 0.9 ft along.
                    Line branchRefLine = Line.CreateBound(nearOffsetPoint, nearOffsetPoint + branchDir * 1);
                    branchEndPoint = coldValvePoint.GetProject(branchRefLine).UniteZ(pipeZ);
                    StringBuilder branchCath = null, branchUser = null;
                    branchPipe = WaterPipe.CreatePipeElbow(Doc, systemType, curveType, level, nearUpPoint, branchEndPoint, nearElbowPipe, pipeDiameter, ref branchCath, ref branchUser);
                    if (branchCath.Length > 0)
                    {
                        userMessage.AddLine(branchUser);
                        cathMessage.AddLine(branchCath);
                        return resultPipe;
                    }
                    trans.Commit();
                }

                //厨房门和角阀所在的墙
                FamilyInstance kitchenDoor = kitchenRoom.GetDoors(Doc).First();
                // The kitchen's first door, its host wall line and its door line, plus the
                // boundary element nearest the cold valve. How that valve wall relates to the door
                // wall chooses the exit strategy below.
                Wall kitchenDoorWall = kitchenDoor.Host as Wall;
                Line kitchenDoorWallLine = kitchenDoorWall.GetCurve().GetLine();
                Line kitchenDoorLine = kitchenDoor.GetDoorLine();
                Dictionary<Element, Curve> kitchenElementsCurves = WaterRoom.GetRoomElementAndCurve(kitchenRoom, Doc);
                Element valveWall = null;
                Curve valveWallCurve = null;
                GetWallByPoint(coldValvePoint, kitchenElementsCurves, ref valveWall, ref valveWallCurve);
                XYZ branchDirection = branchPipe.GetCurve().GetLine().Direction;
                bool isTeeOnBranch = true;
                // The tee goes 100 mm along the branch from the riser top.
                XYZ teePoint = nearUpPoint + branchDirection * 100.MmToFoot();
                // If the branch end lies within 60 mm of that spot in plan, the tee moves 70 mm
                // past the branch end along the stub direction and is not placed on the branch.
                // Example: a 150 mm branch leaves 50 mm, so the tee moves. A 300 mm branch leaves
                // 200 mm, so it stays.
                if (branchEndPoint.UniteZ().DistanceTo(teePoint.UniteZ()) < 60.MmToFoot())
                {
                    teePoint = branchEndPoint;
                    teePoint += 70.MmToFoot() * nearFirstLine.Direction.GetNormal();
                    isTeeOnBranch = false;
                }
                XYZ outPoint = null;
                XYZ doorSidePoint = null;
                // The valve wall is parallel to the door wall, so the exit runs straight to the
                // door wall line and on by wallWidth. Example: a tee 1.5 ft from that line with
                // wallWidth 0.6 ft gives an outPoint 2.1 ft away, which is 0.6 ft past the line.
                if (valveWallCurve.GetLine().IsParallel(kitchenDoorWallLine))
                {
                    XYZ wallProjectPoint = teePoint.GetProject(kitchenDoorWallLine).UniteZ(pipeZ);
                    double outDistance = wallProjectPoint.DistanceTo(teePoint) + wallWidth;
                    outPoint = teePoint + Line.CreateBound(teePoint, wallProjectPoint).Direction.GetNormal() * outDistance;
                }
                else
                {
                    // Otherwise the exit heads for a point beside the door. doorNearPoint is the
                    // tessellated door-line point nearest the globe valve, and doorDir points from
                    // it toward the far end of the door line.
                    XYZ doorNearPoint = XYZHelp.GetNearPointByPoint(globeValuePoint, kitchenDoorLine.Tessellate().ToList());
                    XYZ doorFarPoint = WaterXyz.GetFarPointByPoint(doorNearPoint, kitchenDoorLine.Tessellate().ToList());
                    XYZ doorDir = Line.CreateBound(doorNearPoint, doorFarPoint).Direction;
                    Pipe interPipe = WaterPipe.GetInterPipe(pipes, Doc, kitchenDoorWallLine);
                    double interDistance = interPipe.GetCurve().Distance(doorNearPoint);
                    XYZ roomDir = kitchenDoorWallLine.GetVectorByRoom(kitchenRoom);
                    // The pipe that WaterPipe.GetInterPipe returns for the door wall sets the
                    // clearance. Past 210 mm from the door end, the side point sits 200 mm in.
                    // Otherwise it sits 200 mm plus that distance in. Example: 152 mm gives 352
                    // mm.
                    if (interDistance > 210.MmToFoot())
                    {
                        doorSidePoint = doorNearPoint + doorDir * 200.MmToFoot();
                    }
                    else
                    {
                        doorSidePoint = doorNearPoint + doorDir * (200.MmToFoot() + interDistance);
                    }
                    // The side point is then moved by wallWidth against the vector GetVectorByRoom
                    // gives for the door wall and this kitchen.
                    doorSidePoint += roomDir.Negate() * wallWidth;
                    XYZ valveWallDir = valveWallCurve.GetLine().GetVectorByRoom(kitchenRoom);
                    Line valveWallDirLine = Line.CreateBound(teePoint, teePoint + valveWallDir * 10);
                    // outPoint is the side point projected onto a 10 ft line from the tee along
                    // the valve wall's room vector. The exit therefore leaves the tee square to
                    // the valve wall and lines up with the side point.
                    outPoint = doorSidePoint.GetProject(valveWallDirLine).UniteZ(pipeZ);
                }

                Pipe teePipe = null;
                if (isTeeOnBranch)
                {
                    using (Transaction trans = new Transaction(Doc, "管道"))
                    {
                        trans.Start();
                        StringBuilder teeCath = null, teeUser = null;
                        // The tee sits on the branch: CreatePipeTee adds the exit pipe between
                        // outPoint and the tee, with a final argument of true.
                        teePipe = WaterPipe.CreatePipeTee(Doc, systemType, curveType, level, outPoint, teePoint, branchPipe, pipeDiameter, ref teeCath, ref teeUser, true);
                        if (teeCath.Length > 0)
                        {
                            userMessage.AddLine(teeUser);
                            cathMessage.AddLine(teeCath);
                            return resultPipe;
                        }
                        trans.Commit();
                    }
                }
                else
                {
                    XYZ doorProjectPoint = teePoint.GetProject(kitchenDoorLine);
                    // The tee was moved past the branch end. If its projection fails IsInLine for
                    // the kitchen door line, a path search builds the exit; otherwise one straight
                    // tee pipe to outPoint is enough.
                    if (!doorProjectPoint.IsInLine(kitchenDoorLine))
                    {
                        //房间里的主管作为障碍
                        List<Curve> parentPipeCurves = new List<Curve>();
                        foreach (ParentPipe parentPipe in parentPipes)
                        {
                            if (parentPipe.ParentType == ParentType.Pipe)
                            {
                                Pipe pipe = parentPipe.Element as Pipe;
                                Curve pipeCurve = pipe.GetCurve();
                                // A parent pipe counts as an obstacle when its end point 1,
                                // dropped to the boundary's height, lies inside the offset room
                                // boundary.
                                if (pipeCurve.GetEndPoint(1).UniteZ(roomBoundCurves[0].GetEvaluate().Z).IsInPolygon(roomBoundCurves, false))
                                {
                                    Line pipeLine = pipeCurve.GetLine();
                                    parentPipeCurves.Add(pipeLine);
                                }
                            }
                        }

                        //热水角阀作为障碍
                        List<Curve> hotValveBounds = new List<Curve>();
                        if (hotValve != null)
                        {
                            // The hot-water angle valve adds an obstacle. It is a 300 mm stub at
                            // level height from the valve's first inflow connector, pointing
                            // against that connector's axis, and is turned into bounds by
                            // SafePath.SetObstacleBounds with 150.
                            List<Connector> hotValveConnectors = hotValve.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
                            Connector hotValveInConnector = null;
                            foreach (Connector connector in hotValveConnectors)
                            {
                                if (connector.Direction == FlowDirectionType.In)
                                {
                                    hotValveInConnector = connector;
                                    break;
                                }
                            }
                            XYZ hotValveDir = hotValveInConnector.CoordinateSystem.BasisZ.GetNormal().Negate().GetNormal();
                            XYZ hotValveStart = hotValveInConnector.Origin.UniteZ(levelElevation);
                            XYZ hotValveEnd = hotValveStart + 300.MmToFoot() * hotValveDir.UniteZ(levelElevation);
                            Line hotValveLine = Line.CreateBound(hotValveStart, hotValveEnd);
                            hotValveBounds = SafePath.SetObstacleBounds(new List<Line>() { hotValveLine }, 150);
                        }
                        // Parent pipe lines become obstacle bounds via SafePath.SetObstacleBounds
                        // with 240.
                        List<Curve> parentPipeBounds = SafePath.SetObstacleBounds(WaterLine.GetLinesByCurves(parentPipeCurves), 240);
                        // obstaclesCurves receives only the offset room boundary. List.AddRange
                        // copies the items present now, so bounds added to roomBoundCurves
                        // afterwards are not included.
                        obstaclesCurves.AddRange(roomBoundCurves);
                        roomBoundCurves.AddRange(hotValveBounds);
                        roomBoundCurves.AddRange(parentPipeBounds);
                        // All obstacle curves are flattened to the plan level's elevation and
                        // applied to mapData by SafePath.SetMapData, which gives the obstacle map.
                        roomBoundCurves.SetCurvesZ(viewPlan.GenLevel.Elevation);
                        MapDataInfo obstacleMapData = SafePath.SetMapData(mapData, roomBoundCurves, false);

                        //门线被主管切分后取最长的一段作为目标
                        XYZ pathEndPoint = null;
                        XYZ interPoint = null;
                        // The door line is cut where the first parent pipe bound crosses it. The
                        // longest piece becomes the search target and is also returned through
                        // doorLinef.
                        foreach (Curve boundCurve in parentPipeBounds)
                        {
                            Line boundLine = boundCurve.GetLine();
                            interPoint = boundLine.UniteZ(levelElevation).GetInterPoint(kitchenDoorLine.UniteZ(levelElevation));
                            if (interPoint != null)
                                break;
                        }
                        List<Line> splitLines = kitchenDoorLine.SplitLine(new List<XYZ>() { interPoint }, 3);
                        Line longestLine = null;
                        double longestLength = double.MinValue;
                        // Keeps the longest piece. Example: a 3.0 ft door line cut at 1.0 ft gives
                        // pieces of 1.0 ft and 2.0 ft, and the 2.0 ft piece is the target.
                        foreach (Line splitLine in splitLines)
                        {
                            if (splitLine.Length > longestLength)
                            {
                                longestLength = splitLine.Length;
                                longestLine = splitLine;
                            }
                        }
                        List<Curve> targetCurves = new List<Curve>() { longestLine };
                        doorLinef = longestLine;
                        // Searches from the branch end to the target piece over the obstacle map,
                        // with RT.Manager. pathEndPoint returns where the target was reached.
                        // SetLinesFirstAndlast then pins the path's first and last lines to these
                        // two points.
                        List<AstirsLine> astirLines = Doc.GetPath(branchEndPoint, targetCurves, obstacleMapData, out pathEndPoint, 600, 200, RT.Manager);
                        List<Line> pathLines = new List<Line>();
                        foreach (AstirsLine astirsLine in astirLines)
                        {
                            Line pathLine = Line.CreateBound(astirsLine.Start, astirsLine.End);
                            pathLines.Add(pathLine);
                        }
                        WaterLine.SetLinesFirstAndlast(ref pathLines, branchEndPoint, pathEndPoint);
                        Pipe linkPipe = null;
                        using (Transaction trans = new Transaction(Doc, "创建"))
                        {
                            trans.Start();
                            // A short 20 mm link pipe from the tee point back to the branch end,
                            // in its own transaction. It is later joined to the branch and to the
                            // first path pipe by one tee.
                            linkPipe = WaterPipe.CreatePipe(Doc, systemType, curveType, level, teePoint, branchEndPoint, 20.MmToFoot());
                            trans.Commit();
                        }
                        bool hasPrevious = false;
                        Pipe previousPipe = null;
                        Pipe firstPathPipe = null;
                        // Path pipes are 20 mm and lie at the tee point's elevation. Each one is
                        // joined to the previous one by an elbow, and the first one is remembered
                        // for the tee.
                        using (Transaction trans = new Transaction(Doc, "创建"))
                        {
                            trans.Start();
                            int lineCount = pathLines.Count();
                            int index = 0;
                            List<Line> createdLines = new List<Line>();
                            foreach (Line pathLine in pathLines)
                            {
                                index++;
                                Pipe pathPipe = null;
                                // The last segment is built in reverse and 300 mm longer. backDir
                                // works out to the segment's own direction, so extendPoint lies
                                // 300 mm beyond its end. This pipe, its start and extendPoint then
                                // replace teePipe, teePoint and outPoint for the final stage.
                                if (index == lineCount)
                                {
                                    //最后一段向外延长300毫米
                                    XYZ backDir = Line.CreateBound(pathLine.GetEndPoint(1), pathLine.GetEndPoint(0)).Direction.GetNormal().Negate().GetNormal();
                                    XYZ extendPoint = pathLine.GetEndPoint(1) + 300.MmToFoot() * backDir;
                                    pathPipe = WaterPipe.CreatePipe(Doc, systemType, curveType, level, extendPoint.UniteZ(teePoint.Z), pathLine.GetEndPoint(0).UniteZ(teePoint.Z), 20.MmToFoot());
                                    teePipe = pathPipe;
                                    teePoint = pathLine.GetEndPoint(0);
                                    outPoint = extendPoint;
                                }
                                else
                                {
                                    pathPipe = WaterPipe.CreatePipe(Doc, systemType, curveType, level, pathLine.GetEndPoint(0).UniteZ(teePoint.Z), pathLine.GetEndPoint(1).UniteZ(teePoint.Z), 20.MmToFoot());
                                }
                                Curve pathPipeCurve = pathPipe.GetCurve();
                                createdLines.Add(pathPipeCurve.GetLine());
                                if (hasPrevious)
                                {
                                    // Elbow errors here stop the creation, and the transaction is
                                    // not committed.
                                    StringBuilder pathElbowCath, pathElbowUser;
                                    WaterPipe.CreateElbowInstance(Doc, pathPipe, previousPipe, out pathElbowCath, out pathElbowUser);
                                    if (pathElbowCath.Length > 0)
                                    {
                                        userMessage.AddLine(pathElbowUser);
                                        cathMessage.AddLine(pathElbowCath);
                                        return resultPipe;
                                    }
                                }
                                else
                                {
                                    firstPathPipe = pathPipe;
                                }
                                hasPrevious = true;
                                previousPipe = pathPipe;
                            }
                            // The created lines plus the link are turned into bounds with 240 and
                            // added to obstaclesCurves, so the caller can route around these
                            // pipes.
                            createdLines.Add(linkPipe.GetCurve().GetLine());
                            List<Curve> createdBounds = SafePath.SetObstacleBounds(createdLines, 240);
                            obstaclesCurves.AddRange(createdBounds);
                            // Joins the link pipe, the first path pipe and the branch with one tee
                            // before the commit.
                            MEPCurveLinkUtils.NewTeeFittingAuto(linkPipe, firstPathPipe, branchPipe);
                            trans.Commit();
                        }
                    }
                    else
                    {
                        using (Transaction trans = new Transaction(Doc, "创建管道"))
                        {
                            trans.Start();
                            StringBuilder teeCath = null, teeUser = null;
                            // The tee projects onto the door line, so one tee pipe runs from the
                            // tee point to outPoint, with a final argument of false.
                            teePipe = WaterPipe.CreatePipeTee(Doc, systemType, curveType, level, teePoint, outPoint, branchPipe, pipeDiameter, ref teeCath, ref teeUser, false);
                            if (teeCath.Length > 0)
                            {
                                userMessage.AddLine(teeUser);
                                cathMessage.AddLine(teeCath);
                                return resultPipe;
                            }
                            trans.Commit();
                        }
                    }
                }

                using (Transaction trans = new Transaction(Doc, "创建"))
                {
                    trans.Start();
                    // Walls not parallel: an elbow pipe continues from teePipe, running from the
                    // side point at pipeZ to outPoint. It becomes the returned pipe, and its run
                    // is recorded as this route's only PipePointEntity.
                    if (!valveWallCurve.GetLine().IsParallel(kitchenDoorWallLine))
                    {
                        StringBuilder outCath = null, outUser = null;
                        Pipe outPipe = WaterPipe.CreatePipeElbow(Doc, systemType, curveType, level, doorSidePoint.UniteZ(pipeZ), outPoint, teePipe, pipeDiameter, ref outCath, ref outUser);
                        if (outCath.Length > 0)
                        {
                            userMessage.AddLine(outUser);
                            cathMessage.AddLine(outCath);
                            return resultPipe;
                        }
                        resultPipe = outPipe;
                        Line outLine = Line.CreateBound(doorSidePoint, outPoint);
                        pipePointEntitys.Add(new PipePointEntity(doorSidePoint, outPoint, outLine.Direction.GetNormal(), outLine, true));
                    }
                    else
                    {
                        // Walls parallel: the tee pipe itself is returned and doorRangeIsExit is
                        // set. The recorded run goes from outPoint to teePoint.
                        resultPipe = teePipe;
                        doorRangeIsExit = true;
                        Line outLine = Line.CreateBound(outPoint, teePoint);
                        pipePointEntitys.Add(new PipePointEntity(outPoint, teePoint, outLine.Direction.GetNormal(), outLine, true));
                    }
                    trans.Commit();
                }
                // The kitchen route is built with the whole kitchen door line and the cold valve.
                routingPipe = new RoutingPipesEntity(kitchenRoom.Id, kitchenRoom, pipePointEntitys, doorRangeIsExit, kitchenDoorLine, coldValve);
            }
            catch (Exception ex)
            {
                // Any exception is recorded, for example First() on a kitchen without a sink or
                // door. Pipes from stages already committed remain in the model.
                cathMessage.AddLine($"{ex.ExceptionMessage()}");
            }
            return resultPipe;
        }

        /// <summary>
        /// 获取房间的相关所有元素和相关元素的数字
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <param name="outElementsCurves">和房间有关的元素Id和所在的线对应</param>
        /// <param name="roomEleIds">和房间有关的元素Id集合</param>
        /// <param name="roomInstances">房间里所有的族类集合</param>
        public void GetRoomEles(Document Doc, Room room, out Dictionary<Element, Curve> outElementsCurves, out List<ElementId> roomEleIds, out List<ElementId> roomInstances)
        {
            // The empty dictionary and list created here are replaced by the results of
            // GetRoomElementAndCurve and GetAllElements. Only roomEleIds is filled in this method,
            // with one id per dictionary key.
            outElementsCurves = new Dictionary<Element, Curve>();
            roomEleIds = new List<ElementId>();
            roomInstances = new List<ElementId>();
            outElementsCurves = room.GetRoomElementAndCurve(Doc);
            foreach (var pair in outElementsCurves)
            {
                roomEleIds.Add(pair.Key.Id);
            }
            roomInstances = room.GetAllElements(Doc);
        }

        /// <summary>
        /// 获取门和门所在墙的参数
        /// </summary>
        /// <param name="door"></param>
        /// <param name="outElementsCurves"></param>
        /// <param name="doorPoint"></param>
        /// <param name="doorWall"></param>
        /// <param name="doorWallcurve"></param>
        /// <param name="doorLine"></param>
        /// <param name="lineAndMembersClasses"></param>
        public void GetDoorPars(FamilyInstance door, Dictionary<Element, Curve> outElementsCurves, out XYZ doorPoint, out Wall doorWall, out Curve doorWallcurve, out Line doorLine, out List<RoomLinesAndMembersEntity> lineAndMembersClasses)
        {
            doorPoint = door.GetPoint();
            doorWall = door.Host as Wall;
            doorWallcurve = null;
            // doorWallcurve is the curve paired with the door's host wall, or null when that wall
            // is not among the room's boundary elements. The groups built at the end test each
            // curve against it for parallelism.
            foreach (var outPair in outElementsCurves)
            {
                if (outPair.Key.Id == doorWall.Id)
                {
                    doorWallcurve = outPair.Value;
                    break;
                }
            }
            doorLine = door.GetDoorLine();
            lineAndMembersClasses = new List<RoomLinesAndMembersEntity>();
            FillRoomLinesAndMembersEntity(outElementsCurves, doorWallcurve, doorWall, ref lineAndMembersClasses);
        }

        /// <summary>
        /// 获取卫生间里的具体族类
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="roomInstances"></param>
        /// <returns></returns>
        public List<FamilyInstance> GetInstances(Document Doc, List<ElementId> roomInstances)
        {
            List<FamilyInstance> instanceList = new List<FamilyInstance>();
            foreach (ElementId eleId in roomInstances)
            {
                FamilyInstance instance = Doc.GetElement(eleId) as FamilyInstance;
                string familyName = instance.Symbol.FamilyName;
                // Keeps plumbing fixtures whose family name contains 水龙头, 浴盆 or 淋浴 (faucet,
                // bathtub, shower), and pipe fittings whose family name contains 角阀-冷水. Input
                // order is kept. Every id has to resolve to a FamilyInstance, since Symbol is read
                // before the category test.
                if ((instance as Element).Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures)
                {
                    if (familyName.Contains("水龙头") || familyName.Contains("浴盆") || familyName.Contains("淋浴"))
                        instanceList.Add(instance);
                }
                if ((instance as Element).Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    if (familyName.Contains("角阀-冷水"))
                        instanceList.Add(instance);
                }
            }
            return instanceList;
        }

        /// <summary>
        /// 卫生间是否有分水器路由
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <param name="outElementsCurves">房间外皮线和对应的墙</param>
        /// <param name="roomCurves"></param>
        /// <param name="roomInstances"></param>
        /// <param name="routingPipe"></param>
        public void ToiletRouting(Document Doc, Room room, ViewPlan viewPlan, Dictionary<Element, Curve> outElementsCurves, List<Curve> roomCurves, List<ElementId> roomInstances, ref RoutingPipesEntity routingPipe)
        {
            // Routes a room from its first door. With a manifold present, the route is one
            // straight run from the manifold through FirstRounts; otherwise
            // RoutingBathAndBalconyRoom routes the fixtures. In both cases a new entity replaces
            // routingPipe.
            bool doorRangeIsExit = false; //布管线的时候，墙上是否存在族类
            FamilyInstance returnFamilyInstance = null; //最终返回的族类
            FamilyInstance door = room.GetDoors(Doc).First();
            XYZ doorPoint;
            Wall doorWall;
            Curve doorWallcurve;
            Line doorLine;
            List<RoomLinesAndMembersEntity> lineAndMembersClasses;
            GetDoorPars(door, outElementsCurves, out doorPoint, out doorWall, out doorWallcurve, out doorLine,
                out lineAndMembersClasses);
            FamilyInstance manifoldInstance = GetManifoldInstance(Doc, roomInstances);
            List<PipePointEntity> pipePointEntitys = new List<PipePointEntity>(); //返回的一整个管道集合
            if (manifoldInstance != null)
            {
                Connector manifoldConnector = manifoldInstance.GetManifoldConnector(1);
                Connector manifoldConnector2 = manifoldInstance.GetManifoldConnector(2);
                FirstRounts(manifoldInstance.GetPoint(), doorLine, doorPoint, ref pipePointEntitys);
            }
            else
            {
                List<FamilyInstance> bathInstances = GetInstances(Doc, roomInstances);
                RoutingBathAndBalconyRoom(Doc, viewPlan, room, bathInstances, doorPoint, doorWall, doorLine, outElementsCurves, lineAndMembersClasses, roomCurves, ref pipePointEntitys, ref doorRangeIsExit, ref returnFamilyInstance);
            }
            routingPipe = new RoutingPipesEntity(room.Id, room, pipePointEntitys, doorRangeIsExit, doorLine, returnFamilyInstance);
        }

        /// <summary>
        /// 开始布管
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        /// <param name="room"></param>
        /// <param name="bathInstances"></param>
        /// <param name="roomDoorPoint"></param>
        /// <param name="doorWall"></param>
        /// <param name="doorLine"></param>
        /// <param name="pipePointEntitys"></param>
        /// <param name="doorRangeIsExit"></param>
        public void RoutingBathAndBalconyRoom(Document Doc, ViewPlan viewPlan, Room room, List<FamilyInstance> bathInstances, XYZ roomDoorPoint, Wall doorWall, Line doorLine, Dictionary<Element, Curve> outElementsCurves, List<RoomLinesAndMembersEntity> lineAndMembersClasses, List<Curve> roomCurves, ref List<PipePointEntity> pipePointEntitys, ref bool doorRangeIsExit, ref FamilyInstance returnFamilyInstance)
        {
            //获取最远的设备
            FamilyInstance farInstance = null; //最远的设备
            // GetFarInstance runs first because, besides finding the farthest fixture, it sorts
            // every fixture into its wall group, and all later steps read those member lists.
            // Three cases follow. A fixture facing the door opening, a farthest fixture on a wall
            // flagged parallel, and all fixtures on other walls.
            XYZ farInstancePoint = null; //最远的点
            XYZ dir = null; //最远设备是否在同一个面上，在同一个面上的话关系应用到方向上
            GetFarInstance(Doc, bathInstances, roomDoorPoint, outElementsCurves, lineAndMembersClasses, ref farInstance, ref farInstancePoint, ref dir);

            //获取在门的墙上的设备
            FamilyInstance isOnDoorLineInstance = null; //获取在门的布管线上的设备
            XYZ onDoorLineInstancePoint = null;
            XYZ onDoorPoint = null;
            // Looks for a fixture on a flagged group other than the door wall group whose
            // connector, projected onto the door line, passes IsInLine. That fixture then takes
            // over the first run.
            IsParWallInstance(lineAndMembersClasses, doorLine, ref isOnDoorLineInstance, ref onDoorLineInstancePoint, ref onDoorPoint);
            if (isOnDoorLineInstance == null)
            {
                //门的墙上没有管道相关族
                doorRangeIsExit = false;
                returnFamilyInstance = null;

                // IsParOrVer tests whether the farthest fixture belongs to a group flagged
                // IsParOrVer. The search then runs with isExit 1, so the helpers never edit
                // entities already placed.
                bool isVer = IsParOrVer(lineAndMembersClasses, farInstance);
                if (isVer)
                {
                    //最远的管道和门在一个墙上
                    ParWallRouting2(Doc, viewPlan, roomDoorPoint, farInstancePoint, roomCurves, dir, ref pipePointEntitys, lineAndMembersClasses, room, farInstance, 1);
                }
                else
                {
                    //最远的管道和门不在一个墙上
                    //获取不在门的墙上、与门的墙平行的墙上最远的族类
                    FamilyInstance instance = null;
                    XYZ insPoint = null;
                    XYZ insDir = null;
                    double dis = double.MinValue;
                    // Otherwise takes the fixture on a flagged, non-door group that is farthest
                    // from the door in plan. insDir is the unit vector from its projection on the
                    // group's first wall to the connector, so it points away from that wall.
                    foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
                    {
                        if (lineAndMembersClass.IsParOrVer && !lineAndMembersClass.DoorOnLine)
                        {
                            if (lineAndMembersClass.MembersList != null)
                            {
                                foreach (FamilyInstance familyInstance in lineAndMembersClass.MembersList)
                                {
                                    Connector connector = familyInstance.GetInstanceConnector(1);
                                    XYZ point = connector.Origin;
                                    double newDis = point.UniteZ().DistanceTo(roomDoorPoint.UniteZ());
                                    if (newDis > dis)
                                    {
                                        dis = newDis;
                                        instance = familyInstance;
                                        insPoint = point;
                                        XYZ projectPoint = point.GetProject(Doc.GetElement(lineAndMembersClass.Walls.FirstOrDefault()).GetCurve().GetLine());
                                        insDir = Line.CreateBound(projectPoint.UniteZ(point.Z), point).Direction;
                                    }
                                }
                            }
                        }
                    }
                    if (instance != null)
                    {
                        // isExit 2 lets the snapping helpers edit entities already placed, since
                        // AlreadEntitys runs whenever isExit is not 1.
                        ParWallRouting2(Doc, viewPlan, roomDoorPoint, insPoint, roomCurves, insDir, ref pipePointEntitys, lineAndMembersClasses, room, instance, 2);
                    }
                    else
                    {
                        // No fixture qualified, so one straight run goes from the door as deep as
                        // the farthest fixture. Only fixtures in the first door-wall group then
                        // get branches, and the loop stops after that group.
                        FirstRounts(farInstancePoint, doorLine, roomDoorPoint, ref pipePointEntitys);
                        //卫生间里所有设备都和门在不同的墙上，修改第一根管道的布线
                        foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
                        {
                            if (lineAndMembersClass.DoorOnLine)
                            {
                                if (lineAndMembersClass.MembersList != null)
                                {
                                    foreach (FamilyInstance familyInstance in lineAndMembersClass.MembersList)
                                    {
                                        Connector connector = familyInstance.GetInstanceConnector(1);
                                        XYZ point = connector.Origin;
                                        if (lineAndMembersClass.DoorOnLine)
                                        {
                                            ParWallRouting(Doc, ref pipePointEntitys, point, roomCurves, lineAndMembersClasses, room, 2, true);
                                        }
                                        else
                                        {
                                            ParWallRouting(Doc, ref pipePointEntitys, point, roomCurves, lineAndMembersClasses, room, 2, false);
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                //门的线上有管道相关族
                doorRangeIsExit = true;
                returnFamilyInstance = isOnDoorLineInstance;

                //往后偏移计算
                XYZ direction = Line.CreateBound(onDoorPoint, onDoorLineInstancePoint).Direction.GetNormal();
                // Facing fixture: the first run starts wallWidth outside the door, at the
                // fixture's foot on the door line, and goes straight to the fixture.
                XYZ nEntPoint = onDoorPoint + direction.Negate() * wallWidth;
                FillPipePointEntitys(nEntPoint, onDoorLineInstancePoint, direction, true, ref pipePointEntitys);

                // The farthest fixture gets its own branch when it differs from the facing one and
                // sits on a flagged group. Every other fixture on flagged groups follows, skipping
                // those two. All these branches use isExit 1.
                if (isOnDoorLineInstance.Id != farInstance.Id) //最远的设备和门在一面上的话，不需要执行
                {
                    bool isVer = IsParOrVer(lineAndMembersClasses, farInstance);
                    if (isVer)
                    {
                        ParWallRouting(Doc, ref pipePointEntitys, farInstancePoint, roomCurves, lineAndMembersClasses, room, 1, false);
                    }
                }

                //布其他平行且共墙的族类管线
                foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
                {
                    if (lineAndMembersClass.IsParOrVer)
                    {
                        if (lineAndMembersClass.MembersList != null)
                        {
                            foreach (FamilyInstance familyInstance in lineAndMembersClass.MembersList)
                            {
                                if (familyInstance.Id == farInstance.Id || familyInstance.Id == isOnDoorLineInstance.Id)
                                    continue;
                                Connector connector = familyInstance.GetInstanceConnector(1);
                                if (lineAndMembersClass.DoorOnLine)
                                {
                                    ParWallRouting(Doc, ref pipePointEntitys, connector.Origin, roomCurves, lineAndMembersClasses, room, 1, true);
                                }
                                else
                                {
                                    ParWallRouting(Doc, ref pipePointEntitys, connector.Origin, roomCurves, lineAndMembersClasses, room, 1, false);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// 填写lineAndMembersClasses
        /// </summary>
        /// <param name="lineAndMembersClasses"></param>
        /// <param name="outElementsCurves"></param>
        /// <param name="doorWallcurve"></param>
        /// <param name="doorWall"></param>
        public void FillRoomLinesAndMembersEntity(Dictionary<Element, Curve> outElementsCurves, Curve doorWallcurve, Wall doorWall, ref List<RoomLinesAndMembersEntity> roomLinesAndMembersEntitys)
        {
            // Each boundary element not yet grouped starts a group and pulls in every other
            // element collinear with it within 0.7 mm. The group's curves are merged with
            // tolerance 0.001, and the first merged line becomes its reference line. The entity
            // receives isPar (curve parallel to the door wall curve) and isOndoorWll (group
            // contains the door wall).
            foreach (var outPair in outElementsCurves)
            {
                //相同线的合并
                bool flag = false;
                foreach (RoomLinesAndMembersEntity groupedClass in roomLinesAndMembersEntitys)
                {
                    if (groupedClass.Walls != null)
                    {
                        if (groupedClass.Walls.Contains(outPair.Key.Id))
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                // Already grouped elements are skipped, so each element joins at most one group.
                // Example: wall pieces at 0–2 ft and 2–5 ft on one line form a single group.
                if (flag)
                    continue;
                List<ElementId> walls = new List<ElementId>();
                walls.Add(outPair.Key.Id);
                List<Curve> lines = new List<Curve>();
                lines.Add(outPair.Value);
                foreach (var outPairTemp in outElementsCurves)
                {
                    if (outPair.Key.Id == outPairTemp.Key.Id)
                        continue;
                    if (outPair.Value.GetLine().IsCollinear(outPairTemp.Value.GetLine(), 0.7 / 304.8))
                    {
                        walls.Add(outPairTemp.Key.Id);
                        lines.Add(outPairTemp.Value);
                    }
                }
                JtCurve.Merge(ref lines, 0.001);
                Line maxLine = lines.First().GetLine();
                bool isPar = false;
                if (outPair.Value.GetLine().IsParallel(doorWallcurve.GetLine()))
                {
                    isPar = true;
                }
                bool isOndoorWll = false;
                if (walls.Contains(doorWall.Id))
                {
                    isOndoorWll = true;
                }
                RoomLinesAndMembersEntity lineAndMembersClass = new RoomLinesAndMembersEntity(walls, lines, maxLine, null, null, isPar, isOndoorWll); //存线和族类对应
                roomLinesAndMembersEntitys.Add(lineAndMembersClass);
            }
        }

        /// <summary>
        /// Passes over the fixtures once. It tracks the fixture whose connector 1 is farthest from
        /// the door in plan, and adds each fixture to the group of its nearest boundary element.
        /// dir is recomputed whenever a fixture joins the group that holds the farthest fixture so
        /// far, and stays null otherwise.
        /// </summary>
        public void GetFarInstance(Document Doc, List<FamilyInstance> bathInstances, XYZ bathRoomDoorPoint, Dictionary<Element, Curve> outElementsCurves, List<RoomLinesAndMembersEntity> lineAndMembersClasses, ref FamilyInstance farInstance, ref XYZ farInstancePoint, ref XYZ dir)
        {
            double distance = double.MinValue;
            foreach (var familyInstance in bathInstances)
            {
                Connector connector = familyInstance.GetInstanceConnector(1);
                XYZ point = connector.Origin;
                double newDis = point.UniteZ().DistanceTo(bathRoomDoorPoint.UniteZ());
                // Strict > keeps the earlier fixture on ties. Example: connectors 2.0 ft and 3.5
                // ft from the door leave the 3.5 ft one as farInstance.
                if (newDis > distance)
                {
                    distance = newDis;
                    farInstance = familyInstance;
                    farInstancePoint = point;
                }
                Element returnElement = null;
                Curve returnCurve = null;
                GetWallByPoint(point, outElementsCurves, ref returnElement, ref returnCurve);
                foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
                {
                    if (lineAndMembersClass.Walls.Contains(returnElement.Id))
                    {
                        // MembersList and MembersIdsList are created and extended together, so id
                        // lookups elsewhere match the instance list.
                        if (lineAndMembersClass.MembersList == null)
                        {
                            List<FamilyInstance> initList = new List<FamilyInstance>();
                            initList.Add(familyInstance);
                            lineAndMembersClass.MembersList = initList;
                            List<ElementId> eInit = new List<ElementId>();
                            eInit.Add(familyInstance.Id);
                            lineAndMembersClass.MembersIdsList = eInit;
                        }
                        else
                        {
                            lineAndMembersClass.MembersList.Add(familyInstance);
                            lineAndMembersClass.MembersIdsList.Add(familyInstance.Id);
                        }
                        if (lineAndMembersClass.MembersList != null)
                        {
                            if (lineAndMembersClass.MembersIdsList.Contains(farInstance.Id))
                            {
                                //如果这条线上有最远的设备，计算方向
                                XYZ farInstancePointOnMaxLine = point.GetProject(Doc.GetElement(lineAndMembersClass.Walls.FirstOrDefault()).GetCurve().GetLine());
                                dir = Line.CreateBound(farInstancePointOnMaxLine.UniteZ(point.Z), point).Direction.GetNormal();
                            }
                        }
                    }
                }
            }
        }

        //根据一个点获取墙
        public void GetWallByPoint(XYZ point, Dictionary<Element, Curve> outWallsCurves, ref Element returnElement, ref Curve returnCurve)
        {
            // Nearest element by Curve.Distance. Strict < lets the first element win ties, and an
            // empty dictionary leaves both ref outputs unchanged.
            double distance = double.MaxValue;
            foreach (var outWallPair in outWallsCurves)
            {
                double newDis = outWallPair.Value.Distance(point);
                if (newDis < distance)
                {
                    distance = newDis;
                    returnElement = outWallPair.Key;
                    returnCurve = outWallPair.Value;
                }
            }
        }

        /// <summary>
        /// 找到房间里的分水器
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="roomInstances"></param>
        /// <returns></returns>
        public FamilyInstance GetManifoldInstance(Document Doc, List<ElementId> roomInstances)
        {
            // Returns the first element, in list order, whose category is mechanical equipment and
            // whose family name contains 分水器 (manifold), or null when there is none. Every id has
            // to resolve to a FamilyInstance, since Category is read through it.
            FamilyInstance manifoldInstance = null;
            foreach (ElementId eleId in roomInstances)
            {
                FamilyInstance instance = Doc.GetElement(eleId) as FamilyInstance;
                if ((instance as Element).Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment)
                {
                    string familyName = instance.Symbol.FamilyName;
                    if (familyName.Contains("分水器"))
                    {
                        manifoldInstance = instance;
                        break;
                    }
                }
            }
            return manifoldInstance;
        }

        /// <summary>
        /// 是否和门平行的墙上的设备
        /// </summary>
        /// <param name="lineAndMembersClasses"></param>
        /// <param name="doorLine"></param>
        /// <param name="isOnDoorLineInstance">在门的线上的族类</param>
        /// <param name="onDoorLineInstancePoint"></param>
        /// <param name="onDoorPoint">门的线上的设备往门上做归纳的点，参考这个点偏移出当前墙上的其他设备线</param>
        public void IsParWallInstance(List<RoomLinesAndMembersEntity> lineAndMembersClasses, Line doorLine, ref FamilyInstance isOnDoorLineInstance, ref XYZ onDoorLineInstancePoint, ref XYZ onDoorPoint)
        {
            // Only groups that are not the door wall group and are flagged IsParOrVer are scanned.
            // Connectors are first moved to the door line's height, so the projection is a plan
            // test. The nested flags stop every loop at the first hit. Without a hit, the ref
            // outputs keep their incoming values.
            foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
            {
                bool flag = false;
                //是否和门在同一个墙上的管线
                if (lineAndMembersClass.DoorOnLine == false)
                {
                    //是和门平行或垂直的墙
                    if (lineAndMembersClass.IsParOrVer)
                    {
                        if (lineAndMembersClass.MembersList != null)
                        {
                            foreach (FamilyInstance familyInstance in lineAndMembersClass.MembersList)
                            {
                                Connector connector = familyInstance.GetInstanceConnector(1);
                                XYZ point = connector.Origin.UniteZ(doorLine.GetEvaluate().Z);
                                XYZ projectPoint = point.GetProject(doorLine);
                                if (projectPoint.IsInLine(doorLine))
                                {
                                    isOnDoorLineInstance = familyInstance;
                                    onDoorLineInstancePoint = point;
                                    onDoorPoint = projectPoint;
                                    flag = true;
                                    break;
                                }
                            }
                            if (flag)
                                break;
                        }
                    }
                    if (flag)
                        break;
                }
                if (flag)
                    break;
            }
        }

        /// <summary>
        /// 最远设备是否也和门在同一个墙上
        /// </summary>
        /// <param name="lineAndMembersClasses"></param>
        /// <param name="familyInstance"></param>
        /// <returns></returns>
        public bool IsParOrVer(List<RoomLinesAndMembersEntity> lineAndMembersClasses, FamilyInstance familyInstance)
        {
            // True when any group flagged IsParOrVer lists the instance among its member ids.
            // Groups without members are skipped.
            bool isVer = false;
            foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
            {
                if (lineAndMembersClass.IsParOrVer)
                {
                    if (lineAndMembersClass.MembersList != null)
                    {
                        if (lineAndMembersClass.MembersIdsList.Contains(familyInstance.Id))
                        {
                            isVer = true;
                            break;
                        }
                    }
                }
            }
            return isVer;
        }

        /// <summary>
        /// Appends one run. The line always goes from stPoint to enPoint, while direction is stored
        /// as given and can differ from the line's own direction, as in FirstRounts. Callers pass
        /// true for the run that starts at a door. Line.CreateBound rejects coincident points, so
        /// the two points have to differ.
        /// </summary>
        public void FillPipePointEntitys(XYZ stPoint, XYZ enPoint, XYZ direction, bool falg, ref List<PipePointEntity> pipePointEntitys)
        {
            Line nLine = Line.CreateBound(stPoint, enPoint); //此时方向就是改变的方向
            PipePointEntity pipePointEntity = new PipePointEntity(stPoint, enPoint, direction, nLine, falg);
            pipePointEntitys.Add(pipePointEntity);
        }

        /// <summary>
        /// 卫生间管道布线
        /// </summary>
        /// <param name="instancePoint"></param>
        /// <param name="doorLine"></param>
        /// <param name="bathRoomDoorPoint"></param>
        /// <param name="pipePointEntitys"></param>
        public void FirstRounts(XYZ instancePoint, Line doorLine, XYZ bathRoomDoorPoint, ref List<PipePointEntity> pipePointEntitys)
        {
            //设备点和门垂直相交的点
            XYZ projectPoint = instancePoint.GetProject(doorLine).UniteZ(instancePoint.Z);
            // Builds a run perpendicular to the door line through the door point, from wallWidth
            // behind the door to as deep as the instance lies from the door line. Example: an
            // instance 2.5 ft from the line with wallWidth 0.6 ft gives a 3.1 ft run starting 0.6
            // ft outside.
            Line vLine = Line.CreateBound(projectPoint, instancePoint);
            XYZ direction = vLine.Direction.GetNormal();
            XYZ orientationPointEnd = bathRoomDoorPoint + direction.Negate() * wallWidth;
            XYZ orientationPoint2 = bathRoomDoorPoint + direction * vLine.Length;
            FillPipePointEntitys(orientationPointEnd, orientationPoint2, direction, true, ref pipePointEntitys);
        }

        /// <summary>
        /// 平行路由
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        /// <param name="bathRoomDoorPoint"></param>
        /// <param name="farInstancePoint"></param>
        /// <param name="roomCurves"></param>
        /// <param name="farInstanceDir"></param>
        /// <param name="pipePointEntitys"></param>
        /// <param name="lineAndMembersClasses"></param>
        /// <param name="room"></param>
        /// <param name="farInstance"></param>
        /// <param name="isExit"></param>
        public void ParWallRouting2(Document Doc, ViewPlan viewPlan, XYZ bathRoomDoorPoint, XYZ farInstancePoint, List<Curve> roomCurves, XYZ farInstanceDir, ref List<PipePointEntity> pipePointEntitys, List<RoomLinesAndMembersEntity> lineAndMembersClasses, Room room, FamilyInstance farInstance, int isExit)
        {
            // Routes from the door to the farthest fixture, then branches to the remaining
            // fixtures. Both ends are set to GsPipesCmd.Z so the path search works in one plane.
            if (pointGroupsUtil == null)
            {
                pointGroupsUtil = Doc.GetMapData(viewPlan, roomCurves, getMinWallWidthByRoomsutil);
            }
            List<Line> newCurves = new List<Line>();
            bathRoomDoorPoint = bathRoomDoorPoint.UniteZ(GsPipesCmd.Z);
            farInstancePoint = farInstancePoint.UniteZ(GsPipesCmd.Z);

            //双方各自计算第一步
            List<AstirsLine> astirLines = Doc.GetPath(bathRoomDoorPoint, farInstancePoint, pointGroupsUtil,
                getMinWallWidthByRoomsutil, RT.NotManager);
            List<AstirsLine> astirLines2 = Doc.GetPath(farInstancePoint, bathRoomDoorPoint, pointGroupsUtil,
                getMinWallWidthByRoomsutil, RT.NotManager);

            //比较第一步搜索的长度
            int num = astirLines.Count;
            int num2 = astirLines2.Count;
            // Both search directions are tried, and the one with fewer segments is kept. On a tie
            // the reverse search (fixture to door) is used through GetNewLines2. Example: 4
            // segments forward and 3 backward keep the backward path.
            if (num > num2 || num == num2) //targetAstir搜索的比astir短或相同,反向转置
            {
                newCurves = astirLines2.GetNewLines2();
            }
            else if (num < num2)
            {
                newCurves = astirLines.GetNewLines();
            }

            // The path is anchored at the door point. Its start is then pushed back by wallWidth
            // along the first segment, so the run begins behind the door wall.
            newCurves.FirstOrDefault().SetLinesByFirst(newCurves, bathRoomDoorPoint);
            Line firstLine = newCurves.First();

            //布点，根据第一条线的第二个点得到第二个点
            XYZ secondPoint = firstLine.GetEndPoint(0) + firstLine.Direction.Negate() * wallWidth;
            firstLine.SetLinesByFirst(newCurves, secondPoint);
            Line lastLine = newCurves.Last();
            // Turning farInstanceDir by 90 degrees gives a line through the fixture along its
            // wall. The last segment's end is projected onto this line, so the route ends level
            // with the fixture.
            XYZ targetOrientation = farInstanceDir.RoteOration(90, false);
            Line onFandWLine = Line.CreateBound(farInstancePoint, farInstancePoint + targetOrientation * 1);
            XYZ thirdPoint = lastLine.GetEndPoint(0);
            XYZ lastPoint = lastLine.GetEndPoint(1).GetProject(onFandWLine).UniteZ(thirdPoint.Z);
            lastLine.SetLinesByLast(newCurves, lastPoint);

            //是否是正确的线
            IsCurvesCorrect(newCurves, lineAndMembersClasses, room, ref pipePointEntitys, isExit);

            // Only the first segment is passed true. Later edits of the route look for that flag
            // on its first run.
            for (int i = 0; i < newCurves.Count; i++)
            {
                Line line = newCurves[i];
                if (i == 0)
                {
                    FillPipePointEntitys(line.GetEndPoint(0), line.GetEndPoint(1), line.Direction, true,
                        ref pipePointEntitys);
                }
                else
                {
                    FillPipePointEntitys(line.GetEndPoint(0), line.GetEndPoint(1), line.Direction, false,
                        ref pipePointEntitys);
                }
            }

            // When the last segment runs along farInstanceDir, the fixture is reached head-on, and
            // an extra branch from the fixture to the runs already placed is searched.
            if (lastLine.Direction.GetNormal().IsVectorsEqual(farInstanceDir)) //最后的设备是垂直的情况
            {
                ParWallRouting(Doc, ref pipePointEntitys, farInstancePoint, roomCurves, lineAndMembersClasses, room, isExit, false);
            }

            // Every other fixture on flagged groups gets a branch. Those in the door wall group
            // target only the first run; the others target every run placed so far.
            foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
            {
                if (lineAndMembersClass.IsParOrVer)
                {
                    if (lineAndMembersClass.MembersList != null)
                    {
                        foreach (FamilyInstance familyInstance in lineAndMembersClass.MembersList)
                        {
                            if (familyInstance.Id == farInstance.Id)
                                continue;
                            Connector connector = familyInstance.GetInstanceConnector(1);
                            if (lineAndMembersClass.DoorOnLine)
                            {
                                ParWallRouting(Doc, ref pipePointEntitys, connector.Origin, roomCurves, lineAndMembersClasses, room, isExit, true);
                            }
                            else
                            {
                                ParWallRouting(Doc, ref pipePointEntitys, connector.Origin, roomCurves, lineAndMembersClasses, room, isExit, false);
                            }
                        }
                    }
                }
            }
        }

        //布其他平行于管线的族类
        public void ParWallRouting(Document Doc, ref List<PipePointEntity> pipePointEntitys, XYZ stPoint, List<Curve> boundCurves, List<RoomLinesAndMembersEntity> lineAndMembersClasses, Room room, int isExit, bool isOnDoorWall)
        {
            // Routes a branch from a fixture back to the runs already placed. On the door wall
            // only the first entity's line is a target; elsewhere every placed line is. The search
            // ends on one of these curves.
            List<Curve> obstcleCurves = new List<Curve>();
            if (isOnDoorWall) //如果布线的地方在门的墙上，只将门的墙作为障碍线
            {
                obstcleCurves.Add(pipePointEntitys.First().Line);
            }
            else //如果在其他的墙上，将已布的所有线作为障碍线
            {
                foreach (PipePointEntity pipe in pipePointEntitys)
                {
                    obstcleCurves.Add(pipe.Line);
                }
            }
            // This plan view, found by name, is used only when the shared map has not been built
            // yet.
            ViewPlan pPipeViewPlan = room.GetViewPlan(Doc, null, "给排水建模平面");
            List<Line> newCurves = new List<Line>();
            // Targets are moved to the height of the first boundary curve, so the search runs in
            // one plane.
            double z = boundCurves.First().GetLine().GetEvaluate().Z;
            obstcleCurves.SetCurvesZ(z);
            if (pointGroupsUtil == null)
            {
                pointGroupsUtil = Doc.GetMapData(pPipeViewPlan, boundCurves, getMinWallWidthByRoomsutil);
            }
            List<AstirsLine> astirLines = Doc.GetPath(stPoint.UniteZ(z), obstcleCurves, pointGroupsUtil, out XYZ secStPoint, getMinWallWidthByRoomsutil,
                200, RT.NotManager);
            // Walks the path from its last segment to its first, reversing each, so the branch
            // reads from the existing run toward the fixture. Segments shorter than the grid value
            // plus 20 mm are dropped. Example: with 100, a 110 mm segment is dropped and a 130 mm
            // one kept.
            for (int i = astirLines.Count; i > 0; i--)
            {
                AstirsLine astirsLine = astirLines[i - 1];
                if (astirsLine.Length < (getMinWallWidthByRoomsutil + 20).MmToFoot())
                    continue;
                newCurves.Add(Line.CreateBound(astirsLine.End, astirsLine.Start));
            }
            // The helpers run in sequence on the same list: snap the first segment onto an
            // existing run, bend the last segment through the fixture, then move segments off the
            // wall lines.
            UpdateFirstLine(newCurves, obstcleCurves, ref pipePointEntitys, isExit);
            UpdateLines(newCurves.LastOrDefault(), newCurves, stPoint, ref pipePointEntitys, isExit);
            IsCurvesCorrect(newCurves, lineAndMembersClasses, room, ref pipePointEntitys, isExit);
            foreach (Line line in newCurves)
            {
                FillPipePointEntitys(line.GetEndPoint(0), line.GetEndPoint(1), line.Direction, false,
                    ref pipePointEntitys);
            }
        }

        /// <summary>
        /// 更新第一条线
        /// </summary>
        /// <param name="newCurves"></param>
        /// <param name="oldCurves"></param>
        /// <param name="pipePointEntitys"></param>
        /// <param name="isExit"></param>
        public void UpdateFirstLine(List<Line> newCurves, List<Curve> oldCurves, ref List<PipePointEntity> pipePointEntitys, int isExit)
        {
            // Snaps the start of the new first segment onto the existing curve it touches. A curve
            // matches when one of its tessellation points lies within twice the grid value in mm
            // of that start in plan, for example 200 mm for 100. Failing that, it matches when the
            // curve itself is that close.
            Line proFirstLine = newCurves.FirstOrDefault(); //得到新的第一条线
            XYZ proFirstLineStPoint = proFirstLine.GetEndPoint(0).UniteZ();
            Line tg = null;
            XYZ tgp = null;
            foreach (Curve curve in oldCurves)
            {
                bool flag = false;
                foreach (XYZ tessellatePoint in curve.Tessellate())
                {
                    double num = tessellatePoint.UniteZ().DistanceTo(proFirstLineStPoint);
                    if (num <= (getMinWallWidthByRoomsutil * 2).MmToFoot())
                    {
                        tg = curve.GetLine();
                        tgp = tessellatePoint;
                        flag = true;
                        break;
                    }
                }
                if (flag)
                    break;
            }
            if(tg == null)
            {
                //未得到线
                foreach (Curve curve in oldCurves)
                {
                    if (curve.Distance(proFirstLineStPoint.UniteZ(curve.GetEvaluate().Z)) <=
                        (getMinWallWidthByRoomsutil * 2).MmToFoot())
                    {
                        tg = curve.GetLine();
                        break;
                    }
                }
            }

            // The start is replaced by its projection onto the matched curve's line. If isExit is
            // not 1 and a tessellation point matched, AlreadEntitys moves an end of the entity
            // ending at that curve's end point 1 to the projection.
            if (tg != null)
            {
                XYZ projectPoint = proFirstLineStPoint.GetProject(tg).UniteZ(proFirstLineStPoint.Z);
                newCurves.Remove(proFirstLine);
                Line nFirstLine = Line.CreateBound(projectPoint, proFirstLine.GetEndPoint(1));
                newCurves.Insert(0, nFirstLine);
                XYZ trueEnPoint = tg.GetEndPoint(1);
                if (!(isExit == 1))
                {
                    if(tgp != null)
                        AlreadEntitys(ref pipePointEntitys, trueEnPoint, tgp, projectPoint);
                }
            }
        }

        /// <summary>
        /// 反转后更新原来的线
        /// </summary>
        /// <param name="line"></param>
        /// <param name="getLines"></param>
        /// <param name="placeXyz">要布置到规定的地方</param>
        /// <param name="pipePointEntitys"></param>
        public void UpdateLines(Line line, List<Line> getLines, XYZ placeXyz, ref List<PipePointEntity> pipePointEntitys, int isExit)
        {
            // Bends the given segment so it passes through placeXyz. The segment is shifted
            // sideways by the offset from placeXyz's foot on it to placeXyz, and made to end at
            // placeXyz. Example: segment (0,0)→(0,3) with placeXyz (1,3) becomes (1,0)→(1,3).
            XYZ projectionPoint = placeXyz.GetProject(line).UniteZ(placeXyz.Z); //要布线的管道在门墙上的投影点
            XYZ firstPoint = line.GetEndPoint(0);
            XYZ newPoint = null;
            XYZ newPoint2 = null;
            if (projectionPoint.IsEqual(placeXyz)) //是垂直的线
            {
                newPoint = firstPoint;
                newPoint2 = placeXyz.UniteZ(firstPoint.Z);
            }
            else
            {
                Line pline = Line.CreateBound(projectionPoint, placeXyz);
                newPoint = firstPoint + pline.Direction * pline.Length;
                newPoint2 = placeXyz.UniteZ(firstPoint.Z);
            }
            Line nl = null;
            // The segment ending at the old start is re-ended at the new start, so the path stays
            // connected. If no segment ends there and isExit is not 1, a placed entity touching
            // that point is moved instead.
            foreach (Line newCurve in getLines)
            {
                if (newCurve.GetEndPoint(1).IsAlmostEqualTo(firstPoint))
                {
                    nl = newCurve;
                    break;
                }
            }
            if (nl != null)
            {
                getLines.Remove(nl);
                Line pline = Line.CreateBound(nl.GetEndPoint(0), newPoint);
                getLines.Add(pline);
            }
            else
            {
                if (!(isExit == 1))
                {
                    AlreadEntitys(ref pipePointEntitys, firstPoint, firstPoint, newPoint);
                }
            }
            // Rebuilt segments are appended in turn, the neighbour first and the bent segment
            // last. This keeps the order when the neighbour was second to last.
            getLines.Remove(line);
            Line nLine = Line.CreateBound(newPoint, newPoint2);
            getLines.Add(nLine);
        }

        /// <summary>
        /// 调整线集合设计出来和原始的线一样
        /// </summary>
        /// <param name="newCurves"></param>
        /// <param name="lineAndMembersClasses"></param>
        /// <param name="room"></param>
        /// <param name="pipePointEntitys"></param>
        /// <param name="isExit"></param>
        public void IsCurvesCorrect(List<Line> newCurves, List<RoomLinesAndMembersEntity> lineAndMembersClasses, Room room, ref List<PipePointEntity> pipePointEntitys, int isExit)
        {
            // Repeatedly finds the first new segment that is parallel to a group's line and within
            // 100 mm of it (100/304.8 ft), and hands it to MoveLine. The loop ends once a full
            // pass finds no such segment. Example: a segment 50 mm from a wall line is moved, then
            // checked again.
            while (true)
            {
                Line tgLine = null; //移动的目标线
                Line baseLine = null; //平行的墙上的原始线
                bool flag = false;
                foreach (Line lines in newCurves)
                {
                    flag = false;
                    foreach (RoomLinesAndMembersEntity lineAndMembersClass in lineAndMembersClasses)
                    {
                        if (lines.IsParallel(lineAndMembersClass.Line))
                        {
                            double dis = lines.GetDistance(lineAndMembersClass.Line);
                            if (dis <= 100 / 304.8)
                            {
                                tgLine = lines;
                                baseLine = lineAndMembersClass.Line;
                                flag = true;
                                break;
                            }
                        }
                    }
                    if (flag)
                        break;
                }

                if(tgLine != null)
                    MoveLine(newCurves, tgLine, baseLine, room, ref pipePointEntitys, isExit); //目标线要移动到原线的位置上
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 原始管道集合修改
        /// </summary>
        /// <param name="pipePointEntitys"></param>
        /// <param name="en"></param>
        /// <param name="oldXyz"></param>
        /// <param name="proFirstLineStPoint"></param>
        public void AlreadEntitys(ref List<PipePointEntity> pipePointEntitys, XYZ en, XYZ oldXyz, XYZ proFirstLineStPoint)
        {
            // Edits only the first entity whose End equals en. Its Start becomes the new point
            // when it equals oldXyz; otherwise its End does. Its line is rebuilt and its direction
            // left as is. With no match the list is unchanged.
            foreach (PipePointEntity pipePointEntity in pipePointEntitys)
            {
                if (pipePointEntity.End.IsEqual(en))
                {
                    if (pipePointEntity.Start.IsEqual(oldXyz))
                    {
                        pipePointEntity.Start = proFirstLineStPoint;
                    }
                    else
                    {
                        pipePointEntity.End = proFirstLineStPoint;
                    }
                    Line reLine = Line.CreateBound(pipePointEntity.Start, pipePointEntity.End);
                    pipePointEntity.Line = reLine;
                    break;
                }
            }
        }

        /// <summary>
        /// 移动线
        /// </summary>
        /// <param name="getLines"></param>
        /// <param name="line">需要移动的线</param>
        /// <param name="baseline">以此线的方向修改</param>
        /// <param name="room"></param>
        /// <param name="pipePointEntitys">原始线</param>
        /// <param name="isExit"></param>
        public void MoveLine(List<Line> getLines, Line line, Line baseline, Room room, ref List<PipePointEntity> pipePointEntitys, int isExit)
        {
            // Shifts the segment 200 mm (200/304.8 ft) along the vector GetVectorByRoom gives for
            // baseline and this room. Example: with that vector +Y, a segment at y=0 moves to
            // y≈0.656 ft.
            XYZ baseDir = baseline.GetVectorByRoom(room); //基准线围绕房间的方向
            XYZ stPoint = line.GetEndPoint(0);
            XYZ enPoint = line.GetEndPoint(1);
            XYZ newStPoint = stPoint + baseDir * (200 / 304.8);
            XYZ newEnPoint = enPoint + baseDir * (200 / 304.8);
            Line newStPointLine = null; //需要被延长的线1
            XYZ newStPointLinePoint = null;
            // Finds a neighbour touching the old start at either end, and below one touching the
            // old end. Each is rebuilt from its far end to the moved point, so a neighbour that
            // started at the shared point comes back reversed. All rebuilt lines go to the end of
            // the list.
            foreach (Line newCurve in getLines)
            {
                if (newCurve.IsEqual(line, 0.01))
                    continue;
                newStPointLine = newCurve;
                if (newCurve.GetEndPoint(1).IsAlmostEqualTo(stPoint))
                {
                    newStPointLinePoint = newCurve.GetEndPoint(0);
                    break;
                }
                if (newCurve.GetEndPoint(0).IsAlmostEqualTo(stPoint))
                {
                    newStPointLinePoint = newCurve.GetEndPoint(1);
                    break;
                }
            }

            Line newEnPointLine = null; //需要被延长的线2
            XYZ newEnPointLinePoint = null;
            foreach (Line newCurve in getLines)
            {
                if (newCurve.IsEqual(line, 0.01))
                    continue;
                newEnPointLine = newCurve;
                if (newCurve.GetEndPoint(1).IsAlmostEqualTo(enPoint))
                {
                    newEnPointLinePoint = newCurve.GetEndPoint(0);
                    break;
                }
                if (newCurve.GetEndPoint(0).IsAlmostEqualTo(enPoint))
                {
                    newEnPointLinePoint = newCurve.GetEndPoint(1);
                    break;
                }
            }

            if (newStPointLinePoint != null)
            {
                getLines.Remove(newStPointLine);
                Line line1 = Line.CreateBound(newStPointLinePoint, newStPoint);
                getLines.Add(line1);
            }
            if (newEnPointLinePoint != null)
            {
                getLines.Remove(newEnPointLine);
                Line line1 = Line.CreateBound(newEnPointLinePoint, newEnPoint);
                getLines.Add(line1);
            }

            //如果管道布置的线在门所在的墙上，做和门墙一样的处理
            if (!(isExit == 1))
            {
                // Only the old start is passed on, so a placed entity ending there follows the
                // move, while the old end gets no such edit.
                AlreadEntitys(ref pipePointEntitys, stPoint, stPoint, newStPoint);
            }
            getLines.Remove(line);
            Line sLine = Line.CreateBound(newStPoint, newEnPoint);
            getLines.Add(sLine);
        }

        /// <summary>
        /// 修改卫生间的管道进行适配
        /// </summary>
        /// <param name="routingPipes"></param>
        /// <param name="line"></param>
        public void UpdateToileAlreadyRout(ref RoutingPipesEntity routingPipes, Line line)
        {
            // Moves the start of the first entity whose IsNeedLine is set onto the line by
            // projection, then back by wallWidth against that entity's direction. Its end and
            // direction stay, and later entities are untouched.
            List<PipePointEntity> ePipes = routingPipes.PipePoints;
            foreach (PipePointEntity pipe in ePipes)
            {
                if (pipe.IsNeedLine)
                {
                    XYZ point = pipe.Start.GetProject(line);
                    point += pipe.Direction.Negate() * wallWidth;
                    pipe.Start = point;
                    pipe.Line = Line.CreateBound(point, pipe.End);
                    break;
                }
            }
        }

        /// <summary>
        /// 是否水平或者垂直，是的话用下边这种方法计算最大的管线
        /// </summary>
        /// <param name="instancePoint"></param>
        /// <param name="routingPipe"></param>
        /// <param name="line"></param>
        /// <param name="isManifoldInstance"></param>
        /// <param name="isVector"></param>
        public void UpdateToileAlreadyRout2(XYZ instancePoint, ref RoutingPipesEntity routingPipe, Line line, bool isManifoldInstance, bool isVector)
        {
            //计算路由线的起点和延伸方向
            XYZ projectPoint = instancePoint.GetProject(line).UniteZ(instancePoint.Z);
            XYZ firstPoint = null;
            // vLine runs from the instance's foot on the line to the instance, so it is
            // perpendicular to the line. intersectionPoint is the point GetEvaluate gives on that
            // line.
            Line vLine = Line.CreateBound(projectPoint, instancePoint);
            XYZ intersectionPoint = line.GetEvaluate(); //门的墙的线的某一点
            XYZ secondPoint = null;

            List<PipePointEntity> pipes = routingPipe.PipePoints;
            foreach (PipePointEntity pipe in pipes)
            {
                if (pipe.IsNeedLine)
                {
                    // Only the first entity with IsNeedLine set is reworked, around the foot of
                    // its start on vLine.
                    XYZ stPoint = pipe.Start.GetProject(vLine);
                    firstPoint = stPoint;
                    if (isVector)
                    {
                        pipe.Start = stPoint;
                        pipe.Line = Line.CreateBound(stPoint, pipe.End);
                    }
                    else
                    {
                        // With a manifold, if the instance's foot fails IsInLine, the new start is
                        // shifted by the vector from that foot to intersectionPoint.
                        if (isManifoldInstance)
                        {
                            if (!projectPoint.IsInLine(line))
                            {
                                Line pLine = Line.CreateBound(projectPoint, intersectionPoint);
                                firstPoint += pLine.Direction * pLine.Length;
                            }
                            pipe.Start = firstPoint;
                            pipe.Line = Line.CreateBound(firstPoint, pipe.End);
                        }
                        else
                        {
                            // Without a manifold the entity is reversed: it now starts at its old
                            // end and runs to the foot. Unless that foot is the instance point, it
                            // is cut 150 mm short, and an extra run is added that ends 150 mm
                            // short of the instance on the same side.
                            pipe.Start = pipe.End;
                            pipe.Line = Line.CreateBound(pipe.Start, stPoint);
                            pipe.Direction = pipe.Line.Direction;
                            if (!stPoint.IsEqual(instancePoint))
                            {
                                XYZ sp = stPoint.GetExtendPoint(pipe.Direction.Negate(), 150.MmToFoot());
                                pipe.End = sp;
                                pipe.Line = Line.CreateBound(pipe.Start, sp);
                                FillPipePointEntitys(sp, instancePoint.GetExtendPoint(pipe.Direction.Negate(), 150.MmToFoot()), vLine.Direction.GetNormal(), false, ref pipes);
                            }
                            else
                            {
                                pipe.End = stPoint;
                            }
                        }
                    }
                    //对门进行计算
                    pipe.IsNeedLine = false;
                    // The flag is cleared so later searches skip this entity. When the foot lies
                    // off the line, secondPoint is intersectionPoint's foot on the reworked run.
                    if (!projectPoint.IsInLine(line))
                    {
                        secondPoint = intersectionPoint.GetProject(pipe.Line);
                    }
                    break;
                }
            }

            XYZ nResultPoint = null;
            // The new door run starts wallWidth behind the line: at intersectionPoint when the
            // foot lies off the line, and at the foot itself otherwise.
            if (!projectPoint.IsInLine(line))
            {
                nResultPoint = intersectionPoint + vLine.Direction.Negate() * wallWidth;
            }
            else
            {
                nResultPoint = projectPoint + vLine.Direction.Negate() * wallWidth;
            }

            // The new run is passed true. With a manifold it ends at the reworked start and
            // doorRangeIsExit becomes false. Without one it ends at secondPoint or at the
            // instance, and doorRangeIsExit becomes true.
            if (isManifoldInstance)
            {
                routingPipe.DoorRangeIsExit = false;
                FillPipePointEntitys(nResultPoint, firstPoint, vLine.Direction.GetNormal(), true, ref pipes);
            }
            else
            {
                routingPipe.DoorRangeIsExit = true;
                if (!projectPoint.IsInLine(line))
                {
                    FillPipePointEntitys(nResultPoint, secondPoint, vLine.Direction.GetNormal(), true, ref pipes);
                }
                else
                {
                    FillPipePointEntitys(nResultPoint, instancePoint, vLine.Direction.GetNormal(), true, ref pipes);
                }
            }

        }

        /// <summary>
        /// 用第二做法（先根据门画好管道，再排水）
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        /// <param name="balconyRoomDoor"></param>
        /// <param name="balconyRoom"></param>
        /// <param name="bathInstances"></param>
        /// <param name="outElementsCurves"></param>
        /// <param name="roomCurves"></param>
        /// <param name="pipePointEntitys"></param>
        /// <param name="routingPipe"></param>
        public void BalconyRoomRout(Document Doc, ViewPlan viewPlan, FamilyInstance balconyRoomDoor, Room balconyRoom, List<FamilyInstance> bathInstances, Dictionary<Element, Curve> outElementsCurves, List<Curve> roomCurves, List<PipePointEntity> pipePointEntitys, ref RoutingPipesEntity routingPipe)
        {
            // Routes the balcony and then carries the route to another door of the room on the
            // other side of the chosen door. thisRoom is whichever side of that door is not the
            // balcony.
            Room thisRoom = null; //另一个封闭生活阳台的房间
            Room toTempRoom = balconyRoomDoor.ToRoom;
            Room fromTempRoom = balconyRoomDoor.FromRoom;
            if (toTempRoom.Id == balconyRoom.Id)
            {
                thisRoom = fromTempRoom;
            }
            else
            {
                thisRoom = toTempRoom;
            }
            List<FamilyInstance> thisRoomDoorList = thisRoom.GetDoors(Doc);
            FamilyInstance doorNotEqBConoyRoomDoor = null;
            // The first door of the adjoining room that is not the balcony door is used. Its line,
            // its point and its GetVectorByRoom vector drive the second leg.
            foreach (FamilyInstance instance in thisRoomDoorList)
            {
                if (instance.Id != balconyRoomDoor.Id)
                {
                    doorNotEqBConoyRoomDoor = instance;
                    break;
                }
            }
            Line getNearRoomDoorLine = doorNotEqBConoyRoomDoor.GetDoorLine();
            XYZ getNearRoomDoorPoint = doorNotEqBConoyRoomDoor.GetPoint();

            //往门的地上布置管线
            XYZ dir = getNearRoomDoorLine.GetVectorByRoom(thisRoom);

            XYZ balconyRoomDoorPoint;
            Wall balconyRoomDoorWall;
            Curve balconyRoomDoorCurve;
            Line balconyRoomDoorLine;
            List<RoomLinesAndMembersEntity> roomLinesAndDoorWallLines;
            GetDoorPars(balconyRoomDoor, outElementsCurves, out balconyRoomDoorPoint, out balconyRoomDoorWall, out balconyRoomDoorCurve, out balconyRoomDoorLine,
                out roomLinesAndDoorWallLines);
            bool doorRangeIsExit = false;
            FamilyInstance returnInstance = null;
            // When the doors are parallel, the other door line is moved onto the balcony door line
            // using ToLineVector and GetDistance, then overlapped with it. Example: after the
            // move, spans 0–1.0 ft and 0.6–1.6 ft overlap on 0.6–1.0 ft.
            if (balconyRoomDoorLine.IsParallel(getNearRoomDoorLine))
            {
                //两个门的线平行
                XYZ eachPoint = getNearRoomDoorLine.ToLineVector(balconyRoomDoorLine);
                double distance = getNearRoomDoorLine.GetDistance(balconyRoomDoorLine);
                Line moveLine = getNearRoomDoorLine.Move(eachPoint, distance);
                Line interLine = moveLine.GetOverlappingLine(balconyRoomDoorLine);
                if (interLine != null)
                {
                    // With an overlap, the balcony route starts at the overlap's GetEvaluate
                    // point, and its first flagged run is then re-aimed at the other door line. No
                    // second leg is built in this case.
                    RoutingBathAndBalconyRoom(Doc, viewPlan, balconyRoom, bathInstances, interLine.GetEvaluate(), balconyRoomDoorWall,
                        balconyRoomDoorLine, outElementsCurves, roomLinesAndDoorWallLines, roomCurves,
                        ref pipePointEntitys, ref doorRangeIsExit, ref returnInstance);
                    routingPipe = new RoutingPipesEntity(balconyRoom.Id, balconyRoom, pipePointEntitys, doorRangeIsExit, balconyRoomDoorLine, returnInstance);

                    UpdateToileAlreadyRout(ref routingPipe, getNearRoomDoorLine);
                }
                else
                {
                    // With no overlap, or doors that are not parallel, the route starts at the
                    // balcony door and BalconyRoomRout2 adds the second leg.
                    RoutingBathAndBalconyRoom(Doc, viewPlan, balconyRoom, bathInstances, balconyRoomDoorPoint, balconyRoomDoorWall,
                        balconyRoomDoorLine, outElementsCurves, roomLinesAndDoorWallLines, roomCurves,
                        ref pipePointEntitys, ref doorRangeIsExit, ref returnInstance);
                    BalconyRoomRout2(Doc, viewPlan, balconyRoom, roomCurves,
                        pipePointEntitys, getNearRoomDoorPoint, dir, ref routingPipe,
                        doorRangeIsExit, balconyRoomDoorLine, returnInstance);
                }
            }
            else
            {
                RoutingBathAndBalconyRoom(Doc, viewPlan, balconyRoom, bathInstances, balconyRoomDoorPoint, balconyRoomDoorWall,
                    balconyRoomDoorLine, outElementsCurves, roomLinesAndDoorWallLines, roomCurves,
                    ref pipePointEntitys, ref doorRangeIsExit, ref returnInstance);
                BalconyRoomRout2(Doc, viewPlan, balconyRoom, roomCurves,
                    pipePointEntitys, getNearRoomDoorPoint, dir, ref routingPipe,
                    doorRangeIsExit, balconyRoomDoorLine, returnInstance);
            }

        }

        /// <summary>
        /// 阳台布管
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="viewPlan"></param>
        /// <param name="balconyRoom"></param>
        /// <param name="roomCurves"></param>
        /// <param name="pipePointEntitys"></param>
        /// <param name="getNearRoomDoorPoint"></param>
        /// <param name="dir"></param>
        /// <param name="routingPipe"></param>
        /// <param name="doorRangeIsExit"></param>
        /// <param name="balconyRoomDoorLine"></param>
        /// <param name="returnInstance"></param>
        public void BalconyRoomRout2(Document Doc, ViewPlan viewPlan, Room balconyRoom, List<Curve> roomCurves, List<PipePointEntity> pipePointEntitys, XYZ getNearRoomDoorPoint, XYZ dir, ref RoutingPipesEntity routingPipe, bool doorRangeIsExit, Line balconyRoomDoorLine, FamilyInstance returnInstance)
        {
            // Takes over the first entity whose IsNeedLine is set. Its flag is cleared, and its
            // start becomes the goal of a search from the other door point, using the shared map
            // and 500.
            XYZ balconyRoomInDoorPipeEPoint = null;
            foreach (PipePointEntity pipePointEntity in pipePointEntitys)
            {
                if (pipePointEntity.IsNeedLine)
                {
                    pipePointEntity.IsNeedLine = false;
                    balconyRoomInDoorPipeEPoint = pipePointEntity.Start;
                    break;
                }
            }
            List<Line> newCurves = new List<Line>();
            if (pointGroupsUtil == null)
            {
                pointGroupsUtil = Doc.GetMapData(viewPlan, roomCurves, getMinWallWidthByRoomsutil);
            }
            List<AstirsLine> astirLines = Doc.GetPath(getNearRoomDoorPoint, balconyRoomInDoorPipeEPoint, pointGroupsUtil, 500, RT.NotManager);
            foreach (var astirsLine in astirLines)
            {
                newCurves.Add(Line.CreateBound(astirsLine.Start, astirsLine.End));
            }
            // With isExit 1, UpdateLines edits only the new segments and never the balcony runs.
            UpdateLines(newCurves.LastOrDefault().GetLine(), newCurves, balconyRoomInDoorPipeEPoint, ref pipePointEntitys,
                1); //我的第一条线应该和最后一条靠近的线进行适配

            // The leg starts wallWidth behind the other door, against dir.
            XYZ nst = getNearRoomDoorPoint + dir.Negate() * wallWidth;
            Line nenLine = newCurves.First();
            // If the first segment already runs along dir, it is only re-anchored at nst.
            // Otherwise it is split into a run from nst along dir to the foot of its old start,
            // and a run from that foot to its old end.
            if (nenLine.Direction.GetNormal().IsVectorsEqual(dir))
            {
                nenLine.SetLinesByFirst(newCurves, nst);
            }
            else
            {
                Line ol = Line.CreateBound(nst, getNearRoomDoorPoint + dir * 10);
                XYZ e1 = nenLine.GetEndPoint(0).GetProject(ol);
                Line n1 = Line.CreateBound(nst, e1);
                newCurves.RemoveAt(0);
                newCurves.Insert(0, n1);
                Line n2 = Line.CreateBound(e1, nenLine.GetEndPoint(1));
                newCurves.Insert(1, n2);
            }

            // Only the first segment of this leg is passed true. The new entity carries the
            // balcony door line and the instance returned by the balcony routing.
            for (int i = 0; i < newCurves.Count; i++)
            {
                if (i == 0)
                {
                    FillPipePointEntitys(newCurves[i].GetEndPoint(0), newCurves[i].GetEndPoint(1),
                        newCurves[i].Direction, true, ref pipePointEntitys);
                }
                else
                {
                    FillPipePointEntitys(newCurves[i].GetEndPoint(0), newCurves[i].GetEndPoint(1),
                        newCurves[i].Direction, false, ref pipePointEntitys);
                }
            }

            routingPipe = new RoutingPipesEntity(balconyRoom.Id, balconyRoom, pipePointEntitys, doorRangeIsExit,
                balconyRoomDoorLine, returnInstance);
        }
    }
}
