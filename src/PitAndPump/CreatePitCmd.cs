/*
 * Places sump pit family instances in rooms on the lowest level whose names contain one of a few
 * configured room-name fragments. Each pit is recorded with its room and a connection point, the
 * records are stored on the project information through extensible storage, and piping is then
 * connected to the pits. DoWork assigns the level and view fields first because CreatePitMethod
 * reads them. CreatePitMethod fills the pit list and the fire-room list. DoWork then uses those
 * lists to run drain pipes from fire rooms to staircase pits, to give the other pits floor drains
 * with hoses, and to join stored pipelines to the nearest pit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.LogHelper;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.BuildPath;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.ExpansionModule.ClassExpansion;

using ObnoRex.RevitCommon.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.TaskBook;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.XYZPoint;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

using Line = Autodesk.Revit.DB.Line;
using Level = Autodesk.Revit.DB.Level;
using ObnoRex.RevitCommon.Entity.StairsEntity;
using ObnoRex.RevitCommon.Entity.RevitEnum;
using ObnoRex.RevitCommon.Entity.RevitProjectInfo;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.Enity;

namespace ObnoRex.ResidentialWaterMonomer.PitAndPump
{
    /// <summary>
    /// Manual mode leaves transaction handling to the command. Every model edit below opens its own
    /// Transaction, and all of them run inside the TransactionGroup started in DoWork, so a
    /// successful run is merged into one undo step by Assimilate.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreatePitCmd : YjBaseCommand
    {
        /// <summary>
        /// 存需要建集水坑的房间和其连接点
        ///</summary>
        List<PitRelatedData> pitRelatedDatas = new List<PitRelatedData>();

        /// <summary>
        /// 放置集水坑的标高：第一标高
        ///</summary>
        public Level level = null;

        /// <summary>
        /// 放置集水坑的视图：第一标高的平面视图
        ///</summary>
        public View view = null;

        /// <summary>
        /// 预留洞族符号:用于给集水坑开洞的预留洞,存储在pitRelatedData当中的familyInstance里
        ///</summary>
        public FamilySymbol reservedHoleSymbol = null;

        /// <summary>
        /// 集水坑对应的参数名称
        ///</summary>
        string[] balance =new string[]{
            "长度","深度","宽度"};

        /// <summary>
        /// Filled by CreatePitMethod with the rooms whose names contain the fire-room fragment, and
        /// no pit is placed for them there. DoWork reads this list to decide whether drain routing
        /// runs at all, and it routes one pipe for each entry.
        /// </summary>
        List<Room> pubLicFireRooms = new List<Room>();
        /// <summary>
        /// Runs the whole command in this order: pit placement, storing the pit records, pipe
        /// routing for fire rooms, floor drains for the other pits, and connection of stored
        /// pipelines. Each later stage reads what the earlier ones left in pitRelatedDatas and
        /// pubLicFireRooms, so reordering the stages changes which pits get connected. Helper
        /// messages are gathered into two builders: one goes to the debug log and the other is
        /// shown to the user at the end.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Any exception jumps to the catch below, which only shows it. In that case the using
            // block disposes the group without Assimilate, and Revit rolls back a transaction
            // group that is still open when it is disposed. Result.Succeeded is returned in both
            // cases.
            try
            {
                //初始化组
                using (var group = new TransactionGroup(Doc, "创建集水坑"))
                {
                    // The group is started before any of the nested transactions below, so that
                    // Assimilate at the end can merge all of their commits into one entry.
                    group.Start();
                    DebugLog log = new DebugLog("创建集水坑", SoftWareType.Revit);
                    // catchMessage gathers technical diagnostics that are written to the debug
                    // log. userMessage gathers the text shown in the final dialog. Both grow by
                    // appending the builders returned from each helper call, and only when those
                    // builders are not empty.
                    StringBuilder catchMessage = new StringBuilder();
                    StringBuilder userMessage = new StringBuilder();

                    //获取第一标高
                    List<Element> elementlevel = ObnoRex.RevitCommon.ExpansionModule.JtLevel.GetLevels(Doc);
                    List<Level> levels = new List<Level>();
                    elementlevel.ForEach(x => levels.Add(x as Level));
                    // Levels are ordered by ascending elevation, so First() yields the lowest one,
                    // and every pit, drain and pipe of this command is placed on that level. If
                    // the document has no levels, First() throws and the outer catch reports the
                    // exception.
                    levels = levels.OrderBy(x => x.Elevation).ToList();
                    level = levels.First();
                    // The plan view of the lowest level is kept in the view field. CreatePitMethod
                    // reads its rooms and the stair bounding boxes from it, and the path search
                    // later builds its map from it.
                    view = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetViewPlan(level, Doc, null, "给排水建模", null);

                    StringBuilder catchMessage2, userMessage2;
                    // Must run after level and view are assigned. It loads and activates the pit
                    // and reserved-hole families, places the pits, and fills pitRelatedDatas and
                    // pubLicFireRooms. Its two builders are appended here only when they are not
                    // empty.
                    CreatePitMethod(out catchMessage2, out userMessage2);
                    if (catchMessage2.Length > 0)
                    {
                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage2); ;
                    }
                    if (userMessage2.Length > 0)
                    {
                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage2); ;
                    }

                    //把pitRelatedDatas的数据存到项目信息当中
                    RevitDateSet(Doc, pitRelatedDatas);

                    foreach (var item in pitRelatedDatas)
                    {
                        var curvePoint = JtXYZ.CovertXYZ(item.connPoint);
                    }

                    // When no pit was recorded, all room-based routing below is skipped. The
                    // stored-pipeline stage after this block still runs, but its list of pit
                    // instances is empty, so GetNearSumpInstance returns null for every pipe and
                    // nothing is connected.
                    if (pitRelatedDatas == null || pitRelatedDatas.Count == 0)
                    {
                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "该模型中没有具备放置集水坑条件的房间，请检查");
                    }
                    else
                    {

                        var pitRelated = pitRelatedDatas.First();
                        // Record ids are held as strings, so they are parsed back with int.Parse
                        // into an ElementId. Only the first record's room is used here, to pick
                        // the plan view from which the outer wall curves are read.
                        var room1 = Doc.GetElement(new ElementId(int.Parse(pitRelated.roomId))) as Room;

                        var viewPlan = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetViewPlan(room1, Doc, null, "给排水建模", null);
                        // The keys of the returned collection are collected as curves.
                        // WaterGetRoomCurves.ClosedArea turns them into a loop, which is sorted
                        // and passed to SplitRectangle.HandleCurves. The resulting outerWallLoop
                        // is the boundary for the two-leg route test and for the path-search map
                        // below.
                        var d1 = ObnoRex.RevitCommon.ExpansionModule.JtWall.GetCurvesAndOutWallId(Doc, viewPlan);

                        var outerWallCurves = new List<Curve>();
                        foreach (var item in d1)
                        {
                            outerWallCurves.Add(item.Key);
                        }
                        var outerWallLoop = WaterGetRoomCurves.ClosedArea(outerWallCurves);
                        JtCurve.LineGroupSorting<Curve>(outerWallLoop);

                        SplitRectangle.HandleCurves(outerWallLoop);


                        // Built on the first fire room that needs a path search and reused for
                        // every later one, because its inputs (the view and the offset outer wall
                        // loop) do not change inside the loop.
                        MapDataInfo mapDataInfo = null;

                        // Holds the staircase rooms that have already been given a route from a
                        // fire room. Both nearest-room searches below skip them, so each staircase
                        // pit is picked for at most one fire room, and the floor-drain stage later
                        // skips these rooms as well.
                        List<Room> pubLicFirerooms1 = new List<Room>();
                        // With no fire rooms, no drain routing happens. The same message goes to
                        // both the log and the user, and execution continues with the floor-drain
                        // stage.
                        if (pubLicFireRooms == null || pubLicFireRooms.Count == 0)
                        {
                            ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "该模型没有消防电梯/消防电梯没有放置集水坑,不符合规范!!");
                            ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, "该模型没有消防电梯/消防电梯没有放置集水坑,不符合规范!!");
                        }
                        else
                        {
                            // Keeps only the pit rooms that JtRoom.IsStaircase accepts. Fire rooms
                            // are routed only to pits in these rooms.
                            List<Room> stair = new List<Room>();
                            foreach (var item in pitRelatedDatas)
                            {
                                var room = Doc.GetElement(new ElementId(int.Parse(item.roomId)));
                                var pitRoom = room as Room;
                                if (ObnoRex.RevitCommon.ExpansionModule.JtRoom.IsStaircase(pitRoom))
                                {
                                    stair.Add(pitRoom);
                                }

                            }

                          
                            // Two system types are looked up by the same name fragment. mepsysid,
                            // the first water system type whose name contains it, is passed to
                            // Pipe.Create. mepsys, from GetMepSystemTypeByName, is then written
                            // into each new pipe's system type parameter. If no type name contains
                            // the fragment, mepsys2 is null and reading its Id throws.
                            var mepsys = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterPipe.GetMepSystemTypeByName(Doc, "YF压力废水");
                            var mepsys1 = PipeWellRiserBranchCmd.AllSystemType(PipeWellRiserBranchCmd.WaterSystemType.Water, Doc);
                            var mepsys2 = mepsys1.Where(x => x.Name.Contains("YF压力废水")).FirstOrDefault();
                            var mepsysid = mepsys2.Id;

                            // mepcurve1 is the first pipe type whose name contains the given
                            // fragment. Every pipe created for fire-room routing uses it.
                            var mepcurve = PipeWellRiserBranchCmd.AllPipeType(PipeWellRiserBranchCmd.Profession.Water, Doc);
                            var mepcurve1 = mepcurve.Where(x => x.Name.Contains("PP-R")).FirstOrDefault();

                            foreach (var item in pubLicFireRooms)
                            {
                                // The fire room's location point is the start of its route. The
                                // inner loop keeps the unused staircase room whose location point
                                // is strictly closest to it, so on a tie the room that comes
                                // earlier in stair wins.
                                var point = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(item);

                                var distance = double.MaxValue;
                                Room startroom = null;

                                foreach (var item1 in stair)
                                {
                                    bool contain = false;
                                    foreach (var item2 in pubLicFirerooms1)
                                    {
                                        if (item1.Id == item2.Id)
                                        {
                                            contain = true;
                                            break;
                                        }
                                    }
                                    if (contain)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        var point1 = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(item1);
                                        if (point1.DistanceTo(point) < distance)
                                        {
                                            distance = point1.DistanceTo(point);
                                            startroom = item1;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }
                                // If every staircase room is already used, or there are none, this
                                // fire room is logged and skipped.
                                if (startroom == null)
                                {
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到最近的楼梯间，请检查");
                                    continue;
                                }
                                var startpoint = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(startroom);


                           

                                // A second search with the same exclusion list, measured from
                                // startpoint instead of from the fire room. Its result is the
                                // staircase whose pit the route ends at.
                                Room endroom = null;
                                double distance1 = double.MaxValue;
                                foreach (var item2 in stair)
                                {
                                    bool contain = false;
                                    foreach (var item3 in pubLicFirerooms1)
                                    {
                                        if (item2.Id == item3.Id)
                                        {
                                            contain = true;
                                            break;
                                        }
                                    }
                                    if (contain)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        var point1 = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(item2);
                                        if (point1.DistanceTo(startpoint) < distance1)
                                        {
                                            distance1 = point1.DistanceTo(startpoint);
                                            endroom = item2;
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                }

                                if (endroom == null)
                                {
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到最近的楼梯间，请检查");
                                }
                                else
                                {
                                    // The staircase is marked as used before the pit lookup and
                                    // the route search. It therefore stays consumed even when the
                                    // later steps find no pit or no route.
                                    pubLicFirerooms1.Add(endroom);

                                    FamilyInstance endinstance = null;
                                    // Finds the pit instance recorded for endroom by comparing
                                    // room ids. The first matching record wins.
                                    foreach (var item2 in pitRelatedDatas)
                                    {
                                        var room2 = Doc.GetElement(new ElementId(int.Parse(item2.roomId)));
                                        if (room2.Id == endroom.Id)
                                        {
                                            endinstance = Doc.GetElement(new ElementId(int.Parse(item2.familyInstance))) as FamilyInstance;
                                            break;
                                        }
                                    }

                                    if (endinstance == null || endinstance.Id == null)
                                    {
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "该楼梯间没有找到集水坑，请检查" + endroom.Id);
                                    }
                                    else
                                    {
                                        // The route ends at the pit's location point, lifted to
                                        // the Z of the fire room point so that the projections and
                                        // polygon tests below work in one plane.
                                        var endpoint = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(endinstance);
                                        endpoint = endpoint.UniteZ(point.Z);


                                        // First candidate corner: a line through the fire room
                                        // point along the Y axis is extended with JtLine.Extend,
                                        // and the pit point is projected onto it. For a fire room
                                        // at (0,0) and a pit at (10,5), the projection is (0,5),
                                        // which gives the two-leg route (0,0) to (0,5) to (10,5).
                                        XYZ direction = new XYZ(0, 1, 0);
                                        var targetcurve = point + 1 * direction;
                                        var line = Line.CreateBound(targetcurve, point);

                                        var nearline = ObnoRex.RevitCommon.ExpansionModule.JtLine.Extend(line, 200);

                                        var newpoint = ObnoRex.RevitCommon.ExpansionModule.JtXYZ.GetProject(endpoint, nearline);



                                        // The outer wall curves are moved to the corner's Z so
                                        // that IsInPolygon and the intersection test compare
                                        // points and curves at the same height.
                                        ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.SetCurvesZ(outerWallLoop, newpoint.Z);
                                        // Runs at most twice. If the Y-axis corner is outside the
                                        // outer wall loop, or its two legs give no intersection
                                        // result, newpoint becomes null and the next pass tries
                                        // the X-axis corner, a branch that always breaks. A
                                        // candidate is kept only when it lies inside the loop and
                                        // GetIntersection returns at least one hit for its two
                                        // legs.
                                        while (true)
                                        {
                                            if (newpoint == null || !JtXYZ.IsInPolygon(newpoint, outerWallLoop))
                                            {
                                                newpoint = null;

                                                // Second candidate corner, using the X axis instead.
                                                // With the same fire room (0,0) and pit (10,5), the
                                                // projection is (10,0) and the route runs (0,0) to
                                                // (10,0) to (10,5). If this candidate also fails,
                                                // newpoint stays null and the path search below
                                                // takes over.
                                                XYZ direction1 = new XYZ(1, 0, 0);
                                                var targetcurve1 = point + 1 * direction1;
                                                var line1 = Line.CreateBound(targetcurve1, point);

                                                var nearline1 = ObnoRex.RevitCommon.ExpansionModule.JtLine.Extend(line1, 200);


                                                newpoint = ObnoRex.RevitCommon.ExpansionModule.JtXYZ.GetProject(endpoint, nearline1);


                                                if (!ObnoRex.RevitCommon.ExpansionModule.JtXYZ.IsInPolygon(newpoint, outerWallLoop))
                                                {
                                                    newpoint = null;
                                                }
                                                else
                                                {
                                                    List<Line> lin1s = new List<Line>();
                                                    lin1s.Add(Line.CreateBound(point, newpoint));
                                                    lin1s.Add(Line.CreateBound(newpoint, endpoint));
                                                    var findPoint3 = ObnoRex.RevitCommon.ExpansionModule.JtLine.GetIntersection(lin1s, ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetLinesByCurves(outerWallLoop));
                                                    
                                                    if (findPoint3 == null || findPoint3.Count == 0)
                                                    {
                                                        newpoint = null;
                                                    }
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                List<Line> lin1s = new List<Line>();
                                                lin1s.Add(Line.CreateBound(point, newpoint));
                                                lin1s.Add(Line.CreateBound(newpoint, endpoint));
                                                var findPoint3 = ObnoRex.RevitCommon.ExpansionModule.JtLine.GetIntersection(lin1s, ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetLinesByCurves(outerWallLoop));
                                                if (findPoint3 == null || findPoint3.Count == 0)
                                                {
                                                    newpoint = null;
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }

                                        }

                                        var pit1Level = Doc.GetElement(startroom.LevelId) as Level;

                                        // Pipes are laid 900 mm below the elevation of the
                                        // staircase room's level. With that level at elevation 0,
                                        // the pipe Z is about -2.953 ft. All route points are
                                        // flattened to this Z before pipes are created.
                                        var pipeElevation = pit1Level.Elevation - JtUnitConversion.MmToFoot(900);
                                     
                                        // When a corner was found, the route is two straight pipes
                                        // through it, joined by an elbow. Otherwise the general
                                        // path search in the else branch is used.
                                        if (newpoint!= null)
                                        {
                                            using (Transaction transaction = new Transaction(Doc, "创建管道"))
                                            {
                                                transaction.Start();

                                                if (newpoint == null)
                                                {
                                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到该消防电梯的管道行走路线，请检查");
                                                }
                                                else
                                                {
                                                    // Start, corner and end are rebuilt at
                                                    // pipeElevation, so both pipes are horizontal
                                                    // whatever Z the earlier geometry used.
                                                    newpoint = new XYZ(newpoint.X, newpoint.Y, pipeElevation);
                                                    var endpoint1 = new XYZ(endpoint.X, endpoint.Y, pipeElevation);
                                                    var startpoint1 = new XYZ(point.X, point.Y, pipeElevation);

                                                    // Each pipe is created with the filtered system type
                                                    // and pipe type. Its system type parameter is then
                                                    // overwritten with mepsys, and its diameter is set
                                                    // to 100 mm converted to feet.
                                                    var startPipe = Pipe.Create(Doc, mepsysid, mepcurve1.Id, pit1Level.Id, startpoint1, newpoint);
                                                    startPipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mepsys.Id);
                                                    startPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(100d.ToFoot());

                                                    var pipe2 = Pipe.Create(Doc, mepsysid, mepcurve1.Id, pit1Level.Id, newpoint, endpoint1);
                                                    pipe2.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mepsys.Id);
                                                    pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(100d.ToFoot());
                                                    StringBuilder catchMessage1, userMessage1;
                                                    // The elbow is created inside the same transaction
                                                    // as both pipes. Its builders are merged only when
                                                    // they are not empty.
                                                    WaterPipe.CreateElbowInstance(Doc, startPipe, pipe2, out catchMessage1, out userMessage1);
                                                    if (catchMessage1.Length > 0)
                                                    {
                                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage1); ;
                                                    }
                                                    if (userMessage1.Length > 0)
                                                    {
                                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage1); ;
                                                    }
                                                }

                                                transaction.Commit();
                                            }
                                        }
                                        else
                                        {

                                            // The outer wall loop is offset by 180 mm with the Z
                                            // axis as normal. The offset loops are handed to
                                            // SafePath.GetMapData together with the first-level
                                            // plan view, and the map is then reused by GetPath for
                                            // every later fire room.
                                            CurveLoop cl = new CurveLoop();
                                            outerWallLoop.ForEach(x => cl.Append(x));
                                            var cc = CurveLoop.CreateViaOffset(cl, JtUnitConversion.MmToFoot(180), XYZ.BasisZ).ToList();

                                            if (mapDataInfo == null)
                                            {
                                                mapDataInfo = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.SafePath.GetMapData(Doc, view as ViewPlan, cc,
                                                    98, null);
                                            }
                                            //获取可移动路线数据
                                            var points = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.SafePath.GetPath(Doc, point, endpoint,
                                                mapDataInfo, 98, SearchType.Telescope);

                                            // A null or empty path skips this fire room without a
                                            // message, and its staircase stays marked as used.
                                            if (points == null || points.Count == 0)
                                            {
                                                continue;
                                            }

                                            //创建管道
                                            using (Transaction transaction = new Transaction(Doc, "点到点创建管道"))
                                            {
                                                transaction.Start();

                                                var pipelist = new List<Pipe>();
                                                // Each returned path segment becomes one pipe at
                                                // pipeElevation, with the same system, pipe type and
                                                // 100 mm diameter as the two-leg route.
                                                foreach (var pathLine in points)
                                                {
                                                    var sp = pathLine.Start;
                                                    var ep = pathLine.End;

                                                    sp = sp.UniteZ(pipeElevation);
                                                    ep = ep.UniteZ(pipeElevation);
                                                    var pipe1 = Pipe.Create(Doc, mepsysid, mepcurve1.Id, pit1Level.Id, sp, ep);
                                                    pipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mepsys.Id);
                                                    pipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(100d.ToFoot());
                                                    pipelist.Add(pipe1);
                                                }

                                                // Joins the new pipes pairwise. Whenever any
                                                // endpoint of one pipe lies within 0.001 ft of an
                                                // endpoint of another, CreateElbowInstance is called
                                                // for that pair inside the same transaction that
                                                // created the pipes.
                                                foreach (var item2 in pipelist)
                                                {
                                                    var pipeLine = ObnoRex.RevitCommon.ExpansionModule.JtCurve.GetLine(ObnoRex.RevitCommon.ExpansionModule.JtElement.GetCurve(item2));
                                                    var p1 = pipeLine.GetEndPoint(0);
                                                    var p2 = pipeLine.GetEndPoint(1);

                                                    foreach (var item3 in pipelist)
                                                    {
                                                        if (item2.Id == item3.Id)
                                                        {
                                                            continue;
                                                        }
                                                        var line1 = ObnoRex.RevitCommon.ExpansionModule.JtCurve.GetLine(ObnoRex.RevitCommon.ExpansionModule.JtElement.GetCurve(item3));
                                                        var p11 = line1.GetEndPoint(0);
                                                        var p22 = line1.GetEndPoint(1);

                                                        if (JtXYZ.IsEqual(p1, p11, 0.001) || JtXYZ.IsEqual(p1, p22, 0.001) || JtXYZ.IsEqual(p2, p11, 0.001) || JtXYZ.IsEqual(p2, p22, 0.001))
                                                        {

                                                            StringBuilder catchMessage1, userMessage1;
                                                            WaterPipe.CreateElbowInstance(Doc, item2, item3, out catchMessage1, out userMessage1);
                                                            if (catchMessage1.Length > 0)
                                                            {
                                                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage1); ;
                                                            }
                                                            if (userMessage1.Length > 0)
                                                            {
                                                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage1); ;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            continue;
                                                        }

                                                    }

                                                }
                                                transaction.Commit();
                                            }
                                        }





                                    }
                                }
                            }

                        }



                                        // Public-area rooms used as drain locations. The list is
                                        // filled on the first pit record that reaches the fill
                                        // step and is reused for all later records.
                                        List<Room> needConnectInstance = new List<Room>();
                        //找出已经集水坑都已经连接的房间
                        foreach (var item in pitRelatedDatas)
                        {
                            // Each pit record not already served by fire-room routing gets a floor
                            // drain in the nearest public-area room. Records whose room name
                            // contains the fire fragment are skipped too.
                            var pitRelatedData = Doc.GetElement(new ElementId(int.Parse(item.roomId)));
                            var room = pitRelatedData as Room;
                            bool iscontain = false;
                            foreach (var item1 in pubLicFirerooms1)
                            {
                                if (item1.Id == room.Id)
                                {
                                    iscontain = true;
                                    break;
                                }
                            }
                            if (iscontain)
                            {
                                continue;
                            }
                            var pitRelatedData1 = Doc.GetElement(new ElementId(int.Parse(item.familyInstance)));
                            var instance = pitRelatedData1 as FamilyInstance;

                            // The pit's location point is the reference for choosing both the
                            // public room and the drain corner. Its X and Y also become the far
                            // end of the hose.
                            var curvePoint = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(instance);
                            var roomName = room.Name;
                            if (roomName.Contains("消防"))
                            {
                                continue;
                            }
                            XYZ point = null;
                            if (needConnectInstance == null || needConnectInstance.Count == 0)
                            {
                                // A room in the first-level view counts as public when any of the
                                // JtRoom aisle, corridor, front-room or lobby tests accepts it.
                                List<Room> rooms = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetRooms(Doc, view as ViewPlan);

                                foreach (var item1 in rooms)
                                {
                                    string name = item1.Name;
                                    if (ObnoRex.RevitCommon.ExpansionModule.JtRoom.IsAisle(item1) || ObnoRex.RevitCommon.ExpansionModule.JtRoom.IsCorridor(item1) || ObnoRex.RevitCommon.ExpansionModule.JtRoom.IsFrontRoom(item1) || ObnoRex.RevitCommon.ExpansionModule.JtRoom.IsLobby(item1))
                                    {
                                        needConnectInstance.Add(item1);
                                    }
                                }
                            }

                            if (needConnectInstance == null || needConnectInstance.Count == 0)
                            {
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到公区房间");
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, "没有找到公区房间");

                            }
                            else
                            {
                                // Picks the nearest public room by location point, skipping rooms
                                // that JtRoom.IsStoreRoom accepts. Ties keep the earlier room.
                                Room resultRoom = null;
                                var distance = double.MaxValue;
                                foreach (var item1 in needConnectInstance)
                                {
                                    if (ObnoRex.RevitCommon.ExpansionModule.JtRoom.IsStoreRoom(item1))
                                    {
                                        continue;
                                    }
                                    var curvePoint1 = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(item1);
                                    if (curvePoint.DistanceTo(curvePoint1) < distance)
                                    {
                                        distance = curvePoint.DistanceTo(curvePoint1);
                                        resultRoom = item1;
                                    }
                                    else
                                    {

                                    }
                                }
                                if (resultRoom == null || resultRoom.Id == null)
                                {

                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到最近的房间" + instance.Id);
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, "没有找到距离集水坑最近的房间,请检查" + instance.Id);


                                }
                                else
                                {
                                    // The chosen room's boundary is merged, cleaned and sorted
                                    // into a loop, then offset by 300 mm with the negative Z axis
                                    // as normal. GetDegreeLines gives the corner points of that
                                    // offset loop, and the corner nearest the pit point becomes
                                    // the drain position.
                                    var getCurveData = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(resultRoom));
                                    ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.HandleCurves(getCurveData);
                                   
                                    JtCurve.LineGroupSorting(getCurveData);
                                    CurveLoop cl = new CurveLoop();
                                    getCurveData.ForEach(x => cl.Append(x));

                                    var cc = CurveLoop.CreateViaOffset(cl, JtUnitConversion.MmToFoot(300), XYZ.BasisZ.Negate()).ToList();
                                    var degreeCurves = new List<XYZ>();
                                    var getDegreeLines = GetDegreeLines(cc);
                                    foreach (var item1 in getDegreeLines.Values)
                                    {
                                        degreeCurves.Add(item1);
                                    }
                                    var p1 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.XYZHelp.GetNearPointByPoint(curvePoint, degreeCurves);
                                    point = p1;
                                }
                            }
                            // point stays null when no public room was found or none qualified.
                            // The record is then reported and gets no drain.
                            if (point == null)
                            {
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到最近的点");
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, "距离该集水坑最近的地漏放置点位，请检查模型" + instance.Id);

                            }
                            else
                            {
                                //放入地漏
                                StringBuilder catchMessageFun;
                                // The drain family is loaded again for every record that reaches
                                // this step. The load call's own builder is merged when it is not
                                // empty.
                                JtFamily.Load(Doc, "地漏", BPath.ProgramPath + "\\FamilyLib\\2018\\CreateFloorDrainFamily\\地漏.rfa",  out catchMessageFun);
                                if (catchMessageFun.Length > 0)
                                {
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessageFun);
                                }
                                FamilySymbol familySymbol1 = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_PipeAccessory, "地漏");
                                // The symbol is activated in its own committed transaction before
                                // placement, because Revit requires an active family symbol before
                                // it can place instances of it.
                                using (Transaction trans = new Transaction(Doc, string.Format("激活族")))
                                {
                                    trans.Start();
                                    if (!familySymbol1.IsActive)
                                        familySymbol1.Activate();
                                    trans.Commit();
                                }
                                using (Transaction trans = new Transaction(Doc, string.Format("创建地漏")))
                                {
                                    trans.Start();
                                    // The drain is placed at Z 0 on the lowest level, and its
                                    // outlet diameter is set to 100 mm. Regenerate then brings the
                                    // instance up to date before its connectors are read below.
                                    point = point.UniteZ(0);
                                    var floorInstance = WaterFamilyInstance.CreateInstance(Doc, point, familySymbol1, level, -1);
                                    JtElement.GetParameter(floorInstance, "出口直径").Set(JtUnitConversion.MmToFoot(100));
                                    Doc.Regenerate();


                                    var hoseType = WaterPipe.GetMEPCurveTypeByName(Doc, "软管");

                                    var listPoint = new List<XYZ>();
                                    Connector nearconnect = null;
                                    // Only the first connector that the drain's connector manager
                                    // returns is used, because the loop breaks after one
                                    // iteration.
                                    foreach (Connector item1 in floorInstance.MEPModel.ConnectorManager.Connectors)
                                    {
                                        nearconnect = item1;
                                        listPoint.Add(nearconnect.Origin);
                                        break;

                                    }
                                    listPoint.Add(new XYZ(curvePoint.X, curvePoint.Y, curvePoint.Z - JtUnitConversion.MmToFoot(500)));

                                    // NewFlexPipe takes the two points and the hose type found by
                                    // name. The as-cast yields null if that type is not a
                                    // FlexPipeType.
                                    var pipe = Doc.Create.NewFlexPipe(listPoint, hoseType as FlexPipeType);
                                    Connector nearconnect1 = null;
                                    // The hose connector lying within 0.001 ft of the drain
                                    // connector is the one joined to it. Its radius is set to 50
                                    // mm first, which matches the 100 mm outlet diameter set on
                                    // the drain.
                                    foreach (Connector item1 in pipe.ConnectorManager.Connectors)
                                    {
                                        if (JtXYZ.IsEqual(item1.Origin, nearconnect.Origin, 0.001))
                                        {
                                            nearconnect1 = item1;
                                            item1.Radius = JtUnitConversion.MmToFoot(50);
                                            break;

                                        }
                                    }
                                    if (nearconnect1 == null)
                                    {
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到软管与地漏的连接位置，请检查");
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, "没有找到软管与地漏的连接点");
                                    }
                                    else
                                    {
                                        nearconnect1.ConnectTo(nearconnect);

                                    }
                                    trans.Commit();
                                }

                            }


                        }

 
                    }

                    List<PitRelatedData> allPitRelatedDatas = new List<PitRelatedData>();
                    // Stored pit records are read through CreatePumpCmd.RevitDateGet. Each pit
                    // instance is then passed to PlaceTheReservedHole together with the reserved
                    // hole symbol that CreatePitMethod assigned.
                    CreatePumpCmd.RevitDateGet(Doc, allPitRelatedDatas);
                    foreach (var item in allPitRelatedDatas)
                    {
                        var pitInstance = Doc.GetElement(new ElementId(int.Parse(item.familyInstance))) as FamilyInstance;
                        StringBuilder catchMessage12, userMessage12;
                        PlaceTheReservedHole(pitInstance, reservedHoleSymbol, out catchMessage12, out userMessage12);
                    }

                     var waterPumpDate = new List<PipelineData>();
                    //获取对存储的数据的数据
                    RevitDateGet(Doc, waterPumpDate);

                    if (waterPumpDate != null && waterPumpDate.Count > 0)
                    {
                        var instance = new List<FamilyInstance>();
                        // The candidate pits are the instances recorded during this run, not the
                        // stored list read above. Records with a null or empty instance id are
                        // left out.
                        foreach (var item in pitRelatedDatas)
                        {
                            if (item.familyInstance != null && item.familyInstance != "")
                            {
                                var instance1 = Doc.GetElement(new ElementId(int.Parse(item.familyInstance)));
                                var instance2 = instance1 as FamilyInstance;

                                instance.Add(instance2);
                            }
                           
                        }
                        // For each stored pipe that still exists, the lowest unconnected connector
                        // is found. The first free connector is taken, and a later free one
                        // replaces it only when its Origin Z is lower.
                        foreach (var item in waterPumpDate)
                        {
                            var pipeEle = Doc.GetElement(new ElementId(int.Parse(item.id)));
                            if (pipeEle != null && pipeEle.Id != null)
                            {
                                var pipe = pipeEle as Pipe;
                                Connector connector = null;
                                if (pipe != null && pipe.Id != null)
                                {

                                    foreach (Connector connector1 in pipe.ConnectorManager.Connectors)
                                    {
                                        if (!connector1.IsConnected)
                                        {
                                            if (connector != null && connector.Origin != null)
                                            {
                                                if (connector1.Origin.Z < connector.Origin.Z)
                                                    connector = connector1;
                                            }
                                            else
                                            {
                                                connector = connector1;
                                            }
                                        }
                                    } 
                                }

                                //不须连接者连接
                                if (connector != null && connector.Origin != null)
                                {
                                    // The pit nearest to that connector's origin receives the new
                                    // pipe. If there is no pit, the pipe is skipped.
                                    var sumpInstance = GetNearSumpInstance(instance, connector.Origin);
                                    if (sumpInstance == null)
                                    {
                                        continue;
                                    }
                                    var instancePoint = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(sumpInstance);

                                    var connectorPoint = connector.Origin;
                                    // The new pipe ends at the pit's location point moved to the
                                    // connector's Z, so it is horizontal.
                                    instancePoint = instancePoint.UniteZ(connectorPoint.Z);
                                    using (Transaction trans = new Transaction(Doc, "管道创建与连接"))
                                    {
                                        trans.Start();
                                        // The new pipe copies the pipe type and the system type of
                                        // the stored pipe. Its level is read from the stored
                                        // pipe's reference level parameter.
                                        var mEPCurve1 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterPipe.GetMEPCurveType(pipe, Doc).Id;
                                        var mEPCurve2 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterPipe.GetMepSystemType(pipe, Doc).Id;
                                        var level = Doc.GetElement(ObnoRex.RevitCommon.ExpansionModule.JtElement.GetParameter(pipe, "参照标高").AsElementId()) as Level;

                                        // This Pipe.Create overload starts the new pipe at the
                                        // given connector and connects it there. Its diameter is
                                        // then set to 75 mm, and an elbow is added between the
                                        // stored pipe and the new one.
                                        var pipe1 = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, mEPCurve1, level.Id, connector, instancePoint);

                                        pipe1.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).Set(mEPCurve2);
                                        pipe1.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).Set(75d.ToFoot());

                                        StringBuilder elbowCatchMessage, elbowUserMessage;
                                        WaterPipe.CreateElbowInstance(Doc, pipe, pipe1, out elbowCatchMessage, out elbowUserMessage);
                                        if (elbowCatchMessage.Length > 0)
                                        {
                                            ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, elbowCatchMessage); ;
                                        }
                                        if (elbowUserMessage.Length > 0)
                                        {
                                            ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, elbowUserMessage); ;
                                        }
                                        trans.Commit();
                                    }
                                }
                            }
                        }

                    }



                    // Assimilate merges every committed inner transaction into one undo entry. The
                    // log then receives the diagnostics and the dialog shows the user text, even
                    // when both are empty.
                    group.Assimilate();
                    log.Error(catchMessage.ToString());
                    JtTaskDialog.Show(TaskDialog, userMessage.ToString());

                }
            }
            catch (Exception ex)
            {
                ObnoRex.RevitCommon.ExpansionModule.JtException.ShowExceptionMessage(ex);
            }

            return Result.Succeeded;
        }

        ///  <summary>
        /// 根据schema名和元素id获取已写入revit数据
        ///  如果相应的schema不存在，返回null
        ///  </summary>
        ///  <paramname="elem">revit元素</param>
        ///  <paramname="name">插件名称</param>
        ///  <returns>
        ///  返回一个schema，如果相应的schema不存在，则返回null
        ///  </returns>

        private static Schema GetSchema(Element elem, string name)
        {
            // Returns the first registered schema with the given name for which elem holds an
            // entity; GetEntity returns an entity whose Schema is null when the element has no
            // data for that schema. Returns null when no schema matches or the element has no such
            // entity.
            foreach (var schema in Schema.ListSchemas())
            {
                if (schema.SchemaName.Equals(name))
                {
                    var entity = elem.GetEntity(schema);
                    if (entity.Schema != null)
                    {
                        return schema;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 返回离指定点距离最近的集水坑
        /// </summary>
        /// <param name="familyInstances"></param>
        /// <param name="xYZ"></param>
        /// <returns></returns>
        public FamilyInstance GetNearSumpInstance(List<FamilyInstance> familyInstances, XYZ xYZ)
        {
            // Linear search for the instance whose location point is closest to xYZ. The strict
            // comparison keeps the earlier instance on a tie, and an empty list returns null.
            FamilyInstance resultInstance = null;
            var distance = double.MaxValue;
            foreach (var item in familyInstances)
            {
                var item1 = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetPoint(item);
                
                if (xYZ.DistanceTo(item1) < distance)
                {
                    distance = xYZ.DistanceTo(item1);
                    resultInstance = item;
                }
            }
            return resultInstance;
        }

        /// <summary>
        /// 从项目信息当中提取数据
        /// </summary> 
        public static void RevitDateGet(Document Doc, List<PipelineData> pitRelatedDatas)
        {
            // RevitDateSet also uses the document's project information element, so reading and
            // writing address the same element.
            ProjectInfo projectInfo = Doc.ProjectInformation;

            // Records are read from the project information under this entity name. Each entry's
            // sub-values are scanned, and only the value named id is copied.
            string entityName = "PipelineData";

            //读取二进制数据
            var listData = ObnoRex.RevitCommon.ExpansionModule.JtExtensibleStorage.GetStoreDataEnitys(projectInfo, entityName);

            if (listData.Count > 0)
            {
                // 将存储的数据赋与给模型数据
                foreach (var item in listData)
                {
                    PipelineData data = new PipelineData();
                    foreach (var item1 in item.SubModelDatas)
                    {
                        if (item1.ParameterName.Equals("id"))
                            data.id = item1.DateToStore;
                    }

                    // An entry with no id value is still added, with its id left unset.
                    pitRelatedDatas.Add(data);
                }
            }


        }

        /// <summary>
        /// 此方法是找出需要建集水坑的房间，以及其供排水算法所需要的集水坑和其最近连接点
        /// </summary>
        /// <param name="catchMessage"></param>
        /// <param name="userMessage"></param>
        public void CreatePitMethod(out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Both builders are created first, so the caller can read their Length even when the
            // method returns early.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            FamilySymbol familySymbol = null;
            StringBuilder catchMessageLoadFun;
            // The pit family is loaded from the program's family library folder, and its symbol is
            // looked up by category and name. The symbol is then activated in its own transaction,
            // before any instance is placed.
            JtFamily.Load(Doc, "集水坑", BPath.ProgramPath + "\\FamilyLib\\2018\\CreatePitFamily\\集水坑.rfa", out catchMessageLoadFun);

            if (catchMessageLoadFun.Length > 0)
            {
                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessageLoadFun);
            }
            familySymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_SpecialityEquipment, "集水坑");
            StringBuilder catchMessageLoadReservedHole;
            using (Transaction trans = new Transaction(Doc, string.Format("激活族")))
            {
                trans.Start();
                if (!familySymbol.IsActive)
                    familySymbol.Activate();
                trans.Commit();
            }

            // The reserved hole family is loaded and activated the same way. Its symbol is kept in
            // the reservedHoleSymbol field, which DoWork later passes along for every stored pit.
            JtFamily.Load(Doc, "预留洞", BPath.ProgramPath + "\\FamilyLib\\2018\\CreatePitFamily\\预留洞.rfa", out catchMessageLoadReservedHole);
            if (catchMessageLoadReservedHole.Length > 0)
            {
                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessageLoadReservedHole);
            }
            reservedHoleSymbol = WaterFamilySymbol.GetSymbolByCategory(Doc, BuiltInCategory.OST_GenericModel, "预留洞");
            using (Transaction trans = new Transaction(Doc, string.Format("激活族")))
            {
                trans.Start();
                if (!reservedHoleSymbol.IsActive)
                    reservedHoleSymbol.Activate();
                trans.Commit();
            }



            // Four room-name fragments are configured, all with an 1800 by 1800 mm plan and a 1200
            // mm depth, given in millimetres and converted to feet when a pit is placed. The fire
            // entry only fills pubLicFireRooms. The other three entries place pits, in list order.
            List<RelatedEntityClass> relatedEntityClasses = new List<RelatedEntityClass>();

            RelatedEntityClass relatedEntityClass1 = new RelatedEntityClass();
            relatedEntityClass1.roomName = "楼梯间";
            relatedEntityClass1.length = 1800;
            relatedEntityClass1.width = 1800;
            relatedEntityClass1.depth = 1200;

            RelatedEntityClass relatedEntityClass2 = new RelatedEntityClass();
            relatedEntityClass2.roomName = "热表间";
            relatedEntityClass2.length = 1800;
            relatedEntityClass2.width = 1800;
            relatedEntityClass2.depth = 1200;

            RelatedEntityClass relatedEntityClass3 = new RelatedEntityClass();
            relatedEntityClass3.roomName = "热力小室";
            relatedEntityClass3.length = 1800;
            relatedEntityClass3.width = 1800;
            relatedEntityClass3.depth = 1200;

            RelatedEntityClass relatedEntityClass4 = new RelatedEntityClass();
            relatedEntityClass4.roomName = "消防";
            relatedEntityClass4.length = 1800;
            relatedEntityClass4.width = 1800;
            relatedEntityClass4.depth = 1200;
            relatedEntityClasses.Add(relatedEntityClass4);
            relatedEntityClasses.Add(relatedEntityClass3);
            relatedEntityClasses.Add(relatedEntityClass2);
            relatedEntityClasses.Add(relatedEntityClass1);




            if (relatedEntityClasses == null || relatedEntityClasses.Count == 0)
            {
                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "请检查任务书中是否已经指定信息，");
                return;
            }

            //判断是否为地下室，如果是地下室则按算法进行放置，如果不是地下坑则按照其余方法进行放置
            Level blevel = ObnoRex.RevitCommon.ExpansionModule.JtLevel.GetTopLevel(level, Doc);

            // blevel comes from JtLevel.GetTopLevel for the lowest level and is compared against
            // -400 mm below, to choose between the lower-room placement and the plain placement.
            // rooms are the rooms in the first-level plan view.
            List<Room> rooms = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetRooms(Doc, this.view as ViewPlan);

            List<FamilyInstance> test = new List<FamilyInstance>();

            // Room names are matched by substring, so a room whose name contains several
            // configured fragments can be handled by more than one entry.
            foreach (var item in relatedEntityClasses)
            {
                List<Room> matchingRooms = new List<Room>();
                foreach (var item1 in rooms)
                {
                    string name = item1.Name;
                    if (name.Contains(item.roomName))
                    {
                        matchingRooms.Add(item1);
                    }
                    else
                    {
                        continue;
                    }
                }
                if (matchingRooms == null || matchingRooms.Count == 0)
                {
                    continue;
                }

                // Fire rooms are only collected here. Their routing is done in DoWork.
                if (item.roomName.Contains("消防"))
                {
                    pubLicFireRooms.AddRange(matchingRooms);
                }
                else
                {
                    foreach (var room in matchingRooms)
                    {
                        // Doors are read for the room before its boundary is simplified. They are
                        // used later to prefer a corner near a door when no transfer point is
                        // found.
                        List<FamilyInstance> doors = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetDoors(room, Doc);
                        List<Curve> curves = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(room));

                        SplitRectangle.HandleCurves(curves);
                        // A boundary with more than four curves is read again and split into
                        // candidate rectangles by SplitRectangle. The four curves of the largest
                        // rectangle then replace the boundary, each rebuilt as a new bound line
                        // from its endpoints.
                        if (curves != null && curves.Count > 4)
                        {
                            var curves1 = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(room));
                            SplitRectangle.HandleCurves(curves1);
                            var rectangle = SplitRectangle.GetAllPossibilityByCurves(curves1);
                            RectangleCurves maxRectangleCurves = null;
                            List<RectangleCurves> lessRectangleCurves = null;
                            SplitRectangle.GetMaxCurvesAndMatchingCurves(rectangle, ref maxRectangleCurves, ref lessRectangleCurves);


                            curves.Clear();
                            foreach (var item1 in maxRectangleCurves.curves)
                            {
                                var sp = item1.GetEndPoint(0);
                                var ep = item1.GetEndPoint(1);

                                sp = new XYZ(sp.X, sp.Y, sp.Z);
                                ep = new XYZ(ep.X, ep.Y, ep.Z);
                                var line1 = Line.CreateBound(sp, ep);
                                curves.Add(line1);
                            }
                        }
                        // Sorting puts the curves into connected order, which the polygon tests
                        // and the CurveLoop.Append calls below rely on.
                        JtCurve.LineGroupSorting<Curve>(curves);

                        // A staircase room gets a pit pushed toward the corner formed by the wall
                        // far from the stair run and a wall that JtLine.IsVertical pairs with it.
                        // Any other room gets a pit snapped to a room corner chosen in the else
                        // branch.
                        if (JtRoom.IsStaircase(room))
                        {
                            var viewPlan = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetViewPlan(room, Doc, null, "给排水建模", null);
                            // walll collects the Wall elements among the outer walls of the room's
                            // plan view. roomBound1 then keeps only the room's bounding walls
                            // whose ids are also in that set.
                            var d1 = ObnoRex.RevitCommon.ExpansionModule.JtWall.GetOutWallIdAndCurves(Doc, viewPlan);
                            var walll = new List<Wall>();
                            foreach (var item1 in d1)
                            {
                                var geometryElement = Doc.GetElement(item1.Key);
                                if (geometryElement is Wall)
                                {
                                    var wall = geometryElement as Wall;
                                    walll.Add(wall);
                                }
                            }

                            //获取与参考线相交的两根墙
                            var roomBound = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetBoundsIsWall(room, Doc));

                            var roomBound1 = new List<Wall>();
                            foreach (var item1 in roomBound)
                            {
                                bool iscontain = false;
                                foreach (var item2 in walll)
                                {

                                    if (item1.Id == item2.Id)
                                    {
                                        iscontain = true;
                                    }
                                }
                                if (iscontain)
                                {
                                    roomBound1.Add(item1);
                                }
                            }

                            //创建集水坑到与集水坑相切的两面墙距离最大的墙的距离

                            //创建集水坑必须要安装到楼梯上
                            Autodesk.Revit.DB.Architecture.Stairs stair1 = null;
                            // Only stairs whose base level is the lowest level are considered. A
                            // stair belongs to the room when the center of one of its runs'
                            // bounding boxes in the first-level view, moved to the boundary's Z,
                            // lies inside the room's curves.
                            var stairss = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Stairs).OfClass(typeof(Autodesk.Revit.DB.Architecture.Stairs)).Cast<Autodesk.Revit.DB.Architecture.Stairs>().Where(x => x.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId() == level.Id).ToList();

                            foreach (var stair in stairss)
                            {
                                bool finish = false;
                                var stairruns = stair.GetStairsRuns().ToList();
                                foreach (var stairr1 in stairruns)
                                {
                                    var stairrun = Doc.GetElement(stairr1) as StairsRun;
                                    var box = stairrun.get_BoundingBox(view);
                                    var p2 = ObnoRex.RevitCommon.ExpansionModule.JtBoundingBoxXYZ.GetCenterPoint(box).UniteZ(curves.First().GetEndPoint(0).Z);
                                    if (JtXYZ.IsInPolygon(p2,curves))
                                    {
                                        stair1 = stair;
                                        finish = true;
                                        break;
                                    }
                                  
                                }
                                if (finish)
                                {
                                    break;
                                }
                            }

                            // Without a stair in the room there is no reference line, so the room
                            // is logged and no pit is placed.
                            if (stair1 == null)
                            {
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "该楼梯间没有找到楼梯，请检查" + room.Id);
                                continue;
                            }

                            // The reference line is the first curve from GetStairsCurve, flattened
                            // so that both of its ends share the start point's Z.
                            var stairLine = JtCurve.GetLine(ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(GetStairsCurve(stair1)).First());
                            var sp = stairLine.GetEndPoint(0);
                            var ep = stairLine.GetEndPoint(1);
                            ep = ep.UniteZ(sp.Z);
                            stairLine = Line.CreateBound(sp, ep);

                            // Among the outer bounding walls for which JtLine.IsVertical holds
                            // against the stair line, the one with the largest JtLine.GetDistance
                            // is chosen. The pit is later moved up to this wall.
                            Wall resultWall = null;
                            var maxsortDistance = double.MinValue;
                            foreach (var wall in roomBound1)
                            {
                                var roomBoundLine = JtCurve.GetLine(JtElement.GetCurve(wall));
                                if (JtLine.IsVertical(roomBoundLine, stairLine))
                                {
                                    if (JtLine.GetDistance(roomBoundLine, stairLine) > maxsortDistance)
                                    {
                                        maxsortDistance = JtLine.GetDistance(roomBoundLine, stairLine);
                                        resultWall = wall;
                                    }

                                }
                            }

                            // otherWall is the first bounding wall, outer or not, for which
                            // IsVertical holds against resultWall. Together, the two walls give
                            // the lines the pit is aligned to.
                            if (resultWall != null && resultWall.Id != null)
                            {
                                //验证找的另外一个点
                                Wall otherWall = null;
                                var roomline1 = JtCurve.GetLine(JtElement.GetCurve(resultWall));
                                foreach (var wall in roomBound)
                                {
                                    var roomline2 = JtCurve.GetLine(JtElement.GetCurve(wall));
                                    if (JtLine.IsVertical(roomline1, roomline2))
                                    {
                                        otherWall = wall;
                                        break;
                                    }
                                }

                                if (otherWall != null && otherWall.Id != null)
                                {
                                    var roomline3 = JtCurve.GetLine(JtElement.GetCurve(otherWall));

                                    // The pit is first placed at the room's location point at Z 0,
                                    // using the configured size converted from millimetres to
                                    // feet, and is moved afterwards.
                                    var curveMidPoint = JtElement.GetPoint(room);
                                    curveMidPoint = curveMidPoint.UniteZ(0);


                                    StringBuilder catchMessage12, userMessage12;
                                    var instance = PlacingSump(curveMidPoint, level, familySymbol, reservedHoleSymbol, JtUnitConversion.MmToFoot(item.length), JtUnitConversion.MmToFoot(item.depth), JtUnitConversion.MmToFoot(item.width), out catchMessage12, out userMessage12);

                                  if (catchMessage12.Length > 0)
                                    {
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage12);
                                    }
                                    if (userMessage12.Length > 0)
                                    {
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage12);
                                    }

                                    test.Add(instance);

                                    // The pit's outline lines come from GetBoxLines, using the
                                    // length, depth and width parameter names in balance. sameline
                                    // is the outline side that is parallel to resultWall's line
                                    // and closest to it, with the parallel test done at that
                                    // wall's height.
                                    var linesByCurves = JtFamilyInstance.GetBoxLines(instance, Doc, balance);
                                    XYZ direction1 = null;
                                    XYZ direction2 = null;
                                    double distance3 = 0;
                                    double distance4 = 0;
                                    Line sameline = null;
                                    var minDistance1 = double.MaxValue;


                                    foreach (var line in linesByCurves)
                                    {
                                        var nearLine1 = line;
                                        nearLine1 = nearLine1.UniteZ(ObnoRex.RevitCommon.ExpansionModule.JtCurve.GetEvaluate(roomline1).Z);
                                        if (JtLine.IsParallel(nearLine1, roomline1))
                                        {
                                            if (JtLine.GetDistance(line, roomline1) < minDistance1)
                                            {
                                                minDistance1 = JtLine.GetDistance(line, roomline1);
                                                sameline = line;
                                            }
                                        }
                                    }

                                    if (sameline != null)
                                    {
                                        // GetDirectionByParallelDoubleLine returns a vector and
                                        // writes a distance through its ref argument. sameline1
                                        // and distance4 are found the same way against otherWall's
                                        // line.
                                        direction1 = CurveRelationUtil.GetDirectionByParallelDoubleLine(sameline, roomline1, ref distance3);

                                        Line sameline1 = null;
                                        var minDistance2 = double.MaxValue;

                                        foreach (var line in linesByCurves)
                                        {
                                            var nearLine1 = line;
                                            nearLine1 = nearLine1.UniteZ(ObnoRex.RevitCommon.ExpansionModule.JtCurve.GetEvaluate(roomline3).Z);
                                            if (JtLine.IsParallel(nearLine1, roomline3))
                                            {
                                                if (JtLine.GetDistance(line, roomline3) < minDistance2)
                                                {
                                                    minDistance2 = JtLine.GetDistance(line, roomline3);
                                                    sameline1 = line;
                                                }
                                            }
                                        }

                                        if (sameline1 != null)
                                        {
                                            direction2 = CurveRelationUtil.GetDirectionByParallelDoubleLine(sameline1, roomline3, ref distance4);
                                        }

                                        // Collects the room curves whose normalized direction
                                        // equals that of sameline, and separately that of
                                        // sameline1, within 0.001. The nearest of each set becomes
                                        // line3 and line4, and the move vectors and distances are
                                        // computed again against these room lines.
                                        ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.SetCurvesZ(curves, sameline.GetEndPoint(0).Z);
                                        List<Line> lines = new List<Line>();
                                        List<Line> lines2 = new List<Line>();
                                        foreach (var item1 in curves)
                                        {
                                            if (JtXYZ.IsEqual(JtXYZ.GetNormal(JtCurve.GetLine(item1).Direction), JtXYZ.GetNormal(sameline.Direction), 0.001))
                                            {
                                                lines.Add(JtCurve.GetLine(item1));
                                            }
                                            if (JtXYZ.IsEqual(JtXYZ.GetNormal(JtCurve.GetLine(item1).Direction), JtXYZ.GetNormal(sameline1.Direction), 0.001))
                                            {
                                                lines2.Add(JtCurve.GetLine(item1));
                                            }
                                        }


                                        var line3 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetNearLineByLine(sameline, lines, ref distance3);
                                        var line4 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetNearLineByLine(sameline1, lines2, ref distance4);

                                        direction1 = CurveRelationUtil.GetDirectionByParallelDoubleLine(sameline, line3, ref distance3);

                                        direction2 = CurveRelationUtil.GetDirectionByParallelDoubleLine(sameline1, line4, ref distance4);



                                        // line3 and line4 are passed by ref to UniteInsterLine,
                                        // whose result is the corner. insidePoint lies 700 mm from
                                        // that corner along the normalized vector from
                                        // GetVectorByLines.
                                        var corner = JtLine.UniteInsterLine(ref line3, ref line4);

                                        var normao = JtXYZ.GetNormal(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterXyz.GetVectorByLines(line3, line4));
                                        var insidePoint = corner + normao * JtUnitConversion.MmToFoot(700);
                                        ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.SetCurvesZ(curves, corner.Z);
                                        // If insidePoint falls outside the room, the pit stays at
                                        // its first position, no record is written, and the loop
                                        // moves on to the next room.
                                        if (!JtXYZ.IsInPolygon(insidePoint, curves))
                                        {
                                            distance3 = 0;
                                            distance4 = 0;
                                            continue;
                                        }


                                        // Two moves are applied in one transaction: distance3
                                        // along direction1, then, after Regenerate, distance4
                                        // along direction2. If either distance is zero, the pit is
                                        // neither moved nor recorded.
                                        if (direction1 != null && direction2 != null && distance3 != 0 && distance4 != 0)
                                        {
                                            using (Transaction trans = new Transaction(Doc, "移动"))
                                            {
                                                trans.Start();

                                                ElementTransformUtils.MoveElement(Doc, instance.Id, distance3 * direction1);
                                                Doc.Regenerate();
                                                ElementTransformUtils.MoveElement(Doc, instance.Id, distance4 * direction2);

                                                trans.Commit();
                                            }


                                            // The record stores insidePoint as its connection
                                            // point. false + "" produces the text False, which is
                                            // how the transfer flag is stored.
                                            PitRelatedData pitRelatedData = new PitRelatedData();
                                            pitRelatedData.roomId = room.Id.ToString();
                                            pitRelatedData.familyInstance = instance.Id.ToString();
                                            pitRelatedData.connPoint = insidePoint.ToString();
                                            pitRelatedData.transferLayer = false + "";
                                            pitRelatedDatas.Add(pitRelatedData);


                                        }
                                    }


                                }
                                else
                                {
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "找外墙的垂直墙是判断错误");
                                }



                            }
                        }
                        else
                        {

                            //根据四个点求出点放置集水坑，并判断集水坑放置之后是否移动，移动点判断
                            //判断集水坑以及地漏是不是在同一个房间里

                            var linesdegree1 = GetDegreeLines(curves);

                            // allPoints are the corners of the room boundary itself, and they
                            // serve as snap targets before MoveSump. A room whose boundary is not
                            // four curves after simplification is logged and skipped before any
                            // pit is placed.
                            List<XYZ> allPoints = new List<XYZ>();
                            allPoints.AddRange(linesdegree1.Values);
                            if (curves.Count != 4)
                            {
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "该房间线个数不对，请检查");
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, "该房间属于不正规房间，请检查");
                                continue;
                            }
                            // The pit starts at the center of the four-line rectangle, at Z 0.
                            var midpoint = JtLine.GetRECCenterPoint(ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.GetLinesByCurves(curves));
                            midpoint = midpoint.UniteZ(0);

                            var instance = PlacingSump(midpoint, level, familySymbol, reservedHoleSymbol, JtUnitConversion.MmToFoot(item.length), JtUnitConversion.MmToFoot(item.depth), JtUnitConversion.MmToFoot(item.width), out StringBuilder catchMessage12, out StringBuilder userMessage12);
                            if (catchMessage12.Length > 0)
                            {
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage12);
                            }
                            if (userMessage12.Length > 0)
                            {
                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage12);
                            }
                            test.Add(instance);
                            //获取参考线的数量
                            CurveLoop cl = new CurveLoop();
                            curves.ForEach(x => cl.Append(x));
                            // cc is the room boundary offset by 300 mm with the negative Z axis as
                            // normal. Its corners are the candidate connection points in the steps
                            // below.
                            var cc = CurveLoop.CreateViaOffset(cl, JtUnitConversion.MmToFoot(300), XYZ.BasisZ.Negate()).ToList();
                            //获取平面视图、
                            if (blevel.Elevation < -JtUnitConversion.MmToFoot(400))
                            {
                                // Runs when the level from GetTopLevel lies more than 400 mm below
                                // zero. The rooms in that level's plan view are ordered by the
                                // distance from their location point to this room's location
                                // point.
                                var linesdegree = GetDegreeLines(cc);
                                var view2 = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetViewPlan(blevel, Doc, null, "给排水建模", null);
                                List<Room> rooms1 = ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetRooms(Doc, view2 as ViewPlan);

                                Dictionary<Room, List<Curve>> roomandcurves = new Dictionary<Room, List<Curve>>();
                                foreach (var item1 in rooms1)
                                {
                                    roomandcurves.Add(item1, ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(item1)));
                                }
                                var pointz = JtCurve.GetEvaluate(curves.First()).Z;
                                roomandcurves = roomandcurves.OrderBy(x => JtElement.GetPoint(x.Key).DistanceTo(JtElement.GetPoint(room))).ToDictionary(o => o.Key, p => p.Value);

                                // Every path through the loop body ends in break, so only the
                                // first room in that ordering decides the placement.
                                foreach (var item1 in roomandcurves)
                                {
                                    var lowerRoomCurves = item1.Value;
                                    WaterLine.SetCurvesZ(lowerRoomCurves, pointz);

                                    // The lower room's curves are moved to this room's Z before
                                    // JtCurve.IsCrocess compares them. If they cross both the room
                                    // boundary and cc, a transfer point is searched for. If they
                                    // cross only the room boundary, the lower room's own offset
                                    // corners are used instead.
                                    if (JtCurve.IsCrocess(lowerRoomCurves, curves))
                                    {
                                        if (JtCurve.IsCrocess(cc, lowerRoomCurves))
                                        {
                                            //下层房间的夹角点与本房间夹角点重合时为转换点
                                            CurveLoop lowerLoop = new CurveLoop();
                                            lowerRoomCurves.ForEach(x => lowerLoop.Append(x));
                                            var lowerCurves = CurveLoop.CreateViaOffset(lowerLoop, JtUnitConversion.MmToFoot(300), XYZ.BasisZ.Negate()).ToList();
                                            var lowerDegree = GetDegreeLines(lowerCurves);
                                            XYZ transferPoint = null;
                                            // The transfer point is the first corner of cc that
                                            // has a corner of the lower room's offset loop within
                                            // 80 mm. The cc corner is taken, not the lower one.
                                            foreach (var item2 in linesdegree.Values)
                                            {
                                                XYZ nearPoint = null;
                                                var minDistance = JtUnitConversion.MmToFoot(80);
                                                foreach (var item3 in lowerDegree.Values)
                                                {
                                                    if (item2.DistanceTo(item3) < minDistance)
                                                    {
                                                        minDistance = item2.DistanceTo(item3);
                                                        nearPoint = item2;
                                                    }
                                                    else
                                                    {
                                                        continue;
                                                    }
                                                }
                                                if (nearPoint != null)
                                                {
                                                    transferPoint = nearPoint;
                                                    break;
                                                }
                                            }

                                            XYZ connPoint = null;
                                            if (transferPoint != null)
                                            {
                                                connPoint = transferPoint;
                                            }
                                            else
                                            {
                                                // With no transfer point, the cc corners are ordered
                                                // by distance to a door: the only door when there is
                                                // one, otherwise the door nearest the room center.
                                                // The first corner inside the room curves is chosen;
                                                // if none is inside, the first corner is used.
                                                var boxLines = ObnoRex.RevitCommon.ExpansionModule.JtFamilyInstance.GetBoxLines(instance, Doc, balance);
                                                Dictionary<List<Curve>, XYZ> sortedDegree = null;
                                                XYZ doorPoint = null;
                                                if (doors != null && doors.Count > 0)
                                                {
                                                    if (doors.Count == 1)
                                                    {
                                                        doorPoint = JtElement.GetPoint(doors.First());
                                                    }
                                                    else
                                                    {
                                                        var doorDistance = double.MaxValue;
                                                        foreach (var door in doors)
                                                        {
                                                            var doorLocation = JtElement.GetPoint(door);
                                                            if (doorLocation.DistanceTo(midpoint) < doorDistance)
                                                            {
                                                                doorDistance = doorLocation.DistanceTo(midpoint);
                                                                doorPoint = doorLocation;
                                                            }
                                                        }
                                                    }
                                                    sortedDegree = GetDegreeLines(cc).OrderBy(x => x.Value.DistanceTo(doorPoint)).ToDictionary(o => o.Key, p => p.Value);
                                                }
                                                else
                                                {
                                                    sortedDegree = GetDegreeLines(cc);
                                                }
                                                WaterLine.SetCurvesZ(boxLines, sortedDegree.First().Value.Z);
                                                foreach (var item2 in sortedDegree.Values)
                                                {
                                                    if (JtXYZ.IsInPolygon(item2, curves, false))
                                                    {
                                                        connPoint = item2;
                                                        break;
                                                    }
                                                }
                                                if (connPoint == null)
                                                {
                                                    connPoint = sortedDegree.First().Value;
                                                }
                                            }

                                            // movePoint starts as the room corner nearest
                                            // connPoint. The corners of the room boundary offset
                                            // by 300 mm with the positive Z normal are then tried
                                            // in turn. A corner inside some first-level room
                                            // replaces movePoint and the search continues. The
                                            // first corner outside all of them is snapped to the
                                            // nearest room corner and ends the search.
                                            var movePoint = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.XYZHelp.GetNearPointByPoint(connPoint, allPoints);
                                            CurveLoop roomLoop = new CurveLoop();
                                            curves.ForEach(x => roomLoop.Append(x));
                                            var roomOffsetCurves = CurveLoop.CreateViaOffset(roomLoop, JtUnitConversion.MmToFoot(300), XYZ.BasisZ).ToList();
                                            var roomDegree = GetDegreeLines(roomOffsetCurves);
                                            List<XYZ> roomDegreePoints = new List<XYZ>();
                                            roomDegreePoints.AddRange(roomDegree.Values);
                                            foreach (var item2 in roomDegreePoints)
                                            {
                                                bool inRoom = false;
                                                foreach (var item3 in rooms)
                                                {
                                                    var roomCurves = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(item3));
                                                    WaterLine.SetCurvesZ(roomCurves, item2.Z);
                                                    if (JtXYZ.IsInPolygon(item2, roomCurves, false))
                                                    {
                                                        inRoom = true;
                                                        movePoint = item2;
                                                        break;
                                                    }
                                                }
                                                if (!inRoom)
                                                {
                                                    movePoint = item2;
                                                    movePoint = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.XYZHelp.GetNearPointByPoint(movePoint, allPoints);
                                                    break;
                                                }
                                            }
                                            // The transfer flag is stored as False when a transfer
                                            // point was found and as True otherwise. connPoint is
                                            // stored in both cases.
                                            MoveSump(instance, movePoint, out StringBuilder moveCatchMessage, out StringBuilder moveUserMessage);
                                            //记录集水坑与房间ID
                                            PitRelatedData transferData = new PitRelatedData();
                                            transferData.roomId = room.Id.ToString();
                                            transferData.familyInstance = instance.Id.ToString();
                                            transferData.connPoint = connPoint.ToString();
                                            if (transferPoint != null)
                                            {
                                                transferData.transferLayer = false + "";
                                            }
                                            else
                                            {
                                                transferData.transferLayer = true + "";
                                            }
                                            pitRelatedDatas.Add(transferData);
                                            break;
                                        }
                                        else
                                        {
                                            // Uses the lower room's offset corners. The first one
                                            // inside this room's curves is the connection point,
                                            // or else the first corner. The pit is snapped to the
                                            // room corner nearest that point, and the record is
                                            // stored with the flag False.
                                            CurveLoop negativeLoop = new CurveLoop();
                                            lowerRoomCurves.ForEach(x => negativeLoop.Append(x));
                                            var negativeCurves = CurveLoop.CreateViaOffset(negativeLoop, JtUnitConversion.MmToFoot(300), XYZ.BasisZ.Negate()).ToList();
                                            var boxLines = ObnoRex.RevitCommon.ExpansionModule.JtFamilyInstance.GetBoxLines(instance, Doc, balance);
                                            var negativeDegree = GetDegreeLines(negativeCurves);
                                            XYZ connPoint = null;
                                            WaterLine.SetCurvesZ(boxLines, negativeDegree.First().Value.Z);
                                            foreach (var item2 in negativeDegree.Values)
                                            {
                                                if (JtXYZ.IsInPolygon(item2, curves, false))
                                                {
                                                    connPoint = item2;
                                                    break;
                                                }
                                            }
                                            if (connPoint == null)
                                            {
                                                connPoint = negativeDegree.First().Value;
                                            }
                                            var movePoint = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.XYZHelp.GetNearPointByPoint(connPoint, allPoints);
                                            MoveSump(instance, movePoint, out StringBuilder catchMessage1, out StringBuilder userMessage1);
                                            if (catchMessage1.Length > 0)
                                            {
                                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage1);
                                            }
                                            if (userMessage1.Length > 0)
                                            {
                                                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage1);
                                            }
                                            PitRelatedData negativeData = new PitRelatedData();
                                            negativeData.roomId = room.Id.ToString();
                                            negativeData.familyInstance = instance.Id.ToString();
                                            negativeData.connPoint = connPoint.ToString();
                                            negativeData.transferLayer = false + "";
                                            pitRelatedDatas.Add(negativeData);
                                        }
                                        break;
                                    }

                                    // Reached only when the nearest lower room does not cross this
                                    // room. The first cc corner inside the room is the connection
                                    // point, or else the first corner, and the record is stored
                                    // with the flag True.
                                    var nearLines1 = ObnoRex.RevitCommon.ExpansionModule.JtFamilyInstance.GetBoxLines(instance, Doc, balance);
                                    var offsetDegree = GetDegreeLines(cc);
                                    XYZ offsetPoint = null;
                                    WaterLine.SetCurvesZ(nearLines1, offsetDegree.First().Value.Z);
                                    foreach (var item2 in offsetDegree.Values)
                                    {
                                        if (JtXYZ.IsInPolygon(item2, curves, false))
                                        {
                                            offsetPoint = item2;
                                            break;
                                        }
                                    }
                                    if (offsetPoint == null)
                                    {
                                        offsetPoint = offsetDegree.First().Value;
                                    }
                                    var nearPoint1 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.XYZHelp.GetNearPointByPoint(offsetPoint, allPoints);
                                    MoveSump(instance, nearPoint1, out StringBuilder catchMessage2, out StringBuilder userMessage2);
                                    if (catchMessage2.Length > 0)
                                    {
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage2);
                                    }
                                    if (userMessage2.Length > 0)
                                    {
                                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage2);
                                    }
                                    //2.记录集水坑与房间ID 放置集水坑,解决没有的情况
                                    PitRelatedData pitRelatedData = new PitRelatedData();
                                    pitRelatedData.roomId = room.Id.ToString();
                                    pitRelatedData.familyInstance = instance.Id.ToString();
                                    pitRelatedData.connPoint = offsetPoint.ToString();
                                    pitRelatedData.transferLayer = true + "";
                                    pitRelatedDatas.Add(pitRelatedData);
                                    break;
                                }
                            }
                            else
                            {
                                // Levels no deeper than 400 mm use the same corner rule without
                                // any lower-room check. The record stores the unsnapped corner,
                                // with the flag False.
                                var nearLines = ObnoRex.RevitCommon.ExpansionModule.JtFamilyInstance.GetBoxLines(instance, Doc, balance);
                                var linesdegree = GetDegreeLines(cc);
                                XYZ point1 = null;
                                ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine.SetCurvesZ(nearLines, linesdegree.Values.First().Z);
                                foreach (var item1 in linesdegree.Values)
                                {
                                    if (JtXYZ.IsInPolygon(item1, curves, false))
                                    {
                                        point1 = item1;
                                        break;
                                    }

                                }

                                if (point1 == null)
                                {
                                    point1 = linesdegree.Values.First();
                                }

                                //根据该点求出距离该点最近的点
                                var point2 = ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common.XYZHelp.GetNearPointByPoint(point1, allPoints);

                                MoveSump(instance, point2, out StringBuilder catchMessage1, out StringBuilder userMessage1);

                                if (catchMessage1.Length > 0)
                                {
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage1);
                                }
                                if (userMessage1.Length > 0)
                                {
                                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage1);
                                }
                                //2.记录集水坑与房间ID 放置集水坑,解决没有的情况
                                PitRelatedData pitRelatedData = new PitRelatedData();
                                pitRelatedData.roomId = room.Id.ToString();
                                pitRelatedData.familyInstance = instance.Id.ToString();
                                pitRelatedData.connPoint = point1.ToString();
                                pitRelatedData.transferLayer = false + "";
                                pitRelatedDatas.Add(pitRelatedData);
                                continue;
                            }
                        }

                    }
                }

            }


        }
        /// <summary>
        /// 预留洞的族实例放置在集水坑插座的位置与其一样高
        /// </summary>
        /// <param name="instance">已经放置的集水坑</param>

        public void PlaceTheReservedHole(FamilyInstance instance, FamilySymbol reservedHoleSymbol, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();

        }


        /// <summary>
        /// 获取楼梯的位置
        /// </summary>
        /// <param name="stair1">楼梯对象获取楼梯内部的楼梯线</param>
        /// <returns></returns>
        public List<Curve> GetStairsCurve(Autodesk.Revit.DB.Architecture.Stairs stair1)
        {
            // Returns the stairs path curves of every run of the stair, in run order. Any
            // exception is shown, and the curves collected up to that point are returned.
            List<Curve> curves = new List<Curve>();
            try
            {
                /* 获取楼梯梯段的曲线, 并复制每个楼梯梯段的曲线Profile */
                var enlist = stair1.GetStairsRuns().ToList();
                foreach (var runId in enlist)
                {
                    Autodesk.Revit.DB.Architecture.StairsRun stairsRun = Doc.GetElement(runId) as Autodesk.Revit.DB.Architecture.StairsRun;
                    Autodesk.Revit.DB.CurveLoop stairPath = stairsRun.GetStairsPath();
                    List<Autodesk.Revit.DB.Curve> cllist = new List<Autodesk.Revit.DB.Curve>();
                    foreach (var cl in stairPath)
                    {
                        cllist.Add(cl);
                    }
                    curves.AddRange(cllist);
                }
            }

            catch (Exception ex)
            {
                ObnoRex.RevitCommon.ExpansionModule.JtException.ShowExceptionMessage(ex);
            }
            return curves;
        }

        /// <summary>
        /// 放置集水坑
        /// </summary>
        /// <param name="point">该点是坑的中心点</param>
        /// <param name="length"></param>
        /// <param name="depth"></param>
        /// <param name="width"></param>
        public FamilyInstance PlacingSump(XYZ point, Level level, FamilySymbol familySymbol, FamilySymbol reservedHoleSymbol, double length, double depth, double width, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Creates the pit at point on level and sets its length, depth and width in feet, all
            // in one transaction. The three parameter names must exist on the family, because the
            // result of GetParameter is used directly.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            FamilyInstance floorInstance = null;
            //创建集水坑
            using (Transaction trans = new Transaction(Doc, string.Format("放置集水坑")))
            {
                trans.Start();
                floorInstance = WaterFamilyInstance.CreateInstance(Doc, point, familySymbol, level, -1);
                JtElement.GetParameter(floorInstance, "长度").Set(length);
                JtElement.GetParameter(floorInstance, "深度").Set(depth);
                JtElement.GetParameter(floorInstance, "宽度").Set(width);
                trans.Commit();
            }
            return floorInstance;
        }

        /// <summary>
        /// 判断坑是否与墙相交
        /// 若相交则无需挪动
        /// 若不相交，则未找到的与墙相连接的点需要挪动
        /// </summary>
        /// <param name="familyInstance"></param>
        /// <param name="point"></param>
        public void MoveSump(FamilyInstance familyInstance, XYZ point, out StringBuilder catchMessage, out StringBuilder userMessage)
        {

            // Moves the pit so that a corner of its outline lands on point. The outline from
            // GetBoxLines is flattened to point's Z. If it does not have four curves, the largest
            // rectangle found by SplitRectangle is used instead.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            var nearLines = ObnoRex.RevitCommon.ExpansionModule.JtFamilyInstance.GetBoxLines(familyInstance, Doc, balance);

            var curves = WaterLine.GetCurvesByLines(nearLines);
            SplitRectangle.HandleCurves(curves);
            WaterLine.SetCurvesZ(curves, point.Z);
            if (curves != null && curves.Count != 4)
            {
                var rectanger = SplitRectangle.GetAllPossibilityByCurves(curves);
                RectangleCurves maxInfo = null;
                List<RectangleCurves> matchingInfo = null;
                SplitRectangle.GetMaxCurvesAndMatchingCurves(rectanger, ref maxInfo, ref matchingInfo);
                curves = maxInfo.curves;
            }






            if (curves != null && curves.Count == 4)
            {
                Line line = null;
                Line line1 = null;


                int result = 0;
                // The side nearest point is found, and the pit is translated by the vector from
                // point's projection on that side to point, which brings that side onto point.
                line = WaterLine.GetNearLine(point, WaterLine.GetLinesByCurves(curves), ref result);

                if (line == null)
                {
                    ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "没有找到最近得点");
                }
                else
                {
                    //获取点到直线的距离
                    var endPoint = ObnoRex.RevitCommon.ExpansionModule.JtXYZ.GetProject(point, line);
                    //获取移动方向
                    var lineDirection = Line.CreateBound(endPoint, point).Direction;
                    //获取与坑相连类的墙面，因为墙面的首部不可能只有两条线所以平移只能移动一次
                    using (Transaction trans = new Transaction(Doc, "移动元素"))
                    {
                        trans.Start();
                        ElementTransformUtils.MoveElement(Doc, familyInstance.Id, Line.CreateBound(point, endPoint).Length * lineDirection);
                        trans.Commit();
                    }


                    // The matched side is removed, and the nearest of the three remaining original
                    // sides gives a second translation. For an outline spanning x -3 to 3 and y -3
                    // to 3 with point (4,1): if side x=3 is nearest, the first move is (1,0); if
                    // side y=3 is then nearest at distance 2, the second move is (0,-2), leaving
                    // the outline at x -2 to 4, y -5 to 1, with its corner on (4,1).
                    for (int i = 0; i < curves.Count; i++)
                    {
                        if (JtCurve.IsEqual(curves[i], line, 0.01))
                        {
                            curves.Remove(curves[i]);
                        }
                    }
                    if (curves != null && curves.Count == 3)
                    {
                        int result2 = 0;
                        line1 = WaterLine.GetNearLine(point, WaterLine.GetLinesByCurves(curves), ref result2);

                        var endPoint2 = ObnoRex.RevitCommon.ExpansionModule.JtXYZ.GetProject(point, line1);
                        var lineDirection2 = Line.CreateBound(endPoint2, point).Direction;


                        using (Transaction trans = new Transaction(Doc, "移动元素"))
                        {
                            trans.Start();
                            ElementTransformUtils.MoveElement(Doc, familyInstance.Id, Line.CreateBound(point, endPoint2).Length * lineDirection2);
                            trans.Commit();
                        }
                    }
                    else
                    {
                        // If removal does not leave exactly three sides, only the first move has
                        // been applied, and this is logged.
                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "删除线时出现问题，没有被去掉");
                    }
                }
            }
            else
            {
                // An outline that is still not four curves cannot be snapped, so the pit is left
                // where it is and the case is logged.
                ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, "请检查房间" + familyInstance.Id);
                return;
            }
        }

        /// <summary>
        /// 根据楼梯间的房间得出楼梯间的通上面的通行路线
        /// </summary>
        /// <param name="room"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public static Dictionary<ElementId, Line> AccessPlatform(Room room, Level level, out StringBuilder userMessage, out StringBuilder catchMessage)
        {
            // Finds the stair whose run lies in room, using the same bounding-box test as
            // CreatePitMethod, and returns a map from element ids to lines describing its
            // landings. If no stair matches, an empty dictionary is returned.
            userMessage = new StringBuilder();
            catchMessage = new StringBuilder();

            var viewLevel = ObnoRex.RevitCommon.ExpansionModule.JtElement.GetViewPlan(level, Doc, null, "给排水建模", null);
            Dictionary<ElementId, Line> stairsEntrance = new Dictionary<ElementId, Line>();


            //获取所有楼梯
            List<Autodesk.Revit.DB.Architecture.Stairs> stairs = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Stairs)
                       .OfClass(typeof(Autodesk.Revit.DB.Architecture.Stairs)).Cast<Autodesk.Revit.DB.Architecture.Stairs>().Where(x => x.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId() == level.Id).ToList();

            var curvesP = ObnoRex.RevitCommon.ExpansionModule.JtElementId.MergeCollection(ObnoRex.RevitCommon.ExpansionModule.JtRoom.GetCurve(room));
            Autodesk.Revit.DB.Architecture.Stairs stair1 = null;


            foreach (var stair in stairs)
            {
                bool finish = false;
                var stairruns = stair.GetStairsRuns().ToList();
                foreach (var stairr1 in stairruns)
                {
                    var stairrun = Doc.GetElement(stairr1) as StairsRun;
                    var box = stairrun.get_BoundingBox(viewLevel);
                    var p2 = ObnoRex.RevitCommon.ExpansionModule.JtBoundingBoxXYZ.GetCenterPoint(box).UniteZ(curvesP.First().GetEndPoint(0).Z);
                    if (JtXYZ.IsInPolygon(p2, curvesP))
                    {
                        stair1 = stair;
                        finish = true;
                        break;
                    }
                }
                if (finish)
                {
                    break;
                }
            }
            if (stair1 != null)
            {
                List<StairsLineType> stairsLineTypes = new List<StairsLineType>() { StairsLineType.IndirectStairs };
                StringBuilder catchMessage1 = null, userMessage1 = null;
                var stairsRuns = ElectricStairs.GetStairsRuns(Doc, stair1, out catchMessage1, out userMessage1);
                List<Curve> stairCurve = new List<Curve>();
                foreach (var item in stairsRuns)
                {
                    var curve1 = item.GetStairsPath();
                    foreach (var item1 in curve1)
                    {
                        var curve = item1;
                        stairCurve.Add(curve);
                    }
                }
                // If any pair of stairs path curves gives an intersection point from
                // JtLine.GetIntersectionPoint, the stair is handed to
                // JtStairs.GetRightAngleStairsLines, and the last entity of the IndirectStairs
                // type supplies the result. Otherwise ElectricStairs.GetStairsRestPlatform
                // computes the result, and its messages are merged.
                var istrue = false;
                for (int i = 0; i < stairCurve.Count; i++)
                {
                    for (int j = i + 1; j < stairCurve.Count; j++)
                    {
                        var line1 = JtCurve.GetLine(stairCurve[i]);
                        var line2 = JtCurve.GetLine(stairCurve[j]);
                        var nodePoint = JtLine.GetIntersectionPoint(line1, line2, 0, true);
                        if (nodePoint != null)
                        {
                            istrue = true;

                            break;
                        }
                    }
                    if (istrue)
                    {
                        break;
                    }

                }
                if (istrue)
                {
                    var stairsEntities = JtStairs.GetRightAngleStairsLines(stair1, Doc, stairCurve, stairsLineTypes);

                    foreach (var stairsEntity in stairsEntities)
                    {
                        if (stairsEntity.StairsLineType == StairsLineType.IndirectStairs)
                        {
                            stairsEntrance = stairsEntity.LandingAndLine;
                        }
                    }
                }
                else
                {
                    StringBuilder catchMessage12 = null, userMessage12 = null;
                    stairsEntrance = ElectricStairs.GetStairsRestPlatform(Doc, stair1, level, room, out catchMessage12, out userMessage12);
                    if (catchMessage12.Length > 0)
                    {
                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(catchMessage, catchMessage12);
                    }
                    if (userMessage12.Length > 0)
                    {
                        ObnoRex.RevitCommon.ExpansionModule.JtString.AddLine(userMessage, userMessage12);
                    }
                }
            }
            return stairsEntrance;
        }

        /// <summary>
        /// 得到曲线连接点的夹角线
        /// </summary>
        /// <param name="curves"></param>
        /// <returns></returns>
        public static Dictionary<List<Curve>, XYZ> GetDegreeLines(List<Curve> curves)
        {
            // Finds the convex right-angle corners of a boundary. Every ordered pair of non-arc
            // curves is tested. A curve is not paired with itself or an identical copy (both ends
            // within 0.01 ft, in the same order), nor with a curve it does not intersect.
            Dictionary<List<Curve>, XYZ> resultCurves = new Dictionary<List<Curve>, XYZ>();
            Dictionary<List<Curve>, XYZ> resultCurves1 = new Dictionary<List<Curve>, XYZ>();


            List<List<Curve>> curves1 = new List<List<Curve>>();
            foreach (var item in curves)
            {
                if (item is Arc)
                {

                }
                else
                {
                    var item1 = item as Line;

                    foreach (var item2 in curves)
                    {
                        if (item2 is Arc)
                        {

                        }
                        else
                        {
                            var item3 = item2 as Line;

                            if (item.GetEndPoint(0).DistanceTo(item2.GetEndPoint(0)) < 0.01 && item.GetEndPoint(1).DistanceTo(item2.GetEndPoint(1)) < 0.01)
                            {
                                continue;
                            }



                            IntersectionResultArray intersectionResultArray;
                            item.Intersect(item2, out intersectionResultArray);
                            if (intersectionResultArray == null || intersectionResultArray.Size == 0)
                            {
                                continue;
                            }

                            //获取相交的夹角为90或者270度的两段线
                            double angle = item1.Direction.AngleTo(item3.Direction);

                            // AngleTo returns an angle between 0 and pi, so this test keeps only
                            // pairs whose directions are perpendicular, after rounding to five
                            // decimals, within 0.01 radians.
                            if (Math.Abs(Math.Round(angle - Math.PI / 2, 5)) > 0.01 && Math.Abs(Math.Round(angle - 3 * 2 * Math.PI / 4, 5)) > 0.01)
                            {
                                continue;
                            }


                            // A pair that IsCurvesListFullyContainedCurves reports as already in
                            // curves1 is skipped, so the reverse ordering of the same two curves
                            // does not add the corner a second time.
                            bool iscontain = ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle.SplitRectangle.IsCurvesListFullyContainedCurves(curves1, new List<Curve>() { item, item2 });
                            if (iscontain)
                            {
                                continue;
                            }

                            // pp is the first intersection point. Each curve whose start lies at
                            // pp is reversed, so both stored curves end at the corner and their
                            // directions point toward it.
                            var pp = intersectionResultArray[0].XYZPoint;

                            var p1 = item.GetEndPoint(0);
                            var p2 = item.GetEndPoint(1);

                            var p3 = item2.GetEndPoint(0);
                            var p4 = item2.GetEndPoint(1);
                            var curve1 = item;
                            if (p1.DistanceTo(pp) < 0.001)
                            {
                                var line = JtCurve.GetLine(item);
                                var sp = line.GetEndPoint(1);
                                var ep = line.GetEndPoint(0);
                                curve1 = Line.CreateBound(sp, ep);
                            }
                            var curve2 = item2;
                            if (p3.DistanceTo(pp) < 0.001)
                            {
                                var line = JtCurve.GetLine(item2);
                                var sp = line.GetEndPoint(1);
                                var ep = line.GetEndPoint(0);
                                curve2 = Line.CreateBound(sp, ep);
                            }

                            curves1.Add(new List<Curve> { item, item2 });

                            // Keys are new list objects, so they are distinct by reference. The
                            // value is the corner point.
                            resultCurves1.Add(new List<Curve>() { curve1, curve2 }, pp);
                        }
                    }
                }
            }


            // From each corner, a 0.05 ft stub is drawn along each curve past the corner, and the
            // corner is kept only when neither stub midpoint lies inside the boundary. For the
            // square (0,0)-(10,0)-(10,10)-(0,10), corner (10,0) gives stubs ending at (10.05,0)
            // and (10,-0.05), whose midpoints are outside, so the corner is kept. At the inner
            // corner of an L shape, the stubs point into the room and the corner is dropped.
            foreach (var item in resultCurves1)
            {
                //减去离参考线重叠的线,因为此缘故引起的就是墙体贴近是产生的线会影响夹角线的角度
                var lines = item.Key;
                var point = item.Value;
                var resultCurve = lines.First();

                var resultCurve1 = lines.Last();


                var direction1 = (resultCurve as Line).Direction;
                var direction2 = (resultCurve1 as Line).Direction;


                Line line1 = null;
                Line line2 = null;
                // After the reversal above, the corner is the end point of each curve, so the
                // end-point branch applies and the stub continues in the curve's own direction
                // beyond the corner.
                if (point.DistanceTo(resultCurve.GetEndPoint(0)) < 0.001)
                {
                    line1 = Line.CreateBound(point, point + direction1.Negate() * 0.05);
                }
                else if (point.DistanceTo(resultCurve.GetEndPoint(1)) < 0.001)
                {
                    line1 = Line.CreateBound(point, point + direction1 * 0.05);
                }
                if (point.DistanceTo(resultCurve1.GetEndPoint(0)) < 0.001)
                {
                    line2 = Line.CreateBound(point, point + direction2.Negate() * 0.05);
                }
                else if (point.DistanceTo(resultCurve1.GetEndPoint(1)) < 0.001)
                {
                    line2 = Line.CreateBound(point, point + direction2 * 0.05);
                }


                //判断直线的中点是否在房间之内
                if (!JtXYZ.IsInPolygon(line1.Evaluate(0.5, true), curves, false) && !JtXYZ.IsInPolygon(line2.Evaluate(0.5, true), curves, false))
                {
                    resultCurves.Add(lines, point);
                }
                else
                {
                    continue;
                }
            }
            return resultCurves;
        }

        /// <summary>
        /// 把数据存储到项目信息当中
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="pitRelatedDatas"></param>
        public static void RevitDateSet(Document Doc, List<PitRelatedData> pitRelatedDatas)
        {
            // Writes the pit records to the project information under the PitRelatedData entity,
            // readable at public level and writable at vendor level. Each record becomes one
            // nested entry named DoorInfo followed by a counter that starts at 1, holding its four
            // fields.
            ProjectInfo pro = Doc.ProjectInformation;


            StoreDataSetting storeDataSetting = new StoreDataSetting()
            {
                SetDocumentation = "pitRelatedDatas",
                EntityName = "PitRelatedData",
                SetReadAccessLevel = AccessLevel.Public,
                SetWriteAccessLevel = AccessLevel.Vendor
            };

            var countInstance = 0;
            List<ModelData> modelDatas = new List<ModelData>();
            foreach (var item in pitRelatedDatas)
            {
                countInstance++;
                var modelDatas1 = new List<ModelData>()
                                    {
                                        new ModelData() {
                                        ParameterName="familyInstance",
                                        DateToStore=     item.familyInstance,
                                        SimpleType=SimpleType._ElementId
                                         },
                                        new ModelData() {
                                       ParameterName="connPoint",
                                        DateToStore=item.connPoint,
                                            SimpleType=SimpleType._ElementId
                                        },
                                        new ModelData() {
                                        ParameterName="transferLayer",
                                        DateToStore=item.transferLayer,
                                                SimpleType=SimpleType._ElementId
                                        },
                                        new ModelData() {
                                        ParameterName="roomId",
                                        DateToStore=item.roomId,
                                             SimpleType=SimpleType._ElementId
                                        }
                                    };

                var modelData = new ModelData()
                {
                    ParameterName = "DoorInfo" + countInstance.ToString(),
                    SubModelDatas = modelDatas1,
                    SimpleType = SimpleType.SubModelDatas
                };
                modelDatas.Add(modelData);
            }

            // SetStoreDataEnitys receives the whole list in one call, so the number of stored
            // entries equals the number of records passed in.
            ObnoRex.RevitCommon.ExpansionModule.JtExtensibleStorage.SetStoreDataEnitys(Doc, pro, modelDatas, storeDataSetting);
        }
    }

}
