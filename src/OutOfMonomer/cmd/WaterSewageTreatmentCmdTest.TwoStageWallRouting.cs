/*
 * Routes pipes to a wall in two stages on the active plan level. It reads the class's room
 * boundaries (roomCurves, roomsByF1) and uses the grid path finder in SafePath. All points and
 * curves are flattened to the level elevation, the wall is replaced by the nearest parallel room
 * boundary, and the pipes are sorted by distance to one end of the wall. For each pipe a main
 * route runs from the pipe to a target on that boundary, and a branch route runs from a point 300
 * mm beside the pipe to a spot 300 mm back along the boundary. Each route is added to a shared
 * obstacle list that is fed back into the path map, so later searches avoid earlier routes. A pair
 * of routes that does not intersect is turned into elements through PointToPointLineProcessing; a
 * failed or crossing pair is searched once more, and each later pipe's target is staggered along
 * the wall.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using ObnoRex.RevitCommon;
using ObnoRex.RevitCommon.Command;
using ObnoRex.RevitCommon.ExpansionModule;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm;
using ObnoRex.RevitCommon.FunctionalModule.FunctionCommon.PathAlgorithm.Entity;
using ObnoRex.RevitCommon.FunctionalModule.FunctionResidential.Water;

using Autodesk.Revit.DB.Architecture;
using ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd;

namespace ObnoRex.ResidentialWaterMonomer.OutOfMonomer.cmd
{
    public partial class WaterSewageTreatmentCmdTest : YjBaseCommand
    {


        #region 各种情况处理方法

        /// <summary>
        /// Fills allElem with the elements created for each pipe whose main and branch routes are
        /// both found and do not cross; a pipe whose routes fail or keep crossing adds nothing.
        /// Doc, roomCurves and roomsByF1 come from the class and must be filled before the call.
        /// </summary>
        public void InManyCasesMethod(Wall wall, List<Pipe> pipes, out List<Element> allElem)
        {
            // Assigned first so the caller gets an empty list rather than nothing when no pipe is
            // routed.
            allElem = new List<Element>();
            // Never changed here, so the main route is always processed with true and the branch
            // route with false.
            bool isSheild = true;

            //得到首层墙01
            {
                //获取管线点，转换坐标
                double viewElevation = Doc.ActiveView.GenLevel.Elevation;//楼层标高

                // Only this first pipe, in the caller's order, decides which way the wall is
                // oriented; LINQ First throws on an empty list, so at least one pipe is required.
                Pipe pipe = pipes.First();
                XYZ pipePoint = JtCurve.GetEvaluate(JtElement.GetCurve(pipe));
                // The pipe point and the wall are both flattened to the view elevation so the
                // projections and direction comparisons below work in one plane.
                pipePoint = JtXYZ.UniteZ(pipePoint, viewElevation);

                //获取管线距离墙近的点，计算包含最近点的矩形，并组成对应的线
                Line wallCurve = JtCurve.GetLine(JtElement.GetCurve(wall));
                wallCurve = JtLine.UniteZ(wallCurve, viewElevation);
                XYZ wallPoint = JtCurve.GetEvaluate(wallCurve);
                // Takes the first of the perpendicular directions returned by GetVertical; only
                // the projection onto the short line built from it is used.
                XYZ verticalDirect = JtXYZ.GetVertical(wallCurve.Direction).First();
                XYZ wallPoint2 = wallPoint + 2 * verticalDirect;
                // A 2-foot line across the wall from wallPoint; the step from the pipe point to
                // its projection on this line is what orients the wall below.
                Line wallCurve2 = Line.CreateBound(wallPoint, wallPoint2);
                XYZ wallUnitPoint2 = JtXYZ.GetProject(pipePoint, wallCurve2);
                XYZ unitDirection = Line.CreateBound(pipePoint, wallUnitPoint2).Direction;
                // When that step does not match the wall direction, the wall curve is reversed, so
                // afterwards end 1 lies on the side that step heads toward.
                if (!JtXYZ.IsEqual(unitDirection, wallCurve.Direction))
                    wallCurve = Line.CreateBound(wallCurve.GetEndPoint(1), wallCurve.GetEndPoint(0));
                // Pipes are ordered by distance to this end, nearest first, and the first pipe in
                // that order later gets the smaller obstacle margin.
                XYZ endWallPoint = wallCurve.GetEndPoint(1);

                //对pipes排序，排序方式，按照与墙的最近点由近到远
                pipes = pipes.OrderBy(x =>
                   JtCurve.GetEvaluate(JtElement.GetCurve(x)).DistanceTo(endWallPoint)).ToList();

                // The class-level room boundaries are brought to the view elevation before they
                // are compared with the wall and copied into content.
                WaterLine.SetCurvesZ(roomCurves, viewElevation);

                // Among room boundary lines parallel to the wall, the one nearest wallPoint
                // replaces the wall curve, so routes end on the room boundary; with a strict
                // comparison the first of equal distances wins, and if none is parallel the wall's
                // own curve stays.
                double mindist = double.MaxValue;
                //找到首层墙
                foreach (var item in roomCurves)
                {
                    //对比得到距离最近的线和方向
                    if (!JtLine.IsParallel(JtCurve.GetLine(item), wallCurve))
                        continue;
                    if (item.Distance(wallPoint) < mindist)
                    {
                        mindist = item.Distance(wallPoint);
                        // The replacement keeps the room curve's own direction, so its end 1, used
                        // as the target below, does not follow the orientation fixed earlier.
                        wallCurve = JtCurve.GetLine(item);
                    }
                    else
                        continue;
                }


                //得到与首层墙连接的线的端点
                XYZ wallCuvePoint = wallCurve.GetEndPoint(1);
                //通过viewElevation转换坐标
                wallCuvePoint = JtXYZ.UniteZ(wallCuvePoint, viewElevation);



                //寻路的第二段终点，即墙端点沿墙反方向偏移300处
                XYZ startpoint2 = null;

                //获取房间线
                List<Curve> content = new List<Curve>();
                // content starts as a copy of the room boundaries and collects route obstacles;
                // roomCurves itself is left as is so it can be used to reset content on a retry.
                content.AddRange(roomCurves);

                //获取图集，转换了width，Height
                //如果多根管线，需要与之前的图集进行合并
                MapDataInfo mapInfo = null;

                // Each pipe's routes become obstacles for the pipes after it, so the sorted order
                // decides which pipe gets the freer path.
                foreach (Pipe item in pipes)
                {
                    #region 2 获取层的起点和终点

                    //获取管线点，转换坐标
                    XYZ point = JtCurve.GetEvaluate(JtElement.GetCurve(item));
                    point = JtXYZ.UniteZ(point, viewElevation);

                    #region 获取起点
                    // startpoint is the branch route's start; it stays null when neither 300 mm
                    // candidate lies inside the pipe's room.
                    XYZ startpoint = null;

                    //拿到墙的两条垂线方向

                    List<XYZ> verticalDirect2 = JtXYZ.GetVertical(wallCurve.Direction);
                    // Recomputed because wallCurve may now be the replacement room line rather
                    // than the wall.
                    XYZ verticalDirect3 = verticalDirect2.First();
                    XYZ verticalDirect4 = verticalDirect2.Last();


                    //定义包含位置点的房间边线
                    List<Curve> contain = new List<Curve>();
                    // The first room whose boundary contains the pipe point supplies contain; if
                    // no room contains it, contain stays empty.
                    foreach (Room item2 in roomsByF1)
                    {
                        //获取房间边线
                        List<Curve> roomCurves = JtRoom.GetCurve(item2).MergeCollection();
                        WaterLine.SetCurvesZ(roomCurves, viewElevation);

                        //判断点是否在房间的边界线内部
                        if (point.IsInPolygon(roomCurves, false))
                        {
                            contain = roomCurves;
                            break;
                        }
                    }
                    // Both sides across the wall direction are tried at 300 mm; when both are
                    // inside, the first side wins.
                    XYZ intPoint = point + 300.MmToFoot() * verticalDirect3;
                    XYZ intPoint2 = point + 300.MmToFoot() * verticalDirect4;
                    if (intPoint.IsInPolygon(contain, false))
                    {
                        startpoint = intPoint;
                    }
                    else if (intPoint2.IsInPolygon(contain, false))
                    {
                        startpoint = intPoint2;
                    }
                    else
                    {
                        // With no start point this dialog appears, the dialog in the else branch
                        // below appears too, and this pipe gets no routes.
                        TaskDialog.Show("a", "bug");
                    }
                    #endregion

                    #region 获取终点
                    // point is never null here, so the test turns on startpoint.
                    if (point != null && startpoint != null)
                    {
                        //偏移300
                        startpoint2 = wallCuvePoint +
                            (300.MmToFoot() * wallCurve.Direction.Negate());

                        // The map is built from the view and content on first use or while it has
                        // no columns; after that the existing map is updated with the current
                        // content, including earlier pipes' obstacles.
                        if (mapInfo == null || mapInfo.Column == 0)
                        {
                            mapInfo = SafePath.GetMapData
                                    (Doc, Doc.ActiveView as ViewPlan, content);
                        }
                        else
                        {
                            mapInfo = SafePath.SetMapData(mapInfo, content, false);
                        }


                        //执行走线函数
                        List<AstirsLine> path1 = SafePath.GetPath(Doc, point, wallCuvePoint, mapInfo);
                        // The main route runs from the pipe point to the wall target; if it is
                        // null or empty this pipe is skipped with no retry.
                        if (path1 != null && path1.Count > 0)
                        {
                            List<Line> mainLines = new List<Line>();
                            List<Line> branchLines = new List<Line>();

                            List<Curve> curves = new List<Curve>();
                            // temp is the start of the last segment; a segment starting there that
                            // runs parallel to the wall is dropped, so the route does not finish
                            // with a run along the wall.
                            XYZ temp = path1.Last().Start;
                            //墙垂直线与走线最后一条线平行的话，去掉最后一条线
                            foreach (var coveItem in path1)
                            {
                                Line line = Line.CreateBound(coveItem.Start, coveItem.End);
                                if (JtXYZ.IsEqual(coveItem.Start, temp))
                                {
                                    if (JtLine.IsParallel(line, wallCurve))
                                        continue;

                                    curves.Add(line);
                                }

                                else
                                {
                                    curves.Add(line);
                                }
                            }

                            //垂线处，换成墙的垂线

                            XYZ path1EndPonint = curves.Last().GetEndPoint(1);

                            // Only while the target still sits on an end of the wall line: if the
                            // route's end is off that line, the target moves to its projection on
                            // the wall, giving a last leg square to it; once the target has left
                            // the wall's ends, as the stagger step does, this is skipped.
                            if (JtXYZ.IsEqual(wallCuvePoint, wallCurve.GetEndPoint(0)) ||
                               JtXYZ.IsEqual(wallCuvePoint, wallCurve.GetEndPoint(1)))
                            {
                                if (!JtXYZ.IsInLine(path1EndPonint, wallCurve))
                                {
                                    wallCuvePoint = JtXYZ.GetProject(path1EndPonint, wallCurve);
                                }
                            }


                            List<Line> path1List = new List<Line>();
                            path1List.AddRange(WaterLine.GetLinesByCurves(curves));
                            //将起始点的位置替换为管线点
                            Line currline0 = JtCurve.GetLine(path1List.First());
                            // The grid route's ends are approximate, so its first line is
                            // re-anchored to the exact pipe point and its last to the possibly
                            // projected target.
                            WaterLine.SetLinesByFirst(currline0, path1List, point);

                            //将终点的位置替换为墙垂线
                            Line currline1 = JtCurve.GetLine(path1List.Last());
                            WaterLine.SetLinesByLast(currline1, path1List, wallCuvePoint);


                            double isPiple = 0;
                            // The comparison uses the sorted list, so the first pipe here is the
                            // one nearest the wall's end 1.
                            if (item.Id == pipes.First().Id)
                            {
                                // isPiple is the margin passed to SetObstacleBounds when the main
                                // route becomes an obstacle.
                                isPiple = 98;
                            }
                            else
                            {
                                //其他管线的管段需要延长，不然会跟挨得很近的管道搞到一起
                                isPiple = 400;
                            }

                            //对线条进行延长
                            List<Line> listLine = new List<Line>();
                            // Each line equal to the route's first line within 0.01 is extended by
                            // 60 mm; the extended copies are used only for the obstacle outline,
                            // while mainLines keeps the unextended lines.
                            foreach (Line line in path1List)
                            {
                                if (JtCurve.IsEqual(line, path1List.First(), 0.01))
                                {
                                    Line startLine = line;
                                    Line extendLine = startLine.Extend(60.MmToFoot(), 2);
                                    listLine.Add(extendLine);

                                }
                                else
                                {
                                    listLine.Add(line);
                                }
                            }
                            //将走线作为障碍加入图集
                            List<Line> obsLine = WaterLine.GetLinesByCurves(
                                SafePath.SetObstacleBounds(listLine, isPiple));
                            // Adding the main route to content before the map update below is what
                            // makes the branch search avoid it.
                            content.AddRange(obsLine);


                            //墙垂线与寻路起点的连接点计算
                            startpoint2 = wallCuvePoint +
                                (300.MmToFoot() * wallCurve.Direction.Negate());

                            // startpoint2 has just been recomputed from the possibly projected
                            // target, so the branch ends 300 mm from the final target, back along
                            // the wall.
                            mainLines.AddRange(path1List);
                            //更新图集
                            mapInfo = SafePath.SetMapData(mapInfo, content, false);

                            //获取寻路线
                            List<AstirsLine> path2 = SafePath.GetPath
                                            (Doc, startpoint, startpoint2, mapInfo);
                            // The branch is processed like the main route: a last segment parallel
                            // to the wall is dropped, its ends are snapped to startpoint and
                            // startpoint2, and its first line is extended by 60 mm before it
                            // becomes an obstacle with margin 300.
                            if (path2 != null && path2.Count > 0)
                            {
                                List<Curve> curves2 = new List<Curve>();
                                XYZ temp2 = path2.Last().Start;
                                //墙垂直线与走线最后一条线平行的话，去掉最后一条线
                                foreach (var coveItem in path2)
                                {
                                    Line line = Line.CreateBound(coveItem.Start, coveItem.End);
                                    if (JtXYZ.IsEqual(coveItem.Start, temp2))
                                    {
                                        if (JtLine.IsParallel(line, wallCurve))
                                            continue;

                                        curves2.Add(line);
                                    }

                                    else
                                    {
                                        curves2.Add(line);
                                    }
                                }


                                List<Line> path2List = new List<Line>();
                                path2List.AddRange(WaterLine.GetLinesByCurves(curves2));
                                //将起始点的位置替换为寻路起点
                                Line currline02 = JtCurve.GetLine(path2List.First());
                                WaterLine.SetLinesByFirst(currline02, path2List, startpoint);
                                //将终点的位置替换为偏移点
                                Line currline12 = JtCurve.GetLine(path2List.Last());
                                WaterLine.SetLinesByLast(currline12, path2List, startpoint2);

                                //对线条进行延长
                                List<Line> listLine2 = new List<Line>();
                                foreach (Line line in path2List)
                                {
                                    if (JtCurve.IsEqual(line, path2List.First(), 0.01))
                                    {
                                        Line startLine = line;
                                        Line extendLine = startLine.Extend(60.MmToFoot(), 2);
                                        listLine2.Add(extendLine);

                                    }
                                    else
                                    {
                                        listLine2.Add(line);
                                    }
                                }
                                //将走线作为障碍加入图集
                                List<Line> obsLine2 = WaterLine.GetLinesByCurves(SafePath.SetObstacleBounds(listLine2, 300));
                                content.AddRange(obsLine2);
                                //将走线放入结果
                                branchLines.AddRange(path2List);
                            }
                            else
                            {
                                // A failed branch search leaves branchLines null, which fails the
                                // check below and leads to the retry.
                                branchLines = null;
                            }

                            // isHava records whether elements were created on the first attempt;
                            // it stays false when either route is missing or the two routes
                            // intersect.
                            bool isHava = false;
                            if (mainLines != null && mainLines.Count > 0
                                && branchLines != null && branchLines.Count > 0)
                            {
                                List<Line> intersection = mainLines.GetIntersection(branchLines);
                                if (intersection == null || intersection.Count == 0)
                                {
                                    // Main and branch routes are created separately with opposite
                                    // flags, and their elements are appended in that order.
                                    List<Element> current = new List<Element>();
                                    //先按照推断的路径生成管线
                                    PointToPointLineProcessing(null, item, isSheild, out current, mainLines);
                                    allElem.AddRange(current);

                                    List<Element> current2 = new List<Element>();
                                    PointToPointLineProcessing(null, item, !isSheild, out current2, branchLines);
                                    allElem.AddRange(current2);

                                    isHava = true;
                                }
                            }


                            //如果两条路径相交，就重新寻路
                            if (isHava == false)
                            {
                                // branchLines is replaced rather than cleared because the failed
                                // branch search may have left it null.
                                mainLines.Clear();
                                branchLines = new List<Line>();

                                //重置content
                                if (item.Id == pipes.First().Id)
                                {
                                    // For the first pipe, content goes back to the bare room
                                    // boundaries, dropping its failed routes; for later pipes
                                    // every obstacle stays, including this pipe's failed routes,
                                    // so the retry must route around them.
                                    content.Clear();
                                    content.AddRange(roomCurves);
                                }

                                //获取图集，转换了width，Height
                                if (mapInfo.Column == 0 && mapInfo.Row == 0
                                    && mapInfo.PointGroups == null && mapInfo.AstairUVs == null)
                                {
                                    // The map is rebuilt from scratch only when it is completely
                                    // empty; otherwise the current content is applied to the
                                    // existing map.
                                    mapInfo = SafePath.GetMapData
                                            (Doc, Doc.ActiveView as ViewPlan, content);
                                }
                                else
                                {
                                    mapInfo = SafePath.SetMapData(mapInfo, content, false);
                                }


                                //使用新的mapInfo再次寻路
                                var path1New = SafePath.GetPath(Doc, point, wallCuvePoint, mapInfo);
                                // As after the first search, an empty or null main route leaves this pipe
                                // without routes.
                                if (path1New != null && path1New.Count > 0)
                                {
                                    // The retry route is filtered the same way as the first
                                    // attempt.
                                    List<Curve> curvesNew = new List<Curve>();
                                    XYZ tempNew = path1New.Last().Start;
                                    //墙垂直线与走线最后一条线平行的话，去掉最后一条线
                                    foreach (var coveItem in path1New)
                                    {
                                        Line line = Line.CreateBound(coveItem.Start, coveItem.End);
                                        if (JtXYZ.IsEqual(coveItem.Start, tempNew))
                                        {
                                            if (JtLine.IsParallel(line, wallCurve))
                                                continue;

                                            curvesNew.Add(line);
                                        }

                                        else
                                        {
                                            curvesNew.Add(line);
                                        }
                                    }

                                    //垂线处，换成墙的垂线
                                    XYZ path1NewEndPoint = curvesNew.Last().GetEndPoint(1);

                                    // If the first attempt already projected the target onto the
                                    // wall, it is no longer at an end and this step is skipped.
                                    if (JtXYZ.IsEqual(wallCuvePoint, wallCurve.GetEndPoint(0)) ||
                                       JtXYZ.IsEqual(wallCuvePoint, wallCurve.GetEndPoint(1)))
                                    {
                                        if (!JtXYZ.IsInLine(path1NewEndPoint, wallCurve))
                                        {
                                            wallCuvePoint = JtXYZ.GetProject(path1NewEndPoint, wallCurve);
                                        }
                                    }


                                    // Unlike the first attempt, the retry route's first line is
                                    // not extended before its obstacle outline is built.
                                    List<Line> path1NewList = new List<Line>();
                                    path1NewList.AddRange(WaterLine.GetLinesByCurves(curvesNew));

                                    //将起始点的位置替换为管线点
                                    Line current1 = JtCurve.GetLine(path1NewList.First());
                                    WaterLine.SetLinesByFirst(current1, path1NewList, point);

                                    //将终点的位置替换为墙垂线
                                    Line current2 = JtCurve.GetLine(path1NewList.Last());
                                    WaterLine.SetLinesByLast(current2, path1NewList, wallCuvePoint);

                                    //将走线作为障碍加入图集
                                    List<Line> path1Obs = WaterLine.GetLinesByCurves(SafePath.SetObstacleBounds(path1NewList, isPiple));
                                    content.AddRange(path1Obs);

                                    // Recomputed because the target may have moved during the
                                    // retry.
                                    startpoint2 = wallCuvePoint + (300.MmToFoot() * wallCurve.Direction.Negate());
                                    mainLines.AddRange(path1NewList);

                                    //更新图集
                                    MapDataInfo mapInfo2 = SafePath.SetMapData(mapInfo, content, false);
                                    //获取寻路线
                                    List<AstirsLine> path2New = SafePath.GetPath(Doc, startpoint, startpoint2, mapInfo2, 300);
                                    // The retry branch search uses mapInfo2, a separate updated
                                    // map, and passes an extra 300 to GetPath; mapInfo itself is
                                    // not reassigned, but content already holds the new obstacles
                                    // for the next update.
                                    if (path2New != null && path2New.Count > 0)
                                    {
                                        List<Curve> curves2 = new List<Curve>();
                                        XYZ temp2 = path2New.Last().Start;
                                        //墙垂直线与走线最后一条线平行的话，去掉最后一条线
                                        foreach (var coveItem in path2New)
                                        {
                                            Line line = Line.CreateBound(coveItem.Start, coveItem.End);
                                            if (JtXYZ.IsEqual(coveItem.Start, temp2))
                                            {
                                                if (JtLine.IsParallel(line, wallCurve))
                                                    continue;

                                                curves2.Add(line);
                                            }

                                            else
                                            {
                                                curves2.Add(line);
                                            }
                                        }


                                        List<Line> path2List2 = new List<Line>();
                                        path2List2.AddRange(WaterLine.GetLinesByCurves(curves2));
                                        //将起始点的位置替换为寻路起点
                                        Line currline02 = JtCurve.GetLine(path2List2.First());
                                        WaterLine.SetLinesByFirst(currline02, path2List2, startpoint);
                                        //将终点的位置替换为偏移点
                                        Line currline12 = JtCurve.GetLine(path2List2.Last());
                                        WaterLine.SetLinesByLast(currline12, path2List2, startpoint2);

                                        //将走线作为障碍加入图集
                                        List<Line> obsLine2 = WaterLine.GetLinesByCurves(SafePath.SetObstacleBounds(path2List2, 200));
                                        // Retry branch obstacles use a margin of 200 rather than
                                        // the 300 used on the first attempt.
                                        content.AddRange(obsLine2);
                                        //将走线放入结果
                                        branchLines.AddRange(path2List2);
                                    }
                                    else
                                    {
                                        // A null branch here leaves the pipe without elements,
                                        // since there is no further retry.
                                        branchLines = null;
                                    }

                                    // If the retry branch is missing or crosses the main route
                                    // again, nothing is created for this pipe and the loop goes on
                                    // to the stagger step.
                                    if (mainLines != null && mainLines.Count > 0
                                        && branchLines != null && branchLines.Count > 0)
                                    {
                                        List<Line> intersection2 = mainLines.GetIntersection(branchLines);
                                        if (intersection2 == null || intersection2.Count == 0)
                                        {
                                            List<Element> current3 = new List<Element>();
                                            PointToPointLineProcessing(null, item, isSheild, out current3, mainLines);
                                            allElem.AddRange(current3);

                                            List<Element> current4 = new List<Element>();
                                            PointToPointLineProcessing(null, item, !isSheild, out current4, branchLines);
                                            allElem.AddRange(current4);

                                            // continue skips the stagger step at the end of the
                                            // loop, so after a successful retry the next pipe
                                            // keeps this pipe's wall target.
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only when no start point was found, after the earlier dialog for
                        // the same pipe.
                        TaskDialog.Show("a", "有问题");
                    }
                    #endregion
                    #endregion
                    // Each later pipe's wall target is moved 300 mm further along the reversed
                    // wall direction from the previous offset point, so successive pipes end at
                    // staggered points. For example, with targets at 0, the offset point is at 300
                    // mm and the next pipe's target is at 600 mm. Until a pipe has had a start
                    // point there is no offset point, and the target stays where it is.
                    if (startpoint2 != null)
                        wallCuvePoint = startpoint2 + (300.MmToFoot() * wallCurve.Direction.Negate());
                }
            }
        }//方法出口

        #endregion
    }
}
