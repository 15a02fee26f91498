/*
 * Lays out and joins Revit pipes for one part of a larger command. PipeAndPipeRout takes each
 * leftover pipe and checks whether its start point already lies on a pipe it has collected. If so,
 * it joins the two with a tee. If not, it finds a path to the collected line network, creates
 * pipes along it and connects both ends. GetPipeCon, deleteAndCon and GetNearPipeByPoint handle
 * the joint where a new run meets the network. The caller's toHavePipes and toHaveLines lists are
 * shared by reference and grow with each routed pipe, so later pipes can route onto earlier ones.
 * SetLines, GetNewLines2 and GetUsedLines are standalone helpers for line lists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using ObnoRex.ResidentialWaterMonomer.CreatePipes.cmd;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.entity;
using ObnoRex.ResidentialWaterMonomer.FireHydrant.utils;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Warm.Common;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;
using System.Collections.Generic;
using System.Linq;

namespace ObnoRex.ResidentialWaterMonomer.FireHydrant.cmd
{
    public partial class WaterBasemenFireHydrantCmd : YjBaseCommand
    {
        /// <summary>
        /// Adds a short leg from basePoint onto a line chain and reshapes the next two lines to fit
        /// it. The list must hold at least two lines on entry, because after the insert it reads
        /// indices 1 and 2.
        /// </summary>
        public void SetLines(Wall wall, Line wallLine, XYZ basePoint, ref List<Line> getNewLines)
        {
            //获取根据基点反射出墙的向量
            Room room = null;
            // Takes the first room in wallRooms whose wall list holds this wall. If none does,
            // room stays null and is still passed to GetVectorByRoom.
            foreach (KeyValuePair<ElementId, List<ElementId>> item in wallRooms)
            {
                if (item.Value.IsContains(wall.Id))
                {
                    room = Doc.GetElement(item.Key) as Room;
                    break;
                }
            }
            XYZ vector = WaterLine.GetVectorByRoom(wallLine, room);
            //打断线
            XYZ endPoint = null;
            double dis = JtUnitConversion.MmToFoot(300);
            // The threshold decides how the new first leg is drawn. If the chain starts more than
            // 250 mm from basePoint, the leg drops square onto the old first line. Otherwise the
            // leg runs 300 mm along the room vector.
            double distanceToStart = basePoint.DistanceTo(getNewLines[0].GetEndPoint(0));
            if (distanceToStart > JtUnitConversion.MmToFoot(250))
            {
                dis = distanceToStart;
                endPoint = JtXYZ.GetProject(basePoint, getNewLines[0]);
            }
            else
            {
                endPoint = JtXYZ.GetExtendPoint(basePoint, vector, dis);
            }
            Line line = Line.CreateBound(basePoint, endPoint);
            // The inserted leg shifts the old first line to index 1 and the old second line to
            // index 2.
            getNewLines.Insert(0, line);
            //连接、填补和延伸线
            XYZ endPoint2 = null;
            if (distanceToStart > JtUnitConversion.MmToFoot(250))
            {
                // In the far case the old first line keeps its end point and only its start moves
                // to the foot of the new leg.
                endPoint2 = getNewLines[1].GetEndPoint(1);
            }
            else
            {
                // In the near case the old first line is moved sideways by the offset from
                // basePoint's projection to the new leg's end. For example, a 300 mm leg along the
                // room vector moves the old line's end 300 mm the same way, which keeps it
                // parallel.
                XYZ xyz1 = JtXYZ.GetProject(basePoint, getNewLines[1]);
                Line l1 = Line.CreateBound(xyz1, endPoint);
                endPoint2 = JtXYZ.GetExtendPoint(getNewLines[1].GetEndPoint(1), l1.Direction, l1.Length);
            }
            getNewLines[1] = Line.CreateBound(endPoint, endPoint2);
            // Only the start of the third line changes, so the chain stays joined to the moved
            // second line.
            getNewLines[2] = Line.CreateBound(endPoint2, getNewLines[2].GetEndPoint(1));
        }


        /// <summary>
        /// 获取新线段
        /// </summary>
        public static List<Line> GetNewLines2(List<Line> lines)
        {
            List<Line> newLines = new List<Line>();
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                Line line = Line.CreateBound(lines[i].GetEndPoint(1), lines[i].GetEndPoint(0));
                if (i == lines.Count - 1 || i == 0)
                {
                    if (lines[i].Length > JtUnitConversion.MmToFoot(240))
                    {
                        newLines.Add(line);
                    }
                }
                else
                {
                    newLines.Add(line);
                }
            }
            return newLines;
        }

        public void PipeAndPipeRout(List<Pipe> getRemainPipes, ref List<Pipe> toHavePipes, ref List<Line> toHaveLines, RoutClass routClass, ref List<XYZ> alreayPoints, ref List<List<Line>> alreayLines, List<Line> pipeLines,MEPSystemType mEPSystemType,bool whereEnter)
        {
            double levelZ = routClass.wallLevelz;
            List<Line> lines = toHaveLines;
            // lines and toHaveLines are the same list, so lines added later in this loop become
            // routing targets for the next pipe.
            lines.SetCurvesZ(levelZ);
            foreach (Pipe pipe in getRemainPipes)
            {
                // The start point is flattened onto the wall level so it can be compared in plan
                // with the collected pipes and lines.
                XYZ point = pipe.GetCurve().GetEndPoint(0).UniteZ(levelZ);
                Pipe onPipe = null;
                XYZ onPoint = null;
                double point0Z = point.Z;
                foreach (var item in toHavePipes)
                {
                    // A pipe matches when this point's projection onto its line lands on the
                    // point, within 0.001 ft after Z is equalised. The projection keeps the
                    // matched pipe's own height, which the move below relies on.
                    onPoint = item.GetCurve().GetLine().Project(point).XYZPoint;
                    if (onPoint.UniteZ(point0Z).IsEqual(point, 0.001))
                    {
                        onPipe = item;
                        alreayPoints.Add(onPoint);
                        break;
                    }
                }
                //墙体挡住排管的情况
                if (whereEnter && onPipe == null)
                {
                    // When whereEnter is set, a second test looks for a pipe in pipesf1 that
                    // starts at the same plan point, within 0.01 ft.
                    foreach (Pipe item in pipesf1)
                    {
                        if (point.IsEqual(item.GetCurve().GetEndPoint(0).UniteZ(levelZ), 0.01))
                        {
                            onPipe = item;
                            break;
                        }
                    }
                }
                var conn = GetZMinCon(pipe);
                //调整距离
                if (!whereEnter && onPipe != null)
                {
                    // Lifts or drops the connector returned by GetZMinCon to the matched pipe's
                    // height, in its own transaction. The tee made later for this pipe depends on
                    // the two pipes sharing a height.
                    using (Transaction t = new Transaction(Doc, "Transaction"))
                    {
                        var xyzSrc = conn.Origin;
                        var xyzDes = new XYZ(xyzSrc.X, xyzSrc.Y, onPoint.Z);
                        t.Start();
                        t.HandleError();
                        WaterPipe.MovePipeCon(pipe, xyzSrc, xyzDes);
                        t.Commit();
                    }
                }
                if (onPipe == null)
                {
                    XYZ pointInPathLines1 = point;
                    // Path search starts inside the room outline, so a start point outside it is
                    // first moved into bounds.
                    if (!point.IsInPolygon(routClass.newRoomCurves))
                    {
                        pointInPathLines1 = SafePath.MoveInBounds(routClass.newRoomCurves, point);
                    }
                    //以上为第一根水管
                    List<AstirsLine> path1 = new List<AstirsLine>();
                    // path1 runs from the start to the nearest usable spot on the existing lines
                    // and returns that spot. path2 then searches the reverse direction, so two
                    // candidate routes can be compared.
                    path1 = SafePath.GetPath(Doc, pointInPathLines1, lines.GetCurvesByLines(), routClass.pointGroups1, out XYZ pointInPathLines2, routClass.minClearWidth, routClass.minClearWidth);

                    List<AstirsLine> path2 = SafePath.GetPath(Doc, pointInPathLines2, pointInPathLines1, routClass.pointGroups1, routClass.minClearWidth);

                    List<Line> newLines1 = FireHydrantUtil.GetNewLines(path1);
                    List<Line> newLines2 = FireHydrantUtil.GetNewLines(path2);
                    // A path with only one segment uses a 5000 tolerance when checking that the
                    // target lies on a line. Longer paths use the minimum clear width.
                    if (newLines1.Count == 1)
                    {
                        IsPointInLine(lines, ref pointInPathLines2, point, 5000);
                    }
                    else
                    {
                        IsPointInLine(lines, ref pointInPathLines2, point, routClass.minClearWidth);
                    }


                    List<Line> copyNewLines1 = newLines1.CopyCurves<Line>();
                    List<Line> copyNewLines2 = newLines2.CopyCurves<Line>();
                    // Copies are trimmed to run exactly from the pipe start to the target, and
                    // back the other way. The untrimmed lists are kept for the stub handling
                    // below.
                    WaterLine.SetLinesFirstAndlast(ref copyNewLines1, point, pointInPathLines2);
                    WaterLine.SetLinesFirstAndlast(ref copyNewLines2, pointInPathLines2, point);
                    int flightCnt = GsPipesCmd.FightCount(copyNewLines1, routClass.newRoomCurves.GetLinesByCurves());
                    // If the trimmed route crosses the room outline, a stub is added from the
                    // start point to the route. The stub is a square drop onto the first segment
                    // if that is more than 300 mm. Otherwise it is 300 mm toward the route.
                    if (flightCnt > 0)
                    {
                        var newPoint = JtXYZ.GetProject(point, newLines1[0]);
                        var newPoint2 = JtXYZ.GetProject(point, newLines2.Last());
                        if (newPoint.DistanceTo(point) > JtUnitConversion.MmToFoot(300))
                        {
                            newLines1.Insert(0, Line.CreateBound(point, newPoint));
                            newLines1[1] = Line.CreateBound(newPoint, newLines1[1].GetEndPoint(1));
                            WaterLine.SetLinesByLast(newLines1.Last(), newLines1, pointInPathLines2);
                            WaterLine.SetLinesByFirst(newLines2.First(), newLines2, pointInPathLines2);
                            newLines2.Add(Line.CreateBound(newPoint2, point));
                            newLines2[newLines2.Count - 2] = Line.CreateBound(newLines2[newLines2.Count - 2].GetEndPoint(0), newPoint2);
                        }
                        else
                        {
                            var vector = Line.CreateBound(point, newPoint).Direction.GetNormal();
                            newPoint = point.GetExtendPoint(vector, JtUnitConversion.MmToFoot(300));
                            newPoint2 = newPoint;
                            WaterLine.SetLinesFirstAndlast(ref newLines1, newPoint, pointInPathLines2);
                            newLines1.Insert(0, Line.CreateBound(point, newPoint));
                            WaterLine.SetLinesFirstAndlast(ref newLines2, pointInPathLines2, newPoint2);
                            newLines2.Add(Line.CreateBound(newPoint2, point));
                        }
                    }
                    else
                    {
                        newLines1 = copyNewLines1;
                        newLines2 = copyNewLines2;
                    }
                    if (pipeLines != null)
                    {
                        // Both candidates are shifted away from pipeLines before the choice is
                        // made, so the comparison sees the final shapes.
                        AdjustOverlapLine(ref newLines1, levelZ, pipeLines, routClass.newRoomCurves, pointInPathLines2,routClass.wallViewPlan);
                        AdjustOverlapLine(ref newLines2, levelZ, pipeLines, routClass.newRoomCurves, pointInPathLines2, routClass.wallViewPlan);
                    }

                    //调整
                    newLines2 = FireHydrantUtil.GetNewLines2(newLines2);
                    List<SelectLinesClass> selectLinesClasses = new List<SelectLinesClass>();
                    selectLinesClasses.Add(new SelectLinesClass(newLines1, newLines1.Count - 1, 0, newLines1.GetLengths()));
                    selectLinesClasses.Add(new SelectLinesClass(newLines2, newLines2.Count - 1, 0, newLines2.GetLengths()));
                    List<Line> selectLines = new List<Line>();
                    // GetLastLines picks one of the two candidates into selectLines, and that
                    // route is recorded in toHaveLines.
                    FireHydrantUtil.GetLastLines(selectLinesClasses, ref selectLines);
                    toHaveLines.AddRange(selectLines);
                    if (pipeLines != null)
                    {
                        AdjustOverlapLine(ref selectLines, levelZ, pipeLines, routClass.newRoomCurves, point, routClass.wallViewPlan);
                        // The overlap shift can move the route's end, so the joint point is read
                        // again from the last line.
                        pointInPathLines2 = selectLines.Last().GetEndPoint(1);
                    }
                    var createPipes = FireHydrantUtil.CreatePipes(Doc, selectLines, mEPSystemType, mEPCurveType, routClass.pipeLevel,routClass.offset);
                    // New pipes are joined to the source pipe at its start and then to the network
                    // at the target. GetPipeCon expects createPipes to be already placed.
                    LastPipeCon(createPipes, point, pipe);
                    //两根管道加连接件
                    GetPipeCon(createPipes, pointInPathLines2, ref toHavePipes, levelZ);
                    GetToHaveLines(selectLines, ref toHaveLines);
                    toHavePipes.AddRange(createPipes);
                    alreayLines.Add(selectLines);
                    alreayPoints.Add(pointInPathLines2);
                    continue;
                }
                //另一端is equal
                else
                {
                    // For an existing match, a whereEnter call uses deleteAndCon at onPipe's
                    // connector nearest the point. Otherwise a tee splits onPipe, and each pipe it
                    // returns is recorded unless already present.
                    if (whereEnter)
                    {
                        deleteAndCon(onPipe, pipe, WaterPipe.GetNearConByPoint(onPipe, point));
                    }
                    else
                    {
                        using (Transaction t = new Transaction(Doc, "Transaction"))
                        {
                            t.Start();
                            t.HandleError();
                            MEPCurve curve1 = onPipe;
                            MEPCurve curve2 = null;
                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref curve1, pipe, ref curve2);
                            if (!(curve1 as Pipe).IsIncludePipe(toHavePipes,Doc))
                                toHavePipes.Add(curve1 as Pipe);
                            if (!(curve2 as Pipe).IsIncludePipe(toHavePipes, Doc))
                                toHavePipes.Add(curve2 as Pipe);
                            t.Commit();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins a just-created run to the collected network at endPoint. It relies on toHavePipes
        /// being non-empty and on IsInvalidPipe giving back a pipe in fightPipe.
        /// </summary>
        public void GetPipeCon(List<Pipe> createPipes, XYZ endPoint, ref List<Pipe> toHavePipes, double wallLevelz)
        {
            // Looks first for a pipe lying on endPoint, then falls back to the pipe nearest to it.
            var onPipe = GetOnPointPipe(toHavePipes, endPoint);
            if (onPipe == null)
            {
                onPipe = GetNearPipeByPoint(toHavePipes, endPoint);
            }
            var onPipeCon = onPipe.GetNearPointCon(endPoint);
            var onPipeConXyz = onPipeCon.Origin.UniteZ(wallLevelz);
            Pipe fightPipe = null;
            FireHydrantUtil.IsInvalidPipe(Doc, createPipes, endPoint, ref fightPipe);
            var vector1 = fightPipe.GetCurve().GetLine().Direction.GetNormal();
            //垂直关系
            if (onPipe.GetCurve().GetLine().Direction.GetNormal().IsVectorsEqual(vector1))
            {
                deleteAndCon(onPipe, fightPipe, onPipeCon);
            }
            else
            {
                //旁边距离很近,再HJ动,且垂直关系
                bool isReRountPipe = false;
                // A connector within 250 mm may belong to a fitting where the run should really
                // join another pipe. The nearest pipe other than onPipe is tried before falling
                // back.
                if (onPipeConXyz.DistanceTo(endPoint) < JtUnitConversion.MmToFoot(250))
                {
                    List<Pipe> otherPipes = new List<Pipe>();
                    foreach (var item in toHavePipes)
                    {
                        if (item.Id != onPipe.Id)
                            otherPipes.Add(item);
                    }
                    var nearPipe = GetNearPipeByPoint(otherPipes, endPoint);
                    XYZ vector2 = nearPipe.GetCurve().GetLine().Direction.GetNormal();
                    if (vector2.IsVectorsEqual(vector1))
                    {
                        deleteAndCon(nearPipe, fightPipe, onPipeCon);
                    }
                    else
                    {
                        isReRountPipe = true;
                    }
                }
                else
                {
                    isReRountPipe = true;
                }
                // The fallback path: either move fightPipe clear of the fitting, or join the main
                // pipe beyond it, and tee into onPipe unless that join succeeded.
                if (isReRountPipe)
                {
                    // A run not joined at the fitting beyond is teed into onPipe.
                    bool isTee = true;
                    //第一,根据管径区分
                    if (onPipe.GetParameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble() > JtUnitConversion.MmToFoot(350))
                    {
                        if (onPipeConXyz.DistanceTo(endPoint) < JtUnitConversion.MmToFoot(200))
                        {
                            var firstJointCon = PipeUtils.GetOtherCon(onPipe, onPipeCon);
                            XYZ tranlate = Line.CreateBound(onPipeCon.Origin, firstJointCon.Origin).Direction.GetNormal();
                            using (Transaction t = new Transaction(Doc, "Transaction"))
                            {
                                t.Start();
                                ElementTransformUtils.MoveElement(Doc, fightPipe.Id, tranlate * (JtUnitConversion.MmToFoot(250)));
                                t.Commit();
                            }
                        }
                    }
                    else
                    {
                        // Smaller pipes ending by onPipe's fitting connect to the main pipe beyond it.
                        // If that is a vertical pipe, the fitting at the other end is used.
                        var cons = PipeUtils.GetConIdsByOnePipe(onPipe, onPipeCon);
                        // The last element in the chain reached through onPipeCon is taken as the
                        // main pipe beyond the fitting. If it is vertical, the chain from onPipe's
                        // other connector is used instead.
                        var createPipe = Doc.GetElement(cons.Last()) as Pipe;
                        if (createPipe.IsZMepCurve())
                        {
                            var cons2 = PipeUtils.GetConIdsByOnePipe(onPipe, PipeUtils.GetOtherCon(onPipe, onPipeCon));
                            createPipe = Doc.GetElement(cons2.Last()) as Pipe;
                        }
                        //以上为获取连接的管道主水管
                        var vector2 = createPipe.GetCurve().GetLine().Direction.GetNormal();
                        // A main pipe that IsVectorsEqual matches and whose nearest connector is
                        // within 250 mm in plan gets the deleteAndCon join, and no tee is made
                        // into onPipe.
                        if (vector2.IsVectorsEqual(vector1) && createPipe.GetNearPointCon(endPoint).Origin.UniteZ(wallLevelz).DistanceTo(endPoint) < JtUnitConversion.MmToFoot(250))
                        {
                            Connector onPipeCon2 = createPipe.GetNearPointCon(endPoint);
                            deleteAndCon(createPipe, fightPipe, onPipeCon2);
                            isTee = false;
                        }

                    }
                    if (isTee)
                    {
                        // The tee returns up to two curves for onPipe and its split part, and each
                        // is recorded unless already in toHavePipes.
                        using (Transaction t = new Transaction(Doc, "Transaction"))
                        {
                            t.Start();
                            t.HandleError();
                            MEPCurve curve1 = onPipe;
                            MEPCurve curve2 = null;
                            MEPCurveLinkUtils.NewTeeFitting(Doc, ref curve1, fightPipe, ref curve2);
                            if (!(curve1 as Pipe).IsIncludePipe(toHavePipes, Doc))
                                toHavePipes.Add(curve1 as Pipe);
                            if (!(curve2 as Pipe).IsIncludePipe(toHavePipes, Doc))
                                toHavePipes.Add(curve2 as Pipe);
                            t.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除并连接
        /// </summary>
        public void deleteAndCon(Pipe getConPipe, Pipe basePipe, Connector connector1)
        {
            var create1Connids = PipeUtils.GetConIdsByOnePipe(getConPipe, connector1);
            FamilyInstance familyInstance = Doc.GetElement(create1Connids.First()) as FamilyInstance;
            // The deletion is committed in its own transaction before the tee is made, so the tee
            // is created after the old fitting is gone.
            using (Transaction tf = new Transaction(Doc, "Transaction"))
            {
                tf.Start();
                tf.HandleError();
                Doc.Delete(familyInstance.Id);
                tf.Commit();
            }
            using (Transaction tf = new Transaction(Doc, "Transaction"))
            {
                tf.Start();
                tf.HandleError();
                MEPCurveLinkUtils.NewTeeFittingAuto(getConPipe, Doc.GetElement(create1Connids.Last()) as MEPCurve, basePipe);
                tf.Commit();
            }
        }

        /// <summary>
        /// Picks the pipe whose curve lies closest to baseXyz. On ties the earlier pipe wins, and
        /// an empty list gives null.
        /// </summary>
        public Pipe GetNearPipeByPoint(List<Pipe> pipes, XYZ baseXyz)
        {
            Pipe pipe = null;
            double minDis = double.MaxValue;
            foreach (Pipe item in pipes)
            {
                double dis = item.GetCurve().Distance(baseXyz);
                if (dis < minDis)
                {
                    pipe = item;
                    minDis = dis;
                }
            }
            return pipe;
        }


        /// <summary>
        /// For each point, adds the first line group, in list order, that has a line containing the
        /// point. A point on no line adds nothing, and a group is added again for each further
        /// point that hits it.
        /// </summary>
        public List<List<Line>> GetUsedLines(List<XYZ> alreayPoints, List<List<Line>> alreayLines)
        {
            List<List<Line>> list = new List<List<Line>>();
            foreach (XYZ item in alreayPoints)
            {
                bool isBreak = false;
                foreach (var itemLines in alreayLines)
                {
                    foreach (Line line in itemLines)
                    {
                        if (item.IsInLine(line, true))
                        {
                            isBreak = true;
                            list.Add(itemLines);
                            break;
                        }
                    }
                    if (isBreak)
                    {
                        break;
                    }
                }
            }
            return list;
        }


    }
}
