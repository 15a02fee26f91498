/*
 * Routes sewage risers out of the building at the junction height, drawing horizontal pipes and
 * elbows in Revit transactions. It reads the F1 level, the non-level sewage pipes shown in the F1
 * plan and the rooms on F1, then switches to the B1 plan to work out which walls and rooms a new
 * run may use. If no balcony, bathroom or kitchen on F1 has a 户型信息 value, each riser gets a
 * straight pipe to its nearest usable outer wall or a SafePath route. Otherwise risers are grouped
 * by their nearest exterior wall and passed to LineCreatePipe, FourPointRouteGeneration or
 * InManyCasesMethod, which share the class fields exteriorWallList, roomsByF1, roomCurves,
 * allLines and barrierWall set here. Every created element goes into allElem, and the collected
 * messages are logged and shown in task dialogs at the end.
 */
#region Program Using
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
#endregion

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {
        #region Public Method

        /// <summary>
        ///     给排水立管出单体命令
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="cleanoutSymbol"></param>
        /// <param name="errorMessage"></param>
        /// <param name="userMessage"></param>
        /// <param name="allElem"></param>
        public void WaterSewageTreatmentMethod(Document Doc, FamilySymbol cleanoutSymbol, out StringBuilder errorMessage, out StringBuilder userMessage, out List<Element> allElem, bool isIn)
        {
            // The timer started here is stopped only by the method's last statement.
            StopWatchUtil.Start();
            // The out values are created before any lookup, so callers get empty, non-null
            // collections even when nothing is found or drawn.
            allElem = new List<Element>();
            errorMessage = new StringBuilder();
            userMessage = new StringBuilder();
            // barrierWall is class state that is handed to TheNearestExteriorWallOfThePoint and
            // added to by the wall loop further down. Clearing it here keeps walls recorded by an
            // earlier run out of this one.
            barrierWall.Clear();

            // This log is written only at the end, and only when errorMessage holds text.
            DebugLog debug = new DebugLog("污水立管出单体", SoftWareType.Casing2018);
            // The junction height is -500 mm converted to feet, the internal length unit of Revit
            // (about -1.640 ft). A riser is picked only when one of its end Z values lies within
            // 0.001 ft of this value.
            double wasteJunctioHeight = -500.MmToFoot();

            #region 获取F1
            //获取F1
            Level jumpLevel = new FilteredElementCollector(Doc)
                 .OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level))
                 .Cast<Level>().Where(x => x.Name.Contains("F1")).OrderBy(x => x.Elevation).FirstOrDefault();
            // jumpLevel is the lowest level whose name contains F1. A level named F10 also
            // matches, but an F1 at 0 ft still wins over an F10 at 90 ft because the levels are
            // ordered by elevation.
            var jumpView = jumpLevel.GetViewPlan(Doc, null, "给排水建模平面");
            // The F1 plan is made active first. Both branches switch the active view to the B1
            // plan later, before they read Doc.ActiveView.
            commandData.Application.ActiveUIDocument.ActiveView = jumpView;//以此楼层视图为活动视图
            #endregion

            #region 获取通气帽
            // Vent caps are matched by name. Only their count is used: in the second branch an
            // empty list stops risers from being collected.
            List<FamilyInstance> vatCap = new FilteredElementCollector(Doc)
                .OfClass(typeof(FamilyInstance))
                .OfCategory(BuiltInCategory.OST_PipeAccessory)
                 .Where(x => x.Name.Contains("通气帽"))
                 .Cast<FamilyInstance>().ToList();
            #endregion

            #region 获取污水立管

            // Only pipes visible in the F1 plan whose 系统类型 text contains 污水 are kept, and only
            // when their end heights differ after rounding to two decimals. Ends at 0.001 ft and
            // 0.004 ft both round to 0.00, so that pipe counts as level and is dropped.
            List<Pipe> SewagePipe = new FilteredElementCollector(Doc, jumpView.Id)
                .OfClass(typeof(Pipe)).Where(
                x => x.LookupParameter("系统类型").AsValueString().Contains("污水") &&
                     Math.Round(x.GetCurve().GetEndPoint(0).Z, 2) != Math.Round(x.GetCurve().GetEndPoint(1).Z, 2))
                .Cast<Pipe>().ToList();

            #endregion

            #region 获取排水系统墙

            // The F1 rooms are kept in rooms. They decide the branch below and later fill
            // roomsByF1.
            List<Room> rooms = new FilteredElementCollector(Doc).WherePasses(new RoomFilter()).ToElements().Cast<Room>().Where(x => x.LevelId == jumpLevel.Id).ToList();
            //判断是否有潮湿的房间和厨房

            bool isWetAndKitchen = false;
            // One balcony, bathroom or kitchen with a non-null 户型信息 value is enough to set
            // isWetAndKitchen and pick the second branch. The loop stops at the first such room.
            foreach (Room room in rooms)
            {
                if (room.IsBalcony() ||
                    room.IsBathroom() ||
                   room.IsKitchen())
                {
                    if (room.GetParameter("户型信息").AsString() != null)
                    {
                        isWetAndKitchen = true;
                        break;
                    }
                }
            }

            #endregion

            // whileNum counts the passes of the per-riser retry loop in the first branch. It is
            // reset for each riser.
            int whileNum = 0;

            // In this branch no F1 wet room or kitchen carries 户型信息, so each riser is routed on
            // its own toward the B1 outer walls.
            if (!isWetAndKitchen)
            {
                List<Pipe> jumpPipes = new List<Pipe>();
                foreach (Pipe pipe in SewagePipe)
                {
                    Line pipeLine = pipe.GetCurve().GetLine();
                    XYZ pipeStart = pipeLine.GetEndPoint(0);
                    XYZ pipeEnd = pipeLine.GetEndPoint(1);
                    // A small tolerance is used, so a riser ending only a rounding error off the
                    // junction height is still picked.
                    if (Math.Abs(pipeStart.Z - wasteJunctioHeight) < 0.001 || Math.Abs(pipeEnd.Z - wasteJunctioHeight) < 0.001)
                    {
                        jumpPipes.Add(pipe);
                    }
                }

                // When no riser reaches the junction height, the same text goes to both message
                // lists and nothing is drawn.
                if (jumpPipes.Count == 0)
                {
                    errorMessage.AddLine("没有找到该模型中的符合出单体的污水立管，请检查");
                    userMessage.AddLine("没有找到该模型中的符合出单体的污水立管，请检查");
                }
                else
                {
                    // Unlike F1, the B1 level is the first name match in collector order, with no
                    // sorting by elevation.
                    Level basementLevel = new FilteredElementCollector(Doc)
                         .OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level))
                         .Cast<Level>().Where(x => x.Name.Contains("B1")).FirstOrDefault();
                    var basementView = basementLevel.GetViewPlan(Doc, null, "给排水建模平面");
                    commandData.Application.ActiveUIDocument.ActiveView = basementView;
                    // activePlan is read back from Doc.ActiveView, so it depends on the view
                    // switch on the line above.
                    ViewPlan activePlan = Doc.ActiveView as ViewPlan;

                    List<Wall> WALLS = new List<Wall>();
                    // The outer walls of the B1 plan are the candidate exit walls. WALLS loses a
                    // wall each time a route target repeats, and that loss carries over to later
                    // risers.
                    Dictionary<ElementId, Curve> outWallDic = JtWall.GetOutWallIdAndCurves(Doc, activePlan);
                    foreach (var item in outWallDic)
                    {
                        Wall wall = Doc.GetElement(item.Key) as Wall;
                        WALLS.Add(wall);
                    }

                    // FlyintoRooms collects rooms whose boundaries form the area a route may run
                    // in. FlyintoWwallWall collects the walls of every other room, which are never
                    // used as exit walls.
                    List<Wall> FlyintoWwallWall = new List<Wall>();
                    List<Room> FlyintoRooms = new List<Room>();
                    List<Room> WaterRooms = new FilteredElementCollector(Doc)
                        .WherePasses(new RoomFilter()).ToElements().Cast<Room>()
                        .Where(x => x.LevelId == basementLevel.Id).ToList();

                    //对房间进行分类
                    foreach (Room room in WaterRooms)
                    {
                        var roomName = room.Name;

                        // Circulation, mechanical, lift and mezzanine rooms join the route area.
                        // Storerooms join only when isIn is false. Every other room contributes
                        // its boundary walls instead.
                        if (room.IsCorridor() ||
                           room.IsFrontRoom() ||
                           room.IsLobby() ||
                           room.IsElevatorHall() ||
                           room.IsHVACRooms() ||
                           room.IsElevator() ||
                           roomName.Contains("夹层"))
                        {
                            FlyintoRooms.Add(room);
                        }
                        else if (!isIn && room.IsStoreRoom())
                        {
                            //对储藏室特殊处理
                            FlyintoRooms.Add(room);
                        }
                        else
                        {
                            // These wall ids are compared against each outer wall in the exit-wall
                            // search below, and any match is skipped.
                            List<Wall> wallList = room.GetBoundsIsWall(Doc).MergeCollection();
                            FlyintoWwallWall.AddRange(wallList);
                        }
                    }

                    #region 获取房间的边界作出去的路线
                    double jumpLel = basementLevel.Elevation;
                    // The route-area curves are built at the B1 elevation. The helper's two
                    // message buffers are split between error and user text.
                    List<Curve> flyInCurves = TestClass1.RoomLineBuckleWall(Doc, FlyintoRooms, jumpLel, out StringBuilder stringE0, out StringBuilder stringE1);
                    if (stringE0.Length > 0)
                    {
                        errorMessage.AddLine(stringE0);
                    }
                    if (stringE1.Length > 0)
                    {
                        userMessage.AddLine(stringE1);
                    }
                    #endregion

                    #region 挤进界定系统
                    // Sorting chains the curves end to end before they are appended, because
                    // CurveLoop.Append requires contiguous curves. The offset of 0 only copies the
                    // loop into a plain list.
                    flyInCurves.LineGroupSorting(null);
                    CurveLoop cl = new CurveLoop();
                    flyInCurves.ForEach(x => cl.Append(x));
                    List<Curve> getPolygonCurve = new List<Curve>(CurveLoop.CreateViaOffset(cl, JtUnitConversion.MmToFoot(0), XYZ.BasisZ));
                    // The polygon is moved to the junction height, the same Z as the riser end
                    // points tested against it.
                    WaterLine.SetCurvesZ(getPolygonCurve, wasteJunctioHeight);

                    List<XYZ> flyIn = new List<XYZ>();

                    // Line type and system type come from the first riser. Every pipe this branch
                    // creates uses them.
                    ElementId lineType = WaterPipe.GetMEPCurveType(jumpPipes.First(), Doc).Id;
                    ElementId systemType = WaterPipe.GetMepSystemType(jumpPipes.First(), Doc).Id;
                    // mapData is built on the first path search. After that it is updated with the
                    // grown obstacle set rather than rebuilt.
                    MapDataInfo mapData = null;
                    foreach (var item in jumpPipes)
                    {
                        // The loop runs once per riser unless a retry continues it. whileNum is
                        // reset for each riser, so it counts that riser's iterations, and after
                        // 10 of them no further retries happen.
                        whileNum = 0;
                        while (true)
                        {
                            whileNum++;
                            // Only end point 0 of the riser is tested. A riser whose start lies
                            // outside the route polygon reaches the break at the bottom without
                            // any pipe or message.
                            XYZ sewageStart = item.GetCurve().GetEndPoint(0);
                            if (sewageStart.IsInPolygon(getPolygonCurve, false))
                            {
                                double newdisc = double.MaxValue;
                                Curve Curve = null;
                                Wall exitWall = null;
                                // The closest outer wall is chosen by the distance from the riser
                                // start to the wall's location line. Walls in FlyintoWwallWall,
                                // and walls removed after a repeated target, are not considered.
                                foreach (Wall wall in WALLS)
                                {
                                    //拿到墙的id 跟允许穿过墙的id 进行比较 然后过滤掉
                                    bool IS = true;
                                    foreach (Wall WALL in FlyintoWwallWall)
                                    {
                                        if (wall.Id == WALL.Id)
                                        {
                                            IS = false;
                                            break;
                                        }
                                    }

                                    if (IS)
                                    {
                                        Line line = wall.GetCurve().GetLine();
                                        if (line.Distance(sewageStart) < newdisc)
                                        {
                                            newdisc = line.Distance(sewageStart);
                                            Curve = line;
                                            exitWall = wall;
                                        }
                                    }
                                }

                                // With no candidate wall left, this riser is abandoned and the
                                // outer foreach moves on to the next one.
                                if (Curve == null)
                                {
                                    errorMessage.AddLine("请检查该立管出单体的参照墙" + item.Id);
                                    break;
                                }

                                #region 找到参照墙得到点在当前线上的投影点
                                Line Line_Curve = Curve.GetLine();
                                Line_Curve = Line_Curve.UniteZ(wasteJunctioHeight);
                                // The riser start is projected onto the chosen wall line after
                                // that line is moved to the junction height.
                                XYZ footpoint = sewageStart.GetProject(Line_Curve);

                                #endregion
                                // If the projection lands inside the wall segment, one straight
                                // pipe is enough. Otherwise a target on the route polygon is found
                                // and a path is searched.
                                if (footpoint.IsInLine(Line_Curve, false))
                                {

                                    Line IneedLine = Line.CreateBound(sewageStart, footpoint);
                                    // The run to the wall is lengthened by 300 mm through Extend
                                    // with argument 1, and end point 1 of the result becomes the
                                    // new pipe's far end.
                                    Line newLine = IneedLine.Extend(300.MmToFoot(), 1);
                                    XYZ start = newLine.GetEndPoint(1);

                                    try
                                    {

                                        using (Transaction trans = new Transaction(Doc, "出单体"))
                                        {
                                            trans.Start();
                                            // The new pipe is placed on the F1 level id, even
                                            // though its geometry runs from the riser start at
                                            // junction height.
                                            Pipe newPipeline = Pipe.Create(Doc, systemType, lineType, jumpLevel.Id, sewageStart, start);
                                            allElem.Add(newPipeline);
                                            // The new pipe is set to 100 mm. Its bounds from
                                            // SetObstacleBounds are added to getPolygonCurve, the
                                            // curve set later map data is built from, so routes
                                            // for later risers see this pipe.
                                            newPipeline.UpdateMepCurveDiameter(100d.ToFoot());
                                            var newCurve = SafePath.SetObstacleBounds(new List<Line> { newLine }, 100);
                                            getPolygonCurve.AddRange(newCurve);

                                            // The elbow joins the riser to the new run. Its two
                                            // message buffers both go to errorMessage.
                                            FamilyInstance instance = WaterPipe.CreateElbowInstance(Doc, item, newPipeline, out StringBuilder error1, out StringBuilder error2);
                                            allElem.Add(instance);
                                            if (error1.Length > 0)
                                                errorMessage.AddLine(error1);
                                            if (error2.Length > 0)
                                                errorMessage.AddLine(error2);
                                            trans.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // If anything throws before Commit, the transaction is
                                        // disposed uncommitted and Revit rolls it back. Only the
                                        // stack trace is recorded.
                                        errorMessage.AddLine(ex.StackTrace);
                                    }

                                }

                                else
                                {
                                    //拿到线上的点
                                    XYZ getEvaluate = Line_Curve.GetEvaluate();
                                    //得到当前线上 离自己最近的一个点
                                    double distance = double.MaxValue;
                                    XYZ getXYZ = null;

                                    // The target becomes the nearest foot point, on any polygon
                                    // curve, of the wall line's evaluated point, and only feet
                                    // that fall inside their own segment count.
                                    foreach (Curve curve in getPolygonCurve)
                                    {
                                        Line line = curve.GetLine();
                                        line = line.UniteZ(getEvaluate.Z);
                                        XYZ newFootPoint = getEvaluate.GetProject(line);
                                        if (newFootPoint.IsInLine(line, false))
                                        {
                                            if (newFootPoint.DistanceTo(getEvaluate) < distance)
                                            {
                                                distance = newFootPoint.DistanceTo(getEvaluate);
                                                getXYZ = newFootPoint;
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }

                                    }

                                    if (getXYZ != null)
                                    {
                                        getEvaluate = getXYZ;
                                    }
                                    else
                                    {
                                        // When no foot qualifies, the message is logged but the
                                        // target stays at the wall point and the search still
                                        // runs.
                                        errorMessage.AddLine("该模型没有找到生成管道的路径，请检查" + item.Id);
                                    }

                                    // A target counts as repeated when it lies within 200 mm of
                                    // any earlier entry in flyIn. An entry 150 mm away matches,
                                    // because 150 < 200. flyIn is shared by all risers and only
                                    // grows in the retry branch below.
                                    bool ISEQUER = false;
                                    foreach (XYZ XYZ in flyIn)
                                    {
                                        if (XYZ.IsEqual(getEvaluate, 0.001) ||
                                            XYZ.DistanceTo(getEvaluate) < 200.MmToFoot())
                                        {


                                            ISEQUER = true;
                                            break;
                                        }
                                    }

                                    // isRetry sends control back to the riser's outer loop.
                                    // isNoRoute skips drawing.
                                    bool isRetry = false;
                                    bool isNoRoute = false;
                                    List<AstirsLine> path = null;
                                    // A pass either finds a path and breaks, or sets ISEQUER so
                                    // that the next pass records the target and picks retry or
                                    // give-up.
                                    while (true)
                                    {
                                        if (ISEQUER)
                                        {
                                            // The rejected target is stored, and its exit wall is
                                            // taken out of WALLS so the next attempt is forced
                                            // toward a different wall.
                                            flyIn.Add(getEvaluate);
                                            for (var i = 0; i < WALLS.Count; i++)
                                            {
                                                if (WALLS[i].Id == exitWall.Id)
                                                {
                                                    WALLS.Remove(WALLS[i]);
                                                    break;
                                                }
                                            }
                                            // whileNum is 1 on the first attempt, so a riser gets
                                            // up to ten attempts. At the tenth a repeat or a
                                            // failed search ends in the no-route message.
                                            if (whileNum >= 10)
                                            {
                                                errorMessage.AddLine("该模型没有可走的路线" + item.Id);
                                                isNoRoute = true;
                                            }
                                            else
                                            {
                                                isRetry = true;
                                            }
                                            break;
                                        }
                                        // The polygon and both ends are moved to the active B1
                                        // plan's level elevation before the search, so the map and
                                        // the points share one plane.
                                        double genLevelElevation = Doc.ActiveView.GenLevel.Elevation;

                                        WaterLine.SetCurvesZ(getPolygonCurve, genLevelElevation);
                                        // The map is rebuilt from scratch when none exists yet or
                                        // when its Column count is 0. Otherwise it is refreshed
                                        // with the current curves, including obstacles from
                                        // earlier pipes.
                                        if (mapData == null || mapData.Column == 0)
                                        {
                                            mapData = SafePath.GetMapData(Doc, Doc.ActiveView as ViewPlan, getPolygonCurve, 98, null);
                                        }
                                        else
                                        {
                                            mapData = SafePath.SetMapData(mapData, getPolygonCurve, false);
                                        }
                                        sewageStart = sewageStart.UniteZ(genLevelElevation);
                                        getEvaluate = getEvaluate.UniteZ(genLevelElevation);
                                        path = SafePath.GetPath(Doc, sewageStart, getEvaluate, mapData, 98, SearchType.Plumbing);
                                        if (path != null && path.Count > 0)
                                        {
                                            break;
                                        }
                                        // A search that returns nothing is treated like a repeated
                                        // target, so the next pass removes the exit wall and
                                        // retries.
                                        ISEQUER = true;
                                    }

                                    if (isRetry)
                                    {
                                        continue;
                                    }

                                    if (!isNoRoute)
                                    {
                                        List<Line> newls = new List<Line>();
                                        // EndPoint is the start of the last segment, so the two
                                        // checks below pick out the first and the last segment.
                                        XYZ StartPoint = path.First().Start;
                                        XYZ EndPoint = path.Last().Start;
                                        foreach (AstirsLine item2 in path)
                                        {
                                            XYZ start = item2.Start;
                                            if (start.IsEqual(StartPoint, 0.001D) || start.IsEqual(EndPoint, 0.001D))
                                            {
                                                // Only the first and last segments are dropped when
                                                // shorter than 100 mm. For example, a 50 mm first
                                                // leg is skipped, while a 50 mm middle leg is kept.
                                                if (item2.Start.DistanceTo(item2.End) < 100.MmToFoot())
                                                {
                                                    continue;
                                                }
                                                newls.Add(Line.CreateBound(item2.Start, item2.End));
                                            }
                                            else
                                            {
                                                newls.Add(Line.CreateBound(item2.Start, item2.End));
                                            }
                                        }

                                        // newls can be empty when the path is one short segment.
                                        // Then nothing is drawn for this riser.
                                        if (newls != null && newls.Count > 0)
                                        {
                                            Line newStartLine = newls.First().GetLine();
                                            // The first and last lines are passed to WaterLine
                                            // together with the riser start and the target before
                                            // pipes are drawn from newls.
                                            WaterLine.SetLinesByFirst(newStartLine, newls, sewageStart);
                                            Line newEndLine = newls.Last().GetLine();
                                            WaterLine.SetLinesByLast(newEndLine, newls, getEvaluate);
                                            List<Pipe> pipes = new List<Pipe>();
                                            #region 创建管道可能会有任何的错误尽量捕获
                                            try
                                            {
                                                // All segments and elbows of one riser share this
                                                // transaction, so a throw in any call rolls back the
                                                // whole route.
                                                using (Transaction newTrans = new Transaction(Doc, "管道出单体"))
                                                {
                                                    newTrans.Start();
                                                    foreach (Line line in newls)
                                                    {
                                                        XYZ xYZStart = line.GetEndPoint(0);
                                                        XYZ xYZEnd = line.GetEndPoint(1);
                                                        // Segments are drawn at the junction height, not at
                                                        // the B1 elevation the search used.
                                                        xYZStart = xYZStart.UniteZ(wasteJunctioHeight);
                                                        xYZEnd = xYZEnd.UniteZ(wasteJunctioHeight);
                                                        //画图
                                                        Pipe pipe = Pipe.Create(Doc, systemType, lineType, jumpLevel.Id, xYZStart, xYZEnd);
                                                        WaterPipe.UpdateMepCurveDiameter(pipe, UnitConversion.ToFoot(100));
                                                        allElem.Add(pipe);
                                                        #region 更新障碍物
                                                        // Each drawn segment is added as an obstacle, so
                                                        // later risers' searches steer around it.
                                                        var newCurve = SafePath.SetObstacleBounds(new List<Line> { line }, 100d);
                                                        getPolygonCurve.AddRange(newCurve);
                                                        #endregion
                                                        pipes.Add(pipe);

                                                    }

                                                    for (int i = 0; i < pipes.Count; i++)
                                                    {
                                                        // This test holds only for i == 0. The first segment
                                                        // is joined to the riser itself, and each later one
                                                        // to the segment before it.
                                                        if (pipes[i].Id == pipes.First().Id)
                                                        {
                                                            FamilyInstance instance = WaterPipe.CreateElbowInstance(Doc, item, pipes[i], out StringBuilder error1, out StringBuilder error2);
                                                            allElem.Add(instance);
                                                            if (error1.Length > 0)
                                                                errorMessage.AddLine(error1);
                                                            if (error2.Length > 0)
                                                                errorMessage.AddLine(error2);
                                                        }
                                                        else
                                                        {

                                                            FamilyInstance instance = WaterPipe.CreateElbowInstance(Doc, pipes[i], pipes[i - 1], out StringBuilder error1, out StringBuilder error2);
                                                            allElem.Add(instance);
                                                            if (error1.Length > 0)
                                                                errorMessage.AddLine(error1);
                                                            if (error2.Length > 0)
                                                                errorMessage.AddLine(error2);
                                                        }

                                                        if (pipes[i].Id == pipes.Last().Id)
                                                        {
                                                            Line line = pipes[i].GetCurve().GetLine();
                                                            XYZ startPoint = line.GetEndPoint(1);
                                                            XYZ direction = line.Direction;
                                                            // The last segment's end 1 is moved 310 mm further
                                                            // along its own direction. With a single segment,
                                                            // that pipe gets both the riser elbow and this
                                                            // extension.
                                                            XYZ endPoint = startPoint + 310.MmToFoot() * direction;
                                                            WaterPipe.MovePipeCon(pipes[i], startPoint, endPoint);
                                                        }
                                                    }

                                                    newTrans.Commit();
                                                }

                                            }
                                            catch (Exception exception)
                                            {
                                                // The stack trace is recorded and the exception is
                                                // also shown to the user.
                                                errorMessage.AddLine(exception.StackTrace);
                                                exception.ShowExceptionMessage();
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                            // Reaching here ends this riser. Only the retry branch's continue
                            // starts another pass.
                            break;
                        }
                    }
                    #endregion
                }
            }
            else
            {
                // In this branch an F1 wet room or kitchen carries 户型信息. Risers are keyed by pipe
                // and grouped by exterior wall instead of being routed one by one.
                Dictionary<Pipe, XYZ> riserEndPoints = new Dictionary<Pipe, XYZ>();
                // Without a vent cap, or without any sewage riser, only messages are added and
                // riserEndPoints stays empty, so the code below draws nothing for risers.
                if (vatCap == null || vatCap.Count == 0)
                {
                    errorMessage.AddLine("该模型没有通气帽");
                    userMessage.AddLine("该模型没有找到通气帽，请检查是否存在污水立管");
                }
                else if (SewagePipe == null || SewagePipe.Count == 0)
                {
                    errorMessage.AddLine("该模型内没有污水立管");
                    userMessage.AddLine("该模型没有找到污水立管，请检查是否存在污水立管");
                }
                else
                {
                    foreach (Pipe pipe in SewagePipe)
                    {
                        Line pipeLine = pipe.GetCurve().GetLine();
                        XYZ pipeStart = pipeLine.GetEndPoint(0);
                        XYZ pipeEnd = pipeLine.GetEndPoint(1);
                        if (Math.Abs(pipeStart.Z - wasteJunctioHeight) < 0.001 || Math.Abs(pipeEnd.Z - wasteJunctioHeight) < 0.001)
                        {
                            // End point 1 is stored whichever end met the junction height.
                            riserEndPoints.Add(pipe, pipeEnd);
                        }
                    }
                }

                // The B1 level is again the first name match. Its plan becomes active before rooms
                // are read.
                Level basementLevel = new FilteredElementCollector(Doc)
                     .OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level))
                     .Cast<Level>().Where(x => x.Name.Contains("B1")).FirstOrDefault();
                var basementView = basementLevel.GetViewPlan(Doc, null, "给排水建模平面");
                commandData.Application.ActiveUIDocument.ActiveView = basementView;
                ViewPlan activePlan = Doc.ActiveView as ViewPlan;

                List<Room> flyIntoRooms = new List<Room>();
                List<Wall> passableWalls = new List<Wall>();
                // Rooms are taken from what the active B1 plan shows, not filtered by level id as
                // on F1.
                List<Room> basementRooms = new FilteredElementCollector(Doc, Doc.ActiveView.Id)
                    .WherePasses(new RoomFilter()).ToElements().Cast<Room>().ToList();

                //对房间进行分类
                foreach (Room room in basementRooms)
                {
                    string roomName = room.Name;
                    // Rooms named as storerooms by JtRoom.IsStoreRoom join the route area whatever
                    // isIn is, unlike the first branch.
                    if (room.IsCorridor() ||
                        room.IsFrontRoom() ||
                        room.IsLobby() ||
                        room.IsHVACRooms() ||
                        roomName.Contains("夹层") ||
                        roomName.Contains("走道") ||
                        JtRoom.IsStoreRoom(roomName))
                    {
                        flyIntoRooms.Add(room);
                    }
                    else if (!isIn)
                    {
                        //对储藏室特殊处理
                        if (room.IsStoreRoom())
                        {
                            // When isIn is false, rooms outside the first group add nothing at
                            // all: a storeroom joins the route area, and any other room
                            // contributes no walls.
                            flyIntoRooms.Add(room);
                        }
                    }
                    else
                    {
                        // Walls of other rooms are collected only when isIn is true. They are
                        // removed from the exterior wall list below.
                        List<Wall> wallList = room.GetBoundsIsWall(Doc).MergeCollection();
                        passableWalls.AddRange(wallList);
                    }
                }

                // exteriorWallList is every outer wall of the B1 plan except the walls collected
                // above. It is class state that later routing calls read.
                Dictionary<ElementId, Curve> outWallCurves = JtWall.GetOutWallIdAndCurves(Doc, activePlan);
                exteriorWallList = new List<Wall>();
                foreach (var item in outWallCurves)
                {
                    bool isExterior = true;
                    Wall wall = Doc.GetElement(item.Key) as Wall;
                    foreach (Wall passableWall in passableWalls)
                    {
                        if (passableWall.Id == wall.Id)
                        {
                            isExterior = false;
                            break;
                        }
                    }
                    if (isExterior)
                    {
                        exteriorWallList.Add(wall);
                    }
                }

                // Operator precedence makes the 西厨 test apply only to kitchens. A balcony named 西厨
                // still qualifies, while a kitchen with that name does not.
                roomsByF1 = new List<Room>();
                foreach (Room room in rooms)
                {
                    if (room.IsBalcony() ||
                        room.IsBathroom() ||
                        room.IsKitchen() && !room.Name.Contains("西厨"))
                    {
                        roomsByF1.Add(room);
                    }
                }

                List<Curve> outWallCurveList = new List<Curve>();
                outWallCurveList.AddRange(outWallCurves.Values);
                List<Curve> closedCurves = WaterGetRoomCurves.ClosedArea(outWallCurveList);
                SplitRectangle.HandleCurves(closedCurves);
                closedCurves.LineGroupSorting(null);

                // The route-area curves are built at zValueOfRiserEndPoint and shrunk by
                // RetractionMethod. The result, stored in roomCurves, is also added to allLines.
                List<Curve> flyInCurves = TestClass1.RoomLineBuckleWall(Doc, flyIntoRooms, zValueOfRiserEndPoint, out StringBuilder buckleError, out StringBuilder buckleUser);
                roomCurves = RetractionMethod(60d, flyInCurves, zValueOfRiserEndPoint);
                allLines.AddRange(roomCurves);

                // inLinePipes holds risers whose projection lands inside their nearest exterior
                // wall. outLinePipes holds those whose projection falls beyond it.
                Dictionary<Pipe, Wall> inLinePipes = new Dictionary<Pipe, Wall>();
                Dictionary<Pipe, Wall> outLinePipes = new Dictionary<Pipe, Wall>();
                foreach (var item in riserEndPoints)
                {
                    XYZ endPoint = item.Value;
                    // The riser end is moved to the Z of the first outer wall curve's evaluated
                    // point, so the polygon test compares points in one plane. Risers outside the
                    // outline are skipped without a message.
                    XYZ checkPoint = item.Value.UniteZ(outWallCurveList.First().GetEvaluate().Z);
                    if (checkPoint.IsInPolygon(outWallCurveList, false))
                    {
                        // barrierWall is passed in, so walls already recorded in this run can be
                        // taken into account by the nearest-wall choice.
                        Wall nearestWall = TheNearestExteriorWallOfThePoint(endPoint, exteriorWallList, out StringBuilder wallError, out StringBuilder wallUser, barrierWall);
                        if (wallError.Length > 0)
                        {
                            errorMessage.AddLine(wallError);
                        }
                        if (wallUser.Length > 0)
                        {
                            userMessage.AddLine(wallUser);
                        }
                        if (nearestWall != null)
                        {
                            Line wallLine = nearestWall.GetCurve().GetLine();
                            // The end point is moved to the wall line's height before projecting,
                            // so only plan position decides inside or beyond.
                            endPoint = endPoint.UniteZ(wallLine.GetEvaluate().Z);
                            XYZ footPoint = endPoint.GetProject(wallLine);
                            if (footPoint.IsInLine(wallLine, false))
                            {
                                inLinePipes.Add(item.Key, nearestWall);
                            }
                            else
                            {
                                outLinePipes.Add(item.Key, nearestWall);
                            }
                        }
                        else
                        {
                            errorMessage.AddLine(item.Key.Id + "该管道没有找到最近的外墙，请检查");
                        }
                    }
                }

                if (inLinePipes != null && inLinePipes.Count > 0)
                {
                    // Risers that face their wall directly are drawn by LineCreatePipe, whose
                    // elements and messages are merged here.
                    LineCreatePipe(inLinePipes, roomsByF1, jumpLevel, exteriorWallList, out StringBuilder lineError, out StringBuilder lineUser, out List<Element> lineElems, isIn);
                    allElem.AddRange(lineElems);
                    if (lineError.Length > 0)
                    {
                        errorMessage.AddLine(lineError);
                    }
                    if (lineUser.Length > 0)
                    {
                        userMessage.AddLine(lineUser);
                    }
                }

                if (outLinePipes != null && outLinePipes.Count > 0)
                {
                    // Risers beyond their wall are grouped by wall id. The first riser seen for a
                    // wall creates the entry with every riser sharing that id, and later risers on
                    // the same wall find the key present.
                    Dictionary<Wall, List<Pipe>> wallPipes = new Dictionary<Wall, List<Pipe>>();
                    foreach (var item in outLinePipes)
                    {
                        List<Pipe> samePipes = new List<Pipe>();
                        foreach (var other in outLinePipes)
                        {
                            if (other.Value.Id == item.Value.Id)
                            {
                                samePipes.Add(other.Key);
                            }
                        }
                        if (samePipes != null && samePipes.Count > 0)
                        {
                            if (!wallPipes.ContainsKey(item.Value))
                            {
                                wallPipes.Add(item.Value, samePipes);
                            }
                        }
                        else
                        {
                            errorMessage.Append("根据管井找墙是失败");
                        }
                    }

                    // The grouping is handed to ThePipeFindsTheCorrespondingWall, and its result,
                    // not wallPipes, drives the drawing below.
                    Dictionary<Wall, List<Pipe>> correspondingWalls = ThePipeFindsTheCorrespondingWall(wallPipes, exteriorWallList, out StringBuilder findError, out StringBuilder findUser);
                    if (findError.Length > 0)
                    {
                        errorMessage.AddLine(findError);
                    }
                    if (findUser.Length > 0)
                    {
                        userMessage.AddLine(findUser);
                    }

                    foreach (var item in correspondingWalls)
                    {
                        int pipeCount = item.Value.Count;
                        if (pipeCount == 0)
                        {
                            errorMessage.AddLine("该墙没有找到所依附的管子，墙检查判断" + item.Key.Id);
                        }
                        else if (pipeCount == 1)
                        {
                            Wall wall = item.Key;
                            Pipe pipe = item.Value.First();
                            Line wallLine = wall.GetCurve().GetLine();
                            double wallLength = wallLine.Length;
                            double radius = pipe.GetParameter("直径").AsDouble() / 2d;
                            // The wall must fit the pipe plus 300 mm of clearance. A 100 mm pipe
                            // has a 50 mm radius, so the wall needs at least 50 + 300 + 50 = 400
                            // mm.
                            if (wallLength >= radius + 300.MmToFoot() + radius)
                            {
                                XYZ pipePoint = pipe.GetCurve().GetEvaluate();
                                wallLine = wallLine.UniteZ(pipePoint.Z);
                                XYZ footPoint = pipePoint.GetProject(wallLine);
                                // GetVertical gives the directions perpendicular to the
                                // pipe-to-wall direction, and its first and last entries are used
                                // to step to either side.
                                List<XYZ> verticals = Line.CreateBound(pipePoint, footPoint).Direction.GetVertical();
                                double minDistance = double.MaxValue;
                                Line nearestLine = null;
                                // The nearest room curve is searched among curves parallel to the
                                // wall and overlapping it, excluding any curve equal to the wall
                                // line within 0.01. The wall ends are then projected onto the
                                // closest one.
                                wallLine = wallLine.UniteZ(roomCurves.First().GetEvaluate().Z);
                                foreach (Curve roomCurve in roomCurves)
                                {
                                    if (roomCurve.IsEqual(wallLine, 0.01))
                                    {
                                        continue;
                                    }
                                    Line roomLine = roomCurve.GetLine();
                                    if (roomLine.IsParallel(wallLine) &&
                                        WaterLine.GetOverlappingLine2(roomLine, wallLine) != null &&
                                        roomLine.GetDistance(wallLine) < minDistance)
                                    {
                                        minDistance = roomLine.GetDistance(wallLine);
                                        XYZ wallStart = wallLine.GetEndPoint(0);
                                        XYZ wallEnd = wallLine.GetEndPoint(1);
                                        nearestLine = Line.CreateBound(wallStart.GetProject(roomLine), wallEnd.GetProject(roomLine));
                                    }
                                }

                                // If no room curve qualifies, this wall gets no route and no
                                // message.
                                if (nearestLine != null)
                                {
                                    wallLine = nearestLine;
                                    XYZ firstPoint = null;
                                    XYZ secondPoint = null;
                                    // Two candidate points sit on either side: 310 mm from the
                                    // wall foot when it lies on the room line, or else 200 mm from
                                    // the room line's evaluated point.
                                    if (footPoint.IsInLine(wallLine, false))
                                    {
                                        firstPoint = footPoint + 310.MmToFoot() * verticals.First();
                                        secondPoint = footPoint + 310.MmToFoot() * verticals.Last();
                                    }
                                    else
                                    {
                                        XYZ middlePoint = wallLine.GetEvaluate();
                                        firstPoint = middlePoint + 200.MmToFoot() * verticals.First();
                                        secondPoint = middlePoint + 200.MmToFoot() * verticals.Last();
                                    }

                                    Room pipeRoom = null;
                                    List<Curve> pipeRoomCurves = new List<Curve>();
                                    // The riser must lie inside one of the F1 rooms kept in
                                    // roomsByF1. The first room whose boundary contains it is
                                    // used.
                                    foreach (Room room in roomsByF1)
                                    {
                                        List<Curve> curves = JtRoom.GetCurve(room).MergeCollection();
                                        pipePoint = pipePoint.UniteZ(curves.First().GetEvaluate().Z);
                                        if (pipePoint.IsInPolygon(curves, false))
                                        {
                                            pipeRoom = room;
                                            pipeRoomCurves.AddRange(curves);
                                            break;
                                        }
                                    }

                                    if (pipeRoom == null)
                                    {
                                        // Risers outside every kept room, or inside a room named
                                        // as a storeroom or utility room, get only an error
                                        // message.
                                        errorMessage.AddLine("管点本身不在房间内，请检查" + pipe.Id);
                                    }
                                    else if (pipeRoom.Name.Contains("储藏室") || pipeRoom.Name.Contains("杂物间"))
                                    {
                                        errorMessage.AddLine("立管所在得房间不符合规范，请检查" + pipe.Id);
                                    }
                                    else
                                    {
                                        List<Element> routeElems = new List<Element>();
                                        // FourPointRouteGeneration receives both candidate points,
                                        // the riser position and its room boundary, and returns
                                        // the created elements and its own errors.
                                        FourPointRouteGeneration(new List<XYZ> { firstPoint, secondPoint }, pipePoint, pipeRoomCurves, pipe, jumpLevel, out StringBuilder routeError, isIn, out routeElems);
                                        allElem.AddRange(routeElems);
                                        if (routeError.Length > 0)
                                        {
                                            errorMessage.AddLine(routeError);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                errorMessage.AddLine("无法创建出去，请检查");
                            }
                        }
                        else if (pipeCount > 1)
                        {
                            List<Element> manyElems = new List<Element>();
                            // Walls with more than one riser are handled by InManyCasesMethod. Its
                            // elements are merged, but it returns no messages.
                            InManyCasesMethod(item.Key, item.Value, out manyElems);
                            allElem.AddRange(manyElems);
                        }
                        // Each handled wall is recorded in barrierWall, whatever the outcome for
                        // its risers.
                        barrierWall.Add(item.Key);
                    }
                }
            }

            // Text from SewageVentRiserCmd instances is copied in, and both its error and its user
            // text go to errorMessage.
            if (new SewageVentRiserCmd().errorMessage.Length > 0)
                errorMessage.AddLine(new SewageVentRiserCmd().errorMessage);
            if (new SewageVentRiserCmd().userMessage.Length > 0)
                errorMessage.AddLine(new SewageVentRiserCmd().userMessage);

            // Errors are logged and shown first. User text gets its own dialog, so a run can show
            // two dialogs.
            if (errorMessage.Length > 0)
            {
                debug.Debug(errorMessage.ToString());
                JtTaskDialog.Show(TaskDialog, errorMessage.ToString());
            }
            if (userMessage.Length > 0)
            {
                JtTaskDialog.Show(TaskDialog, userMessage.ToString());
            }
            StopWatchUtil.Stop();
        }

        #endregion
    }
}
