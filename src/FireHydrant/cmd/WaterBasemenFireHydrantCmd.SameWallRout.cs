/*
 * Lays out fire-hydrant pipework inside one partial piece of the command class, working on the
 * shared Doc, routClass, mEPSystemType and mEPCurveType members. PipeToLinesRou takes each riser
 * in turn and either tees it into a pipe already in toHavePipes that lines up with it in plan, or
 * searches a grid path to the existing lines and creates new pipes there. Both ref lists grow as
 * it goes, so later risers can see earlier results. HDSameWallRout handles the risers along one
 * wall: it spaces target points along the wall and builds routes per room group. It then creates
 * the pipes, adds an outlet run through GetOutPipe, and appends the results to the allDPipes,
 * allLines and alldLines collections. GetUnitWalls buckets the chosen walls by the expanded unit
 * outline that contains each wall's evaluated point.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Electric;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.ResidentialWaterMonomer.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    /// <summary>
    /// 本跟式消火栓生成命令类
    /// </summary>
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// 得到每根管道布置的路由,将所有管道转Lina
        /// </summary>
        /// <param name="GPipes"></param>
        /// <param name="alreayLines"></param>
        /// <param name="routClass"></param>
        public void PipeToLinesRou(List<Autodesk.Revit.DB.Plumbing.Pipe> GPipes, ref List<Line> alreayLines, RoutClass routClass, 
            ref List<Autodesk.Revit.DB.Plumbing.Pipe> toHavePipes,   MEPSystemType mEPSystemType)
        {
            // Each riser's curve start point, flattened to wallLevelz, is its plan position. It is
            // used both to look for a matching existing pipe and as the start of any new route.
            foreach (Autodesk.Revit.DB.Plumbing.Pipe pipe in GPipes)
            {
                XYZ hPoint = pipe.GetCurve().GetEndPoint(0).UniteZ(routClass.wallLevelz);
                Autodesk.Revit.DB.Plumbing.Pipe pipeVer = null;
                XYZ zIntersectionPoint = null;

                //找到垂直管道
                foreach (Autodesk.Revit.DB.Plumbing.Pipe pipeToV in toHavePipes) {
                    // Projects the plan position onto each existing pipe's line. If the
                    // projection, flattened to the same height, coincides with hPoint, that pipe
                    // passes through this riser's plan location.
                    zIntersectionPoint = pipeToV.GetCurve().GetLine().Project(hPoint).XYZPoint;

                    // The tolerance is 0.001 in Revit internal units (feet), about 0.3 mm.
                    if(zIntersectionPoint.UniteZ(routClass.wallLevelz).IsEqual(hPoint, 0.001))
                    {
                        pipeVer = pipeToV;
                        // The first matching pipe in toHavePipes is used and the rest are not
                        // checked.
                        break;
                    }
                }

                // The connector from GetZMinCon is the end that gets moved when a match exists.
                Connector conZMin = GetZMinCon(pipe);
                // This if governs only the using block that follows. The riser is stretched to the
                // matched pipe's height before the tee is made further down.
                if (pipeVer != null)
                using ( Transaction transaction = new Transaction(Doc, "Transaction"))
                {
                    XYZ startPoint = conZMin.Origin;
                    // Moves the lowest connector to the height of the matched pipe's projected point;
                    // zIntersectionPoint is only assigned inside the loop over toHavePipes.
                    XYZ EndPoint = new XYZ(startPoint.X, startPoint.Y, zIntersectionPoint.Z);

                    transaction.Start();
                    JtTransaction.HandleError(transaction);

                    // Only Z changes, so the riser stays on its plan axis. It now ends at the
                    // projected height of the matched pipe.
                    WaterPipe.MovePipeCon(pipe, startPoint, EndPoint);
                    transaction.Commit();
                }

                // No pipe lines up with this riser, so a new route is searched from its plan
                // position to the existing network.
                if (pipeVer == null)
                {
                    //如果没有,就寻找与这根管道的布线路由
                    XYZ truePoint = SafePath.MoveInBounds(routClass.newRoomCurves, hPoint);
                    XYZ Grap = null;
                    // The existing lines serve as the path targets, pointGroups1 is the grid, and
                    // minClearWidth is passed for both clearance arguments. Grap receives the
                    // point where the path reaches the network.
                    List<AstirsLine> PathCuveP = SafePath.GetPath(Doc, truePoint, WaterLine.GetCurvesByLines(alreayLines), routClass.pointGroups1, out Grap, routClass.minClearWidth, routClass.minClearWidth, SearchType.Vertical);
                    List<Line> newLinesp = FireHydrantUtil.GetNewLines(PathCuveP);
                    // A one-segment result is replaced by a single straight line from hPoint to
                    // Grap. Grap is adjusted first by IsPointInLine, using hPoint and 5000.
                    if (newLinesp.Count == 1)
                    {
                        IsPointInLine(alreayLines, ref Grap, hPoint, 5000);

                        newLinesp = new List<Line>();
                        newLinesp.Add(Line.CreateBound(hPoint, Grap));
                    }
                    else
                    {
                        // For multi-segment paths, Grap is adjusted without a reference point. The
                        // polyline's first and last points are then forced to hPoint and Grap, so
                        // the pipes start exactly at the riser.
                        IsPointInLine(alreayLines, ref Grap,null,0);
                        WaterLine.SetLinesFirstAndlast(ref newLinesp, hPoint, Grap);
                    }
                    // New pipes use the shared curve type, routClass.pipeLevel and
                    // routClass.offset.
                    List<Autodesk.Revit.DB.Plumbing.Pipe> newPipesp = FireHydrantUtil.CreatePipes(Doc, newLinesp, mEPSystemType, mEPCurveType, routClass.pipeLevel, routClass.offset);

                    //提取新建的第一个水平管投影到垂直管的
                    LastPipeCon(newPipesp, hPoint, pipe);
                    //把这个水平管的相交点传递给垂直管用于判断交点是否存在管道
                    GetPipeCon(newPipesp, Grap, ref toHavePipes, routClass.wallLevelz);

                    // The appends must happen after creation so that the next riser in GPipes
                    // routes against these lines and can tee into these pipes.
                    alreayLines.AddRange(newLinesp);
                    toHavePipes.AddRange(newPipesp);

               }
                else
                {
                    //如果存在就使用
                    using (Transaction trans = new Transaction(Doc, "Transaction"))
                    {
                        trans.Start();
                        JtTransaction.HandleError(trans);
                        MEPCurve mEPCurve = pipeVer;
                        MEPCurve branchcurve = null;

                        // The tee call receives both curves by ref and may replace them. The
                        // resulting pipes are added to toHavePipes only if WaterPipe.IsIncludePipe
                        // does not already find them there.
                        MEPCurveLinkUtils.NewTeeFitting(Doc, ref mEPCurve, pipe, ref branchcurve);
                        if (!WaterPipe.IsIncludePipe(mEPCurve as Autodesk.Revit.DB.Plumbing.Pipe, toHavePipes, Doc))
                            toHavePipes.Add(mEPCurve as Autodesk.Revit.DB.Plumbing.Pipe);
                        if (!WaterPipe.IsIncludePipe(branchcurve as Autodesk.Revit.DB.Plumbing.Pipe, toHavePipes, Doc))
                            toHavePipes.Add(branchcurve as Autodesk.Revit.DB.Plumbing.Pipe);

                        trans.Commit();
                    }
                    
                }
            }
           

        }


        /// <summary>
        ///  设计如果墙体属于同一房间要统一管道路由的生成.
        /// </summary>1间卫生间如果 有消火栓,只能是一条进一条出,其他不用处理:如果有几个按顺序排:给与支线管比较近摆放 
        /// <param name="getPipes"></param> 
        /// <param name="publicRoomsf1"></param>
        /// <param name="wall"></param>
        /// <param name="minClearWidth"></param>
        /// <param name="wallLevelz"></param>
        public void HDSameWallRout(List<Autodesk.Revit.DB.Plumbing.Pipe> getPipes, List<Autodesk.Revit.DB.Architecture.Room> publicRoomsf1, Autodesk.Revit.DB.Wall wall,
            int minClearWidth, double wallLevelz)
        {
            // The wall's location line is the axis along which all target points are spaced.
            Line lineWall = wall.GetCurve().GetLine();
            // GetGroupPipes groups the risers using the rooms. Each group later gets exactly one
            // target point on the wall.
            List<List<Autodesk.Revit.DB.Plumbing.Pipe>> groupPipes = GetGroupPipes(getPipes, publicRoomsf1);
            XYZ wallPoint = lineWall.GetEndPoint(0);

            // The reference riser is the one GetPipeByPoint returns for the wall's start point.
            Autodesk.Revit.DB.Plumbing.Pipe startPipe = GetPipeByPoint(getPipes, wallPoint);
            XYZ enterPointStart = GetEnterPoint(lineWall, wallPoint, startPipe.GetCurve().GetEndPoint(0)).UniteZ(wallLevelz);


            // The reference riser's evaluated point is projected onto the wall line, giving the
            // start of the shortened layout line.
            XYZ pointStart = startPipe.GetCurve().GetEvaluate().GetProject(lineWall).UniteZ(wallLevelz);

            List<XYZ> pointsLine = new List<XYZ>();
            List<XYZ> pointsBWall = new List<XYZ>();
            List<XYZ> pointsBDisAdd = new List<XYZ>();
            XYZ endUpPoint = startPipe.GetCurve().GetEndPoint(0).UniteZ(wallPoint.Z);

            // If that projection lies on the wall segment and the riser is within 500 mm of the
            // wall line, points are spaced from the projection toward the wall end farthest from
            // the enter point. Otherwise they are spaced along the whole wall.
            if (pointStart.IsInLine(lineWall, false) && lineWall.Distance(endUpPoint) < JtUnitConversion.MmToFoot(500))
            {
                //获取墙体与起始帽子的距离 不能和立管碰上
                //获取这段管道最远的点 是走外部分
                XYZ endPoint = WaterXyz.GetFarPointByPoint(enterPointStart, lineWall.Tessellate().ToList()).UniteZ(wallLevelz);
                Line lineNew = Line.CreateBound(pointStart, endPoint);

                // Points are spaced minClearWidth apart. One point per group is taken in order, so
                // the line must yield at least groupPipes.Count points.
                pointsBWall = GetPoints(lineNew, true, minClearWidth);
                for (int i = 0; i < groupPipes.Count; i++)
                {
                    pointsLine.Add(pointsBWall[i]);
                }

                // A second point set uses 200 spacing and is consumed later as per-pipe points.
                pointsBDisAdd = GetPoints(lineNew, true, 200d);
            }
            else
            {
                pointsBWall = GetPoints(lineWall, false, minClearWidth);
                for (int i = 0; i < groupPipes.Count; i++)
                {
                    pointsLine.Add(pointsBWall[i]);
                }

                pointsBDisAdd = GetPoints(lineWall, false, 200d);
            }

            //根据间距 得到组内最近的两个 ,或者单个
            List<UnitRoutClass> unitUrout = new List<UnitRoutClass>();
            // A group of exactly two risers becomes a paired unit with both plan positions. Any
            // other size keeps only its first riser, with the second slots null. Group i is
            // assigned point i.
            for (int i = 0; i < groupPipes.Count; i++)
            {
                UnitRoutClass unitRoutClass = new UnitRoutClass();
                List<Autodesk.Revit.DB.Plumbing.Pipe> unitpipes = groupPipes[i];
                if (unitpipes.Count == 2)
                {

                    unitRoutClass = new UnitRoutClass(unitpipes.First(), unitpipes.Last(),
                        unitpipes.First().GetCurve().GetEndPoint(0).UniteZ(wallLevelz),
                        unitpipes.Last().GetCurve().GetEndPoint(0).UniteZ(wallLevelz),
                        pointsLine[i].UniteZ(wallLevelz));

                }
                else
                {
                    unitRoutClass = new UnitRoutClass(groupPipes[i].First(), null,
                     groupPipes[i].First().GetCurve().GetEndPoint(0).UniteZ(wallLevelz),
                     null,
                     pointsLine[i].UniteZ(wallLevelz));
                }

                unitUrout.Add(unitRoutClass);
            }


            List<UnitRoutClass> realLines = new List<UnitRoutClass>();
            // Two copies each of the grid and the room curves are passed to GetRouts. GetRouts
            // takes some of them by ref, so the originals in routClass are not changed by it.
            MapDataInfo mapData = SafePath.CopyMapData(routClass.pointGroups1);//栅格群
            MapDataInfo mapData1 = SafePath.CopyMapData(routClass.pointGroups1);
            List<Curve> roomCurves = routClass.newRoomCurves;
            List<Curve> newRoomCurvesRoute = roomCurves.CopyCurves();//线群
            List<Curve> newRoomCurvesVessel1Curve2 = roomCurves.CopyCurves();


            //根据分组连接情况 得到真实隔墙路由.
            GetRouts(unitUrout, ref realLines, wall, ref newRoomCurvesRoute, ref mapData, minClearWidth, newRoomCurvesVessel1Curve2, mapData1);

            //绘制路由并创建 管子
            List<XYZ> pointsWallHeight = new List<XYZ>();
            List<XYZ> pointsBWQuallHieght = new List<XYZ>();
            // These lists are indexed per riser, not per group. Both point sets must hold at least
            // getPipes.Count entries.
            for (int j = 0; j < getPipes.Count; j++)
            {
                pointsWallHeight.Add(pointsBWall[j]);
                pointsBWQuallHieght.Add(pointsBDisAdd[j]);
            }


            // RealRout receives the first group's point as pointsLine[0].
            List<UnitRoutClass> newUnitRout = RealRout(wall, getPipes, pointsWallHeight, pointsBWQuallHieght, realLines, pointsLine[0], roomCurves, minClearWidth);
            foreach (UnitRoutClass item in newUnitRout)
            {
                // The route lines are also drawn as detail curves.
                ElectricCreateClass.CreateDetailCurve(YjBaseCommand.Doc, item.RoutCompareClass.lines, "", null, false, true);

                //给其设置正确的管道类型 和管道宽度

                MEPSystemType mep = WaterPipe.GetMepSystemType(item.Pipe1, Doc);
                // Every line equal to the first line, within 0.01, is left out before pipes are
                // created. The first segment itself gets no pipe here.
                List<Line> linesNew = item.RoutCompareClass.lines.Where(x => !x.IsEqual(item.RoutCompareClass.lines.FirstOrDefault(), 0.01)).ToList();

                List<Autodesk.Revit.DB.Plumbing.Pipe> newPipes = FireHydrantUtil.CreatePipes(Doc, linesNew, mep, mEPCurveType, routClass.pipeLevel, routClass.offset);


                Autodesk.Revit.DB.Plumbing.Pipe thePipe = newPipes.FirstOrDefault();
                Autodesk.Revit.DB.Plumbing.Pipe otherPipe = null;

                //设置起点与立管相同的出户

                //需要判断第一个水平线段与墙体的距离大于200才可以直接连接;否则要加长
                Autodesk.Revit.DB.Plumbing.Pipe pipeOutPut = GetOutPipe(Doc, thePipe, wall, out otherPipe);


                // The extra run is added to the list so that LastPipeCon and the recorded lines
                // include it.
                if (otherPipe != null) newPipes.Add(otherPipe);
                //提取连接起点管道与立管连接;
                LastPipeCon(newPipes, item.Pipe1Point, item.Pipe1);

                //设置出户起点端口的方向
                SetPipeConOrign(pipeOutPut, MEPCurveLinkUtils.GetMepCurveConnector(pipeOutPut, 1).Origin, wallLevelz, pipeOutPut.GetCurve().GetLine().Direction);

                List<Line> newLines = new List<Line>();
                foreach (var pip in newPipes) newLines.Add(pip.GetCurve().GetLine());

                // Pipes whose system type name does not contain "G" go into allDPipes. Lines of
                // all created pipes are recorded in both line lists.
                if (!mep.Name.Contains("G"))
                {
                    allDPipes.AddRange(newPipes);
                }

                allLines.AddRange(newLines);
                alldLines.AddRange(newLines);

            }

        }


        /// <summary>
        /// 创建出户管道函数
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="firstPipe"></param>
        /// <param name="wall"></param>
        public Autodesk.Revit.DB.Plumbing.Pipe GetOutPipe(Document Doc, Autodesk.Revit.DB.Plumbing.Pipe firstPipe, Autodesk.Revit.DB.Wall wall, out Autodesk.Revit.DB.Plumbing.Pipe firstCreatePip, bool isStart = true)
        {
            firstCreatePip = null;
            Line wallLine = wall.GetCurve().GetLine();
            Line DLine = firstPipe.GetCurve().GetLine();
            // The clear distance to the wall is the line-to-line distance minus the wall width, in
            // mm. For example, 1.0 ft minus a 0.5 ft wall gives 152.4 mm, which takes the first
            // branch.
            double dis = (DLine.GetDistance(wallLine) - wall.Width).FootToMm();
            Autodesk.Revit.DB.Plumbing.Pipe pipeRes = null;

            if (dis <= 200)
            {
                XYZ pointCon = null;
                // isStart chooses which end of the first pipe the drop is attached to: connector 0
                // or connector 1.
                if (isStart)
                {
                    pointCon = MEPCurveLinkUtils.GetMepCurveConnector(firstPipe, 0).Origin;
                }
                else
                {
                    pointCon = MEPCurveLinkUtils.GetMepCurveConnector(firstPipe, 1).Origin;
                }


                // The drop height is |−900 mm − offset| in feet. With offset 0 it is about 2.953
                // ft. With offset 0.5 ft it is about 3.453 ft.
                double v = Math.Abs(-JtUnitConversion.MmToFoot(900) - routClass.offset);
                XYZ endPoint = new XYZ(pointCon.X, pointCon.Y, pointCon.Z - v);


                using (Transaction transaction = new Transaction(Doc, "创建管道并连接"))
                {
                    transaction.Start();
                    // A vertical pipe is created from the connector down to endPoint with 100 mm
                    // as the last argument. An elbow joins it to the first pipe.
                    Autodesk.Revit.DB.Plumbing.Pipe pipeChui = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, routClass.pipeLevel, pointCon, endPoint, JtUnitConversion.MmToFoot(100));
                    MEPCurve mepc1 = firstPipe;
                    MEPCurve mepc2 = pipeChui;
                    MEPCurveLinkUtils.NewElbowFitting(mepc2, mepc1, false);

                    //出水管放在能够到达卫生间以外区域: 方向:  墙体投影点-----   墙体投影点加上200
                    XYZ oldPoint = endPoint.GetProject(wallLine.UniteZ(endPoint.Z));
                    XYZ vector = oldPoint.GetVector(endPoint);
                    XYZ extendPoint = oldPoint.GetExtendPoint(vector, JtUnitConversion.MmToFoot(200));


                    pipeRes = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, routClass.pipeLevel, endPoint, extendPoint, JtUnitConversion.MmToFoot(100));
                    mepc1 = pipeRes;
                    // mepc2 is still the drop, so this elbow joins the drop to the outlet.
                    MEPCurveLinkUtils.NewElbowFitting(mepc2, mepc1, false);
                    transaction.Commit();
                }

            }
            else
            {
                //出户连接到第一个管道上去
                XYZ pointCon = MEPCurveLinkUtils.GetMepCurveConnector(firstPipe, 0).Origin;
                // When the pipe is more than 200 mm clear of the wall, the direction is taken
                // between connector 0 and its projection on the wall line.
                XYZ vector = pointCon.GetVector(pointCon.GetProject(wallLine.UniteZ(pointCon.Z)));


                // The horizontal extension is dis − 200 mm, leaving 200 mm of clearance. For
                // example, dis = 500 extends it by 300 mm.
                XYZ extendPoint = pointCon.GetExtendPoint(vector, JtUnitConversion.MmToFoot(dis - 200));


                //后续的水平和垂直管道两段都要连接
                using (Transaction transaction = new Transaction(Doc, "创建出户管道"))
                {
                    transaction.Start();

                    Autodesk.Revit.DB.Plumbing.Pipe pipet = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, routClass.pipeLevel, pointCon, extendPoint, JtUnitConversion.MmToFoot(100));
                    // Only this branch sets the out parameter. The caller adds that pipe to its
                    // list.
                    firstCreatePip = pipet;
                    MEPCurve mepc1 = firstPipe;
                    MEPCurve mepc2 = pipet;
                    MEPCurveLinkUtils.NewElbowFitting(mepc2, mepc1, false);


                    // The drop is the same height as in the first branch, taken from the end of
                    // the extension.
                    double v = Math.Abs(-JtUnitConversion.MmToFoot(900) - routClass.offset);
                    XYZ endPoint = new XYZ(extendPoint.X, extendPoint.Y, extendPoint.Z - v);

                    //第二端
                    Autodesk.Revit.DB.Plumbing.Pipe pip = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, routClass.pipeLevel, extendPoint, endPoint, JtUnitConversion.MmToFoot(100));
                    mepc1 = pip;
                    MEPCurveLinkUtils.NewElbowFitting(mepc2, mepc1, false);

                    //出水管放在能够到达卫生间以外区域: 方向:  沿出户方向加上200
                    XYZ planPoint = endPoint.GetExtendPoint(vector, JtUnitConversion.MmToFoot(200));
                    //第三端
                    pipeRes = WaterPipe.CreatePipe(Doc, mEPSystemType, mEPCurveType, routClass.pipeLevel, endPoint, planPoint, JtUnitConversion.MmToFoot(100));
                    mepc2 = pipeRes;
                    MEPCurveLinkUtils.NewElbowFitting(mepc2, mepc1, false);

                    transaction.Commit();
                }

            }

            // The returned pipe is the final outlet segment in either branch, not the drop.
            return pipeRes;
        }


        /// <summary>
        /// 得到翻个 单元和其内所有的墙体, 目前只需要施工卫生间内的墙体，主要是为了路由计算
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<ElementId>> GetUnitWalls()
        {
            // Unit outlines are read at wallLevelz and then expanded. The expansion lets walls on
            // an outline's edge still test as inside.
            Dictionary<string, List<Curve>> unitCurve = FireHydrantUtil.GetUnitCurves(Doc, commandData, levelf1, routClass.wallLevelz);
            Dictionary<string, List<Curve>> extendCurve = FireHydrantUtil.GetUnitExpandCurves(unitCurve);

            Dictionary<string, List<ElementId>> dictNameWall = new Dictionary<string, List<ElementId>>();
            foreach (ElementId item in chooseWalls)
            {
                Autodesk.Revit.DB.Wall wall = Doc.GetElement(item) as Autodesk.Revit.DB.Wall;
                // Each chosen wall's evaluated point at wallLevelz decides its unit.
                XYZ mipPoint = wall.GetCurve().GetEvaluate().UniteZ(routClass.wallLevelz);

                foreach (KeyValuePair<string, List<Curve>> item2 in extendCurve)
                {
                    if (mipPoint.IsInPolygon(item2.Value, false))
                    {
                        if (dictNameWall.ContainsKey(item2.Key))
                        {
                            dictNameWall[item2.Key].Add(item);
                        }
                        else
                        {
                            List<ElementId> list = new List<ElementId>();
                            list.Add(item);
                            dictNameWall.Add(item2.Key, list);
                        }
                        // A wall is assigned only to the first unit whose expanded outline
                        // contains its point. Walls outside every outline are left out of the
                        // result.
                        break;
                    }

                }

            }

            return dictNameWall;
        }
    }
}
