/*
 * Builds household hot-water pipes in a Revit document by copying the cold-water routings sideways
 * and then drawing and connecting pipes along the copies. HotPipes runs inside one
 * TransactionGroup. It first collects the cold pipe lines linked to the entry pipe. It then finds
 * a collector water tank in one of the household rooms and offsets every cold routing by 100 mm,
 * aligning a segment with a hot angle valve or fixture connector where the room's door position
 * has an exit. Public-area pipes, per-room pipes and the connections are each created in their own
 * inner transaction, and the group is assimilated at the end. Errors collect in cathMessage for
 * the log and in userMessage for a closing dialog.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.entity;
using ObnoRex.ResidentialWaterMonomer.ComputePipeDiameters.util;
using ObnoRex.ResidentialWaterMonomer.ConnectionPipes.cmd;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.entity;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.util;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.ExcelUtil;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PipeDiameterIRR45;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.Select;
using ObnoRex.RevitCommon.Wpf.YJImportExcelWpf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd
{
    /// <summary>
    /// 热水管道
    /// </summary>
    public partial class GsPipesCmd: YjBaseCommand
    {
        /// <summary>
        /// Reads class-level state filled before the call, such as entryDoorPipe, roomCurves,
        /// roomIds, coldRoutings, viewPlan, Z, roomLevel, offsetPipe and kitchenroutingRout. It
        /// writes coldPipeLines and creates pipes in Doc.
        /// </summary>
        public static void HotPipes(Document Doc)
        {

            // Both builders are recreated on every run. The public-area block below runs only
            // while both are still empty, so any earlier message also prevents public pipes from
            // being created.
            cathMessage = new StringBuilder();
            userMessage = new StringBuilder();

            // Sets the shared hot field to 2 before any transaction starts, so any code that reads
            // it during this run sees that value.
            hot = 2;
            
            // Any exception not caught by the inner handlers lands in the outer catch. It then
            // skips the Stop call and the Assimilate call.
            try
            {
                StopWatchUtil.Start();
                // Every inner transaction below commits into this group, and Assimilate at the end
                // merges them into a single undo step.
                using (var transaction = new TransactionGroup(Doc, "家用热水管道"))
                {

                    // The group must be started before any inner Transaction is opened on Doc.
                    transaction.Start();

                    //用于存储找到的相连的管段及配件
                    List<ParentPipe> parentPipes = new List<ParentPipe>();

                    //获取当前入户管道
                    foreach (Connector pp in entryDoorPipe.ConnectorManager.Connectors)
                    {
                        // The connector origin is flattened to the height of the first room
                        // curve's evaluated point, so the polygon test compares points on one
                        // plane.
                        XYZ p1 = pp.Origin.UniteZ(roomCurves.First().GetEvaluate().Z);

                        // Only the first entry-pipe connector that lies inside the room outline
                        // starts the search; the break ends the loop after it.
                        if (p1.IsInPolygon(roomCurves))
                        {
                            // MainGetConnectorPipe returns the pipes and fittings reached from
                            // that connector, tagged by ParentType.
                            parentPipes = CommonUtil.MainGetConnectorPipe(pp, parentPipes);
                            break;
                        }

                    }


                    // coldPipeLines is shared state, so it is cleared before being rebuilt from
                    // this run's connected elements.
                    coldPipeLines.Clear();

                    //将有关联的冷水管存储起来。这次只考虑管道与阀门
                    foreach (var parentPipeitem in parentPipes)
                    {

                        // A pipe whose direction has |Z| between 0.99 and 1 counts as vertical and
                        // is skipped. For example, direction (0.1, 0, 0.995) is skipped, while (1,
                        // 0, 0) with Z = 0 is kept.
                        if (parentPipeitem.ParentType == ParentType.Pipe)
                        {
                            //若为竖管，不考虑
                            if (1 >= Math.Abs((parentPipeitem.Element as Pipe).GetCurve().GetLine().Direction.Z) && 0.99 <= Math.Abs((parentPipeitem.Element as Pipe).GetCurve().GetLine().Direction.Z))
                            {
                                continue;
                            }
                            coldPipeLines.Add((parentPipeitem.Element as Pipe).GetCurve().GetLine());
                        }

                        //此路由代码没有考虑到存在管件的情况，因此需添加关于管件的代码
                        if (parentPipeitem.ParentType == ParentType.PipeFitting)
                        {
                            //将关联的冷水管道器件的最小外包框列为运算的线
                            try
                            {
                                // A fitting contributes the edge lines of its bounding box instead
                                // of a centre line.
                                coldPipeLines.AddRange((parentPipeitem.Element as FamilyInstance).GetBoxLines(Doc));
                            }
                            catch (Exception)
                            {
                                // If GetBoxLines throws, that fitting simply adds no lines and the
                                // loop moves on.
                                continue;
                            }
                        }

                    }


                    //将所有线Z坐标都归为统一坐标
                    WaterLine.SetCurvesZ(coldPipeLines, Z);

                    //获取热水管管道
                    var pipeType = WaterPipe.GetMepSystemTypeByName(Doc, "家用热水");

                    //获取集热器水箱
                    //返回当期视图中，所有的集热器水箱
                    List < FamilyInstance > familyInstancesTree = new FilteredElementCollector(Doc, viewPlan.Id).OfCategory(BuiltInCategory.OST_ElectricalEquipment).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Symbol.FamilyName.Contains("集热器水箱-立式") || x.Symbol.FamilyName.Contains("集热器水箱-卧式")).ToList(); 

                    //定义目标 集热器水箱
                    FamilyInstance waterFamilyInstance = null;
                    // hotStorageRoom is later compared against each routing's room to decide which
                    // offset segment feeds the public-area pipe.
                    Room hotStorageRoom = null;
                    XYZ hotStoragePoint = null;

                    //上述筛选出不止一个的情况下，需要筛选指定的 集热器水箱
                    if (familyInstancesTree != null && familyInstancesTree.Count != 0)
                    {
                        // The tanks come from the current plan view only. The first tank whose
                        // Room is one of the household's roomIds wins; tanks without a room, or in
                        // other rooms, are ignored.
                        foreach (FamilyInstance item in familyInstancesTree)
                        {

                            //因为某些风口族无room属性
                            var room = item.Room;

                            //因为room值可能为null
                            if (room != null && roomIds.Contains(room.Id))
                            {
                                waterFamilyInstance = item;
                                hotStorageRoom = room;

                                hotStoragePoint = room.GetPoint();

                                break;
                            }
                        }
                    }

                    //获取到指定的 集热器水箱 与 房间位置
                    if (waterFamilyInstance != null)
                    {
                        //用于存储创建的设备管线
                        List<Line> deviceLines = new List<Line>();

                        //存储创建的公区热水管道
                        List<Pipe> publicPipes = new List<Pipe>();

                        //用于存储指定的 热水器——房间线段
                        Line waterHeadterRoomLine = null;

                        //存储处理过的对象;
                        List<RoutingPipesEntity> routingHotPipesEntities = new List<RoutingPipesEntity>();

                        // Each cold routing is turned into a hot routing with the same room, door
                        // data and family. Only its segments are replaced by offset copies, using
                        // one of two strategies chosen by DoorRangeIsExit.
                        foreach (RoutingPipesEntity coldRoutingItem in coldRoutings)
                        {
                            //获取处理过的路径
                            List<PipePointEntity> pointEntities = new List<PipePointEntity>();

                            //获取当前 点位集所在的房间
                            Room room = coldRoutingItem.Room;

                            //判断路由时在开门位置是否有出口
                            if (coldRoutingItem.DoorRangeIsExit)
                            {
                                /*
                                 因为路由时在开门位置是存在出口的，因此管道与对应阀的处理策略为：
                                   
                                      由路由线往左侧偏移100mm，以此找到指定阀门
                                    
                                      若可以找到，则由阀往出门位置方向创建管线，起点缩进150 并记录 管道线，
                                      
                                      若找不到则 将偏移后线段的起点缩进150
                                 */


                                //获取当前的路由线对应的管道配管族
                                FamilyInstance comparedFamilyInstance = coldRoutingItem.FamilyInstance;
                                //获取配管族设备族类型名
                                string comparedFmilyName = comparedFamilyInstance.Symbol.FamilyName;


                                // For every segment both 100 mm offset points are computed first.
                                // They are used directly when no valve alignment happens or when
                                // the segment needs no pipe.
                                foreach (PipePointEntity pointEntity in coldRoutingItem.PipePoints)
                                {

                                    //获取直线方向向量
                                    XYZ seek1 = pointEntity.Direction;

                                    //获取当前查询线段端头 正左方向
                                    XYZ seek2 = XYZHelp.LeftDirection(seek1);

                                    //获取延长线段的两个点 只需获取当前的第一个点 且统一Z坐标
                                    XYZ lcocationPoint1 = pointEntity.Start.GetExtendPoint(seek2, 100.MmToFoot()).UniteZ(Z);

                                    //第二个点
                                    XYZ lcocationPoint2 = pointEntity.End.GetExtendPoint(seek2, 100.MmToFoot()).UniteZ(Z); ;

                                    //是否需要创建
                                    if (pointEntity.IsNeedLine)
                                    {
                                        //准备创建或连接管线

                                        //定义指定的路由端点 需要创建管线的阀门对象
                                        FamilyInstance targerFamilyInstance = null;

                                        // nearpoint is the point the hot segment must line up
                                        // with. For a bath or shower it is the fixture's connector
                                        // 2 origin. For a cold angle valve it is the point of the
                                        // hot angle valve with the same MemberId. Any other family
                                        // leaves it null and takes the plain offset path.
                                        XYZ nearpoint = null;

                                        //根据族文件，确定指定的族对象
                                        if (comparedFamilyInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures && (comparedFmilyName.Contains("浴盆") || comparedFmilyName.Contains("淋浴")))
                                        {
                                            //若为 浴盆 淋浴
                                            nearpoint = comparedFamilyInstance.GetInstanceConnector(2).Origin;
                                            targerFamilyInstance = comparedFamilyInstance;
                                        }
                                        else if (comparedFamilyInstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeAccessory && comparedFmilyName.Contains("角阀-冷水"))
                                        {
                                            //筛选出当前房间内的所有阀门
                                            List<FamilyInstance> familyInstancesValeTree = GetInstances(Doc, room);

                                            //找出同类阀
                                            DFAngleValueInfoEntity aENtity = new DFAngleValueInfoEntity();

                                            //补读私有参数，获取当前水箱的编号
                                            StoreDateInfoRepair.RevitDateGet(Doc, comparedFamilyInstance.Id, aENtity);

                                            //获取当前水箱的编号 转换为对应的Id
                                            ElementId Reference = new ElementId(Convert.ToInt32(aENtity.MemberId));


                                            //遍历当前阀门
                                            List <FamilyInstance> targetFamilyInstanceTree = GetInstances(Doc, room);



                                            // The hot valves are read again with a second
                                            // GetInstances query for the same room. A null list
                                            // means no candidates, so the segment falls back to
                                            // the plain offset.
                                            if(targetFamilyInstanceTree != null )
                                            {
                                                foreach (var reItem in targetFamilyInstanceTree)
                                                {
                                                    //获取阀门的私有参数规定的集热器水箱编号值
                                                    DFAngleValueInfoEntity thisaENtity = new DFAngleValueInfoEntity();
                                                    // Each hot valve's stored MemberId is read into a
                                                    // fresh entity. It is compared with the one read
                                                    // from the cold valve, and the first equal value
                                                    // identifies the partner valve.
                                                    StoreDateInfoRepair.RevitDateGet(Doc, reItem.Id, thisaENtity);

                                                    //若集热器水箱编号相同 则就是指定的阀门
                                                    if (thisaENtity.MemberId.Equals(aENtity.MemberId))
                                                    {
                                                        targerFamilyInstance = reItem;
                                                        // The valve's own point becomes the alignment
                                                        // target, and the break keeps the first match.
                                                        nearpoint = targerFamilyInstance.GetPoint();
                                                        break;
                                                    }
                                                }
                                            }


                                        }

                                        // The segment is moved perpendicular so that it passes
                                        // through nearpoint. Example: for a routing along +X at y
                                        // = 0 and a valve at (500, 80) mm, the projection is (500,
                                        // 0) and the move is 80 mm along +Y, so the new segment
                                        // lies at y = 80 mm. Its start is then moved 150 mm
                                        // against the routing direction.
                                        if (targerFamilyInstance != null)
                                        {
                                            //获取水阀点到路由线的投影点
                                            XYZ pInc = nearpoint.GetProject(pointEntity.Line);

                                            //获取当前阀门点 到 投影点的管线
                                            Line l_nearPro = Line.CreateBound(pInc, nearpoint);

                                            //获取 管线方向的垂直方向向量
                                            XYZ direct = l_nearPro.Direction.GetNormal();

                                            //获取长度
                                            double lenght = l_nearPro.Length;

                                            //获取当前 起点端 由投影点到阀门点的垂直.lenght距离
                                            XYZ localPoint1 = pointEntity.Start.GetExtendPoint(direct, lenght).UniteZ(Z);

                                            //150
                                            localPoint1 = localPoint1.GetExtendPoint(seek1.Negate(), 150.MmToFoot());

                                            //获取当前 终点端 由终点向阀门点的垂直.lenght距离
                                            XYZ localPoint2 = pointEntity.End.GetExtendPoint(direct, lenght).UniteZ(Z);

                                            //定义 上述两点组合成线段
                                            Line newLine = Line.CreateBound(localPoint1, localPoint2);

                                            //存储
                                            pointEntities.Add(new PipePointEntity(localPoint1, localPoint2, pointEntity.Direction, newLine, pointEntity.IsNeedLine));

                                            //如果该路由属于此房间的路由
                                            if (room.Id == hotStorageRoom.Id)
                                            {
                                                // Each qualifying segment in the tank's room
                                                // overwrites this value, so the last one processed
                                                // becomes the start of the public-area pipe.
                                                waterHeadterRoomLine = newLine;
                                            }

                                        }
                                        else
                                        {
                                            //否则如果没有在当期房间内找到对应类型的阀门

                                            //起点往里缩进150
                                            lcocationPoint1 = lcocationPoint1.GetExtendPoint(seek1.Negate(), 150.MmToFoot());

                                            //对新管线 起点、终点、 添加记录
                                            Line newLine = Line.CreateBound(lcocationPoint1, lcocationPoint2);

                                            //存储
                                            pointEntities.Add(new PipePointEntity(lcocationPoint1, lcocationPoint2, pointEntity.Direction, newLine, pointEntity.IsNeedLine));

                                            //如果该路由属于此房间的路由
                                            if (room.Id == hotStorageRoom.Id)
                                            {
                                                waterHeadterRoomLine = newLine;
                                            }

                                        }

                                    }
                                    else
                                    {
                                        //不需要创建，直接进行存储

                                        //用于将原管线往里缩进的线段
                                        Line newLine = Line.CreateBound(lcocationPoint1, lcocationPoint2);

                                        //管线起点、终点 为缩进后的，管线方向、
                                        pointEntities.Add(new PipePointEntity(lcocationPoint1, lcocationPoint2, pointEntity.Direction, newLine, pointEntity.IsNeedLine));

                                    }


                                }


                            }
                            else
                            {
                                //若没有出口
                                foreach (PipePointEntity pointEntity in coldRoutingItem.PipePoints)
                                {
                                    //获取直线方向向量
                                    XYZ seek1 = pointEntity.Direction;

                                    //获取当前查询线段端头 正左方向
                                    XYZ seek2 = XYZHelp.LeftDirection(seek1);

                                    // In a kitchen, when kitchenRoomPipe is set, the offset goes
                                    // to the right of the routing instead of the left, so the hot
                                    // line sits on the other side of the cold line.
                                    if (JtRoom.IsKitchen(room) && kitchenRoomPipe != null)
                                    {
                                        // Only the side changes; the 100 mm offset and the 150 mm
                                        // start shift below are the same as for other rooms.
                                        seek2 = XYZHelp.RightDirection(seek1);
                                    }

                                    //获取延长线段的两个点 只需获取当前的第一个点 且统一Z坐标
                                    XYZ lcocationPoint1 = pointEntity.Start.GetExtendPoint(seek2, 100.MmToFoot()).UniteZ(Z);

                                    //第二个点
                                    XYZ lcocationPoint2 = pointEntity.End.GetExtendPoint(seek2, 100.MmToFoot()).UniteZ(Z); ;

                                    //用于将原管线往里缩进的线段
                                    Line newLine = Line.CreateBound(lcocationPoint1, lcocationPoint2);

                                    //当该点位需要管线时，往里缩进150
                                    if (pointEntity.IsNeedLine)
                                    {
                                        //对线段进行缩进
                                        lcocationPoint1 = lcocationPoint1.GetExtendPoint(seek1.Negate(), 150.MmToFoot());

                                        //获取缩进后的线段
                                        newLine = Line.CreateBound(lcocationPoint1, lcocationPoint2);

                                        //如果该路由属于此房间的路由
                                        if (room.Id == hotStorageRoom.Id)
                                        {
                                            waterHeadterRoomLine = newLine;
                                        }
                                    }

                                    //管线起点、终点 为缩进后的，管线方向、
                                    pointEntities.Add(new PipePointEntity(lcocationPoint1, lcocationPoint2, pointEntity.Direction, newLine, pointEntity.IsNeedLine));
                                }

                            }

                            // The copy keeps RoomId, DoorRangeIsExit, DoorLine and FamilyInstance
                            // from the cold routing, so sorting and connecting treat hot routings
                            // the same way as cold ones.
                            routingHotPipesEntities.Add(new RoutingPipesEntity(coldRoutingItem.RoomId, room, pointEntities, coldRoutingItem.DoorRangeIsExit, coldRoutingItem.DoorLine, coldRoutingItem.FamilyInstance));
                        }


                        //对厨房情况进行处理，这里只需在集合对象中加入处理过的对象即可，厨房路由线与房间路由线处理长度一致

                        if (kitchenroutingRout != null)
                        {
                            //将其添加到线段集合
                            routingHotPipesEntities.Add(kitchenroutingRout);
                        }


                        //创建公区

                        if (waterHeadterRoomLine == null)
                        {
                            // No segment in the tank's room had IsNeedLine set, so there is
                            // nothing to start the public-area pipe from. The message also blocks
                            // the public-area block below.
                            userMessage.AddLine("公区热水处理线失败");
                        }

                        //所有基本管线执行错误捕获
                        if (cathMessage.Length == 0 && userMessage.Length == 0)
                        {

                            List<PipePointEntity> publicPipePoints = new List<PipePointEntity>();

                            List<Curve> publicCurList = new List<Curve>();
                            // The public curve list starts from the tank-room segment. The
                            // routings are then ordered by the distance from each DoorLine's
                            // evaluated point to that segment's start, so the nearest door is
                            // handled first.
                            publicCurList.Add(waterHeadterRoomLine);

                            //路由集合按路由线与输出线的距离排序
                            routingHotPipesEntities = routingHotPipesEntities.OrderBy(x => x.DoorLine.GetEvaluate().DistanceTo(waterHeadterRoomLine.GetEndPoint(0))).ToList();

                            //处理公区管线，以正确创建 路由线到 出门位置的 公区管线
                            //间接性检测 异常
                            bool isHasException = false;

                            try
                            {
                                // publicRout fills publicPipePoints with the segments to draw. If it
                                // throws, isHasException stays true and no public pipe is created, but the
                                // room pipes below are still drawn.
                                publicRout(routingHotPipesEntities, hotStorageRoom, viewPlan, Z, publicCurList, pointGroups, kitchenRoomPipe, publicPipePoints);
                            }

                            catch (Exception ex)
                            {
                                // The technical text goes to the log and a general line goes to
                                // the dialog. The room pipes further down are still drawn.
                                isHasException = true;

                                cathMessage.AddLine(ex.ExceptionMessage());
                                userMessage.AddLine("公区热水处理线失败");

                            }


                            // Public pipes get their own transaction, which is committed before
                            // the room pipes are drawn.
                            if (!isHasException)
                            {
                                using (Transaction t = new Transaction(Doc, "Transaction"))
                                {
                                    t.Start();
                                    t.HandleError();

                                    foreach (PipePointEntity pointEntity in publicPipePoints)
                                    {
                                        // Each public segment becomes a household hot-water pipe
                                        // at roomLevel with offsetPipe and the same 20 mm argument
                                        // used for the room pipes.
                                        Pipe pipe2 = WaterPipe.CreatePipe(Doc, pipeType, mEPCurveType, roomLevel,
                                            pointEntity.Start,
                                            pointEntity.End, offsetPipe,
                                            20.MmToFoot());

                                        // publicPipes is later connected to the room pipes, and
                                        // deviceLines records every drawn line.
                                        publicPipes.Add(pipe2);
                                        deviceLines.Add(pointEntity.Line);
                                    }

                                    t.Commit();
                                }
                            }
                        }

                        //用于存储各房间管道
                        List<Pipe> pipes = new List<Pipe>();

                        //绘制私有管道
                        using (Transaction t = new Transaction(Doc, "热水"))
                        {
                            // Room pipes are drawn whether or not the public-area step succeeded,
                            // and they are committed independently of it.
                            t.Start();
                            t.HandleError();

                            //遍历信息集合
                            foreach (RoutingPipesEntity routingPipesEntity in routingHotPipesEntities)
                            {
                                //用于存储当前房间内创建的管线
                                List<ElementId> ids = new List<ElementId>();

                                //遍历该房间置的路径点位集合
                                foreach (PipePointEntity pointEntity in routingPipesEntity.PipePoints)
                                {

                                    //创建指定管道
                                    Pipe pipe1 = WaterPipe.CreatePipe(Doc, pipeType, mEPCurveType, roomLevel,
                                            pointEntity.Start.UniteZ(Z),
                                            pointEntity.End.UniteZ(Z), offsetPipe,
                                            20.MmToFoot());

                                    //存储邻算对象
                                    pipes.Add(pipe1);
                                    // ids holds only the current room's pipes, so RoomInConPipe
                                    // joins pipes within one room. pipes collects every room for
                                    // the later connection to the public area.
                                    ids.Add(pipe1.Id);
                                    //对指定管线进行记录
                                    deviceLines.Add(pointEntity.Line);
                                }

                                //连接管线
                                RoomInConPipe(ids);
                            }
                          

                            t.Commit();
                        }

                        //执行管线连接
                        using (Transaction t = new Transaction(Doc, "Transaction"))
                        {
                            // Connections are made in a separate transaction, so a failure can
                            // roll back only the joins and keep the pipes already committed.
                            t.Start();
                            t.HandleError();

                            //是否连接有空的本类型管道
                            bool isEmptPipeBool = false;

                            try
                            {
                                //连接各房间管线与公区管线
                                RoomAndPublicPipeCons(pipes, publicPipes, "hot", ref isEmptPipeBool, ref userMessage);

                                //定义一个集合存储Id
                                List<ElementId> hotPipesElementIdsTree = new List<ElementId>();

                                //将单方面管线存储到 new集合中
                                List<Pipe> allHotPipesTtree = new List<Pipe>();
                                // Room and public pipes are merged into one list, turned into a
                                // list of ids, and passed to PublicPipesCons.
                                allHotPipesTtree.AddRange(pipes);
                                allHotPipesTtree.AddRange(publicPipes);

                                //遍历
                                foreach (var allHotPipesitem in allHotPipesTtree)
                                {
                                    // Pipes that no longer validate in Doc after
                                    // RoomAndPublicPipeCons are skipped, so only ids of existing
                                    // elements are passed on.
                                    bool isValid = allHotPipesitem.IsValid(Doc);
                                    //不可用
                                    if (!isValid)
                                    {
                                        continue;
                                    }

                                    // The Contains check keeps each id once, even if a pipe
                                    // appears in both lists.
                                    if (!hotPipesElementIdsTree.Contains(allHotPipesitem.Id))
                                        hotPipesElementIdsTree.Add(allHotPipesitem.Id);
                                }

                                // This runs with the waterRooms set and the "hot" tag. It shares
                                // isEmptPipeBool with the previous call, so either call can force
                                // the rollback below.
                                PublicPipesCons(hotPipesElementIdsTree, waterRooms, "hot", ref isEmptPipeBool);
                             

                            }
                            catch (Exception ex)
                            {
                                // Any exception during connecting is treated the same as a
                                // reported empty connection and leads to a rollback.
                                isEmptPipeBool = true;
                                cathMessage.AddLine(ex.ExceptionMessage());
                                userMessage.AddLine("热水路由连接失败");
                            }


                            //出现错误，直接回滚
                            if (isEmptPipeBool)
                            {
                                // Only the connection work is undone; the public and room pipes
                                // committed earlier stay in the group.
                                t.RollBack();
                            }
                            else
                            {
                                t.Commit();
                            }
                        }

                    }
                    else
                    {
                        //无热水器，提示用户

                        userMessage.AddLine("此户型没有热水器,无热水路由");
                    }


                    // Merges all the inner transactions into one undo step. It is reached only
                    // when nothing escaped to the outer catch.
                    transaction.Assimilate();


                }

                // The stopwatch is stopped only on the success path.
                StopWatchUtil.Stop();
            }
            catch (Exception ex)
            {
                // Exceptions from the whole routine, including the group, are logged only. Nothing
                // is added to userMessage here.
                cathMessage.AddLine(ex.ExceptionMessage());

            }

            //记录错误所有日志信息
            if (cathMessage.Length > 0)
            {
                // The log is written before the dialog so the details are kept even while the user
                // reads the message.
                debugLog.Error(cathMessage.ToString());
            }


            //提示用户信息，应在最后输出
            if (userMessage.Length > 0)
            {

                // Every user message from this run appears together in one dialog at the very end.
                JtTaskDialog.Show(YjBaseCommand.TaskDialog, userMessage.ToString());

            }

        }


        /// <summary>
        /// 找得当前房间内所有热水角阀
        /// </summary>
        /// <returns></returns>
        private static List<FamilyInstance> GetInstances(Document Doc, Room room)
        {
            //存储队列

            List<FamilyInstance> vales = new List<FamilyInstance>();

            //在当前房间内找到所有的热水阀门
            List<FamilyInstance> familyInstancesTree = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_PipeAccessory).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(x => x.Room != null && x.Room.Id == room.Id && x.Name.Contains("角阀-热水")).ToList();

            // On the success branch the query results are copied into vales. On the other branch
            // the method returns null, which the caller checks for before searching.
            if (familyInstancesTree != null || familyInstancesTree.Count != 0)
            {
                vales.AddRange(familyInstancesTree);
            }
            else
            {
                return null;
            }


            // The list holds hot angle valves (instance Name containing "角阀-热水") in the given
            // room, in collector order. The caller keeps the first one whose MemberId matches.
            return vales;

        }



        /// <summary>
        /// 获取各管道对应的平行管道
        /// </summary>
        /// <param name="pipes">管道集合</param>
        ///<returns>返回管道与其平行管道的字典</returns>
        private static Dictionary<Pipe, Pipe> GetParallelPipes(List<Pipe> pipes)
        {

            //管道与平行管道的字典
            Dictionary<Pipe, Pipe> parallelConnectors = new Dictionary<Pipe, Pipe>();

            // Pairs each pipe with the first other pipe in list order whose line is parallel to
            // it. A pipe already recorded as some pipe's partner gets no entry of its own.
            // Example: with A and B parallel and C parallel to neither, the result is A→B and
            // C→null, and B is skipped.
            for (int d = 0; d < pipes.Count; d++)
            {
                // flag marks that pipes[d] already appears as a value, meaning it has been used as
                // a partner.
                bool flag = false;

                // Only the values are checked, not the keys. So with A, B and C all parallel the
                // result is A→B and C→A: A is a key but not yet a value, so C can pair with it.
                foreach (var key in parallelConnectors)
                {
                    if (key.Value == null)
                    {
                        continue;
                    }
                    if (key.Value.Id == pipes[d].Id)
                    {
                        flag = true;
                        break;
                    }
                }

                //已作配管
                if (flag)
                {
                    continue;
                }

                //获取指定配管管线
                Line line1 = pipes[d].GetCurve().GetLine();

                // Stays null when no other pipe is parallel; the dictionary still gets an entry
                // with a null value.
                Pipe parallelPipe = null;


                // The scan always starts from index 0, so the earliest parallel pipe in the list
                // is chosen, even one that comes before d.
                for (int e = 0; e < pipes.Count; e++)
                {
                    //跳过自身
                    if (d == e)
                    {
                        continue;
                    }

                    Line line2 = pipes[e].GetCurve().GetLine();

                    //是否不平行 ，若不平行则跳过
                    if (!line1.IsParallel(line2))
                    {
                        continue;

                    }

                    //存储
                    parallelPipe = pipes[e];
                    break;
                }

                //存储
                parallelConnectors.Add(pipes[d], parallelPipe);

            }

            // Each key appears once because every index d is visited once and its pipe is added at
            // most once.
            return parallelConnectors;

        }


    }
}
