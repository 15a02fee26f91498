/*
 * Routes fire-hydrant supply pipes one level at a time in a Revit document, then draws them as 100
 * mm pipes joined with fittings. FireHydrantRouting reads the marked hydrant, pipe and level ids
 * through RevitDateGet and groups the marked pipes by level. For each level it builds an obstacle
 * grid from room outlines and wall rectangles and chains path legs between consecutive hydrant
 * pipes. It then routes the first and last hydrant pipes towards the other hydrant-system pipes
 * held in the pipeList field, and cleans up overlapping and crowded lines. Finally it creates the
 * pipes in one transaction and the fittings in another. catchMessage and userMessage receive only
 * what the room obstacle-line step reports.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using static ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterFamilySymbol;
using static ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water.WaterLine;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.SplitRectangle;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric.entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.ResidentialWaterMonomer.TestFunction;
using ObnoRex.RevitCommon.Command;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 消火栓路由
    /// </summary>
    public partial class FireHydrantRoutingCmd : YjBaseCommand
    {
        /// <summary>
        /// 消火栓路由
        /// </summary>
        /// <param name="Doc">Document</param>
        /// <param name="catchMessage">StringBuilder，程序运行抛出的异常信息</param>
        /// <param name="userMessage">StringBuilder，需要告诉使用者的信息，可能出现的错误，障碍物无法绕行等等</param>
        public void FireHydrantRouting(Document Doc, out StringBuilder catchMessage, out StringBuilder userMessage)
        {
            // Both builders start empty; the only writes come from the room obstacle-line step
            // further down, so a run with no problems there returns them empty.
            catchMessage = new StringBuilder();
            userMessage = new StringBuilder();
            List<FireControlPipingInformation> list = new List<FireControlPipingInformation>();
            #region 查找本体标记信息
            // RevitDateGet fills list with one entry per marked hydrant. Each entry carries level,
            // pipe and family instance ids as strings, and the loop below parses them with
            // int.Parse, so a non-numeric id throws FormatException before any transaction is
            // opened.
            RevitDateGet(Doc, list);
            #endregion

            #region 获取值
            // Maps each hydrant family instance to its marked pipe. This is how the families
            // returned by GetConnFamLines are turned back into pipes later. Dictionary.Add throws
            // when a key equal to one already present is added.
            Dictionary<FamilyInstance, Pipe> keyValueFIsAndPipes = new Dictionary<FamilyInstance, Pipe>();   //保存族实例与生成的管段
            List<FamilyInstance> familyInstances = new List<FamilyInstance>();  //保存族实例
            List<Level> levels = new List<Level>(); //保存不重复标高
            List<Pipe> pipes = new List<Pipe>();//保存管段
            foreach (FireControlPipingInformation per in list)
            {
                // Doc.GetElement gives null for an id with no element, and the as casts give null
                // when the element is of another kind; level.Id is dereferenced further down in
                // this loop.
                Level level = Doc.GetElement(new ElementId(int.Parse(per.levelId))) as Level;   //标高
                Pipe pipe = Doc.GetElement(new ElementId(int.Parse(per.pipeId))) as Pipe;   //管段
                pipes.Add(pipe);
                FamilyInstance familyInstance = Doc.GetElement(new ElementId(int.Parse(per.familyInstanceId))) as FamilyInstance;   //族实例
                familyInstances.Add(familyInstance);
                keyValueFIsAndPipes.Add(familyInstance, pipe);
                // count is a found flag. A level is added only when no level with the same Id is
                // already present, so levels holds each level once, in first-seen order.
                var count = false;
                foreach (Level le in levels)
                {
                    if (le.Id == level.Id)
                    {
                        count = true;
                        break;
                    }
                }
                if (!count)
                {
                    levels.Add(level);
                }
            }
            #endregion     

            #region 分配给标高
            // A pipe is assigned to a level when either of its end points lies within 0.2 ft of
            // the level elevation. Example: a level at 10.0 ft takes a pipe ending at Z 10.15
            // (difference 0.15), but not one running from 10.3 to 20.0. A pipe close to two
            // elevations lands in both lists.
            Dictionary<Level, List<Pipe>> dicLevePipes = new Dictionary<Level, List<Pipe>>();
            foreach (Level item in levels)
            {
                List<Pipe> ps = new List<Pipe>();
                double zV = item.Elevation;
                foreach (Pipe pipe in pipes)
                {
                    Line line = JtCurve.GetLine(JtElement.GetCurve(pipe));
                    XYZ xYZ = line.GetEndPoint(0);
                    XYZ xYZ1 = line.GetEndPoint(1);
                    if (Math.Abs(zV - xYZ.Z) < 0.2 || Math.Abs(zV - xYZ1.Z) < 0.2)
                    {
                        ps.Add(pipe);
                    }
                }

                dicLevePipes.Add(item, ps);
            }
            #endregion     

            #region  墙体
            foreach (KeyValuePair<Level, List<Pipe>> kvp in dicLevePipes)
            {
                // Gets this level's plan view through the GetViewPlan extension, using the given
                // view name. The element collectors for pipes, walls and rooms below are all
                // scoped to this view.
                View viewPlan = kvp.Key.GetViewPlan(Doc, null, "给排水建模");
                Level level = kvp.Key;
                // fs starts as a copy of every hydrant family instance and is then cut down to the
                // instances whose LevelId is this level.
                List<FamilyInstance> fs = new List<FamilyInstance>();
                foreach (var item in familyInstances)
                {
                    fs.Add(item);
                }
                for (int i = 0; i < fs.Count(); i++)
                {
                    if (fs[i].LevelId == level.Id)
                    {

                    }
                    else
                    {
                        // Setting i to -1 restarts the scan at index 0 after each removal, so no
                        // element is skipped when the list shifts left. The cost is quadratic in
                        // the number of instances.
                        fs.Remove(fs[i]);
                        i = -1;
                    }
                }

                // pipeList is an instance field and is reassigned on every level. It starts as
                // every pipe in the view whose system-type parameter text contains the hydrant
                // keyword. The loop below removes this level's marked pipes, which leaves the
                // other hydrant-system pipes. The first and last routes are aimed at these pipes,
                // and they are appended to pipeV before the connection step.
                pipeList = new FilteredElementCollector(Doc, viewPlan.Id).OfClass(typeof(Pipe)).Cast<Pipe>().Where(x => JtElement.GetParameter(x, "系统类型").AsValueString().Contains("消火栓")).ToList();
                for (int i = 0; i < pipeList.Count; i++)
                {
                    var count = false;
                    foreach (var pipe in kvp.Value)
                    {
                        if (pipe.Id == pipeList[i].Id)
                        {
                            count = true;
                            break;
                        }
                    }
                    if (count)
                    {
                        // Same restart-after-removal pattern as the fs loop above.
                        pipeList.Remove(pipeList[i]);
                        i = -1;
                    }
                    else
                    {

                    }
                }

                // Wall ids visible in this view. Each wall's location curve is kept as a Line in
                // lineWalls so the number of walls a route crosses can be counted. The Wall
                // objects go to GetNearWallByPoint and GetWallRectangle.
                List<ElementId> walls = JtFilter.GetElementIdsByClassAndCategory<Wall>(Doc, BuiltInCategory.OST_Walls, viewPlan.Id);
                List<Wall> wallsAll = new List<Wall>();
                List<Line> lineWalls = new List<Line>();
                foreach (var item in walls)
                {
                    var wall = Doc.GetElement(item) as Wall;
                    lineWalls.Add(JtCurve.GetLine(wall.GetCurve()));
                    wallsAll.Add(wall);
                }



                // p is the start point of the first remaining hydrant-system pipe. First throws
                // InvalidOperationException when the view holds no such pipe besides the marked
                // ones. The wall nearest p hosts the window placed below.
                XYZ p = (JtCurve.GetLine(pipeList.First().GetCurve())).GetEndPoint(0);

                Wall closeWall = GetNearWallByPoint(wallsAll, p, out StringBuilder logger);

                // First throws when the document has no window symbol whose family name contains
                // 窗.
                List<FamilySymbol> windowSymbols = new FilteredElementCollector(Doc).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_Windows).Cast<FamilySymbol>().Where(x => x.FamilyName.Contains("窗")).ToList();
                FamilySymbol FF2 = windowSymbols.First();

                #region 放置虚拟族实例

                FamilyInstance NewFamWindow = null;
                // Creates a window instance at the point JtCurve.GetEvaluate returns on the
                // nearest wall, hosted by that wall on this level. Its own committed transaction
                // puts it in the model before GetWinDoorLine and GetConnFamLines read it. It is
                // also recorded in needDeteleInstance.
                using (Transaction ts1 = new Transaction(Doc, "创建（需删除）"))
                {
                    ts1.Start();
                    //查找准备创建的族类型
                    FamilySymbol tempFamilysymbol = GetSymbolByCategory(Doc, BuiltInCategory.OST_Windows, "窗");
                    //确认当前状态下目标族类型已经加载完全
                    if (!tempFamilysymbol.IsActive) tempFamilysymbol.Activate();

                    NewFamWindow = Doc.Create.NewFamilyInstance(JtCurve.GetEvaluate(closeWall.GetCurve()), tempFamilysymbol, closeWall, level, StructuralType.NonStructural);
                    needDeteleInstance.Add(NewFamWindow);
                    ts1.Commit();
                }

                #endregion
                #region 得到墙上线
                // Looks for the room whose boundary contains p. p is first given the boundary's Z,
                // so the containment test is made in plan. The matching boundary loop is offset by
                // the wall width, and the offset line nearest p becomes lineR. lineR stays null
                // when no room contains p.
                List<Room> rooms = new FilteredElementCollector(Doc, viewPlan.Id).WherePasses(new RoomFilter()).ToElements().Cast<Room>().ToList();
                Line lineR = null;
                foreach (var item in rooms)
                {
                    List<Curve> curves = JtElementId.MergeCollection(JtRoom.GetCurve(item));
                    p = JtXYZ.UniteZ(p, JtCurve.GetEvaluate(curves.First()).Z);
                    if (JtXYZ.IsInPolygon(p, curves, false))
                    {
                        CurveLoop cl = new CurveLoop();
                        curves.ForEach(x => cl.Append(x));
                        List<Curve> curves2 = CurveLoop.CreateViaOffset(cl, closeWall.Width, XYZ.BasisZ).ToList();
                        lineR = WaterLine.GetNearLine(p, WaterLine.GetLinesByCurves(curves2));
                        break;
                    }
                }

                //获取门窗位置的线
                Line winsLine = JtFamilyInstance.GetWinDoorLine(NewFamWindow);
                // Trims lineR to the window's extent. Both ends of the window line are projected
                // onto lineR, lineR is rebuilt between the two projections, and it is then moved
                // to the level elevation. Example: a window line spanning x=2..3 over a lineR
                // running x=0..10 gives a lineR of x=2..3.
                winsLine = JtLine.UniteZ(winsLine, JtCurve.GetEvaluate(lineR).Z);
                XYZ pro1 = JtXYZ.GetProject(winsLine.GetEndPoint(0), lineR);
                XYZ pro2 = JtXYZ.GetProject(winsLine.GetEndPoint(1), lineR);
                lineR = Line.CreateBound(pro1, pro2);
                lineR = JtLine.UniteZ(lineR, kvp.Key.Elevation);


                #endregion
                #region 得到连接族线

                // GetConnFamLines returns this level's hydrant families in connection order, and
                // each is mapped back to its marked pipe. pipeV and famsV stay parallel lists in
                // that order. A family with no marked pipe is dropped from both.
                var fire = GetConnFamLines(viewPlan as ViewPlan, NewFamWindow, lineR, rooms,fs, kvp.Key.Elevation, out StringBuilder logger1, out StringBuilder logger2);
                List<Pipe> pipeV = new List<Pipe>();
                List<FamilyInstance> famsV = new List<FamilyInstance>();
                foreach (var item in fire)
                {
                    FamilyInstance fa = Doc.GetElement(item.ElementId) as FamilyInstance;
                    Pipe pipe = null;
                    foreach (var item22 in keyValueFIsAndPipes)
                    {
                        if (item22.Key.Id == fa.Id)
                        {
                            pipe = item22.Value;
                            break;
                        }
                    }
                    if (pipe != null && pipe.Id != null)
                    {
                        pipeV.Add(pipe);
                        famsV.Add(fa);
                    }
                }

                #endregion
                #region 障碍物

                // Stair, staircase-set, elevator hall, electric room and tube-well rooms are left
                // out of roomf, so RoomLineBuckleWall builds obstacle lines only from the
                // remaining rooms.
                List<Room> roomf = new List<Room>();
                foreach (var item in rooms)
                {
                    if (item.IsStaircase() || item.IsInTheSetStaircase() || item.IsElevatorHall() || item.IsElectricRooms() || item.IsTubeWell())
                    {

                    }
                    else
                    {
                        roomf.Add(item);
                    }
                }

                var level1 = kvp.Key.Elevation;
                // RoomLineBuckleWall reports exception text in logger3, which is copied to
                // catchMessage, and user-facing text in logger4, which is copied to userMessage.
                var lines = TestClass1.RoomLineBuckleWall(Doc, roomf, level1, out StringBuilder logger3, out StringBuilder logger4);
                if (logger3.Length > 0)
                {
                    catchMessage.AddLine(logger3.ToString());
                }
                if (logger4.Length > 0)
                {

                    userMessage.AddLine(logger4.ToString());
                }
                // Wall rectangles are added to the room lines, and everything is set to the level
                // elevation. GetMapData then builds the base grid map from them; 300 is passed
                // both here and as the step argument of the pipe-to-pipe GetPath call below.
                List<List<Curve>> curvesWalls = GetWallRectangle(wallsAll);
                lines.AddRange(JtElementId.MergeCollection(curvesWalls));
                WaterLine.SetCurvesZ(lines, level1);

                MapDataInfo mapData = SafePath.GetMapData(Doc, viewPlan as ViewPlan, lines, 300);


                // pipeMessagesIs keeps, for each routed pipe, its leg and the number of wall lines
                // the leg crosses. A later reroute of the same pipe is compared against this
                // record.
                List<PipeMessage> pipeMessagesIs = new List<PipeMessage>();
                //新障碍物线
                List<List<Curve>> obstacleRouteLines = new List<List<Curve>>();
                //最近路径线
                List<Curve> lineRoutes = new List<Curve>();
                // Chains legs in pipeV order. The first pipe is skipped and the next pipe routes
                // to the previous pipe. After that, each pipe routes onto the last stored leg.
                // Only the search-based branches store a leg. A straight fallback stays in the
                // local LineI, so lineRoutes keeps its previous content, and while it is empty the
                // next pipe takes the pipe-to-pipe branch again.
                for (int i = 0; i < pipeV.Count; i++)
                {
                    if (pipeV[i].Id == pipeV.First().Id)
                    {
                    }
                    else
                    {
                        if (lineRoutes == null || lineRoutes.Count == 0)
                        {
                            #region 起始点
                            // Both ends use end point 1 of their pipe, flattened to the level
                            // elevation, and the search runs from pipe i to pipe i-1 with
                            // SearchType.Vertical.
                            XYZ or1 = JtElement.GetCurve(pipeV[i]).GetEndPoint(1);
                            XYZ or2 = JtElement.GetCurve(pipeV[i - 1]).GetEndPoint(1);
                            or1 = JtXYZ.UniteZ(or1, level1);
                            or2 = JtXYZ.UniteZ(or2, level1);

                            List<Line> LineI = new List<Line>();
                            List<AstirsLine> astirs = SafePath.GetPath(Doc, or1, or2, mapData, 300, SearchType.Vertical);
                            if (astirs == null)
                            {
                                // Segments of 0.01 ft or shorter are dropped throughout this
                                // method, because Line.CreateBound throws for end points closer
                                // than Revit's short-curve tolerance.
                                if (or1.DistanceTo(or2) > 0.01)
                                {
                                    LineI.Add(Line.CreateBound(or1, or2));
                                }
                            }
                            else if (astirs.Count == 0)
                            {
                                if (or1.DistanceTo(or2) > 0.01)
                                {
                                    LineI.Add(Line.CreateBound(or1, or2));
                                }
                            }
                            else
                            {
                                // lineRoutes is cleared before the new leg is added, so it only
                                // ever holds the latest leg.
                                lineRoutes.Clear();
                                foreach (var item in astirs)
                                {
                                    if (item.Start.DistanceTo(item.End) > 0.01)
                                    {
                                        LineI.Add(Line.CreateBound(item.Start, item.End));
                                    }
                                }

                                // ProcessingRoute rewrites the raw search segments between or1 and
                                // or2 in place through ref. JudgeTheNumberOfFights then counts the
                                // wall lines the result crosses.
                                ProcessingRoute(ref LineI, or1, or2, out StringBuilder routeMessage, null, null, null);

                                //管道碰撞墙壁的数量
                                int count = JudgeTheNumberOfFights(LineI, lineWalls);
                                PipeMessage pipeMessage = new PipeMessage();
                                pipeMessage.pipe = pipeV[i];
                                pipeMessage.count = count;
                                pipeMessage.lines = LineI;
                                pipeMessagesIs.Add(pipeMessage);

                                lineRoutes.AddRange(LineI);
                                obstacleRouteLines.Add(WaterLine.GetCurvesByLines(LineI));
                            }
                            #endregion
                        }
                        else
                        {
                            #region 起始点
                            // Searches from this pipe's end point 1 towards the stored leg.
                            // nearLineEndPoint receives the point the search reaches, and 600 and
                            // 200 are passed as the numeric arguments, as in the other
                            // line-targeted GetPath calls.
                            XYZ or2 = JtElement.GetCurve(pipeV[i]).GetEndPoint(1);
                            or2 = JtXYZ.UniteZ(or2, level1);
                            List<AstirsLine> was = SafePath.GetPath(Doc, or2, lineRoutes, mapData, out XYZ nearLineEndPoint, 600,200, SearchType.Normal);
                            List<Line> LineI = new List<Line>();
                            if (was == null)
                            {
                                // With no path, the fallback is a straight segment from the pipe
                                // end to its projection on the nearest stored line.
                                Line lineN = WaterLine.GetNearLine(or2, WaterLine.GetLinesByCurves(lineRoutes));
                                XYZ pro = JtXYZ.GetProject(or2, lineN);
                                if (or2.DistanceTo(pro) > 0.01)
                                {
                                    LineI.Add(Line.CreateBound(or2, pro));
                                }
                            }
                            else if (was.Count == 0)
                            {
                                Line lineN = WaterLine.GetNearLine(or2, WaterLine.GetLinesByCurves(lineRoutes));
                                XYZ pro = JtXYZ.GetProject(or2, lineN);
                                if (or2.DistanceTo(pro) > 0.01)
                                {
                                    LineI.Add(Line.CreateBound(or2, pro));
                                }
                            }
                            else
                            {
                                foreach (var item in was)
                                {
                                    if (item.Start.DistanceTo(item.End) > 0.01)
                                    {
                                        LineI.Add(Line.CreateBound(item.Start, item.End));
                                    }
                                }

                                // Here ProcessingRoute also receives the stored leg lines and the
                                // map. If it leaves LineI empty, the straight projection fallback
                                // is used instead.
                                ProcessingRoute(ref LineI, or2, nearLineEndPoint, out StringBuilder logger5, WaterLine.GetLinesByCurves(lineRoutes), mapData);
                                if (LineI == null || LineI.Count == 0)
                                {
                                    Line lineN = WaterLine.GetNearLine(or2, WaterLine.GetLinesByCurves(lineRoutes));
                                    XYZ pro = JtXYZ.GetProject(or2, lineN);
                                    if (or2.DistanceTo(pro) > 0.01)
                                    {
                                        LineI.Add(Line.CreateBound(or2, pro));
                                    }
                                }
                                lineRoutes.Clear();

                                //管道碰撞墙壁的数量
                                int count = JudgeTheNumberOfFights(LineI, lineWalls);

                                PipeMessage pipeMessage = new PipeMessage();
                                pipeMessage.pipe = pipeV[i];
                                pipeMessage.count = count;
                                pipeMessage.lines = LineI;
                                pipeMessagesIs.Add(pipeMessage);
                                #endregion

                                #region  去垂线
                                // When the leg's last end point lies on no line in lineRoutes as
                                // it stands at this point, the leg is extended. The end is
                                // projected onto the nearest such line. If the projection is
                                // within 0.1 ft of the end, the leg runs to that line's nearer end
                                // point instead of the projection. Example: a projection 0.05 ft
                                // away joins the end point; one 0.5 ft away joins the projection.
                                XYZ end = LineI.Last().GetEndPoint(1);
                                bool ishas = false;
                                foreach (var item in lineRoutes)
                                {
                                    if (JtXYZ.IsInLine(end, item, true))
                                    {
                                        ishas = true;
                                        break;
                                    }
                                }
                                if (ishas)
                                {

                                }
                                else
                                {
                                    List<Line> ls = new List<Line>();
                                    ls.AddRange(WaterLine.GetLinesByCurves(lineRoutes));
                                    Line lineFirve = WaterLine.GetNearLine(end, ls);
                                    if (lineFirve != null)
                                    {

                                        XYZ pro = JtXYZ.GetProject(end, lineFirve);
                                        if (pro != null)
                                        {
                                            if (pro.DistanceTo(end) < 0.1)
                                            {
                                                XYZ targetP = null;
                                                if (pro.DistanceTo(lineFirve.GetEndPoint(0)) < pro.DistanceTo(lineFirve.GetEndPoint(1)))
                                                {
                                                    targetP = lineFirve.GetEndPoint(0);
                                                }
                                                else
                                                {
                                                    targetP = lineFirve.GetEndPoint(1);
                                                }
                                                LineI.Add(Line.CreateBound(end, targetP));
                                            }
                                            else
                                            {
                                                LineI.Add(Line.CreateBound(end, pro));
                                            }
                                        }
                                    }
                                }
                                #endregion

                                // The finished leg becomes the only content of lineRoutes, and it
                                // is also kept as its own group in obstacleRouteLines. The first
                                // and last of these groups are used below.
                                lineRoutes.AddRange(LineI);
                                obstacleRouteLines.Add(WaterLine.GetCurvesByLines(LineI));

                            }
                        }
                    }
                }
                #endregion


                List<Curve> lineBegin = new List<Curve>();
                List<Curve> lineEnd = new List<Curve>();

                // Makes two independent copies of the leg groups. lineBegin is the first leg and
                // copyObstacleRouteLines holds the rest; lineEnd is the last leg and
                // copyObstacleRouteLines2 holds the rest. First and Last throw when no leg was
                // stored, and with one leg lineBegin and lineEnd are copies of the same leg.
                List<List<Curve>> copyObstacleRouteLines = new List<List<Curve>>();
                obstacleRouteLines.ForEach(x => copyObstacleRouteLines.Add(JtCurve.CopyCurves(x)));
                lineBegin = copyObstacleRouteLines.First();
                copyObstacleRouteLines.Remove(copyObstacleRouteLines.First());

                List<List<Curve>> copyObstacleRouteLines2 = new List<List<Curve>>();
                obstacleRouteLines.ForEach(x => copyObstacleRouteLines2.Add(JtCurve.CopyCurves(x)));
                lineEnd = copyObstacleRouteLines2.Last();
                copyObstacleRouteLines2.Remove(copyObstacleRouteLines2.Last());


                List<Line> lineover = new List<Line>();
                foreach (List<Curve> per in copyObstacleRouteLines)
                {
                    if (per != null && per.Count > 0)
                    {
                        lineover.AddRange(WaterLine.GetLinesByCurves(per));
                    }
                }
                // SetObstacleBounds turns every leg except the first into obstacle outlines, with
                // 500 passed as its size argument. lineCopyP feeds the grid for the first pipe's
                // route.
                List<Curve> lineCopyP = SafePath.SetObstacleBounds(lineover, 500);


                List<Line> lineoverEnd = new List<Line>();
                foreach (List<Curve> per in copyObstacleRouteLines2)
                {
                    if (per != null && per.Count > 0)
                    {
                        lineoverEnd.AddRange(WaterLine.GetLinesByCurves(per));
                    }

                }
                // The same bounds for every leg except the last feed lineCopyPEnd, the grid for
                // the last pipe's route.
                List<Curve> lineCopyPEnd = SafePath.SetObstacleBounds(lineoverEnd, 500);

                // Side lines drawn in this line style, within the 辅助线 name passed alongside it,
                // are taken from each hydrant family's symbol and used as obstacles.
                List<string> fireLineStyleName = new List<string>
                        {
                            "大风_单双栓专用线",
                        };

                // The first hydrant's side lines go only to the end obstacles and the last
                // hydrant's only to the start obstacles. Middle hydrants go to both. With a single
                // hydrant, only the first branch runs.
                for (int i = 0; i < famsV.Count; i++)
                {
                    if (famsV[i].Id == famsV.First().Id)
                    {
                        lineCopyPEnd.AddRange(FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, famsV[i], fireLineStyleName, "辅助线"));
                    }
                    else if (famsV[i].Id == famsV.Last().Id)
                    {
                        lineCopyP.AddRange(FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, famsV[i], fireLineStyleName, "辅助线"));
                    }
                    else
                    {
                        lineCopyPEnd.AddRange(FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, famsV[i], fireLineStyleName, "辅助线"));
                        lineCopyP.AddRange(FireHydrantUtil.GetFamilySymbolSideLineByLineStyleName(Doc, famsV[i], fireLineStyleName, "辅助线"));
                    }
                }

                // Room and wall obstacle lines are added to both sets, and all curves are moved to
                // the level elevation before the grids are built from them.
                lineCopyP.AddRange(lines);
                lineCopyPEnd.AddRange(lines);
                WaterLine.SetCurvesZ(lineCopyP, level1);
                WaterLine.SetCurvesZ(lineCopyPEnd, level1);

                // Every pipe except the first gets a 300 keep-out box in the start map. The end map
                // below does the same for every pipe except the last, so each end leg may still
                // reach its own hydrant.
                foreach (Pipe item in pipeV)
                {
                    if (item.Id == pipeV.First().Id)
                    {
                        continue;
                    }
                    XYZ centerP = JtCurve.GetEvaluate(JtElement.GetCurve(item));
                    centerP = JtXYZ.UniteZ(centerP, level1);
                    lineCopyP.AddRange(FireHydrantUtil.PipelineRange(300, centerP));
                }

                foreach (Pipe item in pipeV)
                {
                    if (item.Id == pipeV.Last().Id)
                    {
                        continue;
                    }
                    XYZ centerP1 = JtCurve.GetEvaluate(JtElement.GetCurve(item));
                    centerP1 = JtXYZ.UniteZ(centerP1, level1);
                    lineCopyPEnd.AddRange(FireHydrantUtil.PipelineRange(300, centerP1));
                }


                List<Curve> lineRoutes2 = new List<Curve>();

                // The start grid is the base map with lineCopyP added as obstacles (false passed
                // as the SetMapData flag). FirstAndLastPipelineProcessing routes the first hydrant
                // pipe using lineBegin and pipeList. It sets fightSystemSource through ref, and
                // that value is handed to the end routing call below.
                MapDataInfo mapDataUser = SafePath.SetMapData(mapData, lineCopyP, false);
                Pipe fightSystemSource = null;
                List<Curve> lineBeginLast = FirstAndLastPipelineProcessing(mapDataUser, pipeV.First(), lineBegin, ref fightSystemSource, pipeList, level1, out StringBuilder fightSystemBeginText, null, lineCopyP);
                if (lineBeginLast != null && lineBeginLast.Count > 0)
                {
                    #region 端点是否在线段内
                    // Checks where the returned route ends on the first leg. If that point lies on
                    // a lineBegin segment within 290 mm of either of its ends, the route's end is
                    // moved by SetLinesByLast. The new end is 300 mm from the nearer segment end,
                    // towards the point JtCurve.GetEvaluate returns on the segment. Otherwise the
                    // route is kept as is. Example: on a 2000 mm segment, an end 100 mm from end A
                    // moves to 300 mm from A.
                    XYZ centerLast = lineBeginLast.Last().GetEndPoint(1);
                    Line lineWall = null;
                    foreach (var item in lineBegin)
                    {
                        if (JtXYZ.IsInLine(centerLast, item, false))
                        {
                            lineWall = JtCurve.GetLine(item);
                            break;
                        }
                    }
                    if (lineWall != null)
                    {
                        if (centerLast.DistanceTo(lineWall.GetEndPoint(0)) > JtUnitConversion.MmToFoot(290) && centerLast.DistanceTo(lineWall.GetEndPoint(1)) > JtUnitConversion.MmToFoot(290))
                        {
                            lineRoutes2.AddRange(lineBeginLast);
                        }
                        else
                        {
                            XYZ projectXYZ = null;
                            if (lineWall.GetEndPoint(0).DistanceTo(centerLast) < lineWall.GetEndPoint(1).DistanceTo(centerLast))
                            {
                                projectXYZ = lineWall.GetEndPoint(0);
                            }
                            else
                            {
                                projectXYZ = lineWall.GetEndPoint(1);
                            }
                            //创建立线

                            XYZ dic = Line.CreateBound(projectXYZ, JtCurve.GetEvaluate(lineWall)).Direction;
                            XYZ centerP = projectXYZ + JtUnitConversion.MmToFoot(300) * dic;
                            List<Line> linesLast = WaterLine.GetLinesByCurves(lineBeginLast);
                            SetLinesByLast(JtCurve.GetLine(lineBeginLast.Last()), linesLast, centerP);

                            lineBeginLast.Clear();
                            lineBeginLast.AddRange(linesLast);
                            lineRoutes2.AddRange(linesLast);

                        }
                    }
                    else
                    {
                        lineRoutes2.AddRange(lineBeginLast);
                    }
                    #endregion
                }
                else
                {
                    lineRoutes2.AddRange(lineBeginLast);
                }

                // The start route, after any adjustment, is added to the end obstacles as a band
                // with 300 passed as its size. fightSystemSource is passed on, so the last pipe's
                // route is computed with the first route already in place.
                lineCopyPEnd.AddRange(SafePath.SetObstacleBounds(WaterLine.GetLinesByCurves(lineBeginLast), 300));
                MapDataInfo mapDataUser1 = SafePath.SetMapData(mapData, lineCopyPEnd, false);
                Pipe fightSystemEnd = null;
                List<Curve> lineEndLast = FirstAndLastPipelineProcessing(mapDataUser1, pipeV.Last(), lineEnd, ref fightSystemEnd, pipeList, level1, out StringBuilder fightSystemEndText, fightSystemSource, lineCopyPEnd);
                if (lineEndLast != null && lineEndLast.Count > 0)
                {
                    #region 端点是否在线段内
                    // Same end-point check and 300 mm move as for the first route, this time
                    // against the lineEnd segments.
                    XYZ centerLast1 = lineEndLast.Last().GetEndPoint(1);

                    Line lineWall = null;
                    foreach (var item in lineEnd)
                    {
                        if (JtXYZ.IsInLine(centerLast1, item, false))
                        {
                            lineWall = JtCurve.GetLine(item);
                            break;
                        }
                    }
                    if (lineWall != null)
                    {
                        if (centerLast1.DistanceTo(lineWall.GetEndPoint(0)) > JtUnitConversion.MmToFoot(290) && centerLast1.DistanceTo(lineWall.GetEndPoint(1)) > JtUnitConversion.MmToFoot(290))
                        {
                            lineRoutes2.AddRange(lineEndLast);
                        }
                        else
                        {
                            XYZ projectXYZ1 = null;
                            if (lineWall.GetEndPoint(0).DistanceTo(centerLast1) < lineWall.GetEndPoint(1).DistanceTo(centerLast1))
                            {
                                projectXYZ1 = lineWall.GetEndPoint(0);
                            }
                            else
                            {
                                projectXYZ1 = lineWall.GetEndPoint(1);
                            }
                            //创建立线

                            XYZ dic1 = Line.CreateBound(projectXYZ1, JtCurve.GetEvaluate(lineWall)).Direction;
                            XYZ centerP1 = projectXYZ1 + JtUnitConversion.MmToFoot(300) * dic1;
                            List<Line> linesEnd = WaterLine.GetLinesByCurves(lineEndLast);
                            SetLinesByLast(JtCurve.GetLine(lineEndLast.Last()), linesEnd, centerP1);
                            lineRoutes2.AddRange(linesEnd);

                        }
                    }
                    else
                    {
                        lineRoutes2.AddRange(lineEndLast);
                    }
                    #endregion
                }
                else
                {
                    lineRoutes2.AddRange(lineEndLast);
                }

                //消火栓的缺失线
                List<Curve> lineMerge = JtElementId.MergeCollection(obstacleRouteLines);


                JtCurve.SplitCurves(ref lineMerge, JtCurve.GetEvaluate(lineMerge.First()).Z, true);

                StringBuilder strBCurve = new StringBuilder();
                // For each hydrant pipe, counts how many curve end points coincide with the pipe's
                // evaluated point in plan (Z unified, tolerance 0.001). A pipe at the end of a
                // chain touches one end point and goes to pipesS. A pipe between two legs touches
                // two. A pipe touched by none gets a line in strBCurve.
                Dictionary<Pipe, int> keyValues = new Dictionary<Pipe, int>();
                foreach (var item in pipeV)
                {
                    var point = JtCurve.GetEvaluate(JtElement.GetCurve(item));
                    int countP = 0;
                    foreach (Curve curve in lineMerge)
                    {
                        XYZ cP = curve.GetEndPoint(0);
                        XYZ cP1 = curve.GetEndPoint(1);
                        cP = JtXYZ.UniteZ(cP, point.Z);
                        cP1 = JtXYZ.UniteZ(cP1, point.Z);
                        if (JtXYZ.IsEqual(point, cP, 0.001))
                        {
                            countP++;
                        }
                        if (JtXYZ.IsEqual(point, cP1, 0.001))
                        {
                            countP++;
                        }
                    }
                    if (countP == 0)
                    {
                        strBCurve.AddLine("请检查该管道" + item.Id);
                    }
                    else
                    {
                        keyValues.Add(item, countP);
                    }
                }
                List<Pipe> pipesS = new List<Pipe>();
                foreach (var item in keyValues)
                {
                    if (item.Value == 1)
                    {
                        pipesS.Add(item.Key);
                    }
                }
                // HandlingIndividualPipes is called on a new FireHydrantRoutingCmd instance with
                // the single-ended pipes, and it can change lineMerge through ref.
                new FireHydrantRoutingCmd().HandlingIndividualPipes(pipesS, ref lineMerge, pipeV, out StringBuilder logMessage2);

                // From here on pipeV also holds the other hydrant-system pipes, so the node
                // matching and connection steps below include them.
                pipeV.AddRange(pipeList);
                #region 连接族

                try
                {
                    foreach (Pipe item in pipesS)
                    {
                        XYZ ps = JtCurve.GetEvaluate(JtElement.GetCurve(item));
                        ps = JtXYZ.UniteZ(ps, JtCurve.GetEvaluate(lineMerge.First()).Z);
                        // Each single-ended pipe is routed again, from its evaluated point onto
                        // the merged lines, with SearchType.Vertical. A failed search only shows a
                        // dialog and adds nothing.
                        List<AstirsLine> was = SafePath.GetPath(Doc, ps, lineMerge, mapData, out XYZ point, 600, 200, SearchType.Vertical);

                        if (was == null)
                        {
                            TaskDialog.Show("a", "没有路线");
                        }
                        else if (was.Count == 0)
                        {
                            TaskDialog.Show("a", "没有路线0");
                        }
                        else
                        {
                            List<Line> LineI = new List<Line>();
                            foreach (var item1 in was)
                            {
                                LineI.Add(Line.CreateBound(item1.Start, item1.End));
                            }
                            // ProcessingRoute receives the merged lines as an extra argument, and
                            // the wall crossings of the result are counted as for the chained
                            // legs.
                            ProcessingRoute(ref LineI, ps, point, out StringBuilder logMessage, WaterLine.GetLinesByCurves(lineMerge));

                            //管道碰撞墙壁的数量
                            int count = JudgeTheNumberOfFights(LineI, lineWalls);
                            // If this pipe already has a stored leg in pipeMessagesIs, the leg
                            // crossing fewer walls wins, and a tie keeps the stored leg. A kept
                            // stored leg replaces every merged curve it overlaps. Example: a
                            // stored leg crossing 1 wall against a new leg crossing 2 keeps the
                            // stored leg; a new leg crossing 0 is appended instead.
                            var isTrue = false;
                            foreach (var pipeTemp in pipeMessagesIs)
                            {
                                if (pipeTemp.pipe.Id == item.Id)
                                {
                                    int countP = pipeTemp.count;
                                    if (countP <= count)
                                    {
                                        LineI.Clear();
                                        List<Line> LineUser = pipeTemp.lines;
                                        for (int i1 = 0; i1 < lineMerge.Count; i1++)
                                        {
                                            var isOver = false;

                                            for (int j = 0; j < LineUser.Count; j++)
                                            {

                                                if (JtCurve.GetOverlappingCurve(lineMerge[i1], LineUser[j]) != null)
                                                {
                                                    isOver = true;
                                                    break;
                                                }
                                            }
                                            if (isOver)
                                            {
                                                lineMerge.Remove(lineMerge[i1]);
                                                // Restarting at index 0 after each removal keeps the
                                                // scan correct while the list shrinks.
                                                i1 = -1;
                                            }
                                        }
                                        lineMerge.AddRange(LineUser);
                                    }
                                    else
                                    {
                                        lineMerge.AddRange(LineI);
                                    }
                                    isTrue = true;
                                    break;
                                }
                            }

                            if (!isTrue)
                            {
                                // A pipe with no stored leg always takes the new route.
                                lineMerge.AddRange(LineI);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is shown to the user, and processing goes on with
                    // lineMerge as it was left.
                    ex.ShowExceptionMessage();
                }

                #endregion


                #region  处理连接线
                try
                {
                    List<Curve> Xlines = new List<Curve>();
                    foreach (Curve item in lineMerge)
                    {


                        XYZ b = item.GetEndPoint(0);
                        XYZ b1 = item.GetEndPoint(1);

                        // Rounding X and Y to two decimals of a foot snaps nearly equal end points
                        // together. Example: 12.3461 and 12.3472 both become 12.35. Z is kept
                        // unchanged. A curve that shrinks below the short-curve tolerance makes
                        // CreateBound throw, which the enclosing catch handles.
                        XYZ b2 = new XYZ(Math.Round(b.X, 2), Math.Round(b.Y, 2), b.Z);
                        XYZ b3 = new XYZ(Math.Round(b1.X, 2), Math.Round(b1.Y, 2), b1.Z);
                        Xlines.Add(Line.CreateBound(b2, b3));
                    }
                    lineMerge.Clear();
                    lineMerge.AddRange(Xlines);


                    // Removes overlaps between merged lines. A pair equal within 0.01 is skipped,
                    // which also skips comparing a curve with itself. When the overlap is the
                    // whole of curve i or curve j, that curve is removed. Otherwise curve i is
                    // trimmed to its part outside the overlap. Any change restarts the outer scan
                    // at index 0.
                    for (int i = 0; i < lineMerge.Count; i++)
                    {
                        var isX = false;
                        for (int j = 0; j < lineMerge.Count; j++)
                        {

                            if (JtCurve.IsEqual(lineMerge[i], lineMerge[j], 0.01))
                            {

                            }
                            else
                            {
                                try
                                {
                                    if (JtCurve.GetOverlappingCurve(lineMerge[i], lineMerge[j]) != null)
                                    {
                                        Curve overCurve = JtCurve.GetOverlappingCurve(lineMerge[i], lineMerge[j]);
                                        XYZ s1 = lineMerge[i].GetEndPoint(0);
                                        XYZ s2 = lineMerge[i].GetEndPoint(1);
                                        XYZ s3 = lineMerge[j].GetEndPoint(0);
                                        XYZ s4 = lineMerge[j].GetEndPoint(1);
                                        if (JtCurve.IsEqual(overCurve, Line.CreateBound(s1, s2), 0.01))
                                        {
                                            lineMerge.Remove(lineMerge[i]);
                                        }
                                        else if (JtCurve.IsEqual(overCurve, Line.CreateBound(s3, s4), 0.01))
                                        {
                                            lineMerge.Remove(lineMerge[j]);
                                        }
                                        else
                                        {
                                            // Example: i runs (0,0)–(10,0) and j runs
                                            // (6,0)–(15,0), so they overlap from 6 to 10. If the
                                            // overlap's first point is (6,0), it lies inside i and
                                            // the other overlap end is not s1, so i becomes
                                            // (0,0)–(6,0).
                                            XYZ exist = overCurve.GetEndPoint(0);
                                            XYZ exist1 = overCurve.GetEndPoint(1);
                                            if (JtXYZ.IsInLine(exist, lineMerge[i], false))
                                            {
                                                if (exist1.IsEqual(s1, 0.001))
                                                {
                                                    lineMerge[i] = Line.CreateBound(s2, exist);
                                                }
                                                else
                                                {
                                                    lineMerge[i] = Line.CreateBound(s1, exist);
                                                }
                                            }
                                            else
                                            {
                                                if (exist.IsEqual(s1, 0.001))
                                                {
                                                    lineMerge[i] = Line.CreateBound(s2, exist1);
                                                }
                                                else
                                                {
                                                    lineMerge[i] = Line.CreateBound(s1, exist1);
                                                }
                                            }

                                        }
                                        isX = true;
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ex.ShowExceptionMessage();
                                }
                            }
                        }
                        if (isX)
                        {
                            i = -1;
                        }
                    }

                    // HandleCurves reworks lineMerge in place. Every merged line is then moved to
                    // the height of end point 1 of the first single-ended pipe, the Z the pipe-end
                    // matching below compares against.
                    SplitRectangle.HandleCurves(lineMerge);

                    //管道端点所在的线
                    Dictionary<Pipe, List<Line>> dicPipeLines = new Dictionary<Pipe, List<Line>>();
                    WaterLine.SetCurvesZ(lineMerge, JtElement.GetCurve(pipesS.First()).GetEndPoint(1).Z);
                    // A line belongs to a pipe when the pipe's end point 1 equals either line end
                    // within 0.1 ft, lies on the line, or is closer than 0.5 mm to it.
                    // dicPipeLines lists the lines of each pipe. dicLinePipes is the inverse and
                    // keeps only lines that touch at least one pipe.
                    foreach (Pipe item in pipeV)
                    {
                        XYZ pipeEnd = JtElement.GetCurve(item).GetEndPoint(1);
                        List<Line> linesOfPipe = new List<Line>();
                        foreach (Curve curve in lineMerge)
                        {
                            XYZ curveStart = curve.GetEndPoint(0);
                            XYZ curveEnd = curve.GetEndPoint(1);
                            if (JtXYZ.IsEqual(pipeEnd, curveStart, 0.1) || JtXYZ.IsEqual(pipeEnd, curveEnd, 0.1) || JtXYZ.IsInLine(pipeEnd, curve, true) || curve.Distance(pipeEnd) < JtUnitConversion.MmToFoot(0.5))
                            {
                                linesOfPipe.Add(JtCurve.GetLine(curve));
                            }
                        }
                        dicPipeLines.Add(item, linesOfPipe);
                    }

                    //线上连接的管道
                    Dictionary<Line, List<Pipe>> dicLinePipes = new Dictionary<Line, List<Pipe>>();
                    foreach (Curve curve in lineMerge)
                    {
                        XYZ curveStart = curve.GetEndPoint(0);
                        XYZ curveEnd = curve.GetEndPoint(1);
                        List<Pipe> pipesOfLine = new List<Pipe>();
                        foreach (Pipe item in pipeV)
                        {
                            XYZ pipeEnd = JtElement.GetCurve(item).GetEndPoint(1);
                            if (JtXYZ.IsEqual(pipeEnd, curveStart, 0.1) || JtXYZ.IsEqual(pipeEnd, curveEnd, 0.1) || JtXYZ.IsInLine(pipeEnd, curve, true) || curve.Distance(pipeEnd) < JtUnitConversion.MmToFoot(0.5))
                            {
                                pipesOfLine.Add(item);
                            }
                        }
                        if (pipesOfLine.Count > 0)
                        {
                            dicLinePipes.Add(JtCurve.GetLine(curve), pipesOfLine);
                        }
                    }

                    //查找需要平移的线
                    List<LineMessage> lineMessages = new List<LineMessage>();
                    // Looks for crowded pipe ends: a pipe touching at least two lines, one of
                    // which (lineOne) serves only that pipe. That line is the candidate to shift
                    // sideways.
                    foreach (KeyValuePair<Pipe, List<Line>> item in dicPipeLines)
                    {
                        if (item.Value.Count < 2)
                        {
                            continue;
                        }
                        Line lineOne = null;
                        foreach (Line line in item.Value)
                        {
                            foreach (KeyValuePair<Line, List<Pipe>> linePipes in dicLinePipes)
                            {
                                if (JtCurve.IsEqual(line, linePipes.Key, 0.1) && linePipes.Value.Count == 1)
                                {
                                    lineOne = line;
                                    break;
                                }
                            }
                            if (lineOne != null && lineOne.Origin != null)
                            {
                                break;
                            }
                        }
                        // For each direction perpendicular to lineOne, the shift distance is taken
                        // from a parallel line within 599 mm. That line's returned direction must
                        // be opposite to this perpendicular, and the line, moved by that distance,
                        // must meet an end of lineOne. Without such a line the shift is 300 mm.
                        List<XYZ> verticals = JtXYZ.GetVertical(lineOne.Direction);
                        foreach (XYZ vertical in verticals)
                        {
                            double distance = 0;
                            foreach (Curve curve in lineMerge)
                            {
                                if (JtCurve.IsEqual(curve, lineOne, 0.1))
                                {
                                }
                                else
                                {
                                    if (CurveRelationUtil.IsParallel_kz(curve, lineOne, true))
                                    {
                                        double parallelDistance = 0;
                                        XYZ direction = CurveRelationUtil.GetDirectionByParallelDoubleLine(JtCurve.GetLine(curve), JtCurve.GetLine(lineOne), ref parallelDistance);
                                        if (JtXYZ.IsEqual(JtXYZ.GetNormal(vertical), JtXYZ.GetNormal(direction).Negate(), 0.001))
                                        {
                                            if (parallelDistance < JtUnitConversion.MmToFoot(599))
                                            {
                                                Line moveLine = JtLine.Move(JtCurve.GetLine(curve), direction, parallelDistance);
                                                if (JtXYZ.IsEqual(moveLine.GetEndPoint(0), lineOne.GetEndPoint(0), 0.1) || JtXYZ.IsEqual(moveLine.GetEndPoint(0), lineOne.GetEndPoint(1), 0.1) || JtXYZ.IsEqual(moveLine.GetEndPoint(1), lineOne.GetEndPoint(0), 0.1) || JtXYZ.IsEqual(moveLine.GetEndPoint(1), lineOne.GetEndPoint(1), 0.1))
                                                {
                                                    distance = parallelDistance;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (distance == 0)
                            {
                                distance = JtUnitConversion.MmToFoot(300);
                            }
                            // The shifted line is tested before use. It is shortened by 10 mm
                            // through JtLine.Extend and joined back towards lineOne by two
                            // connectors that stop 1 mm short. If none of these three lines
                            // intersects the other merged lines, the shift is recorded together
                            // with the lines crossing lineOne, and no further direction is tried.
                            // Example: with the 300 mm default, each connector is 299 mm long.
                            XYZ newStart = lineOne.GetEndPoint(0) + vertical * distance;
                            XYZ newEnd = lineOne.GetEndPoint(1) + vertical * distance;
                            Line movedLine = Line.CreateBound(newStart, newEnd);
                            Line shortLine = JtLine.Extend(movedLine, -JtUnitConversion.MmToFoot(10), 0);
                            XYZ shortStart = shortLine.GetEndPoint(0);
                            XYZ shortEnd = shortLine.GetEndPoint(1);
                            XYZ backStart = shortStart + vertical.Negate() * (distance - JtUnitConversion.MmToFoot(1));
                            XYZ backEnd = shortEnd + vertical.Negate() * (distance - JtUnitConversion.MmToFoot(1));
                            List<Line> checkLines = new List<Line>();
                            checkLines.Add(shortLine);
                            checkLines.Add(Line.CreateBound(shortStart, backStart));
                            checkLines.Add(Line.CreateBound(shortEnd, backEnd));
                            List<Line> otherLines = WaterLine.GetLinesByCurves(JtCurve.CopyCurves(lineMerge));
                            otherLines.Remove(lineOne);
                            bool isIntersect = WaterLine.IsIntersetLines(otherLines, checkLines);
                            if (!isIntersect)
                            {
                                List<Line> crossLines = new List<Line>();
                                foreach (Curve curve in lineMerge)
                                {
                                    if (JtCurve.IsEqual(curve, lineOne, 0.1))
                                    {
                                    }
                                    else
                                    {
                                        if (JtCurve.IsIntersect(curve, lineOne))
                                        {
                                            crossLines.Add(JtCurve.GetLine(curve));
                                        }
                                    }
                                }
                                LineMessage lineMessage = new LineMessage();
                                lineMessage.line = lineOne;
                                lineMessage.newLine = movedLine;
                                lineMessage.lines = crossLines;
                                lineMessage.dir = vertical;
                                lineMessage.distance = distance;
                                lineMessages.Add(lineMessage);
                                break;
                            }
                        }
                    }

                    //替换平移后的线
                    for (int i = 0; i < lineMerge.Count; i++)
                    {
                        LineMessage lineMessage = new LineMessage();
                        foreach (LineMessage item in lineMessages)
                        {
                            if (JtCurve.IsEqual(item.line, lineMerge[i], 0.1))
                            {
                                lineMessage = item;
                                break;
                            }
                        }
                        if (lineMessage != null && lineMessage.lines != null)
                        {
                            for (int j = 0; j < lineMessages.Count; j++)
                            {
                                for (int k = 0; k < lineMessages[j].lines.Count; k++)
                                {
                                    if (JtCurve.IsEqual(lineMessages[j].lines[k], lineMerge[i], 0.1))
                                    {
                                        lineMessages[j].lines[k] = lineMessage.newLine;
                                        break;
                                    }
                                }
                            }
                            lineMerge.Remove(lineMerge[i]);
                            lineMerge.Add(lineMessage.newLine);
                            i = -1;
                        }
                    }

                    //调整与平移线相交的线
                    foreach (LineMessage item in lineMessages)
                    {
                        Line movedLine = item.newLine;
                        List<Line> overLines = new List<Line>();
                        foreach (Line line in item.lines)
                        {
                            foreach (Curve curve in lineMerge)
                            {
                                if (JtCurve.GetOverlappingCurve(line, curve) != null)
                                {
                                    overLines.Add(JtCurve.GetLine(curve));
                                    break;
                                }
                            }
                        }
                        List<Line> adjustedLines = new List<Line>();
                        foreach (Line line in overLines)
                        {
                            if (JtLine.GetInterPoint(line, movedLine, false) != null)
                            {
                                XYZ interPoint = JtLine.GetInterPoint(line, movedLine, false);
                                XYZ direction = line.Direction;
                                if (JtXYZ.IsInLine(interPoint, line, false) && interPoint.DistanceTo(line.GetEndPoint(0)) > item.distance + JtUnitConversion.MmToFoot(1) && interPoint.DistanceTo(line.GetEndPoint(1)) > item.distance + JtUnitConversion.MmToFoot(1))
                                {
                                    adjustedLines.Add(line);
                                }
                                else
                                {
                                    if (JtXYZ.IsEqual(JtXYZ.GetNormal(direction), JtXYZ.GetNormal(item.dir), 0.001))
                                    {
                                        // Extend mode 2 is used when the line points along the
                                        // shift direction and mode 1 otherwise, so the shortened
                                        // end depends on the line's orientation.
                                        adjustedLines.Add(JtLine.Extend(line, -item.distance, 2));
                                    }
                                    else
                                    {
                                        adjustedLines.Add(JtLine.Extend(line, -item.distance, 1));
                                    }
                                }
                            }
                            else
                            {
                                XYZ interPoint = JtLine.GetInterPoint(line, movedLine, true);
                                XYZ lineStart = line.GetEndPoint(0);
                                XYZ lineEndPoint = line.GetEndPoint(1);
                                if (interPoint != null)
                                {
                                    if (JtXYZ.IsInLine(interPoint, line, false) && interPoint.DistanceTo(line.GetEndPoint(0)) > item.distance + JtUnitConversion.MmToFoot(1) && interPoint.DistanceTo(line.GetEndPoint(1)) > item.distance + JtUnitConversion.MmToFoot(1))
                                    {
                                        adjustedLines.Add(line);
                                    }
                                    else
                                    {
                                        // The intersection point replaces the nearer end and the
                                        // far end is kept.
                                        if (interPoint.DistanceTo(lineStart) < interPoint.DistanceTo(lineEndPoint))
                                        {
                                            adjustedLines.Add(Line.CreateBound(interPoint, lineEndPoint));
                                        }
                                        else
                                        {
                                            adjustedLines.Add(Line.CreateBound(interPoint, lineStart));
                                        }
                                    }
                                }
                            }
                        }
                        foreach (Line line in overLines)
                        {
                            lineMerge.Remove(line);
                        }
                        lineMerge.AddRange(adjustedLines);
                    }

                    // SplitCurves runs again over the adjusted lines, at the first curve's Z.
                    JtCurve.SplitCurves(ref lineMerge, JtCurve.GetEvaluate(lineMerge.First()).Z, true);

                    #region 消火栓画管道

                    // Pipe type and system type come from the first pipe in pipeV. Inside one
                    // transaction, every merged line becomes a pipe on this level with a 100 mm
                    // diameter and its 偏移 parameter set to 3550 mm.
                    var system = pipeV.First().GetMEPCurveType(Doc).Id;
                    var system1 = pipeV.First().GetMepSystemType(Doc).Id;

                    List<Pipe> pipeLast = new List<Pipe>();
                    StringBuilder ids = new StringBuilder();
                    using (Transaction ts = new Transaction(Doc, "创建管道"))
                    {
                        ts.Start();

                        foreach (Curve curve in lineMerge)
                        {
                            Pipe newPipe = Pipe.Create(Doc, system1, system, level.Id, curve.GetEndPoint(0), curve.GetEndPoint(1));
                            newPipe.UpdateMepCurveDiameter(JtUnitConversion.MmToFoot(100));
                            JtElement.GetParameter(newPipe, "偏移").Set(JtUnitConversion.MmToFoot(3550));

                            ids.Append(newPipe.Id + ";");
                            pipeLast.Add(newPipe);
                        }

                        ts.Commit();
                    }
                    #endregion


                    #region 连接
                    // Nodes are end point 1 of every pipe in pipeV plus each distinct end point of
                    // the merged lines. pipeLast then holds both the new pipes and pipeV.
                    List<XYZ> xYZs = new List<XYZ>();
                    foreach (Pipe item in pipeV)
                    {
                        xYZs.Add(JtElement.GetCurve(item).GetEndPoint(1));
                    }
                    foreach (Curve item in lineMerge)
                    {
                        XYZ start = item.GetEndPoint(0);
                        XYZ end = item.GetEndPoint(1);
                        if (!JtXYZ.IsContains(xYZs, start))
                        {
                            xYZs.Add(start);
                        }
                        if (!JtXYZ.IsContains(xYZs, end))
                        {
                            xYZs.Add(end);
                        }
                    }
                    pipeLast.AddRange(pipeV);
                    // Each node collects the pipes having an end within 0.1 ft of it in plan. Pipe
                    // ends are given the node's Z first, so vertical pipes match by their XY
                    // position.
                    Dictionary<XYZ, List<Pipe>> nodePipes = new Dictionary<XYZ, List<Pipe>>();
                    foreach (XYZ item in xYZs)
                    {
                        List<Pipe> pipe = new List<Pipe>();
                        foreach (Pipe pipeItem in pipeLast)
                        {
                            Line line = JtCurve.GetLine(pipeItem.GetCurve());
                            XYZ s = line.GetEndPoint(0);
                            s = JtXYZ.UniteZ(s, item.Z);
                            XYZ e = line.GetEndPoint(1);
                            e = JtXYZ.UniteZ(e, item.Z);
                            if (JtXYZ.IsEqual(item, s, 0.1) || JtXYZ.IsEqual(item, e, 0.1))
                            {
                                pipe.Add(pipeItem);
                            }
                        }
                        nodePipes.Add(item, pipe);
                    }

                    using (Transaction ts = new Transaction(Doc, "连接"))
                    {
                        ts.Start();
                        foreach (KeyValuePair<XYZ, List<Pipe>> item in nodePipes)
                        {
                            // Two pipes meet at this node. When one is horizontal and the other is
                            // not, and the other pipe's ends lie strictly on either side of the
                            // horizontal pipe's Z (all rounded to 0.01 ft), the horizontal pipe
                            // joins mid-length and a tee is made. Otherwise ElowOrMerge joins
                            // them. Example: a riser from Z 0 to 20 with a horizontal pipe at
                            // 11.65 gives a tee; a riser ending at 11.65 goes to ElowOrMerge.
                            if (item.Value.Count == 2)
                            {
                                Pipe first = item.Value[0];
                                Pipe last = item.Value[1];
                                if ((first.IsHorizontal_Kz() && !last.IsHorizontal_Kz()) ||
                                    (!first.IsHorizontal_Kz() && last.IsHorizontal_Kz()))
                                {
                                    Pipe pipeS = null;
                                    Pipe pipeH = null;
                                    if (first.IsHorizontal_Kz() && !last.IsHorizontal_Kz())
                                    {
                                        pipeH = first;
                                        pipeS = last;
                                    }
                                    else
                                    {
                                        pipeH = last;
                                        pipeS = first;
                                    }
                                    double oneSource = Math.Round(JtElement.GetCurve(pipeS).GetEndPoint(0).Z, 2);
                                    double twoSource = Math.Round(JtElement.GetCurve(pipeS).GetEndPoint(1).Z, 2);
                                    double oneTarget = Math.Round(JtCurve.GetEvaluate(JtElement.GetCurve(pipeH)).Z, 2);

                                    if ((oneSource > oneTarget && twoSource < oneTarget) || (oneSource < oneTarget && twoSource > oneTarget))
                                    {
                                        MEPCurve pipeSys = pipeS;
                                        MEPCurve target = pipeH;
                                        MEPCurve newPipe = null;
                                        FamilyInstance fittingMain = TestClass1.NewTeeFitting(Doc, ref pipeSys, target, ref newPipe);
                                    }
                                    else
                                    {
                                        MEPCurveLinkUtils.ElowOrMerge(first, last);
                                    }
                                }
                                else
                                {
                                    MEPCurveLinkUtils.ElowOrMerge(first, last);
                                }
                            }
                            else if (item.Value.Count == 3)
                            {
                                MEPCurve one = item.Value[0];
                                MEPCurve two = item.Value[1];
                                MEPCurve three = item.Value[2];
                                MEPCurveLinkUtils.NewTeeFittingAuto(one, two, three);
                            }
                        }

                        ts.Commit();
                    }

                    #endregion
                }
                catch (Exception ex)
                {
                    // An error anywhere from the line cleanup to fitting creation is shown, and
                    // the loop moves to the next level. A started transaction is rolled back when
                    // disposed uncommitted, while transactions already committed stay in the
                    // model.
                    ex.ShowExceptionMessage();
                }

                #endregion

            }

            #endregion
        }
    }
}
